// ISO 3166 country code
// http://de.wikipedia.org/wiki/Liste_der_ISO-Ländercodes

namespace Connect.Tools.Standards
{
    /// <summary>
    /// Plain holder for one country's name and three ISO 3166 code strings; nothing checks their
    /// length, letter case or consistency.
    /// </summary>
    public class ISO3166CountryCode
    {
        public ISO3166CountryCode()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves all four strings null; this one stores the
        /// arguments unchanged.
        /// </summary>
        public ISO3166CountryCode(
            string countryName, 
            string iso3166Alpha_2, 
            string iso3166Alpha_3,
            string iso3166_2)
        {
            this.CountryName = countryName;
            this.ISO3166Alpha_2 = iso3166Alpha_2;
            this.ISO3166Alpha_3 = iso3166Alpha_3;
            this.ISO3166_2 = iso3166_2;
        }

        public string CountryName { get; set; }
        
        public string ISO3166Alpha_2 { get; set; }
        
        public string ISO3166Alpha_3 { get; set; }
        
        public string ISO3166_2 { get; set; }
    }
}
