/*
 * Converts a numeric Windows locale identifier into a culture-style string such as "en-US" or
 * "de-CH", and its boolean result reports whether a mapping exists. One static method holds the
 * whole table as a switch. The caller's string is passed by reference and is overwritten on every
 * call, first with a placeholder and then with the matched code. No state is kept between calls.
 */
using System.Resources;

namespace DentalScannerWrapper
{
	/// <summary>
	/// Holds only the static lookup below, so callers use it without creating an instance.
	/// </summary>
	internal class TranslateLCId
	{
        /// <summary>
        /// Returns true only when LCID matches a case, and CountryAbbr then holds the result; on
        /// false it holds the placeholder. Example: 2067 sets "nl-BE" and returns true, while 0
        /// reaches default and returns false.
        /// </summary>
        public static bool TranslateLCIdToCountryAbbr(int LCID, ref string CountryAbbr)
        {
            // Assigned before the switch so the ref argument never keeps the caller's earlier
            // text, even when no case matches.
            CountryAbbr = "unknown";

            // Each case only assigns and breaks, so several identifiers can share one result
            // string.
            switch (LCID)
            {
				case 2052:
					{
						CountryAbbr = "zh-CN";
						break;
					}
				case 4100:
					{
						CountryAbbr = "zh-SG";
						break;
					}
				case 1028:
					{
						CountryAbbr = "zh-TW";
						break;
					}
				case 3076:
					{
						CountryAbbr = "zh-HK";
						break;
					}
				case 5124:
					{
						CountryAbbr = "zh-MO";
						break;
					}
				case 1029:
					{
						CountryAbbr = "cs-CS";
						break;
					}
				case 1043:
					{
						CountryAbbr = "nl-NL";
						break;
					}
				case 2067:
					{
						CountryAbbr = "nl-BE";
						break;
					}
				case 1033:
					{
						CountryAbbr = "en-US";
						break;
					}
				case 2057:
					{
						CountryAbbr = "en-GB";
						break;
					}
				case 3081:
					{
						CountryAbbr = "en-AU";
						break;
					}
				case 10249:
					{
						CountryAbbr = "en-BZ";
						break;
					}
				case 4105:
					{
						CountryAbbr = "en-CA";
						break;
					}
				case 9225:
					{
						CountryAbbr = "en-CB";
						break;
					}
				case 15369:
					{
						CountryAbbr = "en-HK";
						break;
					}
				case 16393:
					{
						CountryAbbr = "en-IN";
						break;
					}
				case 14345:
					{
						CountryAbbr = "en-ID";
						break;
					}
				case 6153:
					{
						CountryAbbr = "en-IE";
						break;
					}
				case 8201:
					{
						CountryAbbr = "en-JM";
						break;
					}
				case 17417:
					{
						CountryAbbr = "en-MY";
						break;
					}
				case 5129:
					{
						CountryAbbr = "en-NZ";
						break;
					}
				case 13321:
					{
						CountryAbbr = "en-PH";
						break;
					}
				case 18441:
					{
						CountryAbbr = "en-SG";
						break;
					}
				case 7177:
					{
						CountryAbbr = "en-ZA";
						break;
					}
				case 11273:
					{
						CountryAbbr = "en-TT";
						break;
					}
				// 12297 yields "en-US", the same string as 1033.
				case 12297:
					{
						CountryAbbr = "en-US";
						break;
					}
				// All fifteen identifiers in this group produce the same "fr-FR" string, so no
				// regional French code is ever returned.
				case 1036:
				case 2060:
				case 3084:
				case 11276:
				case 9228:
				case 7180:
				case 8204:
				case 6156:
				case 5132:
				case 4108:
				case 14348:
				case 13324:
				case 12300:
				case 15372:
				case 10252:
					{
						CountryAbbr = "fr-FR";
						break;
					}
				case 1031:
					{
						CountryAbbr = "de-DE";
						break;
					}
				case 3079:
					{
						CountryAbbr = "de-AT";
						break;
					}
				case 5127:
					{
						CountryAbbr = "de-LI";
						break;
					}
				case 4103:
					{
						CountryAbbr = "de-LU";
						break;
					}
				case 2055:
					{
						CountryAbbr = "de-CH";
						break;
					}
				case 1038:
					{
						CountryAbbr = "hu-HU";
						break;
					}
				case 1040:
					{
						CountryAbbr = "it-IT";
						break;
					}
				case 2064:
					{
						CountryAbbr = "it-CH";
						break;
					}
				case 1041:
					{
						CountryAbbr = "ja-JA";
						break;
					}
				case 1042:
					{
						CountryAbbr = "ko-KO";
						break;
					}
				// 1044 and 2068 both yield "nb-NO-NO".
				case 1044:
					{
						CountryAbbr = "nb-NO-NO";
						break;
					}
				case 2068:
					{
						CountryAbbr = "nb-NO-NO";
						break;
					}
				case 1045:
					{
						CountryAbbr = "pl-PL";
						break;
					}
				case 2070:
					{
						CountryAbbr = "pt-PT-PT";
						break;
					}
				case 1046:
					{
						CountryAbbr = "pt-PT-BR";
						break;
					}
				case 1049:
					{
						CountryAbbr = "ru-RU";
						break;
					}
				// These three identifiers share "es-ES", while the Spanish identifiers below each
				// get their own regional string.
				case 3082:
				case 1034:
				case 22538:
					{
						CountryAbbr = "es-ES";
						break;
					}
				case 11274:
					{
						CountryAbbr = "es-AR";
						break;
					}
				case 16394:
					{
						CountryAbbr = "es-BO";
						break;
					}
				case 13322:
					{
						CountryAbbr = "es-CL";
						break;
					}
				case 9226:
					{
						CountryAbbr = "es-CO";
						break;
					}
				case 5130:
					{
						CountryAbbr = "es-CR";
						break;
					}
				case 7178:
					{
						CountryAbbr = "es-DO";
						break;
					}
				case 12298:
					{
						CountryAbbr = "es-EC";
						break;
					}
				case 17418:
					{
						CountryAbbr = "es-SV";
						break;
					}
				case 4106:
					{
						CountryAbbr = "es-GT";
						break;
					}
				case 18442:
					{
						CountryAbbr = "es-HN";
						break;
					}
				case 2058:
					{
						CountryAbbr = "es-MX";
						break;
					}
				case 19466:
					{
						CountryAbbr = "es-NI";
						break;
					}
				case 6154:
					{
						CountryAbbr = "es-PA";
						break;
					}
				case 15370:
					{
						CountryAbbr = "es-PY";
						break;
					}
				case 10250:
					{
						CountryAbbr = "es-PE";
						break;
					}
				case 20490:
					{
						CountryAbbr = "es-PR";
						break;
					}
				case 21514:
					{
						CountryAbbr = "es-US";
						break;
					}
				case 14346:
					{
						CountryAbbr = "es-UY";
						break;
					}
				case 8202:
					{
						CountryAbbr = "es-VE";
						break;
					}
				case 1053:
					{
						CountryAbbr = "sv-SE";
						break;
					}
				case 2077:
					{
						CountryAbbr = "sv-FI";
						break;
					}
				// 58380 is handled apart from the earlier French group but gives the same "fr-FR"
				// result.
				case 58380:
					{
						CountryAbbr = "fr-FR";
						break;
					}
				// An unmatched value leaves the placeholder in CountryAbbr and returns false at
				// once, skipping the final check.
				default:
					{
						return false;
					}
            }
            // Reached only after a case matched. No case assigns the placeholder, so this is true
            // for every matched identifier.
            return CountryAbbr != "unknown";
        }
    }
}
