/*
 * A saved favorite command: its FavoriteEnum kind, an input source index and the command text,
 * with a copy method.
 */
using lanlaLia.Interface;

namespace lanlaLia.Model
{
    public class FavoriteCommandModel
    {

        public FavoriteCommandModel()
        {
            Init();
        }

        
        public FavoriteEnum FavoriteType { get; set; }
        public int InputSourceIndex { get; set; }
        public string CommandText { get; set; }

        /// <summary>
        /// Shallow memberwise copy, so reassigning a property on the copy leaves the original
        /// unchanged.
        /// </summary>
        public FavoriteCommandModel Clone()
        {
            return this.MemberwiseClone() as FavoriteCommandModel;
        }

        private void Init()
        {
            
        }
    }
}
