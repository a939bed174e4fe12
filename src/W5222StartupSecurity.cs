using System;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Help entry 11.11 "In eigener Sache": what the start checks before any data is opened, where
    /// the data lies, and what the user can do to keep it safe.
    /// </summary>
    internal static class W5222StartupSecurity
    {
        internal static void ShowOwnMatter(MainForm owner)
        {
            // The folder is read again here, so the text names the folder the checks accept now,
            // or the reason they refuse it.
            string folder;
            try { folder = W1703DataSeparation.DataRoot(W400Edition.DataSubfolder); }
            catch (Exception ex) { folder = ex.Message; }
            string text =
                W500Localization.ProgramText("W arbeitet ausschließlich mit den Daten auf diesem Arbeitsplatz. Bevor W beim Start Daten liest, prüft es, dass Programm- und Datenordner gewöhnliche lokale Ordner sind – keine Verknüpfung, keine Umleitung und kein von OneDrive verwalteter Ordner. Danach prüft es die Laufzeit dieser Ausgabe; nach ihrem Ende bleiben die Daten lesbar, aber schreibgeschützt.")
                + "\r\n\r\n" + W500Localization.ProgramText("Datenordner") + ":\r\n" + folder + "\r\n\r\n"
                + W500Localization.ProgramText("Beziehen Sie W und seine Updates nur über den Hersteller. Legen Sie regelmäßig Sicherungen an (6.3 Sicherung erstellen) und bewahren Sie diese getrennt von diesem Arbeitsplatz auf.")
                + "\r\n\r\n" + W500Localization.ProgramText("Rückmeldungen und Verbesserungsvorschläge:") + "\r\nkontakt@software-hersteller.example";
            W500Localization.ShowMessage(owner, text, W500Localization.ProgramText("In eigener Sache") + " - " + W400Edition.VersionText, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
