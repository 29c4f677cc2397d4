/*
 * Reads the user's numeric location value from the per-user registry and sorts it into one of five
 * region names using fixed lists of numbers.
 */
using Microsoft.Win32;
using System.Windows.Forms;

namespace Utility.RegionUtility
{
    public class RegionUtility
    {
        public static int getRegionNumber()
        {
            RegistryKey CurrentUser = Registry.CurrentUser;
            // If the key or the Nation value is missing, or its text is not an integer, the call
            // ends in an exception instead of returning a default.
            using (RegistryKey RegionSearch = CurrentUser.OpenSubKey(@"Control Panel\International\Geo"))
            {
                int regionNumber;
                string value = RegionSearch.GetValue("Nation").ToString();
                regionNumber = int.Parse(value);
                return regionNumber;
            }
        }

        public static string getRegionName()
        {
            string regionName;
            int regionNumber = getRegionNumber();
            // Branches are tested in order and the first match wins. For example, 122 yields
            // "Japan", and a number in no list yields "other".
            if (regionNumber == 134)
            {
                regionName = "Korea";
            }
            else if (regionNumber == 122)
            {
                regionName = "Japan";
            }
            else if (regionNumber == 45 || regionNumber == 104 || regionNumber == 151 || regionNumber == 237)
            {
                regionName = "China";
            }
            else if ((regionNumber == 14) || (regionNumber == 21) || (regionNumber == 29) || (regionNumber == 35) || (regionNumber == 61) || (regionNumber == 68) || (regionNumber == 70) || (regionNumber == 75) || (regionNumber == 77) || (regionNumber == 84) || (regionNumber == 93) || (regionNumber == 94) || (regionNumber == 98) || (regionNumber == 108) || (regionNumber == 109) || (regionNumber == 110) || (regionNumber == 118) || (regionNumber == 140) || (regionNumber == 141) || (regionNumber == 143) || (regionNumber == 147) || (regionNumber == 163) || (regionNumber == 176) || (regionNumber == 177) || (regionNumber == 191) || (regionNumber == 193) || (regionNumber == 200) || (regionNumber == 217) || (regionNumber == 221) || (regionNumber == 223) || (regionNumber == 242) || (regionNumber == 244))
            {
                regionName = "US/EU";
            }
            else
            {
                regionName = "other";
            }
            return regionName;
        }

    }
}
