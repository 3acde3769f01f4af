using System.Text.RegularExpressions;

namespace DentalScanner
{
    public static class DentalScannerHelper
    {
        /// <summary>
        /// A name forms the plug-in folder and the type name DentalScanner&lt;name&gt;, so it may hold
        /// only letters, digits and '_', with an optional '#' and clone suffix of the same characters.
        /// </summary>
        public static bool IsAllowedScannerName(string name)
        {
            return name != null && Regex.IsMatch(name, @"^[A-Za-z0-9_]+(#[A-Za-z0-9_]+)?\z");
        }
    }
}
