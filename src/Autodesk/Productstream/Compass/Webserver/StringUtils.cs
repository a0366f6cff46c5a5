/*
 * Reports whether a string contains any cased letter.
 */
using System;

namespace Autodesk.Productstream.Compass.Webserver
{
    public static class StringUtils
    {
        public static Boolean IsStringCaseSensitive(string comparsionString)
        {
            foreach (var entry in comparsionString)
            {
                // Digits, punctuation and caseless letters pass neither test; empty input returns
                // false, and null input throws when enumerated.
                if (Char.IsUpper(entry) || Char.IsLower(entry))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
