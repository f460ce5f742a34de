/*
 * Carries two strings, cmd and overridelink, under their lowercase names.
 */
using Newtonsoft.Json;
using lanlaLia.Lib;

namespace lanlaLia.Model
{
    public class OCHubRS232Model
    {
        public string cmd { set; get; }
        public string overridelink { set; get; }
    }
}
