/*
 * Defines the XML-serialized types for starter-list exchange between installations, catalogue
 * contributions, module switches and the local exchange store, plus helpers that read and write
 * them and build a mail draft. W1800Storage turns a package into XML bytes, zips them together
 * with their SHA-256 hex, and hands the write to W2510FormatsCore.Atomic with a check that reads
 * the temporary file back through LoadStarterPackage. Loading reverses this: both zip entries must
 * be present, the hash must match before the XML is parsed, and the id and type are validated.
 * Settings and store live in the data folder, where a missing file gives defaults. W1800Mail
 * writes a multipart .eml and opens it through the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>Switches of the extension modules (9.3); stored as W1800-Einstellungen.xml in the data folder.</summary>
    public class W1800FeatureSettings
    {
        /// <summary>
        /// XmlSerializer runs these initializers before applying the elements it finds, so a
        /// settings file missing an element keeps these values. Without a settings file, Load
        /// returns an instance with these defaults.
        /// </summary>
        public bool StarterExchangeEnabled { get; set; } = true;
        public bool StarterExchangeImportEnabled { get; set; } = true;
        public bool StarterExchangeExportEnabled { get; set; } = true;
        public string LocalClubId { get; set; } = "";
        public string ReplyToEmail { get; set; } = "";
    }

    /// <summary>An invitation (.wsx) or a starter submission (.wss) between two W installations.</summary>
    public class W1800StarterPackage
    {
        /// <summary>
        /// Each newly constructed package gets a fresh GUID in "N" form (32 hex digits, no
        /// hyphens); on load the serialized value replaces it when the element is present.
        /// </summary>
        public string PackageId { get; set; } = Guid.NewGuid().ToString("N");
        /// <summary>"Invitation" or "Submission".</summary>
        public string PackageType { get; set; } = "";
        public string ParentPackageId { get; set; } = "";
        public int Revision { get; set; } = 1;
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public string SenderName { get; set; } = "";
        public string SenderVersion { get; set; } = "";
        public string CompetitionId { get; set; } = "";
        public string CompetitionName { get; set; } = "";
        public DateTime CompetitionDate { get; set; }
        public DateTime Deadline { get; set; }
        public string ClubId { get; set; } = "";
        public string HostClubId { get; set; } = "";
        public string HostClubName { get; set; } = "";
        public string GuestClubId { get; set; } = "";
        public string GuestClubName { get; set; } = "";
        public string Contact { get; set; } = "";
        public string ReplyToEmail { get; set; } = "";
        /// <summary>
        /// These lists start empty, so a package built in code can be filled without null checks.
        /// </summary>
        public List<string> AllowedDisciplines { get; set; } = new List<string>();
        public List<string> AllowedClasses { get; set; } = new List<string>();
        public List<string> AllowedStarts { get; set; } = new List<string>();
        public List<W1800StarterEntry> Entries { get; set; } = new List<W1800StarterEntry>();
    }

    public class W1800StarterEntry
    {
        public string RecordId { get; set; } = "";
        public int Revision { get; set; } = 1;
        /// <summary>"neu", "geändert" or "abgemeldet".</summary>
        public string Status { get; set; } = "neu";
        public string MemberId { get; set; } = "";
        public string ExternalMemberId { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Gender { get; set; } = "";
        public string BirthDate { get; set; } = "";
        public string ClubId { get; set; } = "";
        public string ClubName { get; set; } = "";
        public string Discipline { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string StartLabel { get; set; } = "";
        public string Team { get; set; } = "";
    }

    public class W1800ExchangeAuditRecord
    {
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public string Action { get; set; } = "";
        public string PackageId { get; set; } = "";
        public string ParentPackageId { get; set; } = "";
        public string CompetitionId { get; set; } = "";
        public string ClubName { get; set; } = "";
        public int Revision { get; set; }
        public int NewRecords { get; set; }
        public int UpdatedRecords { get; set; }
        public int RemovedRecords { get; set; }
        public int SkippedRecords { get; set; }
        public string SourceFile { get; set; } = "";
        public string OutputFile { get; set; } = "";
        public string Details { get; set; } = "";
    }

    /// <summary>Invitations read or created, submissions sent or taken over, and the audit log; stored as W1800-Starteraustausch.xml.</summary>
    public class W1800ExchangeStoreData
    {
        /// <summary>
        /// LoadExchangeStore drops null items from these three lists right after reading.
        /// </summary>
        public List<W1800StarterPackage> Invitations { get; set; } = new List<W1800StarterPackage>();
        public List<W1800StarterPackage> Submissions { get; set; } = new List<W1800StarterPackage>();
        public List<W1800ExchangeAuditRecord> Audit { get; set; } = new List<W1800ExchangeAuditRecord>();
    }

    /// <summary>A catalogue contribution (.wcat or .xml): new disciplines and organizations, taken over only where new.</summary>
    public class W1800CatalogPackage
    {
        public string PackageId { get; set; } = "";
        public string SenderName { get; set; } = "";
        public string SourceSystem { get; set; } = "";
        public List<W1800CatalogDiscipline> Disciplines { get; set; } = new List<W1800CatalogDiscipline>();
        public List<W1800CatalogOrganization> Organizations { get; set; } = new List<W1800CatalogOrganization>();
    }

    public class W1800CatalogDiscipline
    {
        public string Id { get; set; } = "";
        public string Federation { get; set; } = "";
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string WeaponType { get; set; } = "";
        public string Distance { get; set; } = "";
        public int SeriesCount { get; set; }
        public int ShotsPerSeries { get; set; }
        public decimal MaxPerShot { get; set; }
        public string TimeText { get; set; } = "";
        public string Position { get; set; } = "";
        public string Target { get; set; } = "";
        public string RuleVersion { get; set; } = "";
        public string SourceNote { get; set; } = "";
    }

    public class W1800CatalogOrganization
    {
        public string Id { get; set; } = "";
        public string OrganizationCode { get; set; } = "";
        public string Name { get; set; } = "";
        public string ShortName { get; set; } = "";
        public string OrganizationType { get; set; } = "";
        public string Federation { get; set; } = "";
        public string Region { get; set; } = "";
    }

    /// <summary>
    /// Files of the starter-list exchange. A package file is a zip holding W-STARTER.xml and its
    /// SHA-256 (W-STARTER.sha256); a package whose checksum does not match is refused.
    /// </summary>
    internal static class W1800Storage
    {
        /// <summary>
        /// The first two names are files in the data folder; the last two are the entry names
        /// inside a package zip.
        /// </summary>
        const string SettingsFile = "W1800-Einstellungen.xml", StoreFile = "W1800-Starteraustausch.xml", PackageEntry = "W-STARTER.xml", HashEntry = "W-STARTER.sha256";


        /// <summary>
        /// UTF8Encoding(false) writes no byte-order mark. Flush must come before ToArray, or bytes
        /// still buffered in the writer would be missing. For starter packages, these exact bytes
        /// are both zipped and hashed.
        /// </summary>
        static byte[] ToXml<T>(T value)
        {
            using (var stream = new MemoryStream()) using (var writer = new StreamWriter(stream, new UTF8Encoding(false))) { new XmlSerializer(typeof(T)).Serialize(writer, value); writer.Flush(); return stream.ToArray(); }
        }

        static T FromXml<T>(Stream stream) { return (T)new XmlSerializer(typeof(T)).Deserialize(stream); }

        /// <summary>A missing file gives defaults; an unreadable one is an error, so it is never silently overwritten.</summary>
        static T Load<T>(string folder, string name) where T : new()
        {
            // A missing file yields new T(). A file that exists but fails to parse lets the
            // serializer's exception propagate, which stops the caller before anything is saved.
            string path = Path.Combine(folder, name);
            if (!File.Exists(path)) return new T();
            using (var stream = File.OpenRead(path)) return FromXml<T>(stream);
        }

        static void Replace(string path, Action<string> write)
        {
            // The target's directory is created first because the folder may not exist yet.
            // Replace passes an empty check delegate, so settings and store get no read-back.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            W2510FormatsCore.Atomic(path, write, delegate { });
        }

        internal static W1800FeatureSettings LoadSettings(string dataDirectory) { return Load<W1800FeatureSettings>(dataDirectory, SettingsFile); }
        internal static void SaveSettings(string dataDirectory, W1800FeatureSettings settings) { Replace(Path.Combine(dataDirectory, SettingsFile), temp => File.WriteAllBytes(temp, ToXml(settings))); }

        internal static W1800ExchangeStoreData LoadExchangeStore(string dataDirectory)
        {
            W1800ExchangeStoreData store = Load<W1800ExchangeStoreData>(dataDirectory, StoreFile);
            // Null items are removed so callers can iterate the lists without null checks.
            store.Invitations.RemoveAll(x => x == null); store.Submissions.RemoveAll(x => x == null); store.Audit.RemoveAll(x => x == null);
            return store;
        }

        internal static void SaveExchangeStore(string dataDirectory, W1800ExchangeStoreData store) { Replace(Path.Combine(dataDirectory, StoreFile), temp => File.WriteAllBytes(temp, ToXml(store))); }

        /// <summary>Writes the package and reads it back before it replaces the target.</summary>
        internal static void SaveStarterPackage(string path, W1800StarterPackage package)
        {
            // The type is checked before any file is written, so no package of an unknown type is
            // produced.
            if (package.PackageType != "Invitation" && package.PackageType != "Submission") throw new InvalidDataException("Unbekannter Pakettyp: " + package.PackageType);
            // Serializing once, outside the write delegate, means the zipped entry and its hash
            // come from the same byte array.
            byte[] xml = ToXml(package);
            W2510FormatsCore.Atomic(path, delegate(string temp)
            {
                // FileMode.CreateNew throws if the temporary file already exists rather than
                // overwriting it.
                using (var file = new FileStream(temp, FileMode.CreateNew)) using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
                {
                    using (Stream entry = zip.CreateEntry(PackageEntry).Open()) entry.Write(xml, 0, xml.Length);
                    // The checksum entry holds the hex string of the XML bytes, written as ASCII.
                    using (var entry = new StreamWriter(zip.CreateEntry(HashEntry).Open(), Encoding.ASCII)) entry.Write(W1101Installation.Sha256Hex(xml));
                }
            }, delegate(string temp)
            {
                // The read-back runs the full load path, including the hash comparison. Any
                // difference in id, revision or entry count throws InvalidDataException.
                W1800StarterPackage check = LoadStarterPackage(temp);
                if (check.PackageId != package.PackageId || check.Revision != package.Revision || check.Entries.Count != package.Entries.Count) throw new InvalidDataException("Das Paket konnte nicht fehlerfrei gelesen werden.");
            });
        }

        internal static W1800StarterPackage LoadStarterPackage(string path)
        {
            byte[] xml; string hash;
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    // Both the XML entry and the checksum entry must be present; an archive with
                    // only one of them is refused as not a package.
                    ZipArchiveEntry data = zip.GetEntry(PackageEntry), sum = zip.GetEntry(HashEntry);
                    if (data == null || sum == null) throw new InvalidDataException("Die Datei ist kein W-Starteraustauschpaket.");
                    using (var stream = new MemoryStream()) using (Stream entry = data.Open()) { entry.CopyTo(stream); xml = stream.ToArray(); }
                    // Trimming lets a checksum file with a trailing newline or spaces still match.
                    using (var reader = new StreamReader(sum.Open(), Encoding.ASCII)) hash = reader.ReadToEnd().Trim();
                }
            }
            catch (InvalidDataException) { throw; }
            catch (Exception ex) { throw new InvalidDataException("Die Datei ist kein W-Starteraustauschpaket: " + ex.Message, ex); }
            // The hash is compared before deserializing, so altered content is never parsed. The
            // comparison ignores case, so upper- and lower-case hex both match. If the XML matches
            // its hash but cannot be parsed, the serializer's exception surfaces unwrapped.
            if (!string.Equals(hash, W1101Installation.Sha256Hex(xml), StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Die Prüfsumme (SHA-256) des Pakets stimmt nicht. Die Datei wurde verändert oder ist beschädigt.");
            W1800StarterPackage package;
            using (var stream = new MemoryStream(xml)) package = FromXml<W1800StarterPackage>(stream);
            // && binds tighter than ||. The package is refused if its id is blank, or if its type
            // is neither "Invitation" nor "Submission".
            if (string.IsNullOrWhiteSpace(package.PackageId) || package.PackageType != "Invitation" && package.PackageType != "Submission") throw new InvalidDataException("Das Paket hat keine gültige Kennung oder keinen gültigen Typ.");
            package.Entries.RemoveAll(x => x == null);
            return package;
        }

        /// <summary>Disciplines need a code and a name, organizations a name; anything else refuses the whole package.</summary>
        internal static W1800CatalogPackage LoadCatalogPackage(string path)
        {
            W1800CatalogPackage package;
            // XmlSerializer reports malformed XML as InvalidOperationException, with the useful
            // detail usually in the inner exception. Errors from opening the file are not caught
            // here.
            try { using (var stream = File.OpenRead(path)) package = FromXml<W1800CatalogPackage>(stream); }
            catch (InvalidOperationException ex) { throw new InvalidDataException("Die Datei ist keine Katalogergänzung: " + (ex.InnerException ?? ex).Message, ex); }
            package.Disciplines.RemoveAll(x => x == null); package.Organizations.RemoveAll(x => x == null);
            if (string.IsNullOrWhiteSpace(package.PackageId)) throw new InvalidDataException("Die Katalogergänzung hat keine Paketkennung.");
            // Validation is all or nothing: one discipline lacking a code or name, or one
            // organization lacking a name, rejects the whole package.
            if (package.Disciplines.Any(x => string.IsNullOrWhiteSpace(x.Code) || string.IsNullOrWhiteSpace(x.Name)) || package.Organizations.Any(x => string.IsNullOrWhiteSpace(x.Name)))
                throw new InvalidDataException("Die Katalogergänzung enthält Datensätze ohne Code oder Namen.");
            return package;
        }

        /// <summary>The same parts (trimmed, case ignored) always give the same 32-character id.</summary>
        internal static string StableId(string kind, string a, string b, string c, string d, string e)
        {
            // Each part is trimmed and upper-cased invariantly, and null counts as empty. Joining
            // with U+001F keeps ("AB","C") and ("A","BC") distinct. For example, " dsu " and "DSU"
            // give the same text.
            string text = string.Join("\u001f", new[] { kind, a, b, c, d, e }.Select(x => (x ?? "").Trim().ToUpperInvariant()).ToArray());
            // The id is the first 32 characters of the hex digest, so it depends only on the six
            // normalized parts.
            return W1101Installation.Sha256Hex(Encoding.UTF8.GetBytes(text)).Substring(0, 32);
        }
    }

    internal static class W1800Mail
    {
        /// <summary>
        /// Writes an unsent .eml draft (X-Unsent: 1) with the files attached into the data folder's
        /// Versand-Entwuerfe and opens it with the default mail program through the shell. Returns
        /// false when the draft cannot be written or opened.
        /// </summary>
        internal static bool OpenDraft(string to, string subject, string body, params string[] attachments)
        {
            try
            {
                string folder = W1703DataSeparation.ValidateLocalCStoragePolicy(Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), "Versand-Entwuerfe"), "lokale Versandentwürfe");
                Directory.CreateDirectory(folder);
                // The name combines a millisecond timestamp with 8 hex characters of a GUID, so
                // two drafts in the same millisecond still get different files.
                string path = Path.Combine(folder, "W-Entwurf-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml");
                // The boundary starts with dashes, which never occur in base64, so no encoded body
                // or attachment line can match it.
                string boundary = "----W1800" + Guid.NewGuid().ToString("N");
                // This builds a MIME encoded-word (UTF-8, base64), so subjects and file names with
                // umlauts survive in ASCII headers.
                Func<string, string> word = x => "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(x ?? "")) + "?=";
                var mail = new StringBuilder();
                // Header lines end in CRLF, and the empty line ends the header block. The
                // recipient is trimmed but not encoded.
                mail.Append("X-Unsent: 1\r\nTo: " + (to ?? "").Trim() + "\r\nSubject: " + word(subject) + "\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");
                // InsertLineBreaks splits the base64 into 76-character lines, keeping the body
                // within MIME line-length limits.
                mail.Append("--" + boundary + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes(body ?? ""), Base64FormattingOptions.InsertLineBreaks) + "\r\n");
                // A null attachments array counts as none, and blank paths are skipped.
                foreach (string file in (attachments ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)))
                {
                    // Only .pdf gets a specific content type; every other extension is sent as
                    // application/octet-stream.
                    string name = word(Path.GetFileName(file)), type = Path.GetExtension(file).Equals(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "application/octet-stream";
                    mail.Append("--" + boundary + "\r\nContent-Type: " + type + "; name=\"" + name + "\"\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=\"" + name + "\"\r\n\r\n");
                    // Each attachment is read fully into memory. An unreadable or missing file
                    // throws, which ends in the catch and returns false with no draft written.
                    mail.Append(Convert.ToBase64String(File.ReadAllBytes(file), Base64FormattingOptions.InsertLineBreaks) + "\r\n");
                }
                // The closing delimiter carries a trailing "--" to end the multipart body.
                mail.Append("--" + boundary + "--\r\n");
                // The file is written without a byte-order mark, so it starts directly with the
                // X-Unsent header.
                File.WriteAllText(path, mail.ToString(), new UTF8Encoding(false));
                MainForm.ShellOpen(path);
                return true;
            }
            catch { return false; }
        }
    }
}
