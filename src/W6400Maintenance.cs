using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The operation history of the maintenance centre: one line per event in
    /// Betrieb\W-BETRIEBSHISTORIE.txt inside the data folder ("time | category | text"). Writing
    /// it never throws; a failure comes back as false with the reason.
    /// </summary>
    internal static class W6400OperationStore
    {
        internal const string BackupCategory = "Sicherung";

        private static string HistoryFile(string dataDirectory)
        {
            return Path.Combine(dataDirectory ?? "", "Betrieb", "W-BETRIEBSHISTORIE.txt");
        }

        /// <summary>
        /// Creates the history with its header line when missing and checks that it can be
        /// written. state is the history path on success and the reason otherwise.
        /// </summary>
        internal static bool EnsureInstalled(string dataDirectory, out string state)
        {
            try
            {
                string file = HistoryFile(dataDirectory);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                if (!File.Exists(file)) File.WriteAllText(file, "W-Betriebshistorie " + W1703EditionConfig.DisplayVersion + Environment.NewLine, new UTF8Encoding(true));
                using (new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { }
                state = file;
                return true;
            }
            catch (Exception ex) { state = ex.Message; return false; }
        }

        /// <summary>
        /// target is the history path on success and the error text on failure, which callers
        /// show in their warning.
        /// </summary>
        internal static bool RecordEvent(string dataDirectory, string category, string text, out string target)
        {
            if (!EnsureInstalled(dataDirectory, out target)) return false;
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " | " + OneLine(category) + " | " + OneLine(text) + " | " + Environment.MachineName;
                File.AppendAllText(target, line + Environment.NewLine, new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex) { target = ex.Message; return false; }
        }

        /// <summary>
        /// Records a backup with its path and the SHA-256 of the file; an empty path (nothing had
        /// to be saved) is recorded as such.
        /// </summary>
        internal static bool RecordBackup(string dataDirectory, bool verified, string backupPath, out string error)
        {
            string text;
            if (string.IsNullOrWhiteSpace(backupPath)) text = "nicht erforderlich (leerer Datenbestand)";
            else
            {
                string hash = "";
                try { if (File.Exists(backupPath)) hash = W1703DataSeparation.Sha256File(backupPath); } catch (Exception ex) { hash = ex.Message; }
                text = (verified ? "geprüft: " : "ungeprüft: ") + backupPath + (hash.Length > 0 ? " (SHA-256 " + hash + ")" : " (Datei fehlt)");
            }
            return RecordEvent(dataDirectory, BackupCategory, text, out error);
        }

        /// <summary>
        /// The last count history lines, oldest first; none when the history is missing.
        /// </summary>
        internal static List<string> Recent(string dataDirectory, int count, string category = null)
        {
            try
            {
                string file = HistoryFile(dataDirectory);
                if (!File.Exists(file)) return new List<string>();
                IEnumerable<string> lines = File.ReadAllLines(file, Encoding.UTF8).Skip(1).Where(x => x.Trim().Length > 0);
                if (category != null) lines = lines.Where(x => x.Split('|').Length > 1 && x.Split('|')[1].Trim() == category);
                List<string> all = lines.ToList();
                return all.Skip(Math.Max(0, all.Count - count)).ToList();
            }
            catch { return new List<string>(); }
        }

        private static string OneLine(string value)
        {
            return (value ?? "").Replace("\r", " ").Replace("\n", " ").Replace("|", "/").Trim();
        }
    }

    /// <summary>
    /// Outcome of a .wfd import: conflicts (local records kept) and one message per record.
    /// </summary>
    internal sealed class W6400DisciplineImportReport
    {
        public int Conflicts { get; set; }
        public List<string> Messages { get; private set; }

        public W6400DisciplineImportReport() { Messages = new List<string>(); }

        public string ToDisplayText()
        {
            return (Conflicts > 0 ? "Import mit " + Conflicts + " Konflikt(en) abgeschlossen; die lokalen Stände bleiben in diesen Fällen erhalten." : "Import abgeschlossen.")
                + (Messages.Count == 0 ? "" : "\r\n\r\n" + string.Join("\r\n", Messages));
        }
    }

    /// <summary>
    /// Free (custom) disciplines: stable identity (DisciplineId, owner customer), editing with
    /// variants for foreign records, and the .wfd exchange file. A .wfd is XML with root
    /// W-FREIE-DISZIPLINEN whose PayloadSha256 attribute covers its records, so a changed file is
    /// refused before any record is taken.
    /// </summary>
    internal static class W6400FreeDisciplineService
    {
        private const string FileFormat = "W6400-FREIE-DISZIPLINEN-1";

        internal static List<CustomDisciplineRecord> CloneRecords(List<CustomDisciplineRecord> records)
        {
            if (records == null) return new List<CustomDisciplineRecord>();
            XmlSerializer serializer = new XmlSerializer(typeof(List<CustomDisciplineRecord>));
            using (MemoryStream buffer = new MemoryStream())
            {
                serializer.Serialize(buffer, records.Where(x => x != null).ToList());
                buffer.Position = 0;
                return (List<CustomDisciplineRecord>)serializer.Deserialize(buffer);
            }
        }

        /// <summary>
        /// Older records lack identity: they get "WFD-" + their Id as DisciplineId and this
        /// installation as owner, so the same record keeps the same id on every workstation.
        /// </summary>
        internal static void EnsureMetadata(CustomDisciplineRecord record)
        {
            if (record == null) return;
            if (string.IsNullOrWhiteSpace(record.Id)) record.Id = Guid.NewGuid().ToString("N");
            if (string.IsNullOrWhiteSpace(record.DisciplineId)) record.DisciplineId = "WFD-" + record.Id;
            if (string.IsNullOrWhiteSpace(record.OwnerCustomerId)) record.OwnerCustomerId = W1703EditionConfig.CustomerId;
            if (record.Revision < 1) record.Revision = 1;
            if (string.IsNullOrWhiteSpace(record.SourceSystem)) record.SourceSystem = "W";
            if (string.IsNullOrWhiteSpace(record.RecordStatus)) record.RecordStatus = "aktiv";
        }

        internal static bool RequiresMetadataMigration(List<CustomDisciplineRecord> records)
        {
            return records != null && records.Any(x => x != null && (string.IsNullOrWhiteSpace(x.Id) || string.IsNullOrWhiteSpace(x.DisciplineId) || string.IsNullOrWhiteSpace(x.OwnerCustomerId)
                || x.Revision < 1 || string.IsNullOrWhiteSpace(x.SourceSystem) || string.IsNullOrWhiteSpace(x.RecordStatus)));
        }

        internal static bool IsOwnedByCurrentCustomer(CustomDisciplineRecord record)
        {
            return record != null && string.Equals((record.OwnerCustomerId ?? "").Trim(), W1703EditionConfig.CustomerId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Created on this installation: owned by the current customer id, by the id it had before
        /// activation (CompatibilityCustomerId), or not yet stamped with an owner.
        /// </summary>
        internal static bool IsSubmittedByCurrentCustomer(CustomDisciplineRecord record)
        {
            return record != null && (string.IsNullOrWhiteSpace(record.OwnerCustomerId) || IsOwnedByCurrentCustomer(record)
                || string.Equals(record.OwnerCustomerId.Trim(), W1703EditionConfig.CompatibilityCustomerId, StringComparison.OrdinalIgnoreCase));
        }

        internal static void Hide(CustomDisciplineRecord record) { if (record != null) record.Hidden = true; }

        internal static void Restore(CustomDisciplineRecord record) { if (record != null) record.Hidden = false; }

        /// <summary>
        /// SHA-256 over the fields that define how the discipline is shot and scored (the note,
        /// the identity and the visibility are left out), trimmed and case-folded.
        /// </summary>
        internal static string SemanticHash(CustomDisciplineRecord record)
        {
            if (record == null) return "";
            string text = string.Join("\n", new[] { record.Code, record.Name, record.WeaponType, record.Caliber, record.Distance, record.TimeText, record.Position, record.Target, record.RuleVersion }
                .Select(x => (x ?? "").Trim().ToUpperInvariant())
                .Concat(new[] { record.SeriesCount.ToString(CultureInfo.InvariantCulture), record.ShotsPerSeries.ToString(CultureInfo.InvariantCulture), record.MaxPerShot.ToString("0.####", CultureInfo.InvariantCulture) }));
            return W1101Installation.Sha256Hex(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// A new record (selected null) is added as this customer's own. An own record, or a
        /// foreign one whose meaning did not change, takes the edited values in place (revision
        /// raised on a semantic change). A foreign record whose meaning changed stays as it is and
        /// the edit is added as this customer's variant pointing back to it (foreignMode true).
        /// </summary>
        internal static CustomDisciplineRecord SaveEditedRecord(List<CustomDisciplineRecord> records, CustomDisciplineRecord selected, CustomDisciplineRecord edited, out bool foreignMode)
        {
            if (records == null) throw new ArgumentNullException("records");
            if (edited == null) throw new ArgumentNullException("edited");
            foreignMode = false;
            if (selected == null)
            {
                edited.Id = Guid.NewGuid().ToString("N"); edited.DisciplineId = ""; edited.OwnerCustomerId = W1703EditionConfig.CustomerId; edited.Revision = 1;
                EnsureMetadata(edited);
                records.Add(edited);
                return edited;
            }
            EnsureMetadata(selected);
            bool changed = !string.Equals(SemanticHash(selected), SemanticHash(edited), StringComparison.OrdinalIgnoreCase);
            if (changed && !IsOwnedByCurrentCustomer(selected))
            {
                foreignMode = true;
                edited.Id = Guid.NewGuid().ToString("N"); edited.DisciplineId = ""; edited.OwnerCustomerId = W1703EditionConfig.CustomerId; edited.Revision = 1;
                edited.OriginDisciplineId = selected.DisciplineId;
                EnsureMetadata(edited);
                records.Add(edited);
                return edited;
            }
            selected.Code = edited.Code; selected.Name = edited.Name; selected.WeaponType = edited.WeaponType; selected.Caliber = edited.Caliber; selected.Distance = edited.Distance;
            selected.SeriesCount = edited.SeriesCount; selected.ShotsPerSeries = edited.ShotsPerSeries; selected.MaxPerShot = edited.MaxPerShot; selected.TimeText = edited.TimeText;
            selected.Position = edited.Position; selected.Target = edited.Target; selected.Note = edited.Note; selected.RuleVersion = edited.RuleVersion;
            if (changed) selected.Revision = Math.Max(1, selected.Revision) + 1;
            return selected;
        }

        /// <summary>
        /// Writes the records (hidden flag cleared) through a temporary file that is read back and
        /// checked; returns the SHA-256 of the written file.
        /// </summary>
        internal static string Export(string path, List<CustomDisciplineRecord> records)
        {
            List<CustomDisciplineRecord> copy = CloneRecords(records);
            foreach (CustomDisciplineRecord record in copy) { EnsureMetadata(record); record.Hidden = false; }
            XElement payload;
            using (MemoryStream buffer = new MemoryStream())
            {
                new XmlSerializer(typeof(List<CustomDisciplineRecord>)).Serialize(buffer, copy);
                buffer.Position = 0;
                payload = XElement.Load(buffer);
            }
            XDocument document = new XDocument(new XElement("W-FREIE-DISZIPLINEN",
                new XAttribute("Format", FileFormat), new XAttribute("CustomerId", W1703EditionConfig.CustomerId),
                new XAttribute("CreatedUtc", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)), new XAttribute("Count", copy.Count),
                new XAttribute("PayloadSha256", PayloadHash(copy)), payload));
            return W6400ReportBuilder.WriteVerifiedTextFile(path, document.ToString(), false);
        }

        /// <summary>
        /// Takes the records of a .wfd into records. onlyMine limits the import to records owned
        /// by this customer. An unknown DisciplineId is added unless its code is already used; a
        /// known one is updated only when it comes with a higher revision. A different content at
        /// the same or a lower revision is a conflict: the local record stays.
        /// </summary>
        internal static W6400DisciplineImportReport Import(string path, List<CustomDisciplineRecord> records, bool onlyMine)
        {
            if (records == null) throw new ArgumentNullException("records");
            List<CustomDisciplineRecord> incoming = ReadFile(File.ReadAllText(path, Encoding.UTF8));
            W6400DisciplineImportReport report = new W6400DisciplineImportReport();
            int added = 0, updated = 0, unchanged = 0, skipped = 0;
            foreach (CustomDisciplineRecord item in incoming)
            {
                string label = item.Code + " – " + item.Name;
                if (string.IsNullOrWhiteSpace(item.DisciplineId) || string.IsNullOrWhiteSpace(item.OwnerCustomerId) || string.IsNullOrWhiteSpace(item.Code) || string.IsNullOrWhiteSpace(item.Name))
                { skipped++; report.Messages.Add("Übersprungen (Kennung, Ersteller, Kürzel oder Bezeichnung fehlt): " + label); continue; }
                if (onlyMine && !IsSubmittedByCurrentCustomer(item)) { skipped++; report.Messages.Add("Übersprungen (fremder Ersteller " + item.OwnerCustomerId + "): " + label); continue; }
                item.Hidden = false;
                CustomDisciplineRecord existing = records.FirstOrDefault(x => x != null && string.Equals(x.DisciplineId, item.DisciplineId, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                {
                    if (records.Any(x => x != null && string.Equals((x.Code ?? "").Trim(), item.Code.Trim(), StringComparison.OrdinalIgnoreCase)))
                    { report.Conflicts++; report.Messages.Add("Konflikt (Kürzel bereits vergeben): " + label); continue; }
                    item.Id = Guid.NewGuid().ToString("N");
                    records.Add(item); added++; report.Messages.Add("Neu: " + label);
                }
                else if (string.Equals(SemanticHash(existing), SemanticHash(item), StringComparison.OrdinalIgnoreCase)) unchanged++;
                else if (item.Revision > existing.Revision)
                {
                    item.Id = existing.Id; item.Hidden = existing.Hidden;
                    records[records.IndexOf(existing)] = item; updated++; report.Messages.Add("Aktualisiert (Revision " + item.Revision + "): " + label);
                }
                else { report.Conflicts++; report.Messages.Add("Konflikt (lokal abweichender Stand, Revision " + existing.Revision + "): " + label); }
            }
            report.Messages.Insert(0, "Neu: " + added + " · Aktualisiert: " + updated + " · Unverändert: " + unchanged + " · Übersprungen: " + skipped + " · Konflikte: " + report.Conflicts);
            return report;
        }

        private static List<CustomDisciplineRecord> ReadFile(string text)
        {
            XDocument document;
            using (XmlReader reader = XmlReader.Create(new StringReader(text), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                document = XDocument.Load(reader);
            XElement root = document.Root;
            if (root == null || root.Name.LocalName != "W-FREIE-DISZIPLINEN" || (string)root.Attribute("Format") != FileFormat)
                throw new InvalidDataException("Die Datei ist kein W-Austausch freier Disziplinen (.wfd).");
            XElement payload = root.Elements().FirstOrDefault();
            if (payload == null) throw new InvalidDataException("Die .wfd-Datei enthält keine Disziplinen.");
            List<CustomDisciplineRecord> records;
            using (XmlReader reader = payload.CreateReader())
                records = ((List<CustomDisciplineRecord>)new XmlSerializer(typeof(List<CustomDisciplineRecord>)).Deserialize(reader)).Where(x => x != null).ToList();
            if (!string.Equals(PayloadHash(records), (string)root.Attribute("PayloadSha256"), StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Die SHA-256-Prüfsumme der .wfd-Datei stimmt nicht. Die Datei wurde verändert oder ist beschädigt.");
            return records;
        }

        /// <summary>
        /// The hash covers the records as XmlSerializer writes them without indentation, so it
        /// does not depend on how the file itself is laid out.
        /// </summary>
        private static string PayloadHash(List<CustomDisciplineRecord> records)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false }))
                    new XmlSerializer(typeof(List<CustomDisciplineRecord>)).Serialize(writer, records);
                return W1101Installation.Sha256Hex(buffer.ToArray());
            }
        }
    }

    /// <summary>
    /// The customer and installation status as one text block.
    /// </summary>
    internal sealed class W6400StatusReport
    {
        public string CompleteText { get; set; }
    }

    /// <summary>
    /// Texts of the maintenance centre: short status, diagnostic report and installation status,
    /// plus the verified writing of such text files.
    /// </summary>
    internal static class W6400ReportBuilder
    {
        internal static string BuildMaintenanceSummary(string dataDirectory, string dataFile, string sharedDataFile, AppData data)
        {
            StringBuilder text = new StringBuilder();
            string state;
            text.AppendLine("W-Wartungszentrum · " + W1703EditionConfig.DisplayVersion + " · " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
            text.AppendLine("Betriebsstatus: " + (W6400OperationStore.EnsureInstalled(dataDirectory, out state) ? "bereit" : "gestört – " + state));
            text.AppendLine("Datenordner: " + dataDirectory);
            text.AppendLine(FileLine("Wettkampfdaten", dataFile, false));
            text.AppendLine(FileLine("Stammdaten", sharedDataFile, false));
            text.AppendLine(Counts(data));
            List<string> backup = W6400OperationStore.Recent(dataDirectory, 1, W6400OperationStore.BackupCategory);
            text.AppendLine("Letzte Sicherung: " + (backup.Count == 0 ? "keine verzeichnet" : backup[0]));
            text.AppendLine("Handbücher: " + (W6328DocumentUpdater.HasInstalledDocumentSet ? "Dokumentstand " + W6328DocumentUpdater.DocumentRevisionText : "keine geprüften Dokumente installiert"));
            text.AppendLine();
            text.AppendLine("Letzte Ereignisse:");
            foreach (string line in W6400OperationStore.Recent(dataDirectory, 8)) text.AppendLine("  " + line);
            return text.ToString();
        }

        /// <summary>
        /// The summary plus environment, data file hashes, the backup folders and the tail of the
        /// error log. It names paths and counts only, never personal record contents.
        /// </summary>
        internal static string BuildDiagnostic(string dataDirectory, string dataFile, string sharedDataFile, AppData data)
        {
            StringBuilder text = new StringBuilder("W-DIAGNOSEBERICHT\r\n\r\n");
            text.AppendLine(BuildMaintenanceSummary(dataDirectory, dataFile, sharedDataFile, data));
            text.AppendLine("Umgebung:");
            text.AppendLine("  Rechner: " + Environment.MachineName + " · Betriebssystem: " + Environment.OSVersion + " · 64 Bit: " + Environment.Is64BitProcess);
            text.AppendLine("  Laufzeit: " + Environment.Version + (Type.GetType("Mono.Runtime") != null ? " (Mono)" : "") + " · Kultur: " + CultureInfo.CurrentCulture.Name);
            text.AppendLine("  Programmordner: " + AppDomain.CurrentDomain.BaseDirectory);
            text.AppendLine("  Version: " + W1703EditionConfig.DisplayVersion + " · " + W1703EditionConfig.InternalVersion + " · " + W1703EditionConfig.TechnicalVersion);
            text.AppendLine("Prüfsummen:");
            text.AppendLine("  " + FileLine("Wettkampfdaten", dataFile, true));
            text.AppendLine("  " + FileLine("Stammdaten", sharedDataFile, true));
            text.AppendLine("Sicherungsordner:");
            foreach (string folder in new[] { "Datenrettung", "AutoSicherungen", "Import-Sicherungen", "Sicherungen" })
            {
                string full = Path.Combine(dataDirectory ?? "", folder);
                text.AppendLine("  " + folder + ": " + (Directory.Exists(full) ? Directory.GetFiles(full, "*", SearchOption.AllDirectories).Length + " Datei(en)" : "nicht vorhanden"));
            }
            string log = Path.Combine(dataDirectory ?? "", "Fehlerprotokoll.txt");
            text.AppendLine("Fehlerprotokoll (letzte Einträge):");
            try { foreach (string line in File.Exists(log) ? File.ReadAllLines(log).Reverse().Take(20).Reverse() : new string[] { "keine Einträge" }) text.AppendLine("  " + line); }
            catch (Exception ex) { text.AppendLine("  nicht lesbar: " + ex.Message); }
            return text.ToString();
        }

        internal static W6400StatusReport BuildInstalledStatus(string dataDirectory, AppData data)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("W – KUNDEN- UND INSTALLATIONSSTATUS");
            text.AppendLine("Erstellt: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
            text.AppendLine();
            text.AppendLine("Programmversion:   " + W1703EditionConfig.DisplayVersion);
            text.AppendLine("Interne Version:   " + W1703EditionConfig.InternalVersion + " · " + W1703EditionConfig.TechnicalVersion);
            text.AppendLine("Kundenkennung:     " + W1703EditionConfig.CustomerId);
            text.AppendLine("Rechner:           " + Environment.MachineName);
            text.AppendLine("Betriebssystem:    " + Environment.OSVersion);
            text.AppendLine("Programmordner:    " + AppDomain.CurrentDomain.BaseDirectory);
            text.AppendLine("Datenordner:       " + dataDirectory);
            text.AppendLine("Handbücher:        " + (W6328DocumentUpdater.HasInstalledDocumentSet ? W6328DocumentUpdater.DocumentRevisionText : "keine geprüften Dokumente installiert"));
            List<string> backup = W6400OperationStore.Recent(dataDirectory, 1, W6400OperationStore.BackupCategory);
            text.AppendLine("Letzte Sicherung:  " + (backup.Count == 0 ? "keine verzeichnet" : backup[0]));
            text.AppendLine();
            text.AppendLine(Counts(data));
            return new W6400StatusReport { CompleteText = text.ToString() };
        }

        /// <summary>
        /// An A4 print page holding the status text as preformatted, HTML-encoded text.
        /// </summary>
        internal static string ToPrintableHtml(W6400StatusReport report)
        {
            return "<!DOCTYPE html>\r\n<html lang=\"de\"><head><meta charset=\"utf-8\"><title>W – Kunden- und Installationsstatus</title>"
                + "<style>@page{size:A4;margin:18mm}body{font-family:'Segoe UI',Arial,sans-serif;color:#111}h1{font-size:18pt;color:#0b4ea2}pre{font-family:Consolas,monospace;font-size:10pt;white-space:pre-wrap}</style></head>\r\n"
                + "<body><h1>W – Kunden- und Installationsstatus</h1><pre>" + WebUtility.HtmlEncode(report == null ? "" : report.CompleteText ?? "") + "</pre></body></html>\r\n";
        }

        /// <summary>
        /// Writes text as UTF-8 (with byte order mark when asked) to path + ".tmp", reads it back
        /// and compares, then moves it in place; returns the SHA-256 of the file.
        /// </summary>
        internal static string WriteVerifiedTextFile(string path, string text, bool byteOrderMark)
        {
            string full = Path.GetFullPath(path);
            string directory = Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            W2510FormatsCore.Atomic(full, temporary => File.WriteAllText(temporary, text ?? "", new UTF8Encoding(byteOrderMark)), delegate(string temporary)
            {
                string back = File.ReadAllText(temporary, Encoding.UTF8);
                if (!string.Equals(back, text ?? "", StringComparison.Ordinal)) throw new IOException("Die geschriebene Datei stimmt nicht mit dem Inhalt überein: " + full);
            });
            return W1703DataSeparation.Sha256File(full);
        }

        private static string FileLine(string label, string path, bool hash)
        {
            try
            {
                FileInfo file = new FileInfo(path ?? "");
                if (string.IsNullOrWhiteSpace(path) || !file.Exists) return label + ": fehlt (" + path + ")";
                return label + ": " + file.FullName + " · " + file.Length.ToString("N0", CultureInfo.CurrentCulture) + " Bytes · " + file.LastWriteTime.ToString("dd.MM.yyyy HH:mm:ss")
                    + (hash ? " · SHA-256 " + W1703DataSeparation.Sha256File(file.FullName) : "");
            }
            catch (Exception ex) { return label + ": nicht lesbar – " + ex.Message; }
        }

        private static string Counts(AppData data)
        {
            if (data == null) return "Datenbestand: nicht geladen";
            Func<System.Collections.ICollection, int> n = list => list == null ? 0 : list.Count;
            return "Datenbestand: " + n(data.Competitions) + " Wettkämpfe · " + (data.Competitions ?? new List<CompetitionRecord>()).Where(x => x != null && x.Participants != null).Sum(x => x.Participants.Count) + " Teilnehmer · "
                + n(data.Members) + " Mitglieder · " + n(data.Organizations) + " Organisationen · " + n(data.StartRegistrations) + " Startmeldungen · "
                + n(data.CustomDisciplines) + " freie Disziplinen · " + n(data.MobileSessions) + " M-Datensätze · " + n(data.InvitationCampaigns) + " Einladungen";
        }
    }
}
