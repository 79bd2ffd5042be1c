// Stand-in for the CAO host library's provider utilities (ORiN2.CAO.Provider.Utility).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ORiN2.CAO.Provider.Utility
{
    /// <summary>
    /// Reads an option string of Key=Value pairs split by commas. Keys match without regard to
    /// case; a missing key gives null.
    /// </summary>
    public class OptionStringParser
    {
        private readonly Dictionary<string, string> _values =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public OptionStringParser(string option)
        {
            foreach (string pair in (option ?? string.Empty).Split(','))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                    _values[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
            }
        }

        public string this[string key]
        {
            get
            {
                string value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
        }
    }

    public static class ManagedCaoProvUtility
    {
        /// <summary>
        /// A decimal becomes a COM currency; anything else is returned as it is.
        /// </summary>
        public static object ConvertDecimalToCy(object value)
        {
            return value is decimal ? new CurrencyWrapper((decimal)value) : value;
        }
    }
}
