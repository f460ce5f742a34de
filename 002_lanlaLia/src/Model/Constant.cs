namespace lanlaLia.Model
{
    /// <summary>
    /// Fixed values shared by the device view models.
    /// </summary>
    public class Constant
    {
        private static readonly Constant _instance = new Constant();

        public static Constant GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The HTTP port of a device's web control page.
        /// </summary>
        public int DefaultRemoteControlPort => 80;
    }
}
