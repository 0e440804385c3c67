/*
 * Sets a thread's culture and UI culture to the invariant culture and names the thread, so number
 * and date formatting do not follow user settings. The test methods check that a culture uses "."
 * as decimal separator and "," as group separator. The combined check applies this to the calling
 * thread's current culture, current UI culture and the invariant culture.
 */
using System.Globalization;
using System.Threading;

namespace RENNOTIX.Tools.G2Utility
{
    public class Culture
    {
        public static readonly CultureInfo NeutralCulture = CultureInfo.InvariantCulture;


        public static void SetThreadCulture(string name)
        {
            SetThreadCulture(Thread.CurrentThread, name);
        }


        public static void SetThreadCulture(Thread thread, string name)
        {
            // Never use CultureInfo.CurrentCulture it depends on the user defined culture
            thread.CurrentCulture = CultureInfo.InvariantCulture;
            thread.CurrentUICulture = CultureInfo.InvariantCulture;
            // The thread also gets the given name, so this is meant for the thread's setup.
            thread.Name = name;
        }


        public static bool TestCultureInfo(CultureInfo cultureInfo)
        {
            string decimalSeperator = cultureInfo.NumberFormat.NumberDecimalSeparator;
            string groupSeperator = cultureInfo.NumberFormat.NumberGroupSeparator;

            // For example, a culture with "," as decimal separator, such as German, fails here.
            if (decimalSeperator != "." || groupSeperator != ",")
            {
                return false;
            }

            return true;
        }


        public static bool TestAllCultureInfoAreCorrect()
        {
            // Stops at the first culture that fails.
            return TestCultureInfo(CultureInfo.CurrentCulture)
                   && TestCultureInfo(CultureInfo.CurrentUICulture)
                   && TestCultureInfo(CultureInfo.InvariantCulture);
        }
    }
}
