/*
 * Location data for maps: Country and State records with numeric ids, a city name, and MapLocation
 * combining the three. The ToString overrides return the name fields for display, so an unset name
 * returns null.
 */
namespace lanlaLia.Model
{
    public class MapLocation
    {
        public Country CountryData { get; set; }

        public State StateData { get; set; }

        public string CityData { get; set; }

    }

    public class Country
    {
        public int id
        {
            get; set;
        }

        public string name
        {
            get; set;
        }

        public string countrycode
        {
            get; set;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class State
    {
        public int id
        {
            get; set;
        }

        public string CountryCode
        {
            get; set;
        }

        public string OdooStateName
        {
            get; set;
        }

        public override string ToString()
        {
            // State displays by OdooStateName rather than by id or CountryCode.
            return OdooStateName;
        }
    }
}
