/*
 * Checks a fixed set of bundled PDF manuals, one entry per language and role, in two ways.
 * MatchesBundledContent compares a catalog's metadata against the table. TryGetDocumentPath checks
 * the real file in the DOKUMENTE folder next to the executable by size and SHA-256, then returns
 * its path and page count. HasInstalledDocumentSet runs that file check for every entry. All
 * lookups go through the private Documents table, so a new manual means editing that table
 * together with DocumentCount and TotalPageCount.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SchiesssportManagerW
{
    internal static class W1101Documents
    {
        /// <summary>
        /// DocumentCount equals the number of entries in Documents (33, one of them COMBO), and
        /// TotalPageCount equals the sum of their Pages values (589). Both must be kept in step
        /// with the table by hand.
        /// </summary>
        internal const int DocumentCount = 33; internal const long DocumentRevision = 2026111903; internal const int TotalPageCount = 589;
        internal static string DocumentRevisionText { get { return "D" + "202611" + "19-R3"; } }
        /// <summary>
        /// Resolved against the application base directory, not the working directory, so the
        /// result does not depend on how the program was started.
        /// </summary>
        internal static string OpenDocumentFolderPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DOKUMENTE"); } }
        /// <summary>
        /// Opens and hashes every file, so the cost grows with the whole set. It returns false at
        /// the first entry whose file is missing, has another size, is unreadable or hashes
        /// differently.
        /// </summary>
        internal static bool HasInstalledDocumentSet
        {
            get
            {
                foreach (var d in Documents)
                {
                    string ignored; int pages;
                    if (!TryGetDocumentPath(d.Language, d.Role, out ignored, out pages)) return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Accepts a catalog with the same revision and either all 33 entries or 32. With 32, the
        /// COMBO entry, the only one with that role, is not compared. Every other entry must be
        /// found by language and role, with relative path "Language/FileName", size, pages and hash
        /// all equal. Hash case is ignored here. A null catalog returns false.
        /// </summary>
        internal static bool MatchesBundledContent(W6328DocumentCatalog catalog)
        {
            if (catalog == null || catalog.Revision != DocumentRevision || (catalog.Documents.Count != DocumentCount && catalog.Documents.Count != 32)) return false;
            bool matchCombos = catalog.Documents.Count == DocumentCount;
            foreach (var d in Documents)
            {
                if (d.Role == "COMBO" && !matchCombos) continue;
                var get = catalog.Find(d.Language, d.Role);
                if (get == null || get.RelativePath != d.Language + "/" + d.FileName || get.Size != d.Bytes || get.Pages != d.Pages || !string.Equals(get.Sha256, d.Sha256, StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }
        /// <summary>
        /// Immutable description of one bundled file; Sha256 holds lowercase hex, which
        /// TryGetDocumentPath compares ordinally.
        /// </summary>
        private sealed class Entry { internal readonly string Language, Role, FileName; internal readonly long Bytes; internal readonly int Pages; internal readonly string Sha256; internal Entry(string language, string role, string fileName, long bytes, int pages, string sha256) { Language = language; Role = role; FileName = fileName; Bytes = bytes; Pages = pages; Sha256 = sha256; } }
        /// <summary>
        /// Normalises input before lookup. A null language means DE, and a region suffix is cut at
        /// the first dash unless the dash is the first character. The role is upper-cased, with
        /// KURZANLEITUNG mapped to KURZ and AUSFUEHRLICH to KOMPLETT. Example: ("en-US",
        /// "Ausfuehrlich") becomes EN/KOMPLETT, which is DOKUMENTE/EN/W-Complete-manual-EN.pdf. On
        /// every false result the outputs stay "" and 0.
        /// </summary>
        internal static bool TryGetDocumentPath(string language, string role, out string path, out int pages)
        {
            path = ""; pages = 0;
            string lang = (language ?? "DE").Trim().ToUpperInvariant(); int dash = lang.IndexOf('-'); if (dash > 0) lang = lang.Substring(0, dash);
            string kind = (role ?? "").Trim().ToUpperInvariant(); if (kind == "KURZANLEITUNG") kind = "KURZ"; if (kind == "AUSFUEHRLICH") kind = "KOMPLETT";
            // The COMBO document exists only under DE, so any requested language is replaced for
            // that role.
            if (kind == "COMBO") lang = "DE";
            // Each language/role pair occurs once in the table, so the first match is the only
            // one.
            Entry entry = null; foreach (var candidate in Documents) { if (candidate.Language == lang && candidate.Role == kind) { entry = candidate; break; } }
            if (entry == null) return false;
            // File-system, permission and hashing failures become a false result; other exception
            // types still reach the caller.
            try
            {
                string full = Path.Combine(OpenDocumentFolderPath, entry.Language, entry.FileName);
                FileInfo get = new FileInfo(full);
                // The cheap length check comes first, so a file of the wrong size is rejected
                // without being read and hashed.
                if (!get.Exists || get.Length != entry.Bytes) return false;
                string sha;
                using (var file = new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var algorithm = System.Security.Cryptography.SHA256.Create())
                {
                    byte[] hash = algorithm.ComputeHash(file);
                    var text = new System.Text.StringBuilder(hash.Length * 2);
                    // "x2" yields lowercase hex, which the ordinal comparison below needs to match
                    // the stored digests.
                    foreach (byte b in hash) text.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                    sha = text.ToString();
                }
                if (!string.Equals(sha, entry.Sha256, StringComparison.Ordinal)) return false;
                path = full; pages = entry.Pages; return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
            catch (System.Security.SecurityException) { return false; }
            catch (System.Security.Cryptography.CryptographicException) { return false; }
        }
        /// <summary>
        /// One row per bundled manual: language, role, file name in the language subfolder, exact
        /// byte size, page count and SHA-256 hex. A file is accepted only if it matches these
        /// values.
        /// </summary>
        private static readonly Entry[] Documents = new Entry[]
        {
            new Entry("DE","KURZ","W-Kurzhandbuch-DE.pdf",423693,10,"46b2ca2069c90318f0d81e67c2633e9ffcf7749d64613c938ee5b3b7e6500d8e"),new Entry("DE","STANDARD","W-Standardhandbuch-DE.pdf",442913,19,"725f5c38b1b20ff7e07b80386623f62aa83f22ca8e035634b2e364bec1e23142"),new Entry("DE","KOMPLETT","W-Kompletthandbuch-DE.pdf",481391,40,"94766350bdb30e2c89babea8772f7e71748d7e17b0096d1f8f88bb4839efea3c"),new Entry("DE","FLYER","W-Flyer-DE.pdf",407753,2,"5b167585b1a0dc3276e39b0c0cde1f6de2178aba4a59aef91272ad5b8ba3a586"),new Entry("DE","COMBO","M-W-Zusammenspiel.pdf",417011,6,"499b5886c89bf406c5717f6da1baba47de21ca5835788a245db36397cb149436"),
            new Entry("RU","KURZ","W-Краткое-руководство-RU.pdf",429988,10,"8a3984397a6fb734d353a385cd3169a1bd27e733a7420da617a3e7b80b10bfd4"),new Entry("RU","STANDARD","W-Стандартное-руководство-RU.pdf",451062,19,"93eb5916d1337228fc6f59355823a689f306d6e98e102160a50edcbe4ed1125e"),new Entry("RU","KOMPLETT","W-Полное-руководство-RU.pdf",497141,42,"8af11edee670a3e182eb698a9e089849c2ecbb707aa39de2b45facfd07a135eb"),new Entry("RU","FLYER","W-Флаер-RU.pdf",412707,2,"7f95b5fecf5991da111135394bb8d441b64024e1c5a85ef777cb4fd9ed2aa6b5"),
            new Entry("EN","KURZ","W-Quick-manual-EN.pdf",420310,10,"9c52b53a8cedf5288c48f924afb251a8d1fbbcb0280d960dfc036db240d1edb4"),new Entry("EN","STANDARD","W-Standard-manual-EN.pdf",437116,19,"280f87ef8da2983466373a772e565cf0302f5a49775533ab93f76d302e81cc4e"),new Entry("EN","KOMPLETT","W-Complete-manual-EN.pdf",478534,42,"1e92f7e61feeeee122a6efaddae82d3f821d1361a787c7817f5d0146b7c75261"),new Entry("EN","FLYER","W-Flyer-EN.pdf",406701,2,"a060d4848f8528f8c78a9e203209289ab713ab09f1f0eecd86277b8b79e9e39f"),
            new Entry("NL","KURZ","W-Korte-handleiding-NL.pdf",420500,10,"c6bf1d242fe4d32d9cb2f06fc588d5adba71d26a54dfc92a327aa2c2555fdec2"),new Entry("NL","STANDARD","W-Standaardhandleiding-NL.pdf",438824,19,"8e93e3459295e8dd4c358ae9593232dec51576e9c25839fc5fbc6efb56303904"),new Entry("NL","KOMPLETT","W-Volledige-handleiding-NL.pdf",480608,42,"e8eef3a49642cd5da0876148fec95c7f53b6eeed90c7dde423f7b8e0979dc0ef"),new Entry("NL","FLYER","W-Flyer-NL.pdf",405929,2,"d4a13e94945cdaccf11dac51c3d1617833f9d5c25e1bea5157ab39f5d847809d"),
            new Entry("FR","KURZ","W-Guide-rapide-FR.pdf",421953,10,"ebcbec8e3b0b3304d8508eb4540358c9411150098dc4dc73f581562486f1eea7"),new Entry("FR","STANDARD","W-Manuel-standard-FR.pdf",442568,19,"6a1146ac0f0b898b4747da3e08ad90341799ccc7d7b9b01ffd57ebf30a77a752"),new Entry("FR","KOMPLETT","W-Manuel-complet-FR.pdf",486219,42,"1d5dfc6f6ddb1fb8cf230285e8ca8d36aeea6772167a1ce9e7bb8f329f01585c"),new Entry("FR","FLYER","W-Dépliant-FR.pdf",407293,2,"7eacb2528304b3aa5869197964b11b8241fa1149868692da73e720bae786931b"),
            new Entry("ES","KURZ","W-Guía-rápida-ES.pdf",422281,10,"5d9a3efde1718e106e6cead65aecf278cc7e95832c15f0a65d15c3e8a3801ce0"),new Entry("ES","STANDARD","W-Manual-estándar-ES.pdf",441481,19,"baf5e84842722125b09a535f6fd56d5ac88714fb5bdb813e02df6efb3e0afabe"),new Entry("ES","KOMPLETT","W-Manual-completo-ES.pdf",484762,42,"9bde09ffdf38055df08b9512e9392d04ae5db3c794609ebae9cbb4d3a051ebda"),new Entry("ES","FLYER","W-Folleto-ES.pdf",407878,2,"0532810414ac0f1032b5d6e5ed18af0eb0596abf77888016bda55c5dee1c1856"),
            new Entry("PT","KURZ","W-Guia-rápido-PT.pdf",423052,10,"47bb5fe03f11e1f8a4308a54f742ad5f025c9abd3ebcc91d094910886bff68d5"),new Entry("PT","STANDARD","W-Manual-padrão-PT.pdf",441850,19,"157c40a12fcb1705f5027d0e1e7a36f6cc2037d0dd338426093ba5f00a1e5872"),new Entry("PT","KOMPLETT","W-Manual-completo-PT.pdf",484983,42,"d39ce978c0e6122aff9153c75648ab7821bbd2e1fa89aeaaa73189ff5b846706"),new Entry("PT","FLYER","W-Folheto-PT.pdf",408875,2,"7974f1776461f3f7015fa2bfd560a410815387dde56586d9120b6e39705cf14d"),
            new Entry("EL","KURZ","W-Σύντομο-εγχειρίδιο-EL.pdf",432569,10,"ff8983523febc913d3f05361fad2459a36758761815b31d5aa851de889411d82"),new Entry("EL","STANDARD","W-Τυπικό-εγχειρίδιο-EL.pdf",453067,19,"2ec1bbe1da0b66a4f7a0e16cc25944654417faac7c8916a88e6f061dd0b40372"),
            new Entry("EL","KOMPLETT","W-Πλήρες-εγχειρίδιο-EL.pdf",500752,43,"90bddb7946f18210ddda48c3f739a19157cfeb86651c4f8200c7372f6f7b79f1"),new Entry("EL","FLYER","W-Φυλλάδιο-EL.pdf",415952,2,"dd9083c6d8d16df6a1f52d502ab2b129826805e7851214c0bac11a5855615455")
        };
    }
}
