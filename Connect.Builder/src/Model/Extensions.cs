/*
 * Splits camel- or Pascal-case identifiers into words for display: one helper capitalises only the
 * first letter, the other every word.
 */
using System.Linq;

namespace Connect.Builder.Model
{
    public static class Extensions
    {
        public static string ToSentenceCase(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Any character equal to its upper-case form, digits and punctuation included, gets a
            // space before it and is lowered; for "HelloWorld" this gives "ello world", so the
            // result is "Hello world".
            var newText = value.Skip(1).Select(c => c == char.ToUpper(c) ? " " + char.ToLower(c) : c.ToString());
            // Trim drops a space produced for the second character, so "AB" becomes "Ab" rather
            // than "A b".
            return value.Substring(0, 1) + string.Join("", newText).Trim();
        }

        public static string ToTitleCase(this string value)
        {
            if (value == null)
            {
                return value;
            }
            if (value.Length < 2)
            {
                // An empty string comes back empty, and a single character is upper-cased.
                return value.ToUpper();
            }
            var result = value.Substring(0, 1).ToUpper();
            for (var i = 1; i < value.Length; i++)
            {
                // Only letters count as upper case here, so "helloWorld2" becomes "Hello World2".
                if (char.IsUpper(value[i]))
                {
                    result += " ";
                }
                result += value[i];
            }
            return result;
        }
    }
}
