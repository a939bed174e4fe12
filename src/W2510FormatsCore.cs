/*
 * Reads member and ranking data from CSV, XLSX and W-MEMBERS-1 JSON into a W2510Table or into
 * import rows, and writes XLSX workbooks and JSON. A member import runs in order: a table goes
 * through GuessMapping and Map into rows, Plan matches each row against the stored members and
 * stores a Fingerprint of the whole data with its changes, and Apply then changes the members in
 * place. Parsing and formatting use the invariant culture, and the shared static fields are
 * read-only lookup tables and one serializer. XlsxLite reads a registration workbook through
 * SheetNames and ReadXlsx.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Member and ranking exchange: XLSX as an Office Open XML zip (read and written without Office),
    /// CSV, the W-MEMBERS-1 JSON schema, and the mapping, plan and apply steps of a member import.
    /// </summary>
    internal static class W2510FormatsCore
    {
        /// <summary>
        /// Member fields in export column order. The CSV export replaces the first header with the
        /// marker "WCSV1:Id", so Id must stay first.
        /// </summary>
        internal static readonly string[] Fields = { "Id", "FirstName", "LastName", "BirthDate", "Club", "MemberNumber", "FederationNumber", "StateFederationNumber", "Gender", "Email", "Phone", "Active", "Note" };
        /// <summary>
        /// All number and date parsing and formatting here go through this culture, so results do
        /// not depend on the machine's regional settings.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// TryParseExact accepts any one of these, so "3.4.1990", "03.04.1990" and "1990-04-03" all
        /// give the same date; the two-digit year forms are resolved by the culture's calendar.
        /// </summary>
        static readonly string[] DateFormats = { "dd.MM.yyyy", "d.M.yyyy", "dd.MM.yy", "d.M.yy", "yyyy-MM-dd", "dd/MM/yyyy", "d/M/yyyy", "dd.MM.yyyy HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" };
        // German and English header names besides the field name and its translated label.
        static readonly Dictionary<string, string[]> Synonyms = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Id", new[] { "id", "kennung", "datensatzid", "mitgliedid" } }, { "FirstName", new[] { "vorname", "givenname" } },
            { "LastName", new[] { "nachname", "familienname", "surname" } }, { "BirthDate", new[] { "geburtsdatum", "geboren", "birthday" } },
            { "Club", new[] { "verein", "vereinsname" } }, { "MemberNumber", new[] { "mitgliedsnummer", "mitgliednr", "mitgliedsnr" } },
            { "FederationNumber", new[] { "verbandsnummer", "passnummer", "schuetzenpassnummer" } }, { "StateFederationNumber", new[] { "landesverbandsnummer" } },
            { "Gender", new[] { "geschlecht", "sex" } }, { "Email", new[] { "email", "mail" } }, { "Phone", new[] { "telefon", "tel", "mobil", "telephone" } },
            { "Active", new[] { "aktiv" } }, { "Note", new[] { "bemerkung", "notiz", "hinweis", "notes" } }
        };

        /// <summary>
        /// Gives both the localized messages and the field labels that GuessMapping matches headers
        /// against.
        /// </summary>
        static string T(string key) { return W2510FormatsText.T(key); }

        /// <summary>
        /// Letters and digits only, lower case, so "E-Mail", "e_mail" and "EMail" meet. A leading
        /// "WCSV1:" marker is dropped and only the part up to the next colon counts
        /// ("WCSV1:Id:DEMO" gives "id").
        /// </summary>
        static string Key(string header)
        {
            // A null header becomes "", which gives an empty key that GuessMapping skips.
            string text = (header ?? "").Trim();
            // Substring(6) drops the six characters of "WCSV1:".
            if (text.StartsWith("WCSV1:", StringComparison.OrdinalIgnoreCase)) { text = text.Substring(6); int colon = text.IndexOf(':'); if (colon >= 0) text = text.Substring(0, colon); }
            // Umlauts are spelled out before non-letters are removed, so "Schützenpassnummer"
            // becomes "schuetzenpassnummer" and meets its synonym.
            text = text.ToLowerInvariant().Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("ß", "ss");
            // char.IsLetterOrDigit keeps non-ASCII letters, so only punctuation, spaces and
            // symbols vanish.
            return new string(text.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>Each field takes the first unused column whose header matches its name, label or a synonym.</summary>
        internal static Dictionary<string, int> GuessMapping(W2510Table table)
        {
            var result = new Dictionary<string, int>(StringComparer.Ordinal);
            // Headers are keyed once; their positions stay the column indexes of the table.
            var headers = table.Headers.Select(Key).ToList();
            foreach (string field in Fields)
            {
                // Besides the synonyms, "FirstName" is also matched as "firstname" and as the key
                // of its translated label.
                var names = new HashSet<string>(Synonyms[field]) { Key(field), Key(T(field)) };
                // Fields are visited in the order of Fields, so an earlier field wins a column
                // that would match two fields; a field with no match is left out of the result
                // rather than mapped to -1.
                for (int i = 0; i < headers.Count; i++) if (headers[i].Length > 0 && names.Contains(headers[i]) && !result.ContainsValue(i)) { result[field] = i; break; }
            }
            return result;
        }

        /// <summary>
        /// First and last name must be mapped, and no column may serve two fields. Blank rows are
        /// left out; a row's Number is its line in the sheet (the header is line 1).
        /// </summary>
        internal static List<W2510ImportRow> Map(W2510Table table, Dictionary<string, int> map)
        {
            // A mapping without both name columns is rejected before any row is read.
            if (!map.ContainsKey("FirstName") || !map.ContainsKey("LastName")) throw new InvalidDataException(W500Localization.ProgramText("Vorname und Nachname müssen angegeben und einer Spalte zugeordnet sein."));
            // Unknown field names, indexes outside the header count, and two fields sharing one
            // column are all rejected; Distinct().Count() falls below map.Count exactly when a
            // column repeats.
            if (map.Any(x => Array.IndexOf(Fields, x.Key) < 0 || x.Value < 0 || x.Value >= table.Headers.Count) || map.Values.Distinct().Count() != map.Count) throw new InvalidDataException(T("Columns"));
            var rows = new List<W2510ImportRow>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                List<string> cells = table.Rows[i];
                // Rows with only blank cells produce no import row.
                if (cells.All(string.IsNullOrWhiteSpace)) continue;
                var row = new W2510ImportRow { Number = i + 2 };
                // Only mapped fields appear in row.Fields; a row shorter than the mapped column
                // gets "" instead of an index error.
                foreach (var kv in map) row.Fields[kv.Key] = kv.Value < cells.Count ? (cells[kv.Value] ?? "").Trim() : "";
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Gives the stored values in the same shape that Normalize produces (null as "", Active as
        /// "Ja"/"Nein"), so Plan can compare plain strings.
        /// </summary>
        internal static Dictionary<string, string> MemberFields(MemberRecord m)
        {
            return new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { "Id", m.Id ?? "" }, { "FirstName", m.FirstName ?? "" }, { "LastName", m.LastName ?? "" }, { "BirthDate", m.BirthDate ?? "" },
                { "Club", m.Club ?? "" }, { "MemberNumber", m.MemberNumber ?? "" }, { "FederationNumber", m.FederationNumber ?? "" },
                { "StateFederationNumber", m.StateFederationNumber ?? "" }, { "Gender", m.Gender ?? "" }, { "Email", m.Email ?? "" },
                { "Phone", m.Phone ?? "" }, { "Active", m.Active ? "Ja" : "Nein" }, { "Note", m.Note ?? "" }
            };
        }

        /// <summary>
        /// Only the listed false words give false; empty text and any unknown word such as
        /// "vielleicht" count as active.
        /// </summary>
        static bool ParseActive(string value)
        {
            string v = (value ?? "").Trim().ToLowerInvariant();
            // "Nein " is trimmed and lowered to "nein" and gives false.
            return !(v == "nein" || v == "no" || v == "n" || v == "false" || v == "0" || v == "inaktiv");
        }

        internal static bool TryDate(string value, out DateTime date)
        {
            string text = (value ?? "").Trim(); double serial;
            // Named formats are tried first, so "03.04.1990" never reaches the number branch.
            if (DateTime.TryParseExact(text, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out date)) return true;
            // Only serials between 1 and 100000 are read as spreadsheet dates (as MainForm.ExcelRegistrationImport.cs does).
            if (double.TryParse(text, NumberStyles.Float, Inv, out serial) && serial > 1 && serial < 100000) { date = DateTime.FromOADate(serial); return true; }
            return false;
        }

        /// <summary>Active becomes "Ja"/"Nein" and a readable birth date "dd.MM.yyyy"; other values are trimmed.</summary>
        static string Normalize(string field, string value)
        {
            // Blank Active text would give "Ja" here, but Plan and Apply skip blank values before
            // calling this.
            DateTime date;
            if (field == "Active") return ParseActive(value) ? "Ja" : "Nein";
            // "1990-04-03" becomes "03.04.1990"; a birth date that TryDate cannot read is kept as
            // trimmed text.
            if (field == "BirthDate" && TryDate(value, out date)) return date.ToString("dd.MM.yyyy", Inv);
            return (value ?? "").Trim();
        }

        /// <summary>
        /// A field that is missing or null yields "", so callers test for absence with == "".
        /// </summary>
        static string Get(W2510ImportRow row, string field) { string v; return row.Fields.TryGetValue(field, out v) ? (v ?? "").Trim() : ""; }

        /// <summary>
        /// Matching order: the Id, then the federation number, then first and last name (birth date
        /// and club compared only when the row gives them).
        /// </summary>
        static MemberRecord FindMember(AppData data, W2510ImportRow row)
        {
            // Only values the row gives are used; blanks switch the matching step off.
            string id = Get(row, "Id"), federation = Get(row, "FederationNumber"), birth = Get(row, "BirthDate"), club = Get(row, "Club");
            // Null entries in the member list are ignored for every step.
            var members = data.Members.Where(x => x != null).ToList();
            // The Id is compared with ordinal case; a row whose Id matches nobody still falls
            // through to the federation number and the name.
            MemberRecord match = id == "" ? null : members.FirstOrDefault(x => x.Id == id);
            // Federation numbers are compared ignoring case, and the first member with it wins.
            if (match == null && federation != "") match = members.FirstOrDefault(x => string.Equals(x.FederationNumber, federation, StringComparison.OrdinalIgnoreCase));
            // The birth date is compared after Normalize against the stored text as it is, so a
            // stored date in another format does not match; the first member passing all tests is
            // returned.
            return match ?? members.FirstOrDefault(x => string.Equals(x.FirstName, Get(row, "FirstName"), StringComparison.OrdinalIgnoreCase) && string.Equals(x.LastName, Get(row, "LastName"), StringComparison.OrdinalIgnoreCase)
                && (birth == "" || Normalize("BirthDate", birth) == (x.BirthDate ?? "")) && (club == "" || string.Equals(x.Club, club, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// One change per row. A row is Same when every value it gives equals the stored one; blank
        /// values never count, because Apply leaves them untouched. Rows without a name, and rows
        /// that meet a member (or a new Id) already claimed by an earlier row, become errors.
        /// </summary>
        internal static W2510MemberPlan Plan(AppData data, List<W2510ImportRow> rows)
        {
            // The fingerprint is taken before any row is examined and stays with the plan.
            var plan = new W2510MemberPlan { Fingerprint = Fingerprint(data) };
            // Maps each member Id, or for a new member the Id its row gives, to the number of the
            // first row that used it.
            var claimed = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (W2510ImportRow row in rows)
            {
                // Every error message starts with the sheet line of its row.
                string prefix = T("Row") + " " + row.Number.ToString(Inv) + ": ";
                if (Get(row, "FirstName") == "" || Get(row, "LastName") == "") { plan.Errors.Add(prefix + W500Localization.ProgramText("Vorname und Nachname müssen angegeben und einer Spalte zugeordnet sein.")); continue; }
                MemberRecord match = FindMember(data, row);
                // Rows that match nothing and give no Id get an empty key and are never claimed,
                // so each such row becomes its own addition.
                string key = match != null ? match.Id : Get(row, "Id"); int first;
                // The later row is the one reported, with the line of the row that claimed the key
                // first.
                if (key != "" && claimed.TryGetValue(key, out first)) { plan.Errors.Add(prefix + W500Localization.ProgramText("Dieser Eintrag kommt in der Datei mehrfach vor") + " (" + T("Row") + " " + first.ToString(Inv) + ")"); continue; }
                if (key != "") claimed[key] = row.Number;
                Dictionary<string, string> stored = match == null ? null : MemberFields(match);
                // A new member has no stored values and is never Same. For an existing one, a row
                // giving Active "yes" normalizes to "Ja" and equals a stored active member; the Id
                // is left out of the comparison.
                bool same = stored != null && row.Fields.Where(x => x.Key != "Id" && !string.IsNullOrWhiteSpace(x.Value)).All(x => Normalize(x.Key, x.Value) == stored[x.Key]);
                // Apply starts as the opposite of Same, so unchanged rows are off by default.
                plan.Changes.Add(new W2510MemberChange { Input = row, ExistingId = match == null ? "" : match.Id ?? "", Same = same, Apply = !same });
            }
            return plan;
        }

        /// <summary>
        /// Applies the chosen changes. Blank values keep the stored ones; a new member keeps the Id of
        /// its row when that Id is still free. Each changed member's revision goes up by one.
        /// </summary>
        internal static void Apply(AppData data, W2510MemberPlan plan)
        {
            // All members touched in one call share this timestamp.
            DateTime now = DateTime.Now;
            if (data.Clubs == null) data.Clubs = new List<string>();
            // Same rows are skipped even when their Apply flag was set.
            foreach (W2510MemberChange change in plan.Changes.Where(x => x.Apply && !x.Same))
            {
                MemberRecord member;
                if (change.ExistingId != "")
                {
                    member = data.Members.FirstOrDefault(x => x != null && x.Id == change.ExistingId);
                    // A planned member that is gone throws here; members changed earlier in this
                    // loop keep their changes.
                    if (member == null) throw new InvalidOperationException(T("Changed"));
                }
                else
                {
                    string id = Get(change.Input, "Id");
                    // The row's Id is reused only when no stored member has it; otherwise a new
                    // 32-digit hex GUID is taken. New members start active with status "aktiv".
                    member = new MemberRecord { Id = id != "" && !data.Members.Any(x => x != null && x.Id == id) ? id : Guid.NewGuid().ToString("N"), Active = true, CreatedAt = now, SourceSystem = "W-Formate", RecordStatus = "aktiv" };
                    data.Members.Add(member);
                }
                // The Id is never copied onto a member, and blank cells leave stored values as
                // they are.
                foreach (var kv in change.Input.Fields.Where(x => x.Key != "Id" && !string.IsNullOrWhiteSpace(x.Value)))
                {
                    string v = Normalize(kv.Key, kv.Value);
                    switch (kv.Key)
                    {
                        case "FirstName": member.FirstName = v; break;
                        case "LastName": member.LastName = v; break;
                        case "BirthDate": member.BirthDate = v; break;
                        case "Club": member.Club = v; break;
                        case "MemberNumber": member.MemberNumber = v; break;
                        case "FederationNumber": member.FederationNumber = v; break;
                        case "StateFederationNumber": member.StateFederationNumber = v; break;
                        case "Gender": member.Gender = v; break;
                        case "Email": member.Email = v; break;
                        case "Phone": member.Phone = v; break;
                        // Normalize has already turned the text into "Ja" or "Nein".
                        case "Active": member.Active = v == "Ja"; break;
                        case "Note": member.Note = v; break;
                    }
                }
                // New members start at revision 1; an existing revision of 0 becomes 2 and 5
                // becomes 6.
                member.ModifiedAt = now; member.Revision = change.ExistingId == "" ? 1 : Math.Max(1, member.Revision) + 1;
                // Each club name is added once, compared ignoring case, in the spelling first
                // seen.
                if (!string.IsNullOrWhiteSpace(member.Club) && !data.Clubs.Any(x => string.Equals(x, member.Club, StringComparison.OrdinalIgnoreCase))) data.Clubs.Add(member.Club);
            }
        }

        /// <summary>SHA-256 of the whole data as stored (XmlSerializer); any change gives a new value.</summary>
        internal static string Fingerprint(AppData data)
        {
            using (var stream = new MemoryStream()) using (var sha = SHA256.Create())
            {
                // The whole AppData graph is serialized into memory, so the hash covers every
                // stored value.
                new XmlSerializer(typeof(AppData)).Serialize(stream, data);
                // Gives 64 upper-case hex digits with the dashes of BitConverter removed.
                return BitConverter.ToString(sha.ComputeHash(stream.ToArray())).Replace("-", "");
            }
        }

        internal static string SafeCsv(string value) { return W1101ReportWriter.CsvCell(value); }

        /// <summary>
        /// Writes to a temporary file beside the target, checks it, and only then moves it into
        /// place. A failure in either step leaves any earlier file untouched.
        /// </summary>
        internal static void Atomic(string path, Action<string> write, Action<string> verify)
        {
            // The temporary name sits in the target's folder with a GUID so it cannot clash with
            // another write.
            string target = Path.GetFullPath(path), temp = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
            // After a successful Replace or Move the temporary file no longer exists and the
            // finally block does nothing; if write or verify throws, the partial file is deleted.
            // File.Replace is called without a backup file.
            try { write(temp); verify(temp); if (File.Exists(target)) File.Replace(temp, target, null); else File.Move(temp, target); }
            finally { if (File.Exists(temp)) File.Delete(temp); }
        }

        /// <summary>
        /// The length limit is raised to int.MaxValue so long member lists serialize and
        /// deserialize without hitting the serializer's default cap.
        /// </summary>
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        /// <summary>
        /// "FirstName" becomes "firstName"; the JSON keys are built this way for both writing and
        /// reading.
        /// </summary>
        static string Camel(string field) { return char.ToLowerInvariant(field[0]) + field.Substring(1); }

        internal static string MembersJson(IEnumerable<MemberRecord> members, string version, bool demo)
        {
            // Keys follow the order of Fields; Active is written as a JSON boolean, every other
            // field as a string.
            var list = members.Select(m => { var f = MemberFields(m); return Fields.ToDictionary(Camel, x => x == "Active" ? (object)m.Active : f[x]); }).ToList();
            // createdUtc uses the round-trip "o" format.
            return Json.Serialize(new Dictionary<string, object> { { "schema", "W-MEMBERS-1" }, { "product", "W" }, { "version", version }, { "createdUtc", DateTime.UtcNow.ToString("o", Inv) }, { "demo", demo }, { "members", list } });
        }

        /// <summary>Only files with schema W-MEMBERS-1 are read. Every field is present in each row; missing ones are "".</summary>
        internal static List<W2510ImportRow> ReadMembersJson(string path)
        {
            // JavaScriptSerializer returns objects as Dictionary<string, object> and arrays as
            // object[], which the checks below rely on.
            var root = Json.DeserializeObject(File.ReadAllText(path, Encoding.UTF8)) as Dictionary<string, object>;
            object schema, members;
            // The schema value must be exactly "W-MEMBERS-1" and members must be an array;
            // otherwise the whole file is rejected.
            if (root == null || !root.TryGetValue("schema", out schema) || !"W-MEMBERS-1".Equals(schema) || !root.TryGetValue("members", out members) || !(members is object[])) throw new InvalidDataException(T("JsonSchema"));
            var rows = new List<W2510ImportRow>();
            foreach (object item in (object[])members)
            {
                var values = item as Dictionary<string, object>;
                // One non-object entry rejects the whole file.
                if (values == null) throw new InvalidDataException(T("JsonSchema"));
                // Number is the 1-based position in the array, not a sheet line.
                var row = new W2510ImportRow { Number = rows.Count + 1 };
                // true and false become "Ja" and "Nein"; numbers are written with the invariant
                // culture and a missing key gives "".
                foreach (string field in Fields) { object v; values.TryGetValue(Camel(field), out v); row.Fields[field] = v is bool ? ((bool)v ? "Ja" : "Nein") : Convert.ToString(v, Inv) ?? ""; }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// RFC 4180 reading: quoted cells may hold the delimiter, line breaks and doubled quotes.
        /// UTF-8 (with or without BOM) is read as such, anything else as Windows-1252. The
        /// apostrophe that SafeCsv puts before =, +, -, @ is removed again.
        /// </summary>
        internal static W2510Table ReadCsv(string path, char delimiter)
        {
            // A UTF-16 byte order mark, FF FE or FE FF, sends the file through File.ReadAllText,
            // which detects that encoding from the mark; otherwise a strict UTF-8 decoder throws
            // on bad bytes and the code falls back to Windows-1252.
            byte[] bytes = File.ReadAllBytes(path); string text;
            if (bytes.Length >= 2 && (bytes[0] == 0xFF && bytes[1] == 0xFE || bytes[0] == 0xFE && bytes[1] == 0xFF)) text = File.ReadAllText(path);
            else { try { text = new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF'); } catch (DecoderFallbackException) { text = Encoding.GetEncoding(1252).GetString(bytes); } }
            // quoted is true between quotes; open records that the current record has seen at
            // least one character.
            var records = new List<List<string>>(); var row = new List<string>(); var cell = new StringBuilder(); bool quoted = false, open = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i]; open = true;
                // Inside quotes a doubled quote gives one quote and a single quote ends quoting,
                // so "a""b" reads as a"b; characters after the closing quote are appended
                // unquoted.
                if (quoted) { if (c != '"') cell.Append(c); else if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; } else quoted = false; }
                else if (c == '"') quoted = true;
                else if (c == delimiter) { row.Add(cell.ToString()); cell.Clear(); }
                else if (c == '\r' || c == '\n') { if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++; row.Add(cell.ToString()); cell.Clear(); records.Add(row); row = new List<string>(); open = false; }
                else cell.Append(c);
            }
            // A last record without a line break is kept; a file ending in a line break adds no
            // empty record.
            if (open) { row.Add(cell.ToString()); records.Add(row); }
            // "'=SUM(A1)" becomes "=SUM(A1)"; one-character cells are left alone, and a leading
            // apostrophe before the listed characters is removed from every cell.
            foreach (List<string> r in records) for (int i = 0; i < r.Count; i++) if (r[i].Length > 1 && r[i][0] == '\'' && "=+-@\t\r".IndexOf(r[i][1]) >= 0) r[i] = r[i].Substring(1);
            // The table is named after the file without its extension.
            return Table(Path.GetFileNameWithoutExtension(path), records);
        }

        /// <summary>Blank rows are dropped; the first remaining row gives the headers, and data rows are padded to their count.</summary>
        static W2510Table Table(string name, List<List<string>> records)
        {
            // A row counts as blank when every cell is empty or whitespace.
            var rows = records.Where(r => r.Any(x => !string.IsNullOrWhiteSpace(x))).ToList();
            var table = new W2510Table { Name = name };
            // With no non-blank rows the table keeps only its Name.
            if (rows.Count == 0) return table;
            table.Headers = rows[0].Select(x => (x ?? "").Trim()).ToList();
            // Short rows are padded in place so every header index is valid; longer rows keep
            // their extra cells.
            foreach (var r in rows.Skip(1)) { while (r.Count < table.Headers.Count) r.Add(""); table.Rows.Add(r); }
            return table;
        }

        // ---- XLSX (Office Open XML). Reading ignores namespaces, so Strict files are read too. ----
        static readonly XNamespace S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships",
            P = "http://schemas.openxmlformats.org/package/2006/relationships", CT = "http://schemas.openxmlformats.org/package/2006/content-types";
        /// <summary>
        /// RelType prefixes the relationship types and Ooxml the spreadsheet content types written
        /// by WriteXlsx.
        /// </summary>
        const string RelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/", Ooxml = "application/vnd.openxmlformats-officedocument.spreadsheetml.";

        /// <summary>
        /// Matches by local name at any depth, so the namespace of the file does not matter.
        /// </summary>
        static IEnumerable<XElement> All(XContainer node, string local) { return node.Descendants().Where(x => x.Name.LocalName == local); }
        /// <summary>
        /// A missing attribute gives null, and callers supply their own default.
        /// </summary>
        static string Attr(XElement e, string local) { XAttribute a = e.Attributes().FirstOrDefault(x => x.Name.LocalName == local); return a == null ? null : a.Value; }
        static XDocument Part(ZipArchive zip, string name)
        {
            // An exact entry name is tried first, then the same name ignoring case.
            ZipArchiveEntry entry = zip.GetEntry(name) ?? zip.Entries.FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase));
            // A missing part gives null; each caller decides whether that is an error.
            if (entry == null) return null;
            using (Stream s = entry.Open()) return XDocument.Load(s);
        }

        /// <summary>Sheet names with their part paths, in workbook order.</summary>
        static List<KeyValuePair<string, string>> Sheets(ZipArchive zip)
        {
            // The workbook part is required; without relationships every sheet path falls back to
            // "xl/".
            XDocument workbook = Part(zip, "xl/workbook.xml"), rels = Part(zip, "xl/_rels/workbook.xml.rels");
            if (workbook == null) throw new InvalidDataException(T("XlsxInvalid"));
            // Maps relationship Id to Target; when an Id repeats, its first entry counts.
            var targets = rels == null ? new Dictionary<string, string>() : All(rels, "Relationship").GroupBy(x => Attr(x, "Id") ?? "").ToDictionary(x => x.Key, x => Attr(x.First(), "Target") ?? "");
            // The sheet's r:id is found by local name "id". An absolute target
            // "/xl/worksheets/sheet1.xml" loses its slash; a relative "worksheets/sheet1.xml"
            // becomes "xl/worksheets/sheet1.xml".
            return All(workbook, "sheet").Select(x => { string t; targets.TryGetValue(Attr(x, "id") ?? "", out t); t = t ?? ""; return new KeyValuePair<string, string>(Attr(x, "name") ?? "", t.StartsWith("/") ? t.Substring(1) : "xl/" + t); }).ToList();
        }

        internal static IEnumerable<string> SheetNames(string path)
        {
            // The names are copied into a list before the archive is disposed.
            using (ZipArchive zip = ZipFile.OpenRead(path)) return Sheets(zip).Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Reads one sheet by name. Shared, inline and formula strings are read as text; numbers in
        /// a date format become "dd.MM.yyyy" (with " HH:mm" when they carry a time).
        /// </summary>
        internal static W2510Table ReadXlsx(string path, string sheet)
        {
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                var sheets = Sheets(zip);
                // A name is also found in its cleaned form from SheetName, so a name that
                // WriteXlsx had to change still finds its sheet.
                var found = sheets.Where(x => x.Key == sheet || x.Key == SheetName(sheet)).Select(x => x.Value).FirstOrDefault();
                XDocument doc = found == null ? null : Part(zip, found);
                if (doc == null) throw new InvalidDataException(T("XlsxInvalid") + " (" + sheet + ")");
                XDocument sharedDoc = Part(zip, "xl/sharedStrings.xml"), styles = Part(zip, "xl/styles.xml");
                // Rich-text runs of one shared string are joined; phonetic rPh runs are left out.
                var shared = sharedDoc == null ? new List<string>() : All(sharedDoc, "si").Select(si => string.Concat(All(si, "t").Where(t => t.Parent.Name.LocalName != "rPh").Select(t => t.Value))).ToList();
                // Holds indexes into cellXfs, which is what a cell's "s" attribute refers to.
                var dates = new HashSet<int>();
                if (styles != null)
                {
                    // Custom number formats by numFmtId; when an Id repeats, its first format
                    // counts.
                    var custom = All(styles, "numFmt").GroupBy(x => Attr(x, "numFmtId")).ToDictionary(x => x.Key ?? "", x => Attr(x.First(), "formatCode") ?? "");
                    // Only xf elements inside cellXfs are taken, in order, so list index i is
                    // style index i.
                    var xfs = All(styles, "cellXfs").SelectMany(x => x.Elements().Where(e => e.Name.LocalName == "xf")).ToList();
                    for (int i = 0; i < xfs.Count; i++)
                    {
                        int id; string code; int.TryParse(Attr(xfs[i], "numFmtId") ?? "0", out id);
                        // Built-in date formats are 14-22 and 45-47; custom ones are dates when,
                        // outside quotes and brackets, they name days, months, years or hours.
                        if (id >= 14 && id <= 22 || id >= 45 && id <= 47 || custom.TryGetValue(id.ToString(Inv), out code) && Regex.Replace(code, "\"[^\"]*\"|\\[[^\\]]*\\]|\\\\.", "").IndexOfAny("dmyhDMYH".ToCharArray()) >= 0) dates.Add(i);
                    }
                }
                var records = new List<List<string>>();
                // Rows are taken in document order and the row's own "r" number is not used, so
                // skipped sheet lines leave no blank records.
                foreach (XElement row in All(doc, "row"))
                {
                    var cells = new List<string>();
                    foreach (XElement c in row.Elements().Where(e => e.Name.LocalName == "c"))
                    {
                        // A cell without a usable reference goes to the next free column.
                        int col = Column(Attr(c, "r"), cells.Count);
                        while (cells.Count < col) cells.Add("");
                        // Gaps before the cell's column were filled with ""; a cell whose column
                        // is already filled is dropped.
                        if (cells.Count == col) cells.Add(CellText(c, shared, dates));
                    }
                    records.Add(cells);
                }
                // The table is named by the requested sheet name.
                return Table(sheet, records);
            }
        }

        /// <summary>
        /// Turns the letter part of a reference into a zero-based column: "AB12" gives A=1, then
        /// 1*26+2=28, so index 27.
        /// </summary>
        static int Column(string reference, int fallback)
        {
            if (string.IsNullOrEmpty(reference)) return fallback;
            int col = 0;
            foreach (char ch in reference.TakeWhile(char.IsLetter)) col = col * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
            // A reference with no leading letters uses the fallback.
            return col == 0 ? fallback : col - 1;
        }

        static string CellText(XElement c, List<string> shared, HashSet<int> dates)
        {
            // A cell without a "t" attribute is a number.
            string type = Attr(c, "t") ?? "n"; XElement v = c.Elements().FirstOrDefault(e => e.Name.LocalName == "v");
            string value = v == null ? "" : v.Value; int index, style; double number;
            if (type == "inlineStr") return string.Concat(All(c, "t").Select(t => t.Value));
            // An index outside the shared string list gives "".
            if (type == "s") return int.TryParse(value, out index) && index >= 0 && index < shared.Count ? shared[index] : "";
            // Only numeric cells with a date style and a value inside the range
            // DateTime.FromOADate accepts are converted.
            if (type == "n" && int.TryParse(Attr(c, "s") ?? "-1", out style) && dates.Contains(style) && double.TryParse(value, NumberStyles.Float, Inv, out number) && number > -657435 && number < 2958466)
            {
                DateTime date = DateTime.FromOADate(number);
                // 36526.5 gives "01.01.2000 12:00"; a whole number gives the date alone.
                return date.ToString(date.TimeOfDay == TimeSpan.Zero ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm", Inv);
            }
            // Other cells, such as booleans ("1"/"0"), errors and formula strings, give their
            // stored value text.
            return value;
        }

        /// <summary>Excel sheet names: at most 31 characters, none of []:*?/\ and no outer apostrophes.</summary>
        static string SheetName(string name)
        {
            // "Ergebnis 1/2" becomes "Ergebnis 1_2"; apostrophes and spaces are trimmed only at
            // the ends.
            string text = Regex.Replace(name ?? "", @"[\[\]:*?/\\]", "_").Trim('\'', ' ');
            return text.Length > 31 ? text.Substring(0, 31) : text;
        }

        /// <summary>
        /// Turns a zero-based column and a row into a reference such as "AB5".
        /// </summary>
        static string Ref(int col, int row)
        {
            string letters = "";
            // Bijective base 26: column 27 gives c=28, so (27%26)=1 is "B", then c=1 gives "A",
            // and the result is "AB".
            for (int c = col + 1; c > 0; c = (c - 1) / 26) letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + row.ToString(Inv);
        }

        /// <summary>
        /// Numbers and booleans are written as such, DateTime as a serial in a date style, anything
        /// else as an inline string with characters XML cannot hold removed.
        /// </summary>
        static XElement Cell(int col, int row, object value, bool header)
        {
            // A null value yields no element, and LINQ to XML skips null content, so the cell is
            // left out of its row.
            if (value == null) return null;
            var c = new XElement(S + "c", new XAttribute("r", Ref(col, row)));
            if (header) c.Add(new XAttribute("s", 1));
            // Style 3 is date only and style 2 date and time; "R" keeps the serial exact.
            if (value is DateTime) { DateTime d = (DateTime)value; c.Add(new XAttribute("s", d.TimeOfDay == TimeSpan.Zero ? 3 : 2), new XElement(S + "v", d.ToOADate().ToString("R", Inv))); return c; }
            if (value is bool) { c.Add(new XAttribute("t", "b"), new XElement(S + "v", (bool)value ? "1" : "0")); return c; }
            // NaN and infinite float or double values fall through and are written as text.
            if (value is int || value is long || value is short || value is byte || value is decimal || value is float && !float.IsNaN((float)value) && !float.IsInfinity((float)value) || value is double && !double.IsNaN((double)value) && !double.IsInfinity((double)value))
            { c.Add(new XElement(S + "v", value is double ? ((double)value).ToString("R", Inv) : Convert.ToString(value, Inv))); return c; }
            string text = Convert.ToString(value, Inv) ?? "";
            // Characters XML cannot contain are removed, while surrogate halves are kept so
            // characters outside the basic plane survive.
            text = new string(text.Where(ch => XmlConvert.IsXmlChar(ch) || char.IsSurrogate(ch)).ToArray());
            // xml:space="preserve" keeps leading and trailing spaces of the text.
            c.Add(new XAttribute("t", "inlineStr"), new XElement(S + "is", new XElement(S + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text)));
            return c;
        }

        static void Add(ZipArchive zip, string name, XElement root)
        {
            // Each part is written as UTF-8 without a byte order mark, with a standalone XML
            // declaration.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root).Save(writer);
        }

        /// <summary>
        /// Writes a minimal workbook: content types, relationships, workbook, styles (0 plain,
        /// 1 bold header, 2 date and time, 3 date) and one worksheet per sheet with its column widths.
        /// </summary>
        internal static void WriteXlsx(string path, List<W2510Sheet> sheets)
        {
            var names = new List<string>();
            foreach (W2510Sheet sheet in sheets)
            {
                // A name that cleans to nothing becomes "Tabelle".
                string name = SheetName(sheet.Name), basis = name.Length == 0 ? "Tabelle" : name; name = basis;
                // Names must differ ignoring case: a second "Ergebnis" becomes "Ergebnis (2)". The
                // base is cut to 27 characters so a one-digit suffix such as " (2)" keeps the name
                // within 31.
                for (int n = 2; name.Length == 0 || names.Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase)); n++) name = (basis.Length > 27 ? basis.Substring(0, 27) : basis) + " (" + n + ")";
                names.Add(name);
            }
            // FileMode.Create overwrites an existing file at the path.
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write)) using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                // One worksheet Override per sheet, numbered from 1 in the same order as names.
                Add(zip, "[Content_Types].xml", new XElement(CT + "Types",
                    new XElement(CT + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                    new XElement(CT + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
                    new XElement(CT + "Override", new XAttribute("PartName", "/xl/workbook.xml"), new XAttribute("ContentType", Ooxml + "sheet.main+xml")),
                    new XElement(CT + "Override", new XAttribute("PartName", "/xl/styles.xml"), new XAttribute("ContentType", Ooxml + "styles+xml")),
                    names.Select((x, i) => new XElement(CT + "Override", new XAttribute("PartName", "/xl/worksheets/sheet" + (i + 1) + ".xml"), new XAttribute("ContentType", Ooxml + "worksheet+xml")))));
                // The package root relationship points at the workbook part.
                Add(zip, "_rels/.rels", new XElement(P + "Relationships", new XElement(P + "Relationship", new XAttribute("Id", "rId1"), new XAttribute("Type", RelType + "officeDocument"), new XAttribute("Target", "xl/workbook.xml"))));
                // Sheet i gets sheetId i+1 and relationship rId(i+1), matching the workbook
                // relationships below.
                Add(zip, "xl/workbook.xml", new XElement(S + "workbook", new XAttribute(XNamespace.Xmlns + "r", R),
                    new XElement(S + "sheets", names.Select((x, i) => new XElement(S + "sheet", new XAttribute("name", x), new XAttribute("sheetId", i + 1), new XAttribute(R + "id", "rId" + (i + 1)))))));
                // Worksheets take rId1 to rIdN, and styles takes the next Id so none collide.
                Add(zip, "xl/_rels/workbook.xml.rels", new XElement(P + "Relationships",
                    names.Select((x, i) => new XElement(P + "Relationship", new XAttribute("Id", "rId" + (i + 1)), new XAttribute("Type", RelType + "worksheet"), new XAttribute("Target", "worksheets/sheet" + (i + 1) + ".xml"))),
                    new XElement(P + "Relationship", new XAttribute("Id", "rId" + (names.Count + 1)), new XAttribute("Type", RelType + "styles"), new XAttribute("Target", "styles.xml"))));
                // The cellXfs order fixes the style indexes that Cell writes: 0 plain, 1 bold, 2
                // with numFmtId 22 and 3 with numFmtId 14. Both are built-in date formats that
                // ReadXlsx recognises, so written dates read back as dates.
                Add(zip, "xl/styles.xml", XElement.Parse("<styleSheet xmlns=\"" + S.NamespaceName + "\"><fonts count=\"2\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>"
                    + "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills><borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>"
                    + "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs><cellXfs count=\"4\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>"
                    + "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/><xf numFmtId=\"22\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/>"
                    + "<xf numFmtId=\"14\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/></cellXfs></styleSheet>"));
                // Sheet i is written as sheet(i+1).xml, in the same order as names.
                for (int i = 0; i < sheets.Count; i++)
                {
                    W2510Sheet sheet = sheets[i]; var data = new XElement(S + "sheetData");
                    // The headers become the first row; null headers give an empty first row.
                    var all = new[] { (sheet.Headers ?? new string[0]).Cast<object>().ToArray() }.Concat(sheet.Rows).ToList();
                    // Sheet rows are numbered from 1 and only the first gets the bold style; a
                    // null row gives an empty row element.
                    for (int r = 0; r < all.Count; r++) data.Add(new XElement(S + "row", new XAttribute("r", r + 1), (all[r] ?? new object[0]).Select((v, c) => Cell(c, r + 1, v, r == 0))));
                    // Without widths no cols element is written; each width applies to one column
                    // and is written with at most two decimals.
                    var widths = sheet.Widths == null || sheet.Widths.Length == 0 ? null : new XElement(S + "cols", sheet.Widths.Select((w, c) => new XElement(S + "col", new XAttribute("min", c + 1), new XAttribute("max", c + 1), new XAttribute("width", w.ToString("0.##", Inv)), new XAttribute("customWidth", 1))));
                    // The cols element comes before sheetData, the order the SpreadsheetML schema
                    // requires.
                    Add(zip, "xl/worksheets/sheet" + (i + 1) + ".xml", new XElement(S + "worksheet", widths, data));
                }
            }
        }
    }

    /// <summary>
    /// Reads the Excel registration (MainForm.ExcelRegistrationImport.cs): sheet "Meldung" with the labels Wettkampf,
    /// Datum and Gastverein in column A and their values in column B; sheet "Schützen" and sheet
    /// "Starts" with one header row each. Sheet names and labels are compared without case and
    /// punctuation; header cells may carry a trailing "*".
    /// </summary>
    internal static class XlsxLite
    {
        internal static RegistrationImportFile ReadRegistrationTemplate(string path)
        {
            // The sheet names are read once and reused for all three lookups.
            var names = W2510FormatsCore.SheetNames(path).ToList();
            Func<string, W2510Table> sheet = wanted =>
            {
                // Names are compared by this class's Key, so "Schuetzen" and "Schützen" find the
                // same sheet.
                string name = names.FirstOrDefault(x => Key(x) == Key(wanted));
                // A missing sheet throws with its wanted name in the message.
                if (name == null) throw new InvalidDataException("Das Blatt „" + wanted + "“ fehlt in der Meldedatei.");
                return W2510FormatsCore.ReadXlsx(path, name);
            };
            // Competition name and guest club stay "" when the Meldung sheet lacks them.
            var result = new RegistrationImportFile { CompetitionName = "", GuestClub = "" };
            // Table makes the first non-blank row the headers, so the Headers are put back in
            // front of the rows to keep that first label.
            W2510Table head = sheet("Meldung"); string dateText = null;
            foreach (List<string> row in new[] { head.Headers }.Concat(head.Rows))
            {
                // The label is read from column A and the value from column B; a later row with
                // the same label overrides an earlier one.
                string key = row.Count > 0 ? Key(row[0]) : "", value = row.Count > 1 ? (row[1] ?? "").Trim() : "";
                if (key == "wettkampf" || key == "wettkampfname") result.CompetitionName = value;
                else if (key == "datum" || key == "wettkampfdatum") dateText = value;
                else if (key == "gastverein" || key == "verein") result.GuestClub = value;
            }
            DateTime date;
            // The date may be text in any TryDate format or a serial; a missing date gives null
            // text and fails here.
            if (!W2510FormatsCore.TryDate(dateText, out date)) throw new InvalidDataException("Das Wettkampfdatum im Blatt „Meldung“ fehlt oder ist ungültig: " + dateText);
            // Any time of day is dropped.
            result.CompetitionDate = date.Date;
            result.MemberRows = Rows(sheet("Schützen"));
            result.StartRows = Rows(sheet("Starts"));
            return result;
        }

        /// <summary>
        /// Lowered, "ü" spelled "ue", then only letters and digits kept.
        /// </summary>
        static string Key(string text) { return new string((text ?? "").ToLowerInvariant().Replace("ü", "ue").Where(char.IsLetterOrDigit).ToArray()); }

        static List<Dictionary<string, string>> Rows(W2510Table table)
        {
            // "Name *" becomes "Name"; a header that ends up empty is skipped below.
            var headers = table.Headers.Select(x => (x ?? "").Trim().TrimEnd('*', ' ')).ToList();
            // Headers repeating ignoring case keep their first column; rows were padded by Table,
            // so every header index exists in each row.
            return table.Rows.Select(r => Enumerable.Range(0, headers.Count).Where(i => headers[i] != "").GroupBy(i => headers[i], StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => (r[g.First()] ?? "").Trim(), StringComparer.OrdinalIgnoreCase)).ToList();
        }
    }
}
