using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    internal sealed class W2510ClubImportRow
    {
        internal int Number;
        internal string Name = "";
        /// <summary>New, Different, Identical, Duplicate or Invalid (a W2510ClubText key).</summary>
        internal string Status = "";
        internal bool IsNew;
        internal bool Locked;
        internal W2510ClubDecision Decision;
    }

    internal sealed class W2510ClubDifference
    {
        internal string Field, Before, After;
    }

    /// <summary>
    /// Compares a club list (a CSV or XLSX table) with the club directory of a snapshot of the
    /// stored data. Rows are matched by name (W31ClubDirectoryTools.SearchKey). New clubs start as
    /// Apply, changed ones wait for a decision, identical rows are kept, and rows without a name or
    /// with a name already seen in the list are locked.
    /// </summary>
    internal sealed class W2510ClubImportPlan
    {
        internal static readonly string[] Fields = { "Name", "City", "Federation", "Email", "ContactName", "ContactEmail", "PreferredDispatch", "Active" };
        static readonly string[][] Headers =
        {
            new[] { "name", "verein", "vereinsname", "club" }, new[] { "ort", "stadt", "sitz", "city" }, new[] { "verband", "landesverband", "federation" },
            new[] { "email", "mail", "vereinsemail" }, new[] { "ansprechpartner", "kontakt", "kontaktperson", "contactname" },
            new[] { "kontaktemail", "ansprechpartneremail", "contactemail" }, new[] { "versand", "versandart", "bevorzugterversand", "preferreddispatch" }, new[] { "aktiv", "active" }
        };
        internal readonly List<W2510ClubImportRow> Rows = new List<W2510ClubImportRow>();
        /// <summary>Club fingerprint of the snapshot the plan was made from; the commit refuses any other stored state.</summary>
        internal readonly string BaseFingerprint;
        /// <summary>The whole directory after the chosen changes, set by BuildCandidate.</summary>
        internal List<ClubDirectoryRecord> Candidate;
        readonly List<ClubDirectoryRecord> directory;
        readonly Dictionary<W2510ClubImportRow, Dictionary<string, string>> values = new Dictionary<W2510ClubImportRow, Dictionary<string, string>>();
        readonly Dictionary<W2510ClubImportRow, ClubDirectoryRecord> matches = new Dictionary<W2510ClubImportRow, ClubDirectoryRecord>();

        internal W2510ClubImportPlan(AppData snapshot, W2510Table table)
        {
            BaseFingerprint = Fingerprint(snapshot);
            directory = (snapshot.ClubDirectory ?? new List<ClubDirectoryRecord>()).Where(x => x != null).ToList();
            var keys = table.Headers.Select(h => new string((h ?? "").ToLowerInvariant().Replace("ü", "ue").Where(char.IsLetterOrDigit).ToArray())).ToList();
            var columns = new Dictionary<string, int>();
            for (int f = 0; f < Fields.Length; f++) { int i = keys.FindIndex(k => Headers[f].Contains(k)); if (i >= 0 && !columns.ContainsValue(i)) columns[Fields[f]] = i; }
            if (!columns.ContainsKey("Name")) throw new InvalidDataException(W500Localization.ProgramText("Die Vereinsliste hat keine Spalte „Verein“ oder „Name“."));
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (int r = 0; r < table.Rows.Count; r++)
            {
                var v = columns.ToDictionary(x => x.Key, x => x.Value < table.Rows[r].Count ? (table.Rows[r][x.Value] ?? "").Trim() : "");
                var row = new W2510ClubImportRow { Number = r + 2, Name = v["Name"] };
                string key = W31ClubDirectoryTools.SearchKey(row.Name);
                ClubDirectoryRecord match = key == "" ? null : directory.FirstOrDefault(x => W31ClubDirectoryTools.SearchKey(x.Name) == key);
                row.IsNew = match == null;
                if (key == "" || !seen.Add(key)) { row.Status = key == "" ? "Invalid" : "Duplicate"; row.Locked = true; row.Decision = W2510ClubDecision.Keep; }
                else if (match == null) { row.Status = "New"; row.Decision = W2510ClubDecision.Apply; }
                else if (Differences(match, v).Count == 0) { row.Status = "Identical"; row.Decision = W2510ClubDecision.Keep; }
                else { row.Status = "Different"; row.Decision = W2510ClubDecision.Unresolved; }
                Rows.Add(row); values[row] = v;
                if (match != null) matches[row] = match;
            }
        }

        static string Value(ClubDirectoryRecord club, string field)
        {
            switch (field)
            {
                case "Name": return club.Name ?? "";
                case "City": return club.City ?? "";
                case "Federation": return club.Federation ?? "";
                case "Email": return club.Email ?? "";
                case "ContactName": return club.ContactName ?? "";
                case "ContactEmail": return club.ContactEmail ?? "";
                case "PreferredDispatch": return club.PreferredDispatch ?? "";
                default: return club.Active ? "Ja" : "Nein";
            }
        }

        static void Set(ClubDirectoryRecord club, string field, string value)
        {
            switch (field)
            {
                case "Name": club.Name = value; break;
                case "City": club.City = value; break;
                case "Federation": club.Federation = value; break;
                case "Email": club.Email = value; break;
                case "ContactName": club.ContactName = value; break;
                case "ContactEmail": club.ContactEmail = value; break;
                case "PreferredDispatch": club.PreferredDispatch = value; break;
                default: club.Active = value == "Ja"; break;
            }
        }

        /// <summary>Only cells the list fills count; a blank cell never clears a stored value.</summary>
        static List<W2510ClubDifference> Differences(ClubDirectoryRecord club, Dictionary<string, string> v)
        {
            var result = new List<W2510ClubDifference>();
            foreach (string field in Fields.Where(f => v.ContainsKey(f) && v[f] != ""))
            {
                string after = field != "Active" ? v[field] : (new[] { "nein", "no", "0", "false", "inaktiv" }.Contains(v[field].ToLowerInvariant()) ? "Nein" : "Ja");
                string before = club == null ? "" : Value(club, field);
                if (club == null || before != after) result.Add(new W2510ClubDifference { Field = field, Before = before, After = after });
            }
            return result;
        }

        internal List<W2510ClubDifference> PreviewDifferences(W2510ClubImportRow row)
        {
            ClubDirectoryRecord match;
            return row.Status == "Invalid" || row.Status == "Duplicate" ? new List<W2510ClubDifference>() : Differences(matches.TryGetValue(row, out match) ? match : null, values[row]);
        }

        /// <summary>
        /// Builds Candidate from the snapshot's directory and the rows decided Apply. Throws while
        /// an unlocked row is undecided or when nothing would change.
        /// </summary>
        internal void BuildCandidate()
        {
            if (Rows.Any(x => !x.Locked && x.Decision == W2510ClubDecision.Unresolved)) throw new InvalidOperationException(W2510ClubText.T("Instruction"));
            var chosen = Rows.Where(x => !x.Locked && x.Decision == W2510ClubDecision.Apply && x.Status != "Identical").ToList();
            if (chosen.Count == 0) throw new InvalidOperationException(W500Localization.ProgramText("Die Vereinsliste enthält keine zu übernehmenden Änderungen."));
            List<ClubDirectoryRecord> list = W2510ClubCommit.Clone(directory);
            foreach (W2510ClubImportRow row in chosen)
            {
                ClubDirectoryRecord target = row.IsNew ? new ClubDirectoryRecord { Id = W31ClubDirectoryTools.StableId(row.Name), Name = row.Name, City = "", Federation = "", Email = "", ContactName = "", ContactEmail = "", PreferredDispatch = "E-Mail", Active = true } : list[directory.IndexOf(matches[row])];
                foreach (W2510ClubDifference diff in Differences(row.IsNew ? null : matches[row], values[row])) Set(target, diff.Field, diff.After);
                if (row.IsNew) list.Add(target);
            }
            Candidate = list;
        }

        /// <summary>SHA-256 over the club sections (ClubDirectory and Clubs), the part a club import changes.</summary>
        internal static string Fingerprint(AppData data)
        {
            var text = new StringBuilder();
            using (var writer = new StringWriter(text, CultureInfo.InvariantCulture)) new XmlSerializer(typeof(List<ClubDirectoryRecord>)).Serialize(writer, data.ClubDirectory ?? new List<ClubDirectoryRecord>());
            text.Append('\n').Append(string.Join("\n", (data.Clubs ?? new List<string>()).ToArray()));
            using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()))).Replace("-", "");
        }
    }

    internal sealed class W2510ClubCommitResult
    {
        internal string Receipt = "";
        internal long Generation;
        /// <summary>The data was stored but could not be confirmed; the editor must not write again.</summary>
        internal bool WriteBlocked;
        internal AppData EditorCopy, OtherEditorCopy;
    }

    internal sealed class W2510ClubCommitException : Exception
    {
        /// <summary>True when the stored state is unknown after a failed write.</summary>
        internal readonly bool WriteBlocked;
        internal W2510ClubCommitException(string message, bool writeBlocked, Exception inner) : base(message, inner) { WriteBlocked = writeBlocked; }
    }

    /// <summary>
    /// Stores a reviewed club import against the authoritative data (W6100MultiUser), tied to the
    /// generation it was loaded with, after a verified backup in Import-Sicherungen.
    /// </summary>
    internal static class W2510ClubCommit
    {
        internal static List<ClubDirectoryRecord> Clone(List<ClubDirectoryRecord> list)
        {
            var serializer = new XmlSerializer(typeof(List<ClubDirectoryRecord>));
            using (var stream = new MemoryStream()) { serializer.Serialize(stream, list); stream.Position = 0; return (List<ClubDirectoryRecord>)serializer.Deserialize(stream); }
        }

        /// <summary>
        /// Loads the stored data with the same club defaults the editor got when it was loaded, and
        /// refuses it when it no longer matches the editor's club sections.
        /// </summary>
        internal static AppData LoadSnapshot(AppData editor, string dataDirectory, Action<AppData> verify)
        {
            long generation;
            AppData snapshot = W6100MultiUser.LoadAuthoritativeData(out generation);
            W31ClubDirectoryTools.EnsureDefaults(snapshot);
            verify(snapshot);
            if (W2510ClubImportPlan.Fingerprint(editor) != W2510ClubImportPlan.Fingerprint(snapshot)) throw new InvalidDataException(W2510ClubText.T("Changed"));
            return snapshot;
        }

        /// <summary>
        /// Failures before the write leave everything as it was (WriteBlocked false). A failed write
        /// blocks further writes unless the stored club sections are shown to be untouched; a write
        /// whose result differs from the candidate is kept but also blocks.
        /// </summary>
        internal static W2510ClubCommitResult Commit(W2510ClubImportPlan plan, AppData editor, string dataDirectory, Action<AppData> verify)
        {
            long generation; AppData stored; string backup;
            try
            {
                stored = W6100MultiUser.LoadAuthoritativeData(out generation);
                W31ClubDirectoryTools.EnsureDefaults(stored);
                verify(stored);
                if (W2510ClubImportPlan.Fingerprint(stored) != plan.BaseFingerprint || W2510ClubImportPlan.Fingerprint(editor) != plan.BaseFingerprint) throw new InvalidDataException(W2510ClubText.T("Changed"));
                plan.BuildCandidate();
                string folder = W1703DataSeparation.ValidateLocalCStoragePolicy(Path.Combine(dataDirectory, "Import-Sicherungen"), "Vereinslisten-Import");
                Directory.CreateDirectory(folder);
                backup = Path.Combine(folder, "VOR-VEREINSLISTE-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".xml");
                string verification = W6100DataSafety.SaveVerifiedFullBackup(stored, backup);
                File.WriteAllText(backup + ".sha256.txt", verification + "  " + Path.GetFileName(backup) + Environment.NewLine, new UTF8Encoding(false));
            }
            catch (Exception ex) { throw new W2510ClubCommitException(ex.Message, false, ex); }
            AppData candidate = W6100MultiUser.CloneForTransaction(stored);
            candidate.ClubDirectory = Clone(plan.Candidate);
            if (candidate.Clubs == null) candidate.Clubs = new List<string>();
            var added = plan.Rows.Where(x => x.IsNew && !x.Locked && x.Decision == W2510ClubDecision.Apply).ToList();
            foreach (W2510ClubImportRow row in added) if (!candidate.Clubs.Any(x => string.Equals(x, row.Name, StringComparison.OrdinalIgnoreCase))) candidate.Clubs.Add(row.Name);
            AppData saved;
            try { saved = W6100MultiUser.SaveAuthoritativeData(candidate, generation) ?? candidate; }
            catch (Exception ex)
            {
                bool untouched = false;
                try { long g; AppData now = W6100MultiUser.LoadAuthoritativeData(out g); W31ClubDirectoryTools.EnsureDefaults(now); untouched = W2510ClubImportPlan.Fingerprint(now) == plan.BaseFingerprint; } catch { }
                throw new W2510ClubCommitException(ex.Message, !untouched, ex);
            }
            // The stored state is read back; only a newer save by someone else excuses a difference.
            long savedGeneration = W6100MultiUser.KnownGeneration, readGeneration = savedGeneration; bool confirmed = false;
            try { AppData back = W6100MultiUser.LoadAuthoritativeData(out readGeneration); W31ClubDirectoryTools.EnsureDefaults(back); confirmed = readGeneration != savedGeneration || W2510ClubImportPlan.Fingerprint(back) == W2510ClubImportPlan.Fingerprint(candidate); } catch { }
            return new W2510ClubCommitResult
            {
                Generation = savedGeneration, WriteBlocked = !confirmed,
                EditorCopy = W6100MultiUser.CloneForTransaction(saved), OtherEditorCopy = W6100MultiUser.CloneForTransaction(saved),
                Receipt = W2510FormatsText.T("Done") + " " + backup + "\r\n" + W2510ClubImportUi.Summary(plan) + (confirmed ? "" : "\r\n" + W500Localization.ProgramText("Der gespeicherte Stand konnte nicht bestätigt werden. Weitere Änderungen bleiben bis zum Neustart gesperrt."))
            };
        }

        /// <summary>Takes over the club sections (directory and club names) of prepared data.</summary>
        internal static void AdoptPreparedClubSections(AppData target, AppData prepared)
        {
            target.ClubDirectory = prepared.ClubDirectory ?? new List<ClubDirectoryRecord>();
            target.Clubs = prepared.Clubs ?? new List<string>();
        }
    }
}
