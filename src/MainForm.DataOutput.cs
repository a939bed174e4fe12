/*
 * Turns the in-memory data set and the open competition into files and back: a checked full backup
 * with a hash sidecar, a restore that swaps the whole data set under exclusive maintenance, a
 * semicolon CSV of the ranking and an Excel registration workbook. Each action ends with no change
 * when its file dialog is cancelled, and it reports failure or success through
 * W500Localization.ShowMessage, adding an UpdateStatus line on success. All four share the form's
 * data, current, readOnlyMode and hasUnsavedChanges state. Restore is the only one that replaces
 * data and resets that state, and both exports read the editor controls into current first when
 * the form is writable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// 6.3: writes a verified full backup (W6100DataSafety) of the whole data set to a file the
        /// user picks, with a SHA-256 sidecar file beside it, and records it for the maintenance
        /// centre. Allowed in read-only mode too; then the data is taken as it is in memory,
        /// otherwise open competition edits are saved first.
        /// </summary>
        private void BackupData()
        {
            // Backups default into a Sicherungen subfolder of the data directory, the same folder
            // the restore dialog opens in. The timestamped name uses the invariant culture, so
            // names sort by time and collide only within the same second, where OverwritePrompt
            // asks first.
            string folder = Path.Combine(dataDirectory, "Sicherungen");
            using (SaveFileDialog dialog = new SaveFileDialog { Title = W500Localization.ProgramText("6.3 Sicherung erstellen"), Filter = "W (*.xml)|*.xml", FileName = "W-Sicherung-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".xml", OverwritePrompt = true, AddExtension = true })
            {
                // If the folder cannot be created, the error is swallowed and the dialog opens at
                // its default location; the user can still save the backup anywhere.
                try { Directory.CreateDirectory(folder); dialog.InitialDirectory = folder; } catch { }
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // Pending edits of the open competition are persisted before the backup is
                    // taken. This is skipped when writing is not allowed (read-only or blocked),
                    // when nothing changed, or when no competition is open.
                    if (!readOnlyMode && !dataWriteBlocked && hasUnsavedChanges && current != null) PersistCurrentSilently();
                    string hash = W6100DataSafety.SaveVerifiedFullBackup(data, dialog.FileName);
                    // The sidecar uses the common checksum-file layout: hash, two spaces, then the
                    // bare file name. For example, backup.xml gets backup.xml.sha256.txt, and the
                    // pair can be checked with standard checksum tools while both files stay in
                    // the same folder.
                    File.WriteAllText(dialog.FileName + ".sha256.txt", hash + "  " + Path.GetFileName(dialog.FileName) + Environment.NewLine, Encoding.ASCII);
                    string ignoredError;
                    // Recording is best effort: the error text is never inspected, so a failed
                    // record does not turn a written backup into a failure.
                    W6400OperationStore.RecordBackup(dataDirectory, true, dialog.FileName, out ignoredError);
                    UpdateStatus("Sicherung erstellt: " + dialog.FileName);
                    W500Localization.ShowMessage("Die Sicherung wurde erstellt und geprüft.\r\n\r\n" + dialog.FileName + "\r\nSHA-256: " + hash, "6.3 Sicherung erstellen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    W500Localization.ShowMessage("Die Sicherung konnte nicht erstellt werden.\r\n\r\n" + ex.Message, "6.3 Sicherung erstellen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// 6.4: reads a backup, verifies it (W6100DataSafety) and shows what it holds before it
        /// replaces the whole data set. The replacement runs under exclusive maintenance after an
        /// emergency copy of the present state, and it also lifts a write block, since reading a
        /// valid backup is the way out of one. Client workstations cannot restore.
        /// </summary>
        private void RestoreData()
        {
            // Unlike the backup, a restore changes data, so read-only mode stops it before any
            // dialog opens.
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            // Both the selected client mode and the present client state block a restore. A
            // workstation that is about to become a client, or already is one, cannot replace the
            // shared data.
            if (W6100MultiUser.ClientModeSelected || W6100MultiUser.IsClient)
            {
                W500Localization.ShowMessage("Eine Sicherung kann nur am Server-Arbeitsplatz eingelesen werden.", "6.4 Sicherung prüfen und einlesen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string path;
            using (OpenFileDialog dialog = new OpenFileDialog { Title = W500Localization.ProgramText("6.4 Sicherung prüfen und einlesen"), Filter = "W (*.xml)|*.xml", CheckFileExists = true })
            {
                string folder = Path.Combine(dataDirectory, "Sicherungen");
                if (Directory.Exists(folder)) dialog.InitialDirectory = folder;
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                path = dialog.FileName;
            }
            AppData loaded;
            string error;
            // The file is fully loaded and checked before anything is touched. A load that reports
            // success but yields null is rejected too, and at this point data, locks and
            // maintenance state are still unchanged.
            if (!TryLoadAppData(path, out loaded, out error) || loaded == null)
            {
                W500Localization.ShowMessage("Die Sicherung ist nicht gültig und wurde nicht eingelesen.\r\n\r\n" + error, "6.4 Sicherung prüfen und einlesen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string content = "Wettkämpfe: " + loaded.Competitions.Count + "\r\nSchützen: " + loaded.Members.Count + "\r\nStartmeldungen: " + loaded.StartRegistrations.Count
                + "\r\nOrganisationen: " + loaded.Organizations.Count + "\r\nFreie Disziplinen: " + loaded.CustomDisciplines.Count + "\r\nM-Datensätze: " + loaded.MobileSessions.Count;
            // No is the default button, so pressing Enter keeps the present data. The lost-input
            // warning also covers an open participant draft, not only unsaved competition changes.
            if (W500Localization.ShowMessage("Die Sicherung wurde geprüft:\r\n" + path + "\r\n\r\n" + content + "\r\n\r\nDer gesamte aktuelle Datenbestand wird durch diese Sicherung ersetzt. Vorher wird eine Notfallkopie des aktuellen Standes angelegt."
                + (hasUnsavedChanges || W1805HasParticipantDraft() ? "\r\n\r\nNicht gespeicherte Eingaben gehen dabei verloren." : "") + "\r\n\r\nSicherung jetzt einlesen?",
                "6.4 Sicherung prüfen und einlesen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            string blockReason;
            // Exclusive maintenance is requested only after the user confirms. If it cannot be
            // obtained, the returned reason is shown and nothing has been changed.
            if (!W6100MultiUser.TryBeginExclusiveMaintenance("Sicherung einlesen", out blockReason))
            {
                W500Localization.ShowMessage(blockReason, "Einlesen gesperrt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Works with the finally block: until CompleteExclusiveMaintenance has run, any exit
            // cancels the maintenance, including an exception from the emergency copy or the save,
            // so it is never left open.
            bool maintenanceFinished = false;
            try
            {
                long expectedGeneration;
                string rescueFolder = Path.Combine(dataDirectory, "Datenrettung");
                string emergencyFile;
                // A store that cannot be read any more (the usual reason for a restore) is kept as
                // raw file copies instead of a verified snapshot.
                try { emergencyFile = W6100DataSafety.CreateVerifiedMergedSnapshot(W6100MultiUser.LoadAuthoritativeData(out expectedGeneration), rescueFolder, "NOTFALL-VOR-WIEDERHERSTELLUNG"); }
                catch
                {
                    // Without a readable store, the load yields no generation, so the last known
                    // one is used for the save. The archived paths are joined one per line with
                    // empty results dropped; if both are empty, the final message reports the copy
                    // as not needed.
                    expectedGeneration = W6100MultiUser.KnownGeneration;
                    emergencyFile = string.Join("\r\n", new[] { ArchiveFile(dataFile, "NOTFALL-VOR-WIEDERHERSTELLUNG"), ArchiveFile(sharedDataFile, "NOTFALL-VOR-WIEDERHERSTELLUNG") }.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray());
                }
                // The open competition's Id is kept so the same competition can be reopened if the
                // restored data contains it.
                string preferredId = current == null ? "" : current.Id;
                // The lock on the selected participant is released while the old data still
                // applies, because selectedParticipantId is cleared after the swap.
                if (current != null && !string.IsNullOrWhiteSpace(selectedParticipantId)) W6100MultiUser.ReleaseParticipantLock(current.Id, selectedParticipantId);
                // The save passes the generation obtained with the emergency copy, tying the
                // replacement to the state just saved aside. The returned object, not loaded,
                // becomes the form's data.
                AppData stored = W6100MultiUser.SaveAuthoritativeData(loaded, expectedGeneration);
                W6100MultiUser.CompleteExclusiveMaintenance(stored);
                // Set straight after completion so the finally block does not cancel a maintenance
                // that already finished, even if a later UI step throws.
                maintenanceFinished = true;
                data = stored;
                NormalizeLoadedData(data);
                // From here the form adopts the stored state: generation, write block, load
                // failure text, participant selection and the dirty flag are all reset to match
                // the restored data set.
                w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
                dataWriteBlocked = false;
                dataLoadFailure = "";
                selectedParticipantId = null;
                hasUnsavedChanges = false;
                // Reopens the previous competition by Id, otherwise the non-null one with the
                // latest Date. If the backup holds no competition at all, a new one is started
                // instead of loading controls.
                current = data.Competitions.FirstOrDefault(x => x != null && x.Id == preferredId) ?? data.Competitions.Where(x => x != null).OrderByDescending(x => x.Date).FirstOrDefault();
                RefreshHistory(current == null ? "" : current.Id);
                if (current == null) NewCompetition(false); else LoadCurrentToControls();
                // The cloud sync compares against the tracked local state, which is now the
                // restored one.
                try { W2500LocalState.Track(W2500Xml(data), W2500LocalState.LoadSettings()); } catch { }
                UpdateStatus("Sicherung eingelesen: " + path);
                W500Localization.ShowMessage("Die Sicherung wurde eingelesen.\r\n\r\nNotfallkopie des vorherigen Standes:\r\n" + (string.IsNullOrWhiteSpace(emergencyFile) ? "nicht erforderlich" : emergencyFile),
                    "6.4 Sicherung prüfen und einlesen", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage("Die Sicherung konnte nicht eingelesen werden. Der bisherige Datenbestand bleibt unverändert.\r\n\r\n" + ex.Message,
                    "6.4 Sicherung prüfen und einlesen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (!maintenanceFinished) W6100MultiUser.CancelExclusiveMaintenance();
            }
        }

        /// <summary>
        /// 5.3 / 7.2: the open competition as CSV (semicolon, UTF-8 with BOM), one line per
        /// participant in ranking order with the competition columns repeated, so the file can be
        /// filtered and merged in a spreadsheet. Allowed in read-only mode; cells are protected
        /// against formula injection (W1101ReportWriter.CsvCell). A demo output says so in its
        /// first header cell.
        /// </summary>
        private void ExportCsv()
        {
            // A null competition, a null list and an empty list all end here, before any control
            // is read or dialog shown.
            if (current == null || current.Participants == null || current.Participants.Count == 0)
            {
                W500Localization.ShowMessage("Keine Ergebnisse zum Exportieren vorhanden.");
                return;
            }
            // In read-only mode the controls are not read back, so the export shows the stored
            // state of current.
            if (!readOnlyMode) ReadControlsToCurrent();
            List<RankedRow> ranking = BuildRanking();
            string[] headers = { "Wettkampf", "Datum", "Gastgeber", "Verband", "Disziplin", "Entfernung", "Platz", "Startnummer", "Vorname", "Nachname", "Verein", "Wertungsklasse", "Serien", "Berechnet", "Gesamt", "Korrekturgrund", "Trefferlage mm", "Priorität", "Entscheidung", "Bemerkung" };
            StringBuilder csv = new StringBuilder();
            // Every cell passes through CsvCell. In demo output only the first header changes,
            // e.g. to DEMO | Wettkampf, so the column count stays at 20 and data rows are
            // untouched.
            csv.AppendLine(string.Join(";", headers.Select((x, i) => W1101ReportWriter.CsvCell(i == 0 && W6320DemoOutput.IsDemo ? "DEMO | " + x : x)).ToArray()));
            string discipline = GetCurrentCertificateDisciplineText();
            foreach (RankedRow row in ranking)
            {
                // Ranking rows are matched back to participants by Id; a row with no matching
                // participant is left out rather than written empty.
                ParticipantResult p = current.Participants.FirstOrDefault(x => x != null && x.Id == row.ParticipantId);
                if (p == null) continue;
                // Berechnet is the plain sum of the series, printed next to Gesamt so a manual
                // correction shows. For example, series 95 and 97 give 192, and a Total of 190
                // would appear with its correction reason. Missing series count as an empty list,
                // giving 0.
                decimal calculated = (p.SeriesValues ?? new List<decimal>()).Sum();
                // Dates use a fixed dd.MM.yyyy, but numbers use the current culture with up to two
                // decimals, so 95.5 becomes 95,5 under a German culture. The semicolon separator
                // keeps such decimal commas from splitting cells. Tie distance is blank unless
                // entered, and priority is blank unless above zero.
                string[] values =
                {
                    current.Name, current.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture), current.HostClub, current.Federation, discipline, current.Distance,
                    row.Place.ToString(CultureInfo.InvariantCulture), p.StartNumber, p.FirstName, p.LastName, p.Club, row.ValueClass,
                    string.Join(" | ", (p.SeriesValues ?? new List<decimal>()).Select(v => v.ToString("0.##", CultureInfo.CurrentCulture)).ToArray()),
                    calculated.ToString("0.##", CultureInfo.CurrentCulture), p.Total.ToString("0.##", CultureInfo.CurrentCulture), p.HasTotalCorrection ? p.TotalCorrectionReason : "",
                    p.TieDistanceEntered ? p.TieDistanceMm.ToString("0.00", CultureInfo.CurrentCulture) : "", p.ManualPriority > 0 ? p.ManualPriority.ToString(CultureInfo.InvariantCulture) : "",
                    row.Decision, p.Note
                };
                csv.AppendLine(string.Join(";", values.Select(x => W1101ReportWriter.CsvCell(x ?? "")).ToArray()));
            }
            // The CSV text is complete before the dialog opens, so cancelling just discards it.
            // The file name falls back to Wettkampf for an unnamed competition and goes through
            // SanitizeW1800FileName.
            using (SaveFileDialog dialog = new SaveFileDialog { Title = W500Localization.ProgramText("Daten als CSV exportieren"), Filter = "CSV (*.csv)|*.csv", FileName = "W-Ergebnisse-" + SanitizeW1800FileName(string.IsNullOrWhiteSpace(current.Name) ? "Wettkampf" : current.Name) + "-" + current.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".csv", OverwritePrompt = true, AddExtension = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    W1101ReportWriter.WriteCsv(dialog.FileName, csv.ToString());
                    UpdateStatus("CSV exportiert: " + dialog.FileName);
                    W500Localization.ShowMessage("Die CSV-Datei wurde gespeichert.\r\n\r\n" + dialog.FileName, "CSV-Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    W500Localization.ShowMessage("Die CSV-Datei konnte nicht geschrieben werden.\r\n\r\n" + ex.Message, "CSV-Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// 2.3: an Excel workbook a guest club fills in and sends back for 2.4
        /// (ImportExcelRegistration). Sheet "Meldung" holds the competition (field/value rows),
        /// "Schützen" one row per shooter keyed by a free Melde-ID, "Starts" one row per start
        /// referring to that ID, "Disziplinen" the selectable catalogue codes and "Hinweise" the
        /// instructions. The written file is read back with XlsxLite before it replaces the target.
        /// </summary>
        private void CreateExcelRegistrationTemplate()
        {
            if (current == null) { W500Localization.ShowMessage("Bitte zuerst einen Wettkampf anlegen oder öffnen."); return; }
            if (!readOnlyMode) ReadControlsToCurrent();
            // The name is required because the returned file is matched by name and date, and the
            // read-back check below compares the name exactly.
            if (string.IsNullOrWhiteSpace(current.Name))
            {
                W500Localization.ShowMessage("Bitte zuerst die Bezeichnung des Wettkampfs (W-01.30) eintragen. Die Meldung wird beim Import über Bezeichnung und Datum zugeordnet.", "2.3 Excel-Meldevorlage erstellen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            List<W2510Sheet> sheets = new List<W2510Sheet>();
            // Field/value rows: the guest fills in Gastverein, and the rest echoes the competition
            // so the import can find it.
            W2510Sheet info = new W2510Sheet { Name = "Meldung", Headers = new[] { "Feld", "Wert" }, Widths = new double[] { 28, 60 } };
            info.Rows.Add(new object[] { "Wettkampf", current.Name });
            info.Rows.Add(new object[] { "Datum", current.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) });
            info.Rows.Add(new object[] { "Gastverein", "" });
            info.Rows.Add(new object[] { "Gastgeber", current.HostClub ?? "" });
            info.Rows.Add(new object[] { "Ort", current.Location ?? "" });
            info.Rows.Add(new object[] { "Disziplin", GetCurrentCertificateDisciplineText() });
            sheets.Add(info);
            // Schützen and Starts are written with headers only; the guest adds rows, and the
            // Melde-ID column links each start to a shooter.
            sheets.Add(new W2510Sheet { Name = "Schützen", Headers = new[] { "Melde-ID", "Vorname", "Nachname", "Geburtsdatum", "Geschlecht", "Mitgliedsnummer", "Verbandsnummer", "Landesverbandsnummer", "E-Mail", "Telefon", "Aktiv", "Bemerkung" }, Widths = new double[] { 12, 18, 20, 14, 12, 16, 16, 20, 28, 18, 8, 30 } });
            sheets.Add(new W2510Sheet { Name = "Starts", Headers = new[] { "Melde-ID", "Disziplin", "Ausführung", "Visierung", "Mannschaft", "Bemerkung" }, Widths = new double[] { 12, 16, 18, 20, 18, 30 } });
            W2510Sheet catalog = new W2510Sheet { Name = "Disziplinen", Headers = new[] { "Disziplin", "Bezeichnung", "Verband", "Waffenart", "Entfernung" }, Widths = new double[] { 14, 46, 12, 22, 20 } };
            // Only selectable profiles are listed. They are sorted by federation, then weapon
            // type, then NaturalDisciplineSortKey of the code compared without case.
            foreach (DisciplineProfile profile in disciplines.Values.Where(x => x != null && x.Selectable).OrderBy(x => x.Federation).ThenBy(x => x.WeaponType).ThenBy(x => NaturalDisciplineSortKey(x.Code), StringComparer.OrdinalIgnoreCase))
                catalog.Rows.Add(new object[] { profile.Code, profile.Name, profile.Federation, profile.WeaponType, profile.Distance });
            // Custom disciplines that are not hidden follow, with Eigene Disziplin in the
            // federation column; a null list counts as empty.
            foreach (CustomDisciplineRecord custom in (data.CustomDisciplines ?? new List<CustomDisciplineRecord>()).Where(x => x != null && !x.Hidden))
                catalog.Rows.Add(new object[] { custom.Code, custom.Name, "Eigene Disziplin", custom.WeaponType, custom.Distance });
            sheets.Add(catalog);
            W2510Sheet help = new W2510Sheet { Name = "Hinweise", Headers = new[] { "Hinweis" }, Widths = new double[] { 110 } };
            foreach (string line in new[]
            {
                "1. Im Blatt 'Meldung' den Namen des Gastvereins eintragen. Wettkampf und Datum nicht ändern.",
                "2. Im Blatt 'Schützen' je Schütze eine Zeile mit eigener Melde-ID (z. B. 1, 2, 3 ...), Vorname und Nachname ausfüllen.",
                "3. Im Blatt 'Starts' je Start eine Zeile mit der Melde-ID des Schützen und dem Disziplincode aus dem Blatt 'Disziplinen' ausfüllen.",
                "4. Geburtsdatum im Format TT.MM.JJJJ. Aktiv: Ja oder Nein.",
                "5. Die ausgefüllte Datei an den Gastgeber zurücksenden; dort wird sie mit 2.4 eingelesen."
            }) help.Rows.Add(new object[] { line });
            sheets.Add(help);
            using (SaveFileDialog dialog = new SaveFileDialog { Title = W500Localization.ProgramText("Excel-Meldevorlage erstellen"), Filter = W500Localization.ProgramText("Excel-Arbeitsmappe (*.xlsx)|*.xlsx"), FileName = "W-Meldevorlage-" + SanitizeW1800FileName(current.Name) + "-" + current.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".xlsx", OverwritePrompt = true, AddExtension = true })
            {
                // The dialog starts in the configured template folder only when that setting is
                // filled in and the folder exists.
                if (data.Settings != null && !string.IsNullOrWhiteSpace(data.Settings.TemplateFolder) && Directory.Exists(data.Settings.TemplateFolder)) dialog.InitialDirectory = data.Settings.TemplateFolder;
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    string competitionName = current.Name;
                    // Atomic gets two delegates. The first writes the workbook to a temporary
                    // path. The second reads it back with XlsxLite and throws if it cannot be read
                    // or if the competition name differs by even one character. A throw from
                    // either ends in the catch below.
                    W2510FormatsCore.Atomic(dialog.FileName, delegate(string temp) { W2510FormatsCore.WriteXlsx(temp, sheets); }, delegate(string temp)
                    {
                        RegistrationImportFile check = XlsxLite.ReadRegistrationTemplate(temp);
                        if (check == null || !string.Equals(check.CompetitionName, competitionName, StringComparison.Ordinal))
                            throw new InvalidDataException(W500Localization.ProgramText("Die erzeugte Meldevorlage konnte nicht wieder eingelesen werden."));
                    });
                    UpdateStatus("Excel-Meldevorlage erstellt: " + dialog.FileName);
                    W500Localization.ShowMessage("Die Excel-Meldevorlage wurde erstellt.\r\n\r\n" + dialog.FileName, "2.3 Excel-Meldevorlage erstellen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    W500Localization.ShowMessage("Die Excel-Meldevorlage konnte nicht erstellt werden.\r\n\r\n" + ex.Message, "2.3 Excel-Meldevorlage erstellen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
