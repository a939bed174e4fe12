using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The list of a document set: revision (yyyyMMddRR) and one entry per language and role,
    /// with path, size, page count and SHA-256. It is the W-DOKUMENTE.xml inside a .wdu and the
    /// one kept beside an installed set.
    /// </summary>
    internal sealed class W6328DocumentCatalog
    {
        internal const string FileName = "W-DOKUMENTE.xml";
        private static readonly string[] Roles = { "KURZ", "STANDARD", "KOMPLETT", "FLYER", "COMBO" };

        internal sealed class Document
        {
            internal string Language, Role, RelativePath, Sha256;
            internal long Size;
            internal int Pages;
        }

        public long Revision { get; private set; }
        public List<Document> Documents { get; private set; }

        public Document Find(string language, string role)
        {
            return Documents.FirstOrDefault(x => x.Language == language && x.Role == role);
        }

        /// <summary>
        /// Refuses anything that is not a clean list: unknown role, a path other than
        /// LANGUAGE/file name, a repeated language/role pair, a size, page count or hash out of
        /// form.
        /// </summary>
        internal static W6328DocumentCatalog Load(Stream stream)
        {
            XDocument document;
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                document = XDocument.Load(reader);
            XElement root = document.Root;
            long revision;
            if (root == null || root.Name.LocalName != "W-DOKUMENTE" || !long.TryParse((string)root.Attribute("Revision"), NumberStyles.None, CultureInfo.InvariantCulture, out revision) || revision <= 0)
                throw new InvalidDataException("Die Dokumentliste W-DOKUMENTE.xml fehlt oder hat keine gültige Revision.");
            W6328DocumentCatalog catalog = new W6328DocumentCatalog { Revision = revision, Documents = new List<Document>() };
            foreach (XElement element in root.Elements("Dokument"))
            {
                long size; int pages;
                Document entry = new Document
                {
                    Language = ((string)element.Attribute("Sprache") ?? "").Trim(), Role = ((string)element.Attribute("Rolle") ?? "").Trim(),
                    RelativePath = ((string)element.Attribute("Datei") ?? "").Trim(), Sha256 = ((string)element.Attribute("Sha256") ?? "").Trim().ToLowerInvariant()
                };
                string name = entry.RelativePath.StartsWith(entry.Language + "/", StringComparison.Ordinal) ? entry.RelativePath.Substring(entry.Language.Length + 1) : "";
                if (!Regex.IsMatch(entry.Language, "^[A-Z]{2}$") || !Roles.Contains(entry.Role) || name.Length == 0 || name.IndexOfAny(new[] { '/', '\\', ':' }) >= 0 || name.StartsWith(".", StringComparison.Ordinal)
                    || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !Regex.IsMatch(entry.Sha256, "^[0-9a-f]{64}$")
                    || !long.TryParse((string)element.Attribute("Bytes"), NumberStyles.None, CultureInfo.InvariantCulture, out size) || size <= 0
                    || !int.TryParse((string)element.Attribute("Seiten"), NumberStyles.None, CultureInfo.InvariantCulture, out pages) || pages <= 0)
                    throw new InvalidDataException("Ungültiger Eintrag in der Dokumentliste: " + element);
                if (catalog.Find(entry.Language, entry.Role) != null) throw new InvalidDataException("Doppelter Eintrag in der Dokumentliste: " + entry.Language + " " + entry.Role);
                entry.Size = size; entry.Pages = pages;
                catalog.Documents.Add(entry);
            }
            if (catalog.Documents.Count == 0) throw new InvalidDataException("Die Dokumentliste enthält keine Dokumente.");
            return catalog;
        }

        internal XDocument ToXml()
        {
            return new XDocument(new XElement("W-DOKUMENTE", new XAttribute("Revision", Revision.ToString(CultureInfo.InvariantCulture)),
                Documents.Select(x => new XElement("Dokument", new XAttribute("Sprache", x.Language), new XAttribute("Rolle", x.Role), new XAttribute("Datei", x.RelativePath),
                    new XAttribute("Bytes", x.Size.ToString(CultureInfo.InvariantCulture)), new XAttribute("Seiten", x.Pages.ToString(CultureInfo.InvariantCulture)), new XAttribute("Sha256", x.Sha256)))));
        }
    }

    internal sealed class W6328DocumentUpdateResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public long Revision { get; set; }
    }

    /// <summary>
    /// The help centre's documents. A .wdu (ZIP with W-DOKUMENTE.xml and the files it lists)
    /// installs a checked set into DOKUMENTE in the data folder; every lookup checks size and
    /// SHA-256 again. Without an installed set, the set bundled beside the program
    /// (W1101Documents, the published manuals' table) is used. The published manuals do not ship
    /// with this build, so until a .wdu is imported the help centre shows its "no documents" state.
    /// </summary>
    internal static class W6328DocumentUpdater
    {
        private static string installRoot;

        /// <summary>
        /// DOKUMENTE in the data folder unless set to another folder (tests use a temporary one).
        /// </summary>
        internal static string InstallRoot
        {
            get { return installRoot ?? Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), "DOKUMENTE"); }
            set { installRoot = value; }
        }

        internal static bool HasInstalledDocumentSet
        {
            get
            {
                W6328DocumentCatalog catalog = Installed();
                if (catalog == null) return W1101Documents.HasInstalledDocumentSet;
                string path; int pages;
                return catalog.Documents.All(x => TryGetDocumentPath(x.Language, x.Role, out path, out pages));
            }
        }

        /// <summary>
        /// "D" + date + "-R" + number, e.g. revision 2026111903 gives "D20261119-R3".
        /// </summary>
        internal static string DocumentRevisionText
        {
            get
            {
                W6328DocumentCatalog catalog = Installed();
                if (catalog == null) return W1101Documents.DocumentRevisionText;
                string digits = catalog.Revision.ToString(CultureInfo.InvariantCulture);
                return digits.Length == 10 ? "D" + digits.Substring(0, 8) + "-R" + int.Parse(digits.Substring(8), CultureInfo.InvariantCulture) : "D" + digits;
            }
        }

        internal static string OpenDocumentFolderPath(string language)
        {
            string lang = (language ?? "DE").Trim().ToUpperInvariant();
            return Path.Combine(Installed() != null ? InstallRoot : W1101Documents.OpenDocumentFolderPath, lang);
        }

        /// <summary>
        /// Same language and role rules as W1101Documents.TryGetDocumentPath (region suffix
        /// dropped, long role names, COMBO only in German); a file of the wrong size or hash is not
        /// found.
        /// </summary>
        internal static bool TryGetDocumentPath(string language, string role, out string path, out int pages)
        {
            path = ""; pages = 0;
            W6328DocumentCatalog catalog = Installed();
            if (catalog == null) return W1101Documents.TryGetDocumentPath(language, role, out path, out pages);
            string lang = (language ?? "DE").Trim().ToUpperInvariant(); int dash = lang.IndexOf('-'); if (dash > 0) lang = lang.Substring(0, dash);
            string kind = (role ?? "").Trim().ToUpperInvariant(); if (kind == "KURZANLEITUNG") kind = "KURZ"; if (kind == "AUSFUEHRLICH") kind = "KOMPLETT";
            if (kind == "COMBO") lang = "DE";
            W6328DocumentCatalog.Document entry = catalog.Find(lang, kind);
            if (entry == null) return false;
            try
            {
                string full = Path.Combine(InstallRoot, entry.RelativePath.Replace('/', Path.DirectorySeparatorChar));
                FileInfo file = new FileInfo(full);
                if (!file.Exists || file.Length != entry.Size) return false;
                if (W1703DataSeparation.Sha256File(full) != entry.Sha256) return false;
                path = full; pages = entry.Pages; return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>
        /// Checks the whole .wdu before anything is installed: its list, every file's size and
        /// hash, and the revision (not older than the bundled or installed set; the bundled
        /// revision only with exactly the bundled content). The set is unpacked into a staging
        /// folder and swapped in as a whole, so a failed import leaves the previous set.
        /// </summary>
        internal static W6328DocumentUpdateResult Import(string path)
        {
            string staging = null;
            try
            {
                string root = InstallRoot;
                Directory.CreateDirectory(Path.GetDirectoryName(root));
                staging = root + ".neu-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                W6328DocumentCatalog catalog;
                using (ZipArchive archive = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
                {
                    ZipArchiveEntry list = archive.GetEntry(W6328DocumentCatalog.FileName);
                    if (list == null) throw new InvalidDataException("Die Datei ist kein W-Dokumentupdate: " + W6328DocumentCatalog.FileName + " fehlt.");
                    using (Stream stream = list.Open()) catalog = W6328DocumentCatalog.Load(stream);
                    W6328DocumentCatalog installed = Installed();
                    if (catalog.Revision < W1101Documents.DocumentRevision || (installed != null && catalog.Revision < installed.Revision))
                        throw new InvalidDataException("Der Dokumentstand " + catalog.Revision + " ist älter als der vorhandene Stand.");
                    if (catalog.Revision == W1101Documents.DocumentRevision && !W1101Documents.MatchesBundledContent(catalog))
                        throw new InvalidDataException("Das Dokumentupdate trägt die Revision des mitgelieferten Stands, aber einen anderen Inhalt.");
                    foreach (W6328DocumentCatalog.Document document in catalog.Documents)
                    {
                        ZipArchiveEntry entry = archive.GetEntry(document.RelativePath);
                        if (entry == null) throw new InvalidDataException("Im Dokumentupdate fehlt " + document.RelativePath + ".");
                        string target = Path.Combine(staging, document.RelativePath.Replace('/', Path.DirectorySeparatorChar));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream input = entry.Open()) using (FileStream output = File.Create(target)) input.CopyTo(output);
                        if (new FileInfo(target).Length != document.Size || W1703DataSeparation.Sha256File(target) != document.Sha256)
                                throw new InvalidDataException("Größe oder SHA-256 von " + document.RelativePath + " stimmt nicht mit der Dokumentliste überein.");
                    }
                }
                catalog.ToXml().Save(Path.Combine(staging, W6328DocumentCatalog.FileName));
                string previous = root + ".alt-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                if (Directory.Exists(root)) Directory.Move(root, previous);
                Directory.Move(staging, root);
                staging = null;
                try { if (Directory.Exists(previous)) Directory.Delete(previous, true); } catch { }
                return new W6328DocumentUpdateResult { Success = true, Revision = catalog.Revision, Message = "Das Dokumentupdate wurde geprüft und installiert.\r\n\r\nDokumentstand: " + DocumentRevisionText + "\r\nDokumente: " + catalog.Documents.Count + "\r\nOrdner: " + root };
            }
            catch (Exception ex)
            {
                return new W6328DocumentUpdateResult { Success = false, Message = "Das Dokumentupdate wurde nicht installiert. Die bisherigen Dokumente bleiben unverändert.\r\n\r\n" + ex.Message };
            }
            finally
            {
                try { if (staging != null && Directory.Exists(staging)) Directory.Delete(staging, true); } catch { }
            }
        }

        /// <summary>
        /// The installed list, or null when none is installed or it cannot be read.
        /// </summary>
        private static W6328DocumentCatalog Installed()
        {
            try
            {
                string file = Path.Combine(InstallRoot, W6328DocumentCatalog.FileName);
                if (!File.Exists(file)) return null;
                using (FileStream stream = File.OpenRead(file)) return W6328DocumentCatalog.Load(stream);
            }
            catch { return null; }
        }
    }
}
