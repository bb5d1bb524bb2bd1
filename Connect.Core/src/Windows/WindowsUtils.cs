/*
 * Expands %NAME% tokens in a string with environment variable values, which GetEnvironmentValue
 * looks up by name without regard to case.
 */
using System;
using System.Collections;

namespace Connect.Core.Windows
{
    public class WindowsUtils
    {
        public static string SubstituteWithEnvironmentVars(string what)
        {
            string afterReplacing = "";
            int i = 0;
            while (i < what.Length)
            {
                if (what[i] != '%')
                {
                    afterReplacing = afterReplacing + what[i++];
                    continue;
                }

                // A lone '%' with no closing partner is copied as is, so "50%" stays "50%".
                int idx = what.IndexOf('%', i + 1);
                if (idx < 0)
                {
                    afterReplacing = afterReplacing + what[i++];
                    continue;
                }

                string name = what.Substring(i + 1, idx - i - 1);
                string val = GetEnvironmentValue(name);
                
                // Unset or empty variables leave the token unchanged, so "%NOPE%x" stays
                // "%NOPE%x".
                if (val != "")
                {
                    afterReplacing = afterReplacing + val;
                }
                else
                {
                    afterReplacing = afterReplacing + "%" + name + "%";
                }
                // Scanning resumes after the closing '%', so that '%' cannot open another token:
                // "%A%B%" with A set gives A's value followed by "B%".
                i = idx + 1;
            }

            return afterReplacing;
        }

        public static string GetEnvironmentValue(string variableName)
        {
            // Every key is compared after ToLower, so "path" finds "Path". The first match in
            // enumeration order wins, and an absent name returns "".
            IDictionary environmentVariables = Environment.GetEnvironmentVariables();

            foreach (DictionaryEntry name in environmentVariables)
            {
                if (((string)name.Key).ToLower() == variableName.ToLower())
                {
                    return (string)name.Value;
                }
            }
            return "";
        }
    }
}
