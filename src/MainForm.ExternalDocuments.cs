/*
 * Maps a document language code to one of the known codes and to its display name, and works out a
 * document's language from the name of the folder that holds it. Opening an external document goes
 * through the shell; a missing file or a failed open is reported in that document's language.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The input is trimmed and upper-cased, then matched against DocumentLanguageCodes, and
        /// the matching list entry is returned. A null or unlisted code falls back to "DE". For
        /// example, " en " returns "EN" if "EN" is in the list.
        /// </summary>
        private static string NormalizeDocumentLanguage(string code)
        {
            string value = (code ?? "DE").Trim().ToUpperInvariant();
            foreach (string candidate in DocumentLanguageCodes)
            {
                if (string.Equals(candidate, value, StringComparison.Ordinal)) { return candidate; }
            }
            return "DE";
        }

        private static string DocumentLanguageName(string code)
        {
            // The code is normalized first, so any unknown or null code reaches the default branch
            // and shows as "Deutsch".
            switch (NormalizeDocumentLanguage(code))
            {
                case "RU": return "Русский";
                case "EN": return "English";
                case "NL": return "Nederlands";
                case "FR": return "Français";
                case "ES": return "Español";
                case "PT": return "Português";
                case "EL": return "Ελληνικά";
                default: return "Deutsch";
            }
        }

        private static string ExternalDocumentVisibleFileName(string path, string languageCode)
        {
            // The fallback name is used only when Path.GetFileName returns null, which happens for
            // a null path.
            return Path.GetFileName(path) ?? "W-Dokument.pdf";
        }

        private static string ExternalDocumentLanguageFromPath(string path)
        {
            // The language is the name of the immediate parent folder. For example,
            // ...\EN\guide.pdf gives "EN". A path with no parent folder gives a null name and so
            // "DE".
            return NormalizeDocumentLanguage(Path.GetFileName(Path.GetDirectoryName(path)));
        }

        private void OpenExternalDocument(string path)
        {
            // The language is resolved before the existence check so that the not-found message is
            // already localized.
            string language = ExternalDocumentLanguageFromPath(path);
            if (!File.Exists(path))
            {
                W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Das externe Dokument wurde nicht gefunden.", language) + "\n\n" + path,
                    W500Localization.ProgramTextForLanguage("Dokument", language), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Any exception from the shell open is shown as an error that includes the exception
            // text, rather than being passed to the caller.
            try { ShellOpen(path); }
            catch (Exception ex)
            {
                W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Das externe Dokument konnte nicht geöffnet werden.", language) + "\n\n" + ex.Message,
                    W500Localization.ProgramTextForLanguage("Dokument", language), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
