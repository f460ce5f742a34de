/*
 * A named custom command string, with a copy method and a display form.
 */
namespace lanlaLia.Model
{
    public class CustomCommandModel
    {
        public CustomCommandModel()
        {
            this.Name = string.Empty;
            this.CommandStr = string.Empty;
        }

        public string Name { get; set; }
        public string CommandStr { get; set; }

        public CustomCommandModel Clone()
        {
            // Both fields are strings, so this shallow memberwise copy is fully independent of the
            // original.
            return this.MemberwiseClone() as CustomCommandModel;
        }

        public override string ToString()
        {
            // Joins the two values with one space, so Name "Reset" and CommandStr "x" give "Reset
            // x".
            string str = Name + " " + CommandStr;
            return str;
        }
    }
}
