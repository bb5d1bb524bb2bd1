/*
 * Holds a fixed in-memory table of country records keyed by numeric country code, and answers
 * lookups by code or by exact name. A static dictionary is filled once by Init, which is guarded
 * by a shared lock and a flag. Each public entry point calls Init first while the flag is still
 * false, so callers never initialize anything themselves. GetCountry maps a number to its record
 * or null. GetCountryCode scans for an exact name match and yields 0 when none is found.
 * GetInstance hands out one shared object, although every lookup method is static.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connect.Tools.Standards
{
    /// <summary>
    /// ISO 3166-1 and 3166-2
    /// http://www.iso.org/iso/english_country_names_and_code_elements
    /// </summary>
    public class ISO3166
    {
        /// <summary>
        /// Table shared by all callers, keyed by numeric country code. Each value carries the
        /// display name, the two- and three-letter codes and an ISO3166_2 string, which in the rows
        /// below repeats the two-letter code. It starts empty and is filled only inside Init, so
        /// reading it before Init has run finds nothing.
        /// </summary>
        private static Dictionary<ushort, ISO3166CountryCode> _entries = new Dictionary<ushort, ISO3166CountryCode>();
        /// <summary>
        /// Set to true only as the last step of Init, once every row is in the table. Each public
        /// method tests it to decide whether Init still has to run.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// Single monitor shared by GetInstance, Init and GetCountry. C# monitors are re-entrant,
        /// so a thread that already holds this lock in GetInstance or GetCountry can take it again
        /// inside Init without blocking itself.
        /// </summary>
        private static readonly object _syncLock = new object();
        /// <summary>
        /// The one object GetInstance returns; it is created on the first call and reused
        /// afterwards. The class declares no instance members, so all lookup data lives in the
        /// static fields above rather than in this object.
        /// </summary>
        private static ISO3166 _instance = null;

        /// <summary>
        /// Returns the same ISO3166 object on every call and makes sure the table is loaded before
        /// handing it back. The null check, the construction and the Init call all run under the
        /// lock, so two threads calling at the same moment still end up sharing a single instance.
        /// </summary>
        public static ISO3166 GetInstance()
        {
            lock (_syncLock)
            {
                // Only the first caller finds null here; every later caller skips construction and
                // receives the stored object.
                if (_instance == null)
                {
                    _instance = new ISO3166();
                }
                // Init takes _syncLock again. This thread already owns it, so that nested lock
                // succeeds at once instead of deadlocking.
                if (!_initialized) Init();
                // Returned while still inside the lock, so the caller receives the object only
                // after the table is fully loaded.
                return _instance;
            }
        }

        /// <summary>
        /// Fills _entries once with the rows below, using double-checked locking. A cheap unlocked
        /// test of the flag comes first, then a second test under the lock, so concurrent first
        /// callers cannot both run the inserts.
        /// </summary>
        private static void Init()
        {
            // Fast path: once the table is loaded, callers return here without taking the lock at
            // all.
            if (_initialized)
            {
                return;
            }

            lock (_syncLock)
            {
                // Another thread may have finished loading while this one waited for the lock.
                // Rechecking here stops a second pass, which would throw because Dictionary.Add
                // rejects a key that is already present.
                if (_initialized)
                {
                    return;
                }

                // Each row maps a numeric code to its record. Keys written with leading zeros,
                // such as 004, are ordinary decimal literals, because C# has no octal literal
                // syntax; 004 is the key 4, so GetCountry(4) finds Afghanistan. Every key in this
                // list must be distinct, since Dictionary.Add throws ArgumentException on a repeat
                // and that would abort Init before the flag is set.
                _entries.Add(004,new ISO3166CountryCode(){CountryName="Afghanistan",ISO3166Alpha_2="AF",ISO3166Alpha_3="AFG",ISO3166_2="AF"});
                // Rows are ordered by name rather than by key, so key 248 comes straight after key
                // 4; dictionary lookups do not depend on insertion order. This name starts with a
                // non-ASCII letter, and GetCountryCode matches it only when the caller passes
                // exactly the same characters.
                _entries.Add(248,new ISO3166CountryCode(){CountryName="Åland Islands",ISO3166Alpha_2="AX",ISO3166Alpha_3="ALA",ISO3166_2="AX"});
                _entries.Add(008,new ISO3166CountryCode(){CountryName="Albania",ISO3166Alpha_2="AL",ISO3166Alpha_3="ALB",ISO3166_2="AL"});
                _entries.Add(012,new ISO3166CountryCode(){CountryName="Algeria",ISO3166Alpha_2="DZ",ISO3166Alpha_3="DZA",ISO3166_2="DZ"});
                _entries.Add(016,new ISO3166CountryCode(){CountryName="American Samoa",ISO3166Alpha_2="AS",ISO3166Alpha_3="ASM",ISO3166_2="AS"});
                _entries.Add(020,new ISO3166CountryCode(){CountryName="Andorra",ISO3166Alpha_2="AD",ISO3166Alpha_3="AND",ISO3166_2="AD"});
                _entries.Add(024,new ISO3166CountryCode(){CountryName="Angola",ISO3166Alpha_2="AO",ISO3166Alpha_3="AGO",ISO3166_2="AO"});
                _entries.Add(660,new ISO3166CountryCode(){CountryName="Anguilla",ISO3166Alpha_2="AI",ISO3166Alpha_3="AIA",ISO3166_2="AI"});
                // 010 is read as decimal ten, not eight, so Antarctica is found with
                // GetCountry(10).
                _entries.Add(010,new ISO3166CountryCode(){CountryName="Antarctica",ISO3166Alpha_2="AQ",ISO3166Alpha_3="ATA",ISO3166_2="AQ"});
                _entries.Add(028,new ISO3166CountryCode(){CountryName="Antigua and Barbuda",ISO3166Alpha_2="AG",ISO3166Alpha_3="ATG",ISO3166_2="AG"});
                _entries.Add(032,new ISO3166CountryCode(){CountryName="Argentina",ISO3166Alpha_2="AR",ISO3166Alpha_3="ARG",ISO3166_2="AR"});
                _entries.Add(051,new ISO3166CountryCode(){CountryName="Armenia",ISO3166Alpha_2="AM",ISO3166Alpha_3="ARM",ISO3166_2="AM"});
                _entries.Add(533,new ISO3166CountryCode(){CountryName="Aruba",ISO3166Alpha_2="AW",ISO3166Alpha_3="ABW",ISO3166_2="AW"});
                _entries.Add(036,new ISO3166CountryCode(){CountryName="Australia",ISO3166Alpha_2="AU",ISO3166Alpha_3="AUS",ISO3166_2="AU"});
                _entries.Add(040,new ISO3166CountryCode(){CountryName="Austria",ISO3166Alpha_2="AT",ISO3166Alpha_3="AUT",ISO3166_2="AT"});
                _entries.Add(031,new ISO3166CountryCode(){CountryName="Azerbaijan",ISO3166Alpha_2="AZ",ISO3166Alpha_3="AZE",ISO3166_2="AZ"});
                _entries.Add(044,new ISO3166CountryCode(){CountryName="Bahamas",ISO3166Alpha_2="BS",ISO3166Alpha_3="BHS",ISO3166_2="BS"});
                _entries.Add(048,new ISO3166CountryCode(){CountryName="Bahrain",ISO3166Alpha_2="BH",ISO3166Alpha_3="BHR",ISO3166_2="BH"});
                _entries.Add(050,new ISO3166CountryCode(){CountryName="Bangladesh",ISO3166Alpha_2="BD",ISO3166Alpha_3="BGD",ISO3166_2="BD"});
                _entries.Add(052,new ISO3166CountryCode(){CountryName="Barbados",ISO3166Alpha_2="BB",ISO3166Alpha_3="BRB",ISO3166_2="BB"});
                _entries.Add(112,new ISO3166CountryCode(){CountryName="Belarus",ISO3166Alpha_2="BY",ISO3166Alpha_3="BLR",ISO3166_2="BY"});
                _entries.Add(056,new ISO3166CountryCode(){CountryName="Belgium",ISO3166Alpha_2="BE",ISO3166Alpha_3="BEL",ISO3166_2="BE"});
                _entries.Add(084,new ISO3166CountryCode(){CountryName="Belize",ISO3166Alpha_2="BZ",ISO3166Alpha_3="BLZ",ISO3166_2="BZ"});
                _entries.Add(204,new ISO3166CountryCode(){CountryName="Benin",ISO3166Alpha_2="BJ",ISO3166Alpha_3="BEN",ISO3166_2="BJ"});
                _entries.Add(060,new ISO3166CountryCode(){CountryName="Bermuda",ISO3166Alpha_2="BM",ISO3166Alpha_3="BMU",ISO3166_2="BM"});
                _entries.Add(064,new ISO3166CountryCode(){CountryName="Bhutan",ISO3166Alpha_2="BT",ISO3166Alpha_3="BTN",ISO3166_2="BT"});
                // Several names use an inverted "Name, qualifier" form. GetCountryCode("Bolivia")
                // therefore finds no match and returns 0; only the full string written here yields
                // 68.
                _entries.Add(068,new ISO3166CountryCode(){CountryName="Bolivia, Plurinational State of",ISO3166Alpha_2="BO",ISO3166Alpha_3="BOL",ISO3166_2="BO"});
                _entries.Add(535,new ISO3166CountryCode(){CountryName="Bonaire, Sint Eustatius and Saba",ISO3166Alpha_2="BQ",ISO3166Alpha_3="BES",ISO3166_2="BQ"});
                _entries.Add(070,new ISO3166CountryCode(){CountryName="Bosnia and Herzegovina",ISO3166Alpha_2="BA",ISO3166Alpha_3="BIH",ISO3166_2="BA"});
                _entries.Add(072,new ISO3166CountryCode(){CountryName="Botswana",ISO3166Alpha_2="BW",ISO3166Alpha_3="BWA",ISO3166_2="BW"});
                _entries.Add(074,new ISO3166CountryCode(){CountryName="Bouvet Island",ISO3166Alpha_2="BV",ISO3166Alpha_3="BVT",ISO3166_2="BV"});
                _entries.Add(076,new ISO3166CountryCode(){CountryName="Brazil",ISO3166Alpha_2="BR",ISO3166Alpha_3="BRA",ISO3166_2="BR"});
                _entries.Add(086,new ISO3166CountryCode(){CountryName="British Indian Ocean Territory",ISO3166Alpha_2="IO",ISO3166Alpha_3="IOT",ISO3166_2="IO"});
                _entries.Add(096,new ISO3166CountryCode(){CountryName="Brunei Darussalam",ISO3166Alpha_2="BN",ISO3166Alpha_3="BRN",ISO3166_2="BN"});
                _entries.Add(100,new ISO3166CountryCode(){CountryName="Bulgaria",ISO3166Alpha_2="BG",ISO3166Alpha_3="BGR",ISO3166_2="BG"});
                _entries.Add(854,new ISO3166CountryCode(){CountryName="Burkina Faso",ISO3166Alpha_2="BF",ISO3166Alpha_3="BFA",ISO3166_2="BF"});
                _entries.Add(108,new ISO3166CountryCode(){CountryName="Burundi",ISO3166Alpha_2="BI",ISO3166Alpha_3="BDI",ISO3166_2="BI"});
                _entries.Add(116,new ISO3166CountryCode(){CountryName="Cambodia",ISO3166Alpha_2="KH",ISO3166Alpha_3="KHM",ISO3166_2="KH"});
                _entries.Add(120,new ISO3166CountryCode(){CountryName="Cameroon",ISO3166Alpha_2="CM",ISO3166Alpha_3="CMR",ISO3166_2="CM"});
                _entries.Add(124,new ISO3166CountryCode(){CountryName="Canada",ISO3166Alpha_2="CA",ISO3166Alpha_3="CAN",ISO3166_2="CA"});
                _entries.Add(132,new ISO3166CountryCode(){CountryName="Cape Verde",ISO3166Alpha_2="CV",ISO3166Alpha_3="CPV",ISO3166_2="CV"});
                // The two-letter and three-letter codes are stored independently and need not
                // share a prefix: here KY pairs with CYM. Taking the first two letters of CYM
                // would give CY, which belongs to Cyprus at key 196.
                _entries.Add(136,new ISO3166CountryCode(){CountryName="Cayman Islands",ISO3166Alpha_2="KY",ISO3166Alpha_3="CYM",ISO3166_2="KY"});
                _entries.Add(140,new ISO3166CountryCode(){CountryName="Central African Republic",ISO3166Alpha_2="CF",ISO3166Alpha_3="CAF",ISO3166_2="CF"});
                // Another row where the codes differ from each other: TD and TCD. Code that
                // converts between the two forms must read both fields from the record rather than
                // derive one from the other.
                _entries.Add(148,new ISO3166CountryCode(){CountryName="Chad",ISO3166Alpha_2="TD",ISO3166Alpha_3="TCD",ISO3166_2="TD"});
                _entries.Add(152,new ISO3166CountryCode(){CountryName="Chile",ISO3166Alpha_2="CL",ISO3166Alpha_3="CHL",ISO3166_2="CL"});
                _entries.Add(156,new ISO3166CountryCode(){CountryName="China",ISO3166Alpha_2="CN",ISO3166Alpha_3="CHN",ISO3166_2="CN"});
                _entries.Add(162,new ISO3166CountryCode(){CountryName="Christmas Island",ISO3166Alpha_2="CX",ISO3166Alpha_3="CXR",ISO3166_2="CX"});
                _entries.Add(166,new ISO3166CountryCode(){CountryName="Cocos (Keeling) Islands",ISO3166Alpha_2="CC",ISO3166Alpha_3="CCK",ISO3166_2="CC"});
                _entries.Add(170,new ISO3166CountryCode(){CountryName="Colombia",ISO3166Alpha_2="CO",ISO3166Alpha_3="COL",ISO3166_2="CO"});
                _entries.Add(174,new ISO3166CountryCode(){CountryName="Comoros",ISO3166Alpha_2="KM",ISO3166Alpha_3="COM",ISO3166_2="KM"});
                _entries.Add(178,new ISO3166CountryCode(){CountryName="Congo",ISO3166Alpha_2="CG",ISO3166Alpha_3="COG",ISO3166_2="CG"});
                _entries.Add(180,new ISO3166CountryCode(){CountryName="Congo, the Democratic Republic of the",ISO3166Alpha_2="CD",ISO3166Alpha_3="COD",ISO3166_2="CD"});
                _entries.Add(184,new ISO3166CountryCode(){CountryName="Cook Islands",ISO3166Alpha_2="CK",ISO3166Alpha_3="COK",ISO3166_2="CK"});
                _entries.Add(188,new ISO3166CountryCode(){CountryName="Costa Rica",ISO3166Alpha_2="CR",ISO3166Alpha_3="CRI",ISO3166_2="CR"});
                // This name contains an accented letter and an apostrophe. GetCountryCode compares
                // with string ==, an ordinal comparison, so a decomposed ô or a curly apostrophe
                // from the caller would not match, and the lookup would return 0 instead of 384.
                _entries.Add(384,new ISO3166CountryCode(){CountryName="Côte d'Ivoire",ISO3166Alpha_2="CI",ISO3166Alpha_3="CIV",ISO3166_2="CI"});
                _entries.Add(191,new ISO3166CountryCode(){CountryName="Croatia",ISO3166Alpha_2="HR",ISO3166Alpha_3="HRV",ISO3166_2="HR"});
                _entries.Add(192,new ISO3166CountryCode(){CountryName="Cuba",ISO3166Alpha_2="CU",ISO3166Alpha_3="CUB",ISO3166_2="CU"});
                _entries.Add(531,new ISO3166CountryCode(){CountryName="Curaçao",ISO3166Alpha_2="CW",ISO3166Alpha_3="CUW",ISO3166_2="CW"});
                _entries.Add(196,new ISO3166CountryCode(){CountryName="Cyprus",ISO3166Alpha_2="CY",ISO3166Alpha_3="CYP",ISO3166_2="CY"});
                _entries.Add(203,new ISO3166CountryCode(){CountryName="Czech Republic",ISO3166Alpha_2="CZ",ISO3166Alpha_3="CZE",ISO3166_2="CZ"});
                _entries.Add(208,new ISO3166CountryCode(){CountryName="Denmark",ISO3166Alpha_2="DK",ISO3166Alpha_3="DNK",ISO3166_2="DK"});
                _entries.Add(262,new ISO3166CountryCode(){CountryName="Djibouti",ISO3166Alpha_2="DJ",ISO3166Alpha_3="DJI",ISO3166_2="DJ"});
                _entries.Add(212,new ISO3166CountryCode(){CountryName="Dominica",ISO3166Alpha_2="DM",ISO3166Alpha_3="DMA",ISO3166_2="DM"});
                _entries.Add(214,new ISO3166CountryCode(){CountryName="Dominican Republic",ISO3166Alpha_2="DO",ISO3166Alpha_3="DOM",ISO3166_2="DO"});
                _entries.Add(218,new ISO3166CountryCode(){CountryName="Ecuador",ISO3166Alpha_2="EC",ISO3166Alpha_3="ECU",ISO3166_2="EC"});
                _entries.Add(818,new ISO3166CountryCode(){CountryName="Egypt",ISO3166Alpha_2="EG",ISO3166Alpha_3="EGY",ISO3166_2="EG"});
                _entries.Add(222,new ISO3166CountryCode(){CountryName="El Salvador",ISO3166Alpha_2="SV",ISO3166Alpha_3="SLV",ISO3166_2="SV"});
                _entries.Add(226,new ISO3166CountryCode(){CountryName="Equatorial Guinea",ISO3166Alpha_2="GQ",ISO3166Alpha_3="GNQ",ISO3166_2="GQ"});
                _entries.Add(232,new ISO3166CountryCode(){CountryName="Eritrea",ISO3166Alpha_2="ER",ISO3166Alpha_3="ERI",ISO3166_2="ER"});
                _entries.Add(233,new ISO3166CountryCode(){CountryName="Estonia",ISO3166Alpha_2="EE",ISO3166Alpha_3="EST",ISO3166_2="EE"});
                _entries.Add(231,new ISO3166CountryCode(){CountryName="Ethiopia",ISO3166Alpha_2="ET",ISO3166Alpha_3="ETH",ISO3166_2="ET"});
                _entries.Add(238,new ISO3166CountryCode(){CountryName="Falkland Islands (Malvinas)",ISO3166Alpha_2="FK",ISO3166Alpha_3="FLK",ISO3166_2="FK"});
                _entries.Add(234,new ISO3166CountryCode(){CountryName="Faroe Islands",ISO3166Alpha_2="FO",ISO3166Alpha_3="FRO",ISO3166_2="FO"});
                _entries.Add(242,new ISO3166CountryCode(){CountryName="Fiji",ISO3166Alpha_2="FJ",ISO3166Alpha_3="FJI",ISO3166_2="FJ"});
                _entries.Add(246,new ISO3166CountryCode(){CountryName="Finland",ISO3166Alpha_2="FI",ISO3166Alpha_3="FIN",ISO3166_2="FI"});
                _entries.Add(250,new ISO3166CountryCode(){CountryName="France",ISO3166Alpha_2="FR",ISO3166Alpha_3="FRA",ISO3166_2="FR"});
                _entries.Add(254,new ISO3166CountryCode(){CountryName="French Guiana",ISO3166Alpha_2="GF",ISO3166Alpha_3="GUF",ISO3166_2="GF"});
                _entries.Add(258,new ISO3166CountryCode(){CountryName="French Polynesia",ISO3166Alpha_2="PF",ISO3166Alpha_3="PYF",ISO3166_2="PF"});
                _entries.Add(260,new ISO3166CountryCode(){CountryName="French Southern Territories",ISO3166Alpha_2="TF",ISO3166Alpha_3="ATF",ISO3166_2="TF"});
                _entries.Add(266,new ISO3166CountryCode(){CountryName="Gabon",ISO3166Alpha_2="GA",ISO3166Alpha_3="GAB",ISO3166_2="GA"});
                _entries.Add(270,new ISO3166CountryCode(){CountryName="Gambia",ISO3166Alpha_2="GM",ISO3166Alpha_3="GMB",ISO3166_2="GM"});
                _entries.Add(268,new ISO3166CountryCode(){CountryName="Georgia",ISO3166Alpha_2="GE",ISO3166Alpha_3="GEO",ISO3166_2="GE"});
                // The codes DE and DEU do not come from the English CountryName stored here, so
                // the letter codes cannot be guessed from the name; read them from the record.
                _entries.Add(276,new ISO3166CountryCode(){CountryName="Germany",ISO3166Alpha_2="DE",ISO3166Alpha_3="DEU",ISO3166_2="DE"});
                _entries.Add(288,new ISO3166CountryCode(){CountryName="Ghana",ISO3166Alpha_2="GH",ISO3166Alpha_3="GHA",ISO3166_2="GH"});
                _entries.Add(292,new ISO3166CountryCode(){CountryName="Gibraltar",ISO3166Alpha_2="GI",ISO3166Alpha_3="GIB",ISO3166_2="GI"});
                _entries.Add(300,new ISO3166CountryCode(){CountryName="Greece",ISO3166Alpha_2="GR",ISO3166Alpha_3="GRC",ISO3166_2="GR"});
                _entries.Add(304,new ISO3166CountryCode(){CountryName="Greenland",ISO3166Alpha_2="GL",ISO3166Alpha_3="GRL",ISO3166_2="GL"});
                _entries.Add(308,new ISO3166CountryCode(){CountryName="Grenada",ISO3166Alpha_2="GD",ISO3166Alpha_3="GRD",ISO3166_2="GD"});
                _entries.Add(312,new ISO3166CountryCode(){CountryName="Guadeloupe",ISO3166Alpha_2="GP",ISO3166Alpha_3="GLP",ISO3166_2="GP"});
                _entries.Add(316,new ISO3166CountryCode(){CountryName="Guam",ISO3166Alpha_2="GU",ISO3166Alpha_3="GUM",ISO3166_2="GU"});
                _entries.Add(320,new ISO3166CountryCode(){CountryName="Guatemala",ISO3166Alpha_2="GT",ISO3166Alpha_3="GTM",ISO3166_2="GT"});
                _entries.Add(831,new ISO3166CountryCode(){CountryName="Guernsey",ISO3166Alpha_2="GG",ISO3166Alpha_3="GGY",ISO3166_2="GG"});
                _entries.Add(324,new ISO3166CountryCode(){CountryName="Guinea",ISO3166Alpha_2="GN",ISO3166Alpha_3="GIN",ISO3166_2="GN"});
                _entries.Add(624,new ISO3166CountryCode(){CountryName="Guinea-Bissau",ISO3166Alpha_2="GW",ISO3166Alpha_3="GNB",ISO3166_2="GW"});
                _entries.Add(328,new ISO3166CountryCode(){CountryName="Guyana",ISO3166Alpha_2="GY",ISO3166Alpha_3="GUY",ISO3166_2="GY"});
                _entries.Add(332,new ISO3166CountryCode(){CountryName="Haiti",ISO3166Alpha_2="HT",ISO3166Alpha_3="HTI",ISO3166_2="HT"});
                _entries.Add(334,new ISO3166CountryCode(){CountryName="Heard Island and McDonald Islands",ISO3166Alpha_2="HM",ISO3166Alpha_3="HMD",ISO3166_2="HM"});
                _entries.Add(336,new ISO3166CountryCode(){CountryName="Holy See (Vatican City State)",ISO3166Alpha_2="VA",ISO3166Alpha_3="VAT",ISO3166_2="VA"});
                _entries.Add(340,new ISO3166CountryCode(){CountryName="Honduras",ISO3166Alpha_2="HN",ISO3166Alpha_3="HND",ISO3166_2="HN"});
                _entries.Add(344,new ISO3166CountryCode(){CountryName="Hong Kong",ISO3166Alpha_2="HK",ISO3166Alpha_3="HKG",ISO3166_2="HK"});
                _entries.Add(348,new ISO3166CountryCode(){CountryName="Hungary",ISO3166Alpha_2="HU",ISO3166Alpha_3="HUN",ISO3166_2="HU"});
                _entries.Add(352,new ISO3166CountryCode(){CountryName="Iceland",ISO3166Alpha_2="IS",ISO3166Alpha_3="ISL",ISO3166_2="IS"});
                _entries.Add(356,new ISO3166CountryCode(){CountryName="India",ISO3166Alpha_2="IN",ISO3166Alpha_3="IND",ISO3166_2="IN"});
                _entries.Add(360,new ISO3166CountryCode(){CountryName="Indonesia",ISO3166Alpha_2="ID",ISO3166Alpha_3="IDN",ISO3166_2="ID"});
                _entries.Add(364,new ISO3166CountryCode(){CountryName="Iran, Islamic Republic of",ISO3166Alpha_2="IR",ISO3166Alpha_3="IRN",ISO3166_2="IR"});
                _entries.Add(368,new ISO3166CountryCode(){CountryName="Iraq",ISO3166Alpha_2="IQ",ISO3166Alpha_3="IRQ",ISO3166_2="IQ"});
                _entries.Add(372,new ISO3166CountryCode(){CountryName="Ireland",ISO3166Alpha_2="IE",ISO3166Alpha_3="IRL",ISO3166_2="IE"});
                _entries.Add(833,new ISO3166CountryCode(){CountryName="Isle of Man",ISO3166Alpha_2="IM",ISO3166Alpha_3="IMN",ISO3166_2="IM"});
                _entries.Add(376,new ISO3166CountryCode(){CountryName="Israel",ISO3166Alpha_2="IL",ISO3166Alpha_3="ISR",ISO3166_2="IL"});
                _entries.Add(380,new ISO3166CountryCode(){CountryName="Italy",ISO3166Alpha_2="IT",ISO3166Alpha_3="ITA",ISO3166_2="IT"});
                _entries.Add(388,new ISO3166CountryCode(){CountryName="Jamaica",ISO3166Alpha_2="JM",ISO3166Alpha_3="JAM",ISO3166_2="JM"});
                _entries.Add(392,new ISO3166CountryCode(){CountryName="Japan",ISO3166Alpha_2="JP",ISO3166Alpha_3="JPN",ISO3166_2="JP"});
                _entries.Add(832,new ISO3166CountryCode(){CountryName="Jersey",ISO3166Alpha_2="JE",ISO3166Alpha_3="JEY",ISO3166_2="JE"});
                _entries.Add(400,new ISO3166CountryCode(){CountryName="Jordan",ISO3166Alpha_2="JO",ISO3166Alpha_3="JOR",ISO3166_2="JO"});
                _entries.Add(398,new ISO3166CountryCode(){CountryName="Kazakhstan",ISO3166Alpha_2="KZ",ISO3166Alpha_3="KAZ",ISO3166_2="KZ"});
                _entries.Add(404,new ISO3166CountryCode(){CountryName="Kenya",ISO3166Alpha_2="KE",ISO3166Alpha_3="KEN",ISO3166_2="KE"});
                _entries.Add(296,new ISO3166CountryCode(){CountryName="Kiribati",ISO3166Alpha_2="KI",ISO3166Alpha_3="KIR",ISO3166_2="KI"});
                // The two Korea rows differ only after the comma, so an exact-name search must
                // include the full qualifier: "Korea, Republic of" gives 410 and "Korea,
                // Democratic People's Republic of" gives 408. Note that the alpha-3 code here is
                // PRK, not a K-prefixed code.
                _entries.Add(408,new ISO3166CountryCode(){CountryName="Korea, Democratic People's Republic of",ISO3166Alpha_2="KP",ISO3166Alpha_3="PRK",ISO3166_2="KP"});
                _entries.Add(410,new ISO3166CountryCode(){CountryName="Korea, Republic of",ISO3166Alpha_2="KR",ISO3166Alpha_3="KOR",ISO3166_2="KR"});
                _entries.Add(414,new ISO3166CountryCode(){CountryName="Kuwait",ISO3166Alpha_2="KW",ISO3166Alpha_3="KWT",ISO3166_2="KW"});
                _entries.Add(417,new ISO3166CountryCode(){CountryName="Kyrgyzstan",ISO3166Alpha_2="KG",ISO3166Alpha_3="KGZ",ISO3166_2="KG"});
                _entries.Add(418,new ISO3166CountryCode(){CountryName="Lao People's Democratic Republic",ISO3166Alpha_2="LA",ISO3166Alpha_3="LAO",ISO3166_2="LA"});
                _entries.Add(428,new ISO3166CountryCode(){CountryName="Latvia",ISO3166Alpha_2="LV",ISO3166Alpha_3="LVA",ISO3166_2="LV"});
                _entries.Add(422,new ISO3166CountryCode(){CountryName="Lebanon",ISO3166Alpha_2="LB",ISO3166Alpha_3="LBN",ISO3166_2="LB"});
                _entries.Add(426,new ISO3166CountryCode(){CountryName="Lesotho",ISO3166Alpha_2="LS",ISO3166Alpha_3="LSO",ISO3166_2="LS"});
                _entries.Add(430,new ISO3166CountryCode(){CountryName="Liberia",ISO3166Alpha_2="LR",ISO3166Alpha_3="LBR",ISO3166_2="LR"});
                // Names are stored exactly as written in these rows, including long official forms
                // like this one. GetCountryCode applies no aliases, so any other spelling of this
                // country returns 0.
                _entries.Add(434,new ISO3166CountryCode(){CountryName="Libyan Arab Jamahiriya",ISO3166Alpha_2="LY",ISO3166Alpha_3="LBY",ISO3166_2="LY"});
                _entries.Add(438,new ISO3166CountryCode(){CountryName="Liechtenstein",ISO3166Alpha_2="LI",ISO3166Alpha_3="LIE",ISO3166_2="LI"});
                _entries.Add(440,new ISO3166CountryCode(){CountryName="Lithuania",ISO3166Alpha_2="LT",ISO3166Alpha_3="LTU",ISO3166_2="LT"});
                _entries.Add(442,new ISO3166CountryCode(){CountryName="Luxembourg",ISO3166Alpha_2="LU",ISO3166Alpha_3="LUX",ISO3166_2="LU"});
                _entries.Add(446,new ISO3166CountryCode(){CountryName="Macao",ISO3166Alpha_2="MO",ISO3166Alpha_3="MAC",ISO3166_2="MO"});
                // Keys do not follow the alphabetical row order: this entry sits among the M names
                // but uses key 807, well above its neighbours 446 and 450.
                _entries.Add(807,new ISO3166CountryCode(){CountryName="Macedonia, the former Yugoslav Republic of",ISO3166Alpha_2="MK",ISO3166Alpha_3="MKD",ISO3166_2="MK"});
                _entries.Add(450,new ISO3166CountryCode(){CountryName="Madagascar",ISO3166Alpha_2="MG",ISO3166Alpha_3="MDG",ISO3166_2="MG"});
                _entries.Add(454,new ISO3166CountryCode(){CountryName="Malawi",ISO3166Alpha_2="MW",ISO3166Alpha_3="MWI",ISO3166_2="MW"});
                _entries.Add(458,new ISO3166CountryCode(){CountryName="Malaysia",ISO3166Alpha_2="MY",ISO3166Alpha_3="MYS",ISO3166_2="MY"});
                _entries.Add(462,new ISO3166CountryCode(){CountryName="Maldives",ISO3166Alpha_2="MV",ISO3166Alpha_3="MDV",ISO3166_2="MV"});
                _entries.Add(466,new ISO3166CountryCode(){CountryName="Mali",ISO3166Alpha_2="ML",ISO3166Alpha_3="MLI",ISO3166_2="ML"});
                _entries.Add(470,new ISO3166CountryCode(){CountryName="Malta",ISO3166Alpha_2="MT",ISO3166Alpha_3="MLT",ISO3166_2="MT"});
                _entries.Add(584,new ISO3166CountryCode(){CountryName="Marshall Islands",ISO3166Alpha_2="MH",ISO3166Alpha_3="MHL",ISO3166_2="MH"});
                _entries.Add(474,new ISO3166CountryCode(){CountryName="Martinique",ISO3166Alpha_2="MQ",ISO3166Alpha_3="MTQ",ISO3166_2="MQ"});
                _entries.Add(478,new ISO3166CountryCode(){CountryName="Mauritania",ISO3166Alpha_2="MR",ISO3166Alpha_3="MRT",ISO3166_2="MR"});
                _entries.Add(480,new ISO3166CountryCode(){CountryName="Mauritius",ISO3166Alpha_2="MU",ISO3166Alpha_3="MUS",ISO3166_2="MU"});
                // Mayotte uses key 175 and two-letter code YT, neither of which follows the M rows
                // around it. Alphabetical position tells nothing about either code.
                _entries.Add(175,new ISO3166CountryCode(){CountryName="Mayotte",ISO3166Alpha_2="YT",ISO3166Alpha_3="MYT",ISO3166_2="YT"});
                _entries.Add(484,new ISO3166CountryCode(){CountryName="Mexico",ISO3166Alpha_2="MX",ISO3166Alpha_3="MEX",ISO3166_2="MX"});
                _entries.Add(583,new ISO3166CountryCode(){CountryName="Micronesia, Federated States of",ISO3166Alpha_2="FM",ISO3166Alpha_3="FSM",ISO3166_2="FM"});
                _entries.Add(498,new ISO3166CountryCode(){CountryName="Moldova, Republic of",ISO3166Alpha_2="MD",ISO3166Alpha_3="MDA",ISO3166_2="MD"});
                _entries.Add(492,new ISO3166CountryCode(){CountryName="Monaco",ISO3166Alpha_2="MC",ISO3166Alpha_3="MCO",ISO3166_2="MC"});
                _entries.Add(496,new ISO3166CountryCode(){CountryName="Mongolia",ISO3166Alpha_2="MN",ISO3166Alpha_3="MNG",ISO3166_2="MN"});
                _entries.Add(499,new ISO3166CountryCode(){CountryName="Montenegro",ISO3166Alpha_2="ME",ISO3166Alpha_3="MNE",ISO3166_2="ME"});
                _entries.Add(500,new ISO3166CountryCode(){CountryName="Montserrat",ISO3166Alpha_2="MS",ISO3166Alpha_3="MSR",ISO3166_2="MS"});
                _entries.Add(504,new ISO3166CountryCode(){CountryName="Morocco",ISO3166Alpha_2="MA",ISO3166Alpha_3="MAR",ISO3166_2="MA"});
                _entries.Add(508,new ISO3166CountryCode(){CountryName="Mozambique",ISO3166Alpha_2="MZ",ISO3166Alpha_3="MOZ",ISO3166_2="MZ"});
                _entries.Add(104,new ISO3166CountryCode(){CountryName="Myanmar",ISO3166Alpha_2="MM",ISO3166Alpha_3="MMR",ISO3166_2="MM"});
                _entries.Add(516,new ISO3166CountryCode(){CountryName="Namibia",ISO3166Alpha_2="NA",ISO3166Alpha_3="NAM",ISO3166_2="NA"});
                _entries.Add(520,new ISO3166CountryCode(){CountryName="Nauru",ISO3166Alpha_2="NR",ISO3166Alpha_3="NRU",ISO3166_2="NR"});
                _entries.Add(524,new ISO3166CountryCode(){CountryName="Nepal",ISO3166Alpha_2="NP",ISO3166Alpha_3="NPL",ISO3166_2="NP"});
                _entries.Add(528,new ISO3166CountryCode(){CountryName="Netherlands",ISO3166Alpha_2="NL",ISO3166Alpha_3="NLD",ISO3166_2="NL"});
                _entries.Add(540,new ISO3166CountryCode(){CountryName="New Caledonia",ISO3166Alpha_2="NC",ISO3166Alpha_3="NCL",ISO3166_2="NC"});
                _entries.Add(554,new ISO3166CountryCode(){CountryName="New Zealand",ISO3166Alpha_2="NZ",ISO3166Alpha_3="NZL",ISO3166_2="NZ"});
                _entries.Add(558,new ISO3166CountryCode(){CountryName="Nicaragua",ISO3166Alpha_2="NI",ISO3166Alpha_3="NIC",ISO3166_2="NI"});
                _entries.Add(562,new ISO3166CountryCode(){CountryName="Niger",ISO3166Alpha_2="NE",ISO3166Alpha_3="NER",ISO3166_2="NE"});
                _entries.Add(566,new ISO3166CountryCode(){CountryName="Nigeria",ISO3166Alpha_2="NG",ISO3166Alpha_3="NGA",ISO3166_2="NG"});
                _entries.Add(570,new ISO3166CountryCode(){CountryName="Niue",ISO3166Alpha_2="NU",ISO3166Alpha_3="NIU",ISO3166_2="NU"});
                _entries.Add(574,new ISO3166CountryCode(){CountryName="Norfolk Island",ISO3166Alpha_2="NF",ISO3166Alpha_3="NFK",ISO3166_2="NF"});
                _entries.Add(580,new ISO3166CountryCode(){CountryName="Northern Mariana Islands",ISO3166Alpha_2="MP",ISO3166Alpha_3="MNP",ISO3166_2="MP"});
                _entries.Add(578,new ISO3166CountryCode(){CountryName="Norway",ISO3166Alpha_2="NO",ISO3166Alpha_3="NOR",ISO3166_2="NO"});
                _entries.Add(512,new ISO3166CountryCode(){CountryName="Oman",ISO3166Alpha_2="OM",ISO3166Alpha_3="OMN",ISO3166_2="OM"});
                _entries.Add(586,new ISO3166CountryCode(){CountryName="Pakistan",ISO3166Alpha_2="PK",ISO3166Alpha_3="PAK",ISO3166_2="PK"});
                _entries.Add(585,new ISO3166CountryCode(){CountryName="Palau",ISO3166Alpha_2="PW",ISO3166Alpha_3="PLW",ISO3166_2="PW"});
                // Name stored in inverted form with a trailing qualifier. The key 275 is the only
                // value GetCountry accepts for this row.
                _entries.Add(275,new ISO3166CountryCode(){CountryName="Palestinian Territory, Occupied",ISO3166Alpha_2="PS",ISO3166Alpha_3="PSE",ISO3166_2="PS"});
                _entries.Add(591,new ISO3166CountryCode(){CountryName="Panama",ISO3166Alpha_2="PA",ISO3166Alpha_3="PAN",ISO3166_2="PA"});
                _entries.Add(598,new ISO3166CountryCode(){CountryName="Papua New Guinea",ISO3166Alpha_2="PG",ISO3166Alpha_3="PNG",ISO3166_2="PG"});
                _entries.Add(600,new ISO3166CountryCode(){CountryName="Paraguay",ISO3166Alpha_2="PY",ISO3166Alpha_3="PRY",ISO3166_2="PY"});
                _entries.Add(604,new ISO3166CountryCode(){CountryName="Peru",ISO3166Alpha_2="PE",ISO3166Alpha_3="PER",ISO3166_2="PE"});
                _entries.Add(608,new ISO3166CountryCode(){CountryName="Philippines",ISO3166Alpha_2="PH",ISO3166Alpha_3="PHL",ISO3166_2="PH"});
                _entries.Add(612,new ISO3166CountryCode(){CountryName="Pitcairn",ISO3166Alpha_2="PN",ISO3166Alpha_3="PCN",ISO3166_2="PN"});
                _entries.Add(616,new ISO3166CountryCode(){CountryName="Poland",ISO3166Alpha_2="PL",ISO3166Alpha_3="POL",ISO3166_2="PL"});
                _entries.Add(620,new ISO3166CountryCode(){CountryName="Portugal",ISO3166Alpha_2="PT",ISO3166Alpha_3="PRT",ISO3166_2="PT"});
                _entries.Add(630,new ISO3166CountryCode(){CountryName="Puerto Rico",ISO3166Alpha_2="PR",ISO3166Alpha_3="PRI",ISO3166_2="PR"});
                _entries.Add(634,new ISO3166CountryCode(){CountryName="Qatar",ISO3166Alpha_2="QA",ISO3166Alpha_3="QAT",ISO3166_2="QA"});
                // Non-ASCII name. Because matching is ordinal, a name built with a combining
                // accent instead of the precomposed é does not equal this string.
                _entries.Add(638,new ISO3166CountryCode(){CountryName="Réunion",ISO3166Alpha_2="RE",ISO3166Alpha_3="REU",ISO3166_2="RE"});
                _entries.Add(642,new ISO3166CountryCode(){CountryName="Romania",ISO3166Alpha_2="RO",ISO3166Alpha_3="ROU",ISO3166_2="RO"});
                _entries.Add(643,new ISO3166CountryCode(){CountryName="Russian Federation",ISO3166Alpha_2="RU",ISO3166Alpha_3="RUS",ISO3166_2="RU"});
                _entries.Add(646,new ISO3166CountryCode(){CountryName="Rwanda",ISO3166Alpha_2="RW",ISO3166Alpha_3="RWA",ISO3166_2="RW"});
                // The alpha-2 code BL does not start with the name's first letter. The table is
                // indexed only by number, so finding a row by a letter code requires scanning the
                // values.
                _entries.Add(652,new ISO3166CountryCode(){CountryName="Saint Barthélemy",ISO3166Alpha_2="BL",ISO3166Alpha_3="BLM",ISO3166_2="BL"});
                _entries.Add(654,new ISO3166CountryCode(){CountryName="Saint Helena, Ascension and Tristan da Cunha",ISO3166Alpha_2="SH",ISO3166Alpha_3="SHN",ISO3166_2="SH"});
                _entries.Add(659,new ISO3166CountryCode(){CountryName="Saint Kitts and Nevis",ISO3166Alpha_2="KN",ISO3166Alpha_3="KNA",ISO3166_2="KN"});
                _entries.Add(662,new ISO3166CountryCode(){CountryName="Saint Lucia",ISO3166Alpha_2="LC",ISO3166Alpha_3="LCA",ISO3166_2="LC"});
                _entries.Add(663,new ISO3166CountryCode(){CountryName="Saint Martin (French part)",ISO3166Alpha_2="MF",ISO3166Alpha_3="MAF",ISO3166_2="MF"});
                _entries.Add(666,new ISO3166CountryCode(){CountryName="Saint Pierre and Miquelon",ISO3166Alpha_2="PM",ISO3166Alpha_3="SPM",ISO3166_2="PM"});
                _entries.Add(670,new ISO3166CountryCode(){CountryName="Saint Vincent and the Grenadines",ISO3166Alpha_2="VC",ISO3166Alpha_3="VCT",ISO3166_2="VC"});
                _entries.Add(882,new ISO3166CountryCode(){CountryName="Samoa",ISO3166Alpha_2="WS",ISO3166Alpha_3="WSM",ISO3166_2="WS"});
                _entries.Add(674,new ISO3166CountryCode(){CountryName="San Marino",ISO3166Alpha_2="SM",ISO3166Alpha_3="SMR",ISO3166_2="SM"});
                _entries.Add(678,new ISO3166CountryCode(){CountryName="Sao Tome and Principe",ISO3166Alpha_2="ST",ISO3166Alpha_3="STP",ISO3166_2="ST"});
                _entries.Add(682,new ISO3166CountryCode(){CountryName="Saudi Arabia",ISO3166Alpha_2="SA",ISO3166Alpha_3="SAU",ISO3166_2="SA"});
                _entries.Add(686,new ISO3166CountryCode(){CountryName="Senegal",ISO3166Alpha_2="SN",ISO3166Alpha_3="SEN",ISO3166_2="SN"});
                _entries.Add(688,new ISO3166CountryCode(){CountryName="Serbia",ISO3166Alpha_2="RS",ISO3166Alpha_3="SRB",ISO3166_2="RS"});
                _entries.Add(690,new ISO3166CountryCode(){CountryName="Seychelles",ISO3166Alpha_2="SC",ISO3166Alpha_3="SYC",ISO3166_2="SC"});
                _entries.Add(694,new ISO3166CountryCode(){CountryName="Sierra Leone",ISO3166Alpha_2="SL",ISO3166Alpha_3="SLE",ISO3166_2="SL"});
                _entries.Add(702,new ISO3166CountryCode(){CountryName="Singapore",ISO3166Alpha_2="SG",ISO3166Alpha_3="SGP",ISO3166_2="SG"});
                _entries.Add(534,new ISO3166CountryCode(){CountryName="Sint Maarten (Dutch part)",ISO3166Alpha_2="SX",ISO3166Alpha_3="SXM",ISO3166_2="SX"});
                _entries.Add(703,new ISO3166CountryCode(){CountryName="Slovakia",ISO3166Alpha_2="SK",ISO3166Alpha_3="SVK",ISO3166_2="SK"});
                _entries.Add(705,new ISO3166CountryCode(){CountryName="Slovenia",ISO3166Alpha_2="SI",ISO3166Alpha_3="SVN",ISO3166_2="SI"});
                // 090 is the decimal key 90. The zero padding only keeps the three-digit form of
                // the codes; it does not change the value.
                _entries.Add(090,new ISO3166CountryCode(){CountryName="Solomon Islands",ISO3166Alpha_2="SB",ISO3166Alpha_3="SLB",ISO3166_2="SB"});
                _entries.Add(706,new ISO3166CountryCode(){CountryName="Somalia",ISO3166Alpha_2="SO",ISO3166Alpha_3="SOM",ISO3166_2="SO"});
                _entries.Add(710,new ISO3166CountryCode(){CountryName="South Africa",ISO3166Alpha_2="ZA",ISO3166Alpha_3="ZAF",ISO3166_2="ZA"});
                _entries.Add(239,new ISO3166CountryCode(){CountryName="South Georgia and the South Sandwich Islands",ISO3166Alpha_2="GS",ISO3166Alpha_3="SGS",ISO3166_2="GS"});
                _entries.Add(728,new ISO3166CountryCode(){CountryName="South Sudan",ISO3166Alpha_2="SS",ISO3166Alpha_3="SSD",ISO3166_2="SS"});
                // ES and ESP are the codes for Spain. Both come from a name other than the English
                // one stored here, so neither is a prefix of CountryName.
                _entries.Add(724,new ISO3166CountryCode(){CountryName="Spain",ISO3166Alpha_2="ES",ISO3166Alpha_3="ESP",ISO3166_2="ES"});
                _entries.Add(144,new ISO3166CountryCode(){CountryName="Sri Lanka",ISO3166Alpha_2="LK",ISO3166Alpha_3="LKA",ISO3166_2="LK"});
                _entries.Add(729,new ISO3166CountryCode(){CountryName="Sudan",ISO3166Alpha_2="SD",ISO3166Alpha_3="SDN",ISO3166_2="SD"});
                _entries.Add(740,new ISO3166CountryCode(){CountryName="Suriname",ISO3166Alpha_2="SR",ISO3166Alpha_3="SUR",ISO3166_2="SR"});
                _entries.Add(744,new ISO3166CountryCode(){CountryName="Svalbard and Jan Mayen",ISO3166Alpha_2="SJ",ISO3166Alpha_3="SJM",ISO3166_2="SJ"});
                _entries.Add(748,new ISO3166CountryCode(){CountryName="Swaziland",ISO3166Alpha_2="SZ",ISO3166Alpha_3="SWZ",ISO3166_2="SZ"});
                _entries.Add(752,new ISO3166CountryCode(){CountryName="Sweden",ISO3166Alpha_2="SE",ISO3166Alpha_3="SWE",ISO3166_2="SE"});
                // Switzerland is CH and CHE, not a code built from its English name. Letter-code
                // lookups must use these stored fields.
                _entries.Add(756,new ISO3166CountryCode(){CountryName="Switzerland",ISO3166Alpha_2="CH",ISO3166Alpha_3="CHE",ISO3166_2="CH"});
                _entries.Add(760,new ISO3166CountryCode(){CountryName="Syrian Arab Republic",ISO3166Alpha_2="SY",ISO3166Alpha_3="SYR",ISO3166_2="SY"});
                // Another inverted name with a qualifier. A search for the short form "Taiwan"
                // returns 0; the key 158 is reachable by name only through this exact string.
                _entries.Add(158,new ISO3166CountryCode(){CountryName="Taiwan, Province of China",ISO3166Alpha_2="TW",ISO3166Alpha_3="TWN",ISO3166_2="TW"});
                _entries.Add(762,new ISO3166CountryCode(){CountryName="Tajikistan",ISO3166Alpha_2="TJ",ISO3166Alpha_3="TJK",ISO3166_2="TJ"});
                _entries.Add(834,new ISO3166CountryCode(){CountryName="Tanzania, United Republic of",ISO3166Alpha_2="TZ",ISO3166Alpha_3="TZA",ISO3166_2="TZ"});
                _entries.Add(764,new ISO3166CountryCode(){CountryName="Thailand",ISO3166Alpha_2="TH",ISO3166Alpha_3="THA",ISO3166_2="TH"});
                _entries.Add(626,new ISO3166CountryCode(){CountryName="Timor-Leste",ISO3166Alpha_2="TL",ISO3166Alpha_3="TLS",ISO3166_2="TL"});
                _entries.Add(768,new ISO3166CountryCode(){CountryName="Togo",ISO3166Alpha_2="TG",ISO3166Alpha_3="TGO",ISO3166_2="TG"});
                _entries.Add(772,new ISO3166CountryCode(){CountryName="Tokelau",ISO3166Alpha_2="TK",ISO3166Alpha_3="TKL",ISO3166_2="TK"});
                _entries.Add(776,new ISO3166CountryCode(){CountryName="Tonga",ISO3166Alpha_2="TO",ISO3166Alpha_3="TON",ISO3166_2="TO"});
                _entries.Add(780,new ISO3166CountryCode(){CountryName="Trinidad and Tobago",ISO3166Alpha_2="TT",ISO3166Alpha_3="TTO",ISO3166_2="TT"});
                _entries.Add(788,new ISO3166CountryCode(){CountryName="Tunisia",ISO3166Alpha_2="TN",ISO3166Alpha_3="TUN",ISO3166_2="TN"});
                _entries.Add(792,new ISO3166CountryCode(){CountryName="Turkey",ISO3166Alpha_2="TR",ISO3166Alpha_3="TUR",ISO3166_2="TR"});
                _entries.Add(795,new ISO3166CountryCode(){CountryName="Turkmenistan",ISO3166Alpha_2="TM",ISO3166Alpha_3="TKM",ISO3166_2="TM"});
                _entries.Add(796,new ISO3166CountryCode(){CountryName="Turks and Caicos Islands",ISO3166Alpha_2="TC",ISO3166Alpha_3="TCA",ISO3166_2="TC"});
                _entries.Add(798,new ISO3166CountryCode(){CountryName="Tuvalu",ISO3166Alpha_2="TV",ISO3166Alpha_3="TUV",ISO3166_2="TV"});
                _entries.Add(800,new ISO3166CountryCode(){CountryName="Uganda",ISO3166Alpha_2="UG",ISO3166Alpha_3="UGA",ISO3166_2="UG"});
                _entries.Add(804,new ISO3166CountryCode(){CountryName="Ukraine",ISO3166Alpha_2="UA",ISO3166Alpha_3="UKR",ISO3166_2="UA"});
                _entries.Add(784,new ISO3166CountryCode(){CountryName="United Arab Emirates",ISO3166Alpha_2="AE",ISO3166Alpha_3="ARE",ISO3166_2="AE"});
                // The United Kingdom is stored as GB and GBR, not UK, so callers keyed on "UK"
                // will not find it through these fields. Its numeric key is 826.
                _entries.Add(826,new ISO3166CountryCode(){CountryName="United Kingdom",ISO3166Alpha_2="GB",ISO3166Alpha_3="GBR",ISO3166_2="GB"});
                // GetCountry(840) returns this record and GetCountryCode("United States") returns
                // 840. Names are matched case-sensitively, so "united states" returns 0.
                _entries.Add(840,new ISO3166CountryCode(){CountryName="United States",ISO3166Alpha_2="US",ISO3166Alpha_3="USA",ISO3166_2="US"});
                _entries.Add(581,new ISO3166CountryCode(){CountryName="United States Minor Outlying Islands",ISO3166Alpha_2="UM",ISO3166Alpha_3="UMI",ISO3166_2="UM"});
                _entries.Add(858,new ISO3166CountryCode(){CountryName="Uruguay",ISO3166Alpha_2="UY",ISO3166Alpha_3="URY",ISO3166_2="UY"});
                _entries.Add(860,new ISO3166CountryCode(){CountryName="Uzbekistan",ISO3166Alpha_2="UZ",ISO3166Alpha_3="UZB",ISO3166_2="UZ"});
                _entries.Add(548,new ISO3166CountryCode(){CountryName="Vanuatu",ISO3166Alpha_2="VU",ISO3166Alpha_3="VUT",ISO3166_2="VU"});
                _entries.Add(862,new ISO3166CountryCode(){CountryName="Venezuela, Bolivarian Republic of",ISO3166Alpha_2="VE",ISO3166Alpha_3="VEN",ISO3166_2="VE"});
                _entries.Add(704,new ISO3166CountryCode(){CountryName="Viet Nam",ISO3166Alpha_2="VN",ISO3166Alpha_3="VNM",ISO3166_2="VN"});
                // 092 is decimal 92. The British and U.S. Virgin Islands are separate keys, 92 and
                // 850, whose names begin identically and differ only after the comma.
                _entries.Add(092,new ISO3166CountryCode(){CountryName="Virgin Islands, British",ISO3166Alpha_2="VG",ISO3166Alpha_3="VGB",ISO3166_2="VG"});
                _entries.Add(850,new ISO3166CountryCode(){CountryName="Virgin Islands, U.S.",ISO3166Alpha_2="VI",ISO3166Alpha_3="VIR",ISO3166_2="VI"});
                _entries.Add(876,new ISO3166CountryCode(){CountryName="Wallis and Futuna",ISO3166Alpha_2="WF",ISO3166Alpha_3="WLF",ISO3166_2="WF"});
                _entries.Add(732,new ISO3166CountryCode(){CountryName="Western Sahara",ISO3166Alpha_2="EH",ISO3166Alpha_3="ESH",ISO3166_2="EH"});
                _entries.Add(887,new ISO3166CountryCode(){CountryName="Yemen",ISO3166Alpha_2="YE",ISO3166Alpha_3="YEM",ISO3166_2="YE"});
                _entries.Add(894,new ISO3166CountryCode(){CountryName="Zambia",ISO3166Alpha_2="ZM",ISO3166Alpha_3="ZMB",ISO3166_2="ZM"});
                // This is the last of 249 rows. All their keys lie between 4 and 894, far inside
                // the ushort range.
                _entries.Add(716,new ISO3166CountryCode(){CountryName="Zimbabwe",ISO3166Alpha_2="ZW",ISO3166Alpha_3="ZWE",ISO3166_2="ZW"});
                // Raised only after the final insert, so the unlocked check at the top of Init,
                // and the checks in the public methods, treat the table as ready only once it is
                // complete.
                _initialized = true;
            }
        }

        /// <summary>
        /// Inserts a row only when its code is not yet present, so a repeated code keeps the first
        /// record instead of throwing as Dictionary.Add does. The rows in Init call _entries.Add
        /// directly, so this skip-on-repeat rule does not apply to them.
        /// </summary>
        private static void Add(ushort countryCode, ISO3166CountryCode country)
        {
            if (!_entries.ContainsKey(countryCode)) _entries.Add(countryCode, country);
        }

        /// <summary>
        /// Returns the record for a numeric code, or null when no row uses it. For example, 276
        /// yields Germany and 0 yields null. The returned object is the one stored in the table,
        /// not a copy: it is a reference type with settable members, so a caller that changes it
        /// changes what every later lookup sees.
        /// </summary>
        public static ISO3166CountryCode GetCountry(ushort countryCode)
        {
            // Holding the lock across both Init and the lookup means a call made during the first
            // load waits until every row is in place.
            lock (_syncLock)
            {
                // Re-entering _syncLock inside Init is allowed because this thread already holds
                // it.
                if (!_initialized) Init();

                // ContainsKey is checked first so that an unknown code returns null instead of the
                // KeyNotFoundException the indexer throws.
                if (_entries.ContainsKey(countryCode))
                {
                    return _entries[countryCode];
                }

                // Reached for any code without a row. That includes 0, the gaps between assigned
                // keys and any value above 894, the highest key in the table.
                return null;
            }
        }

        /// <summary>
        /// Finds the numeric code for a country by its stored display name. The search is a linear
        /// scan over every entry using an exact, case-sensitive ordinal comparison, with no
        /// trimming or alternate spellings tried. It returns 0 when nothing matches, which cannot
        /// be confused with a real row because no row uses 0 as its key.
        /// </summary>
        public static ushort GetCountryCode(string name)
        {
            // Unlike GetCountry, this method takes no lock of its own; the lock is taken only
            // inside Init, and only while the flag is still false.
            if (!_initialized) Init();

            // Where is lazy: the filter runs only as FirstOrDefault pulls from it, and stops at
            // the first match. A null name equals no stored name, since every row here sets one,
            // so null also ends with 0.
            var countryCodes = _entries.Where(entry => entry.Value.CountryName == name).Select(entry => entry.Key);
            // FirstOrDefault on an empty sequence of ushort gives default(ushort), which is 0. For
            // example, "Germany" gives 276 and "Deutschland" gives 0.
            return countryCodes.FirstOrDefault();
        }
    }
}
