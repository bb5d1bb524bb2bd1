/*
 * Reads a licence from a stream of "Key: value" lines and checks that its three required fields
 * are present and that the expiry date parses. Load collects every line into a case-insensitive
 * map, then builds the License or throws LicenseException. ToShortString formats the holder and
 * expiry for display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Connect.Licensing
{
    /// <summary>
    /// A licence file: plain "Key: value" lines for Licensee, Expires (yyyy-MM-dd) and Signature.
    /// </summary>
    public class License
    {
        public string Licensee { get; private set; }
        public DateTime Expires { get; private set; }
        public string Signature { get; private set; }

        public static License Load(Stream stream)
        {
            // Keys match in any case, so "licensee" and "LICENSEE" both fill Licensee; when a key
            // repeats, the last line wins.
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Disposing the reader also closes the caller's stream.
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var colon = line.IndexOf(':');
                    // A line with no colon, or with one only at its start, is skipped. Splitting
                    // at the first colon keeps later colons in the value, so "Signature: a:b"
                    // gives "a:b".
                    if (colon > 0)
                        values[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            string licensee, expires, signature;
            DateTime expiry;
            // Expires must be exactly four, two and two digits with dashes and nothing else; a
            // value with a time or another layout fails here and raises the exception. The parsed
            // value is midnight with an unspecified DateTimeKind.
            if (!values.TryGetValue("Licensee", out licensee) || !values.TryGetValue("Expires", out expires) ||
                !values.TryGetValue("Signature", out signature) ||
                !DateTime.TryParseExact(expires, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                throw new LicenseException("The file is not a licence: Licensee, Expires and Signature are required.");
            return new License { Licensee = licensee, Expires = expiry, Signature = signature };
        }

        public string ToShortString()
        {
            // The invariant culture keeps the digits and separators the same whatever the
            // machine's culture is.
            return Licensee + ", valid until " + Expires.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}
