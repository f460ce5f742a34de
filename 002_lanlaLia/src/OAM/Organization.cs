/*
 * A flat organization record in which every field is a string: identifier, name, type, location
 * and phone. UserData embeds it.
 */
namespace lanlaLia.OAM
{
    public class Organization
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string country { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
    }
}
