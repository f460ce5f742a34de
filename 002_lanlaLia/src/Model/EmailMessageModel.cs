/*
 * Carries one mail's subject, body and a logo, which may be given as a file path and/or as a
 * stream.
 */
namespace lanlaLia.Model
{
    public class EmailMessageModel
    {
        public EmailMessageModel()
        {
            
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public string LogoFilePath { get; set; }
        public System.IO.Stream LogoStream { get; set; }
    }
}
