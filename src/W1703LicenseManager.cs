using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The time-limited trial. lizenz-w1703.dat in the data folder records the first start, the
    /// latest start, the extensions used and a full-version unlock. The trial lasts
    /// W1703EditionConfig.BaseDays from the first start, plus 90 days per extension code. A clock
    /// set back before the latest start ends the trial until the clock is right again. A state
    /// file that cannot be read or written counts as expired; it is never started afresh.
    /// </summary>
    internal static class W1703LicenseManager
    {
        private const string Format = "W1703-TESTZEIT-1";
        private const int ExtensionDays = 90;
        /// <summary>Clock differences up to this size (time sync, DST on a local clock) are no rollback.</summary>
        private static readonly TimeSpan Tolerance = TimeSpan.FromMinutes(10);

        private sealed class TrialState
        {
            public DateTime FirstStartUtc, LastRunUtc;
            public int ExtensionsUsed;
            public bool FullVersion;
        }

        internal static W1703LicenseStatus Evaluate(string file)
        {
            DateTime now = DateTime.UtcNow;
            TrialState state;
            if (!File.Exists(file))
            {
                state = new TrialState { FirstStartUtc = now, LastRunUtc = now };
                try { Write(file, state); }
                catch { return Blocked(now); }
            }
            else if (!TryRead(file, out state)) return Blocked(now);

            bool rollback = state.LastRunUtc > now + Tolerance || state.FirstStartUtc > now + Tolerance;
            // The latest start only moves forward, so a rollback stays visible until the clock has
            // passed it again.
            if (!rollback && now > state.LastRunUtc)
            {
                state.LastRunUtc = now;
                try { Write(file, state); } catch { }
            }
            // A recorded unlock counts only while the edition has the code for it, so a state file
            // that claims one in an edition without codes unlocks nothing.
            bool full = (state.FullVersion && HasCode(W1703EditionConfig.FullVersionHash)) || !W1703EditionConfig.TimeLimited;
            int extensions = state.ExtensionsUsed >= 1 && HasCode(W1703EditionConfig.Extension1Hash) ? (state.ExtensionsUsed >= 2 && HasCode(W1703EditionConfig.Extension2Hash) ? 2 : 1) : 0;
            DateTime expires = state.FirstStartUtc.AddDays(W1703EditionConfig.BaseDays + ExtensionDays * extensions);
            int days = (int)Math.Ceiling((expires - now).TotalDays);
            return new W1703LicenseStatus
            {
                FirstStartUtc = state.FirstStartUtc, LastRunUtc = state.LastRunUtc, ExpiresUtc = expires,
                ExtensionsUsed = extensions, FullVersion = full, ClockRollbackDetected = rollback,
                DaysRemaining = full ? 0 : Math.Max(0, Math.Min(days, W1703EditionConfig.BaseDays + 2 * ExtensionDays)),
                IsExpired = !full && (rollback || now >= expires)
            };
        }

        /// <summary>
        /// Checks an unlock code against the edition's code hashes (SHA-256, lowercase hex, of the
        /// code in capitals without blanks and dashes). Answers FULL, EXT1, EXT2, USED1, USED2,
        /// ORDER or INVALID. An empty hash matches nothing; this edition's hashes are all empty.
        /// </summary>
        internal static string ApplyCode(string file, string code)
        {
            string normalized = (code ?? "").Replace(" ", "").Replace("-", "").Trim().ToUpperInvariant();
            if (normalized.Length == 0) return "INVALID";
            string hash = W1101Installation.Sha256Hex(Encoding.UTF8.GetBytes(normalized));
            bool full = Matches(hash, W1703EditionConfig.FullVersionHash);
            bool first = Matches(hash, W1703EditionConfig.Extension1Hash);
            bool second = Matches(hash, W1703EditionConfig.Extension2Hash);
            if (!full && !first && !second) return "INVALID";
            if (!File.Exists(file)) Evaluate(file);
            TrialState state;
            if (!TryRead(file, out state)) return "INVALID";
            string result;
            if (full) { state.FullVersion = true; result = "FULL"; }
            else if (first) { if (state.ExtensionsUsed >= 1) return "USED1"; state.ExtensionsUsed = 1; result = "EXT1"; }
            else
            {
                if (state.ExtensionsUsed >= 2) return "USED2";
                if (state.ExtensionsUsed == 0) return "ORDER";
                state.ExtensionsUsed = 2; result = "EXT2";
            }
            Write(file, state);
            return result;
        }

        private static bool Matches(string hash, string expected)
        {
            return HasCode(expected) && string.Equals(hash, expected, StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasCode(string hash)
        {
            return hash != null && hash.Length == 64;
        }

        private static W1703LicenseStatus Blocked(DateTime now)
        {
            return new W1703LicenseStatus { FirstStartUtc = now, LastRunUtc = now, ExpiresUtc = now, DaysRemaining = 0, IsExpired = true };
        }

        private static void Write(string file, TrialState state)
        {
            W1101Installation.WriteAtomic(file,
                "FORMAT=" + Format + "\n" +
                "FIRST_START_UTC=" + state.FirstStartUtc.ToString("o", CultureInfo.InvariantCulture) + "\n" +
                "LAST_RUN_UTC=" + state.LastRunUtc.ToString("o", CultureInfo.InvariantCulture) + "\n" +
                "EXTENSIONS_USED=" + state.ExtensionsUsed.ToString(CultureInfo.InvariantCulture) + "\n" +
                "FULL_VERSION=" + (state.FullVersion ? "1" : "0") + "\n");
        }

        /// <summary>
        /// All five keys, each once, with valid values; anything else is unreadable.
        /// </summary>
        private static bool TryRead(string file, out TrialState state)
        {
            state = null;
            try
            {
                var values = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    if (line.Length == 0) continue;
                    int split = line.IndexOf('=');
                    if (split <= 0) return false;
                    values.Add(line.Substring(0, split), line.Substring(split + 1));
                }
                DateTime first, last; int extensions;
                if (values.Count != 5 || values["FORMAT"] != Format ||
                    !DateTime.TryParseExact(values["FIRST_START_UTC"], "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out first) ||
                    !DateTime.TryParseExact(values["LAST_RUN_UTC"], "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out last) ||
                    !int.TryParse(values["EXTENSIONS_USED"], NumberStyles.None, CultureInfo.InvariantCulture, out extensions) || extensions > 2 ||
                    (values["FULL_VERSION"] != "0" && values["FULL_VERSION"] != "1"))
                    return false;
                state = new TrialState { FirstStartUtc = first.ToUniversalTime(), LastRunUtc = last.ToUniversalTime(), ExtensionsUsed = extensions, FullVersion = values["FULL_VERSION"] == "1" };
                return true;
            }
            catch { return false; }
        }
    }
}
