/*
 * Stored login options: whether to log in automatically, the user name and a key string for auto
 * login.
 */
namespace lanlaLia.Model
{
    public class LoginSettingsModel
    {
        public LoginSettingsModel()
        {
            IsAutoLogin = false;
            AutoLoginKey = Username = string.Empty;
        }

        public bool IsAutoLogin { get; set; }
        public string Username { get; set; }
        public string AutoLoginKey { get; set; }

        /// <summary>
        /// The class holds only a bool and strings, so this memberwise copy shares nothing that can
        /// be changed in place.
        /// </summary>
        public LoginSettingsModel Clone()
        {
            return this.MemberwiseClone() as LoginSettingsModel;
        }

        public override string ToString()
        {
            return $"IsAutoLogin:{IsAutoLogin}, User:{Username}, Key:{AutoLoginKey}";
        }
    }

}
