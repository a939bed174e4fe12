/*
 * Reads values from an SmxJsonNode tree. Each typed reader fetches a named child and converts it,
 * returning a default when the node or the child is missing. Also provides helpers for falling
 * back from an empty string, parsing dates, and producing a hex SHA-256 digest of a string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SchiesssportManagerW
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        private string SmxString(SmxJsonNode node, string name)
        {
            SmxJsonNode value = node == null ? null : node.Get(name);
            return value == null ? "" : value.AsString();
        }

        private int SmxInt(SmxJsonNode node, string name)
        {
            SmxJsonNode value = node == null ? null : node.Get(name);
            return value == null ? 0 : value.AsInt();
        }

        private decimal SmxDecimal(SmxJsonNode node, string name)
        {
            SmxJsonNode value = node == null ? null : node.Get(name);
            return value == null ? 0m : value.AsDecimal();
        }

        private bool SmxBool(SmxJsonNode node, string name, bool fallback)
        {
            // A missing node or child gives the fallback, and the fallback is also passed on to
            // AsBool.
            SmxJsonNode value = node == null ? null : node.Get(name);
            return value == null ? fallback : value.AsBool(fallback);
        }

        private string SmxPrefer(string value, string fallback)
        {
            // A non-blank value is returned trimmed. Otherwise the fallback is returned as it is,
            // with null becoming "".
            return string.IsNullOrWhiteSpace(value) ? fallback ?? "" : value.Trim();
        }

        private DateTime SmxDate(string value, DateTime fallback)
        {
            DateTime parsed;
            // Parsing uses the invariant culture, and RoundtripKind keeps the UTC or local kind
            // that an ISO string carries. Unparsable or null input returns the fallback.
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out parsed) ? parsed : fallback;
        }

        private string SmxSha256(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // The text is hashed as UTF-8, with null hashed as an empty string. The result is
                // 64 lowercase hex characters, two for each of the 32 hash bytes.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) { sb.Append(b.ToString("x2", CultureInfo.InvariantCulture)); }
                return sb.ToString();
            }
        }
    }
}
