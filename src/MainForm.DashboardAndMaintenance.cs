/*
 * Routes dashboard target keys to the main form's sections and holds maintenance helpers: a
 * first-start data copy into the active data folder, a verified database backup, the quality
 * audit, glossary and maintenance dialogs, and diagnostic export. OpenDashboardTarget is the
 * navigation entry point, and client workstations reach only a fixed subset of its targets.
 * Backups and diagnostics both produce SHA-256 hashes, and backups use ComputeSha256 directly. The
 * maintenance center rebuilds its status text from dataDirectory, dataFile, sharedDataFile and
 * data after most of its actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Opens the section named by a dashboard key and returns nothing; every comparison is
        /// ordinal and case-insensitive, so "Members" and "members" both open the member view. A
        /// key that matches no branch opens nothing but still reaches the pending-workspace check
        /// below.
        /// </summary>
        public void OpenDashboardTarget(string target)
        {
            // A blank key or "main" means the caller is already where it should be, so nothing is
            // opened and no pending workspace is activated.
            if (string.IsNullOrWhiteSpace(target) || target.Equals("main", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // In client mode only seven keys pass: analysis, entry, control, output, ui-settings,
            // license and help. Any other key, such as "members", shows an information message and
            // returns before any section is touched.
            if (W6100MultiUser.ClientModeSelected
                && !target.Equals("analysis", StringComparison.OrdinalIgnoreCase)
                && !target.Equals("entry", StringComparison.OrdinalIgnoreCase)
                && !target.Equals("control", StringComparison.OrdinalIgnoreCase)
                && !target.Equals("output", StringComparison.OrdinalIgnoreCase)
                && !target.Equals("ui-settings", StringComparison.OrdinalIgnoreCase)
                && !target.Equals("license", StringComparison.OrdinalIgnoreCase)
                && !target.Equals("help", StringComparison.OrdinalIgnoreCase))
            {
                W500Localization.ShowMessage("Dieser Ergebnis-Arbeitsplatz darf vorhandene Ergebnisse erfassen, kontrollieren und ausgeben. Der gewählte Bereich bleibt dem Server-Arbeitsplatz vorbehalten.", "Server-Aufgabe", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Every branch runs inside one try, so an exception thrown while opening any section
            // becomes an error message instead of reaching the caller.
            try
            {
                if (target.Equals("members", StringComparison.OrdinalIgnoreCase))
                {
                    ShowMembersAndStarts();
                }
                else if (target.Equals("nominations", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805NominationsHub();
                }
                else if (target.Equals("entry", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805EntrySection();
                }
                else if (target.Equals("control", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805ControlSection();
                }
                else if (target.Equals("analysis", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805AnalysisHub();
                }
                else if (target.Equals("output", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805OutputHub();
                }
                else if (target.Equals("finish", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805CompletionHub();
                }
                else if (target.Equals("mobile", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805MobileHub();
                }
                else if (target.Equals("external", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1101ExternalCompetitions();
                }
                else if (target.Equals("development", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1101PersonalDevelopment();
                }
                else if (target.Equals("ui-settings", StringComparison.OrdinalIgnoreCase))
                {
                    W1101UiSettings.Show(this);
                }
                else if (target.Equals("license", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1101LicenseCenter();
                }
                else if (target.Equals("catalog", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805CatalogCenter();
                }
                else if (target.Equals("catalog-custom", StringComparison.OrdinalIgnoreCase))
                {
                    ShowCustomDisciplines();
                }
                else if (target.Equals("catalog-exchange", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW6400DisciplineExchange();
                }
                else if (target.Equals("catalog-import", StringComparison.OrdinalIgnoreCase))
                {
                    ImportW1800CatalogContribution();
                }
                else if (target.Equals("catalog-signed-import", StringComparison.OrdinalIgnoreCase))
                {
                    ImportW2103SharedCatalog();
                }
                else if (target.Equals("catalog-signed-export", StringComparison.OrdinalIgnoreCase))
                {
                    ExportW2103SharedCatalog();
                }
                else if (target.Equals("communications", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW2007InvitationCenter();
                }
                else if (target.Equals("certificates", StringComparison.OrdinalIgnoreCase))
                {
                    ShowCertificateCreator();
                }
                else if (target.Equals("administration", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW1805AdministrationHub();
                }
                else if (target.Equals("onedrive", StringComparison.OrdinalIgnoreCase))
                {
                    ShowW2500CloudFolder();
                }
                else if (target.Equals("help", StringComparison.OrdinalIgnoreCase))
                {
                    ShowHelpCenter();
                }
                // A section may leave a workspace pending; it is activated only while the form is
                // visible and not fully transparent, so a hidden or faded-out form keeps the
                // workspace pending.
                if (HasPendingW1805Workspace && Visible && Opacity > 0.0)
                {
                    ActivatePendingW1805Workspace();
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended to the fixed sentence, and the version text
                // serves as the message box caption.
                W500Localization.ShowMessage(
                    "Der gewählte Bereich konnte nicht geöffnet werden.\n\n" + ex.Message,
                    VersionText,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Modal dialog with two equal-width buttons, one to create the Excel registration template
        /// and one to import a filled file, plus a close button spanning both columns.
        /// </summary>
        private void ShowExcelRegistrationHub()
        {
            using (Form form = new Form())
            {
                form.Text = W500Localization.ProgramText("Excel-Meldungen") + " – " + VersionText;
                form.StartPosition = FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ClientSize = new Size(660, 250);

                // Three rows: a 70-pixel heading, a middle row that takes all remaining height for
                // the two action buttons, and a 52-pixel row for the close button.
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(18) };
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 52F));
                Label intro = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Segoe UI", 11F, FontStyle.Bold), Text = "Excel-Teilnehmermeldungen für Gastvereine" };
                root.Controls.Add(intro, 0, 0);
                root.SetColumnSpan(intro, 2);

                Button template = MakeButton("Excel-Meldevorlage erstellen", null, true);
                Button import = MakeButton("Excel-Datei importieren", null, false);
                template.Dock = DockStyle.Fill;
                import.Dock = DockStyle.Fill;
                template.Margin = new Padding(8);
                import.Margin = new Padding(8);
                // The handlers run while the dialog stays open, so the user can create a template
                // and import a file in the same session.
                template.Click += delegate { CreateExcelRegistrationTemplate(); };
                import.Click += delegate { ImportExcelRegistration(); };
                root.Controls.Add(template, 0, 1);
                root.Controls.Add(import, 1, 1);

                Button close = MakeButton("Schließen", null, false);
                close.Dock = DockStyle.Fill;
                close.Margin = new Padding(8, 4, 8, 4);
                close.Click += delegate { form.Close(); };
                root.Controls.Add(close, 0, 2);
                root.SetColumnSpan(close, 2);

                form.Controls.Add(root);
                W400ThemeManager.ApplyNow(form);
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Copies existing data into the active data subfolder on first start, only while that
        /// target holds no files, so later starts leave it alone. The source folder is never
        /// modified; any failure is rethrown as InvalidOperationException with the original as
        /// inner exception.
        /// </summary>
        private static void MigrateW343DataToW400(string root, string sourceSubfolder, string targetSubfolder)
        {
            try
            {
                // Profile identifiers and both subfolder names are validated before any path is
                // built, so a rejected name stops the copy before anything is written.
                W1703DataSeparation.ValidateActiveProfileIdentifiers();
                string source = W1703DataSeparation.RequireRegisteredLegacyDataSubfolder(sourceSubfolder);
                string target = W1703DataSeparation.DataRoot(W1703DataSeparation.RequireActiveDataSubfolder(targetSubfolder));
                // Any file anywhere below the target, even in a subfolder, counts as already
                // migrated and ends the method.
                if (ContainsAnyFile(target)) return;

                // The registry can return this sentinel instead of a folder name; the target is
                // then created empty and nothing is copied.
                if (string.Equals(source, "__KEINE_MIGRATION__", StringComparison.Ordinal))
                {
                    Directory.CreateDirectory(target); return;
                }

                var sourceFolders = new List<string>();
                // W-2.4.0.0: Die Migration erfolgt ausschließlich aus der Standard-W-Datenstruktur.
                string fixedLegacyRoot = W1703DataSeparation.DirectChildPath(root, source, "LegacyDataSubfolder");
                sourceFolders.Add(Path.Combine(fixedLegacyRoot, "Daten"));

                string origin = null;
                // The first candidate that exists and holds at least one file becomes the origin;
                // with the single candidate added above, that is either the "Daten" folder or
                // none.
                foreach (string folder in sourceFolders)
                {
                    if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder) && ContainsAnyFile(folder)) { origin = folder; break; }
                }
                // With no usable origin the target is still created, so the rest of the program
                // finds an existing, empty data folder.
                if (string.IsNullOrWhiteSpace(origin))
                {
                    Directory.CreateDirectory(target);
                    return;
                }

                // The whole tree is copied before the marker text is written, so a marker file in
                // the target means the copy reached its end.
                CopyDirectoryRecursive(origin, target);
                File.WriteAllText(Path.Combine(target, "DATENKOPIE-IN-STABILEN-W-DATENORDNER.txt"), "Beim ersten Start von W-2.4.0.0 wurden vorhandene W-Daten ausschließlich als Kopie in den dauerhaft gleichbleibenden Datenordner übernommen.\r\nDie vorhandene Installation und ihr Datenordner bleiben unverändert.\r\nQuelle: " + origin + "\r\nZiel: " + target + "\r\nZeit: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
            }
            catch (Exception ex)
            {
                // Wrapping keeps the original exception as InnerException and adds a note that the
                // previous data folder is unchanged, which holds because only the target is
                // written.
                throw new InvalidOperationException("Die Datenkopie in den stabilen W-Datenordner konnte nicht vollständig erstellt werden. Der bisherige W-Datenordner bleibt unverändert. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates target first, copies the files in source overwriting same-named ones, then
        /// recurses into each subdirectory under the same name, so the target mirrors the source
        /// tree without deleting extra files.
        /// </summary>
        private static void CopyDirectoryRecursive(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(source)) CopyDirectoryRecursive(dir, Path.Combine(target, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Returns false for a blank or missing path; otherwise it searches all subdirectories and
        /// stops at the first file found.
        /// </summary>
        private static bool ContainsAnyFile(string folder)
        {
            return !string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder) && Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Any();
        }

        /// <summary>
        /// Exposes dashboardRouteHostMode read-only to the theme watcher.
        /// </summary>
        internal bool IsDashboardRouteHostForThemeWatcher => dashboardRouteHostMode;

        /// <summary>
        /// Writes a backup of source to destination and returns its lowercase hex SHA-256. The copy
        /// goes to a temporary file first, is checked for readability and hash equality, then
        /// copied to the destination and hashed again; any failed check throws, so a returned hash
        /// means the destination matched the source when it was checked.
        /// </summary>
        private string CreateVerifiedBackupCopy(string source, string destination)
        {
            if (string.IsNullOrWhiteSpace(source) || !File.Exists(source))
                throw new FileNotFoundException("Die aktuelle W-Datenbank wurde nicht gefunden.", source);
            if (string.IsNullOrWhiteSpace(destination))
                throw new ArgumentException("Kein Sicherungsziel angegeben.", "destination");

            string destinationFolder = Path.GetDirectoryName(destination);
            if (string.IsNullOrWhiteSpace(destinationFolder))
                throw new DirectoryNotFoundException("Der Sicherungsordner konnte nicht ermittelt werden.");

            Directory.CreateDirectory(destinationFolder);
            // The temporary copy sits next to the destination, for example "Sicherung.wdb" becomes
            // "Sicherung.wdb.pruefung.tmp".
            string temporaryCopy = destination + ".pruefung.tmp";
            try
            {
                // A leftover temporary file from an earlier run is removed so the check never
                // reads stale content.
                if (File.Exists(temporaryCopy)) File.Delete(temporaryCopy);
                File.Copy(source, temporaryCopy, true);

                AppData ignored;
                string readError;
                // Parsing the copy with the normal loader proves the backup can be opened as
                // application data; the loaded object itself is discarded.
                if (!TryLoadAppData(temporaryCopy, out ignored, out readError))
                    throw new InvalidDataException("Die erzeugte Sicherung ist nicht lesbar: " + readError);

                // The source is hashed after the copy, so a change to the source during copying
                // shows up as a mismatch and throws.
                string sourceHash = ComputeSha256(source);
                string temporaryHash = ComputeSha256(temporaryCopy);
                if (!string.Equals(sourceHash, temporaryHash, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Die SHA-256-Prüfsumme der Sicherung stimmt nicht mit der Datenbank überein.");

                // The destination is overwritten only after the temporary copy passed both checks,
                // so a failed check leaves any earlier backup at destination untouched.
                File.Copy(temporaryCopy, destination, true);
                string finalHash = ComputeSha256(destination);
                if (!string.Equals(sourceHash, finalHash, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Die abschließende Prüfung der Sicherungsdatei ist fehlgeschlagen.");

                // Writes a sidecar in the form "hash, two spaces, file name", the layout used by
                // common sha256sum tools, so the backup can be checked outside the program.
                File.WriteAllText(destination + ".sha256.txt", finalHash + "  " + Path.GetFileName(destination) + Environment.NewLine, Encoding.ASCII);
                return finalHash;
            }
            finally
            {
                // Cleanup runs on success and on failure; an error while deleting is ignored so it
                // cannot hide the exception that caused the failure.
                try { if (File.Exists(temporaryCopy)) File.Delete(temporaryCopy); } catch { }
            }
        }

        /// <summary>
        /// Hashes the file as a stream, so large files are not loaded into memory, and returns 64
        /// lowercase hex characters for the 32-byte digest.
        /// </summary>
        private static string ComputeSha256(string path)
        {
            using (SHA256 hash = SHA256.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                byte[] bytes = hash.ComputeHash(stream);
                StringBuilder text = new StringBuilder(bytes.Length * 2);
                // "x2" gives two lowercase digits per byte, for example byte 10 becomes "0a" and
                // byte 255 becomes "ff".
                foreach (byte value in bytes) text.Append(value.ToString("x2"));
                return text.ToString();
            }
        }

        private void ShowQualityAudit()
        {
            // The report is built before anything is written, so the dialog shows the same text
            // that is saved.
            string report = W5223QualityHardening.BuildAuditReport(this);

            try
            {
                // The report is also saved into the data directory under a file name containing
                // the version text, in UTF-8 with a byte order mark; a failed write is ignored so
                // the dialog still opens.
                Directory.CreateDirectory(dataDirectory);
                File.WriteAllText(Path.Combine(dataDirectory, "QUALITAETSPRUEFUNG-" + W400Edition.VersionText + ".txt"), report, new UTF8Encoding(true));
            }
            catch { }

            using (Form form = new Form())
            {
                form.Text = W500Localization.ProgramText("Qualitätsprüfung / Prüfbericht") + " - " + W400Edition.VersionText;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(860, 680);
                form.MinimumSize = new Size(720, 520);

                TextBox box = new TextBox();
                box.Dock = DockStyle.Fill;
                box.Multiline = true;
                box.ReadOnly = true;
                box.ScrollBars = ScrollBars.Vertical;
                box.Font = new Font("Consolas", 10F);
                box.Text = report;

                form.Controls.Add(box);
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Modal glossary window: a two-line heading, the read-only glossary text filling the
        /// middle row, and a back button that is also the accept button, so Enter closes the
        /// window.
        /// </summary>
        private void ShowW6400Glossary()
        {
            using (Form form = new Form())
            {
                form.Text = W6400Text.T("GlossaryForm");
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(980, 740);
                form.MinimumSize = new Size(800, 600);
                form.AutoScaleMode = AutoScaleMode.Dpi;

                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(18), Tag = "W5209-NoAutoScroll" };
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 92F));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 66F));

                Label header = new Label { Dock = DockStyle.Fill, Text = W6400Text.T("GlossaryHeader") + Environment.NewLine + W6400Text.T("GlossaryIntro"), Font = new Font("Segoe UI", 12F, FontStyle.Bold), ForeColor = Color.FromArgb(11, 78, 162), TextAlign = ContentAlignment.MiddleLeft, Tag = "NO_LOCALIZE" };
                TextBox text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Segoe UI", 10.5F), BackColor = Color.White, Text = BuildW6400GlossaryText(), Tag = "NO_LOCALIZE" };
                Button close = new Button { Dock = DockStyle.Right, Width = 150, Text = W6400Text.T("Back"), DialogResult = DialogResult.OK, Tag = "NO_LOCALIZE" };

                root.Controls.Add(header, 0, 0);
                root.Controls.Add(text, 0, 1);
                root.Controls.Add(close, 0, 2);
                form.Controls.Add(root);
                form.AcceptButton = close;
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Joins sixteen term and definition pairs in fixed order, each looked up through W6400Text
        /// by key.
        /// </summary>
        private static string BuildW6400GlossaryText()
        {
            StringBuilder text = new StringBuilder();
            AppendW6400GlossaryItem(text, "TermWdu", "DefWdu");
            AppendW6400GlossaryItem(text, "TermWfd", "DefWfd");
            AppendW6400GlossaryItem(text, "TermBackup", "DefBackup");
            AppendW6400GlossaryItem(text, "TermUpdate", "DefUpdate");
            AppendW6400GlossaryItem(text, "TermRepair", "DefRepair");
            AppendW6400GlossaryItem(text, "TermCustomerId", "DefCustomerId");
            AppendW6400GlossaryItem(text, "TermDisciplineId", "DefDisciplineId");
            AppendW6400GlossaryItem(text, "TermPool", "DefPool");
            AppendW6400GlossaryItem(text, "TermServer", "DefServer");
            AppendW6400GlossaryItem(text, "TermMaintenance", "DefMaintenance");
            AppendW6400GlossaryItem(text, "TermDiagnostic", "DefDiagnostic");
            AppendW6400GlossaryItem(text, "TermNetworkAssistant", "DefNetworkAssistant");
            AppendW6400GlossaryItem(text, "TermLastBackup", "DefLastBackup");
            AppendW6400GlossaryItem(text, "TermInstalledStatus", "DefInstalledStatus");
            AppendW6400GlossaryItem(text, "TermOwnAll", "DefOwnAll");
            AppendW6400GlossaryItem(text, "TermHideShare", "DefHideShare");
            // An empty char array makes TrimEnd remove trailing whitespace, so the text ends with
            // the last definition's own characters.
            return text.ToString().TrimEnd(System.Array.Empty<char>());
        }

        private static void AppendW6400GlossaryItem(StringBuilder text, string termKey, string definitionKey)
        {
            // The blank-line separator is added only when text already holds an item, so the first
            // term starts at the top with no leading empty lines.
            if (text.Length > 0) text.AppendLine().AppendLine();
            text.AppendLine(W6400Text.T(termKey));
            // Append rather than AppendLine, so the final definition leaves no trailing newline
            // and the next item's separator supplies the break.
            text.Append(W6400Text.T(definitionKey));
        }

        /// <summary>
        /// Ensures the operation store exists in the data directory; on failure the returned state
        /// is appended as one timestamped line to the error log.
        /// </summary>
        private void InitializeW6400Operations()
        {
            string state;
            if (!W6400OperationStore.EnsureInstalled(dataDirectory, out state))
            {
                // Logging errors are ignored, so a data directory that cannot be written does not
                // stop startup here.
                try { File.AppendAllText(Path.Combine(dataDirectory, "Fehlerprotokoll.txt"), DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " – " + W6400Text.T("LabelOperationalStatus") + ": " + state + Environment.NewLine, new UTF8Encoding(true)); } catch { }
            }
        }

        /// <summary>
        /// Modal maintenance center: a status text box with the maintenance summary above a
        /// four-by-two grid of eight action buttons.
        /// </summary>
        private void ShowW6400MaintenanceCenter()
        {
            using (Form form = new Form())
            {
                form.Text = W6400Text.T("MaintenanceForm");
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(1040, 720);
                form.MinimumSize = new Size(880, 620);
                form.AutoScaleMode = AutoScaleMode.Dpi;

                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(18), Tag = "W5209-NoAutoScroll" };
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 66F));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 214F));

                Label header = new Label { Dock = DockStyle.Fill, Text = W6400Text.T("MaintenanceHeader"), Font = new Font("Segoe UI", 16F, FontStyle.Bold), ForeColor = Color.FromArgb(11, 78, 162), TextAlign = ContentAlignment.MiddleLeft, Tag = "NO_LOCALIZE" };
                TextBox status = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Consolas", 10F), BackColor = Color.White, Tag = "NO_LOCALIZE" };
                TableLayoutPanel buttons = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 2, Padding = new Padding(0, 8, 0, 0) };
                for (int column = 0; column < 4; column++) buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
                buttons.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
                buttons.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));

                Button save = W6400ActionButton(W6400Text.T("SaveDiagnostic"), true);
                Button network = W6400ActionButton(W6400Text.T("NetworkAssistant"), false);
                Button backup = W6400ActionButton(W6400Text.T("BackupNow"), false);
                Button installed = W6400ActionButton(W6400Text.T("StatusProof"), false);
                Button documentUpdate = W6400ActionButton(W6400Text.T("DocumentUpdate"), false);
                Button exchange = W6400ActionButton(W6400Text.T("ExchangeDisciplines"), false);
                Button repair = W6400ActionButton(W6400Text.T("UpdateRepair"), false);
                Button close = W6400ActionButton(W6400Text.T("Back"), false);

                SetW6400Help(status, "TipMaintenanceStatus");
                SetW6400Help(save, "TipDiagnostic");
                SetW6400Help(network, "TipNetwork");
                SetW6400Help(backup, "TipBackupNow");
                SetW6400Help(installed, "TipStatusProof");
                SetW6400Help(documentUpdate, "TipDocumentUpdate");
                SetW6400Help(exchange, "TipDisciplines");
                SetW6400Help(repair, "TipUpdateRepair");

                Button[] actionButtons = new[] { save, network, backup, installed, documentUpdate, exchange, repair, close };
                // Buttons fill the grid row by row: column is index % 4 and row is index / 4, so
                // exchange at index 5 lands in column 1 of row 1 and close at index 7 in column 3
                // of row 1.
                for (int index = 0; index < actionButtons.Length; index++) buttons.Controls.Add(actionButtons[index], index % 4, index / 4);

                root.Controls.Add(header, 0, 0);
                root.Controls.Add(status, 0, 1);
                root.Controls.Add(buttons, 0, 2);
                form.Controls.Add(root);

                // Rebuilds the summary from the current data fields; it runs once before the
                // dialog is shown and after each action except repair guidance and close.
                Action refresh = delegate { status.Text = W6400ReportBuilder.BuildMaintenanceSummary(dataDirectory, dataFile, sharedDataFile, data); };
                save.Click += delegate { SaveW6400Diagnostic(form); refresh(); };
                network.Click += delegate { ShowW6400NetworkAssistant(); refresh(); };
                backup.Click += delegate { BackupData(); refresh(); };
                installed.Click += delegate { ShowW6400InstalledStatus(); refresh(); };
                documentUpdate.Click += delegate { ImportW6400DocumentUpdate(form); refresh(); };
                exchange.Click += delegate { ShowW6400DisciplineExchange(); refresh(); };
                // Repair guidance does not refresh the summary afterwards, unlike the other
                // actions.
                repair.Click += delegate { ShowW6400RepairGuidance(form); };
                close.Click += delegate { form.Close(); };
                form.AcceptButton = close;
                refresh();
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Builds a flat, bold, fill-docked button; primary gives white text on blue, otherwise
        /// dark text on white. Only the diagnostic button is created as primary.
        /// </summary>
        private static Button W6400ActionButton(string text, bool primary)
        {
            return new Button { Text = text, Dock = DockStyle.Fill, Margin = new Padding(6), Font = new Font("Segoe UI", 9.5F, FontStyle.Bold), Cursor = Cursors.Hand, BackColor = primary ? Color.FromArgb(11, 78, 162) : Color.White, ForeColor = primary ? Color.White : Color.FromArgb(17, 24, 39), FlatStyle = FlatStyle.Flat, Tag = "NO_LOCALIZE" };
        }

        /// <summary>
        /// Puts the same localized help text into the accessible description and the shared
        /// tooltip; a null control or blank key leaves the control unchanged.
        /// </summary>
        private void SetW6400Help(Control control, string textKey)
        {
            if (control == null || string.IsNullOrWhiteSpace(textKey)) return;
            string help = W6400Text.T(textKey);
            control.AccessibleDescription = help;
            fieldToolTip.SetToolTip(control, help);
        }

        /// <summary>
        /// Asks for a target file, then builds the diagnostic report, writes it, records an event
        /// in the operation history, and shows the file path and its SHA-256.
        /// </summary>
        private void SaveW6400Diagnostic(IWin32Window owner)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = W6400Text.T("DiagnosticDialog");
                sfd.Filter = W6400Text.T("TextFileFilter");
                // The suggested name carries the current time down to the second, for example
                // "W-DIAGNOSE-2024-03-05-141500.txt", so repeated saves do not collide by default.
                sfd.FileName = "W-DIAGNOSE-" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".txt";
                sfd.RestoreDirectory = true;
                sfd.OverwritePrompt = true;
                // Cancelling the dialog returns before any report is built or history recorded.
                if (sfd.ShowDialog(owner) != DialogResult.OK) return;
                try
                {
                    // The report is built only after a file was chosen, so it reflects the state
                    // at the time of saving.
                    string report = W6400ReportBuilder.BuildDiagnostic(dataDirectory, dataFile, sharedDataFile, data);
                    string hash = W6400ReportBuilder.WriteVerifiedTextFile(sfd.FileName, report, true);
                    string historyState;
                    // A failed history entry does not undo the saved file; it only changes the
                    // message below.
                    bool historyOk = W6400OperationStore.RecordEvent(dataDirectory, W6400Text.T("EventDiagnostics"), W6400Text.F("EventDiagnosticCreated", Path.GetFileName(sfd.FileName)), out historyState);
                    // When recording failed, W6400HistoryWarning appends a note and the icon
                    // becomes a warning, while the file path and hash are still shown.
                    W500Localization.ShowMessage(owner, W6400Text.T("DiagnosticSaved") + "\r\n\r\n" + sfd.FileName + "\r\n\r\nSHA-256: " + hash + W6400HistoryWarning(historyOk, historyState), W6400Text.T("DiagnosticTitle"), MessageBoxButtons.OK, historyOk ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
                }
                catch (Exception ex)
                {
                    // Any exception from building, writing or recording ends here as an error
                    // message that includes the exception text.
                    W500Localization.ShowMessage(owner, W6400Text.T("DiagnosticFailed") + "\r\n\r\n" + ex.Message, W6400Text.T("DiagnosticTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
