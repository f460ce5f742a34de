/*
 * SMTP connection settings (sender, server, port, user name, password string, SSL flag) and the
 * notification recipient list, with a deep-copying Clone.
 */
using System.Collections.Generic;

namespace lanlaLia.Model
{
    public class EmailSettingsModel
    {
        public EmailSettingsModel()
        {
            NotificationToList = new List<string>();
            
        }

        public string Sender { get; set; }
        public string SMTPServer { get; set; }
        public int SMTPPort { get; set; }
        public string Username { get; set; }
        public string PasswordEncrypt { get; set; }
        public bool IsUseSSL { get; set; }

        public List<string> NotificationToList {get; set;}

        /// <summary>
        /// MemberwiseClone would share the recipient list, so the list is rebuilt. string.Copy
        /// gives each address a new instance and throws ArgumentNullException on a null entry.
        /// </summary>
        public EmailSettingsModel Clone()
        {
            EmailSettingsModel model = this.MemberwiseClone() as EmailSettingsModel;
            model.NotificationToList = new List<string>();

            foreach (var item in NotificationToList)
            {
                model.NotificationToList.Add(string.Copy(item));
            }

            return model;
        }
    }
}
