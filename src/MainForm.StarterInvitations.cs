/*
 * Drives the club-to-club starter exchange. A hub dialog gates each action on feature switches and
 * lists the newest audit entries. A competition picker and an invitation editor collect an
 * invitation's content, which is written to a .wsx package file; invitation packages can also be
 * read back into the exchange store. The steps share state only through W1800Storage: each one
 * loads the exchange store from the data directory, changes its invitations and audit list, and
 * saves it back. Creating an invitation runs picker, then editor, then save dialog, and cancelling
 * any of them ends the step without writing anything.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Linq;
using System.Security.Principal;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Opens the exchange hub modally and stays there until the user closes it; each action
        /// button runs its own step, then reloads the audit grid from disk.
        /// </summary>
        private void ShowW1800StarterExchange()
        {
            // The click handlers capture this variable rather than a copy, so reassigning it after
            // the settings dialog changes the gates for every later click.
            var settings = W1800Storage.LoadSettings(dataDirectory);
            // When the whole exchange is switched off, only an information message is shown and no
            // form is built.
            if (!settings.StarterExchangeEnabled)
            { W500Localization.ShowMessage("Der digitale Starterlisten-Austausch ist intern deaktiviert. Unter Verwaltung - Erweiterungsmodule kann er wieder aktiviert werden.", "Funktionsbereich deaktiviert", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (Form form = new Form())
            {
                // Scrolling of the outer form is switched off, so the docked layout, with its
                // minimum size of 860 by 600, has to fit the window instead.
                form.Text = W1800Text.T("Digitaler Starterlisten-Austausch") + " - SOLVEVIK-W-2.0.0-R1-ID2533"; form.StartPosition = FormStartPosition.CenterParent; form.AutoScaleMode = AutoScaleMode.Dpi; form.AutoScroll=false; W5209ResponsiveLayout.SuppressOuterFormScroll(form); form.Size = new Size(1040, 700); form.MinimumSize = new Size(860, 600);
                TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(14) };
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 34)); layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 66));
                // Rows: a fixed 78 px intro strip, then the action and audit row taking all
                // remaining height, then a fixed 62 px button bar.
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 78)); layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 62));
                Label intro = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft, Text = "Der W-zu-W-Austausch ist technisch vom bestehenden Excel- und M-SMX-Import getrennt. Einladung, Meldung, Revision, Abmeldung, Vorschau, Sicherung und Rollback werden separat verarbeitet." };
                layout.Controls.Add(intro, 0, 0); layout.SetColumnSpan(intro, 2);
                TableLayoutPanel actions = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 6, Margin = new Padding(0), Padding = new Padding(0) };
                actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                // Six equal rows, one per action button, each 100/6 ≈ 16.67 percent of the column
                // height.
                for (int row = 0; row < 6; row++) actions.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / 6));
                Button invite = MakeButton(W1800Text.T("Einladungspaket erstellen"), null, true);
                Button readInvite = MakeButton(W1800Text.T("Einladungspaket einlesen"), null, false);
                Button submit = MakeButton(W1800Text.T("Schützen melden"), null, false);
                Button importSub = MakeButton(W1800Text.T("Starterliste einlesen"), null, false);
                Button catalog = MakeButton(W1800Text.T("Katalogergänzung prüfen"), null, false);
                Button settingsButton = MakeButton(W1800Text.T("Erweiterungsmodule / Funktionsschalter"), null, false);
                Button[] actionButtons = new[] { invite, readInvite, submit, importSub, catalog, settingsButton };
                // AutoSize is off and Width is reset to 0, so Dock Fill sizes each button to its
                // row rather than to its caption.
                for (int i = 0; i < actionButtons.Length; i++) { actionButtons[i].AutoSize=false; actionButtons[i].Dock = DockStyle.Fill; actionButtons[i].Width=0; actions.Controls.Add(actionButtons[i], 0, i); }
                DataGridView audit = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize };
                    // The column names given here are the keys used below to set fill weights, so
                    // renaming one breaks that lookup.
                    audit.BorderStyle=BorderStyle.None; audit.ColumnHeadersDefaultCellStyle.WrapMode=DataGridViewTriState.True; audit.AccessibleDescription="W_NO_UNIFORM_FRAME";audit.Columns.Add("Time", W1800Text.T("Zeit")); audit.Columns.Add("Action", W1800Text.T("Vorgang")); audit.Columns.Add("Competition", W1800Text.T("Wettkampfkennung")); audit.Columns.Add("Club", W1800Text.T("Verein")); audit.Columns.Add("Revision", W1800Text.T("Revision")); audit.Columns.Add("Result", W1800Text.T("Austauschergebnis"));
                // Fill weights are relative shares of the grid width; Result gets the largest
                // share because it shows four counts in one cell.
                audit.Columns["Time"].FillWeight = 92; audit.Columns["Action"].FillWeight = 118; audit.Columns["Competition"].FillWeight = 112; audit.Columns["Club"].FillWeight = 100; audit.Columns["Revision"].FillWeight = 68; audit.Columns["Result"].FillWeight = 210;
                // Reads the store from disk on every call rather than caching it, so whatever an
                // action saved appears after that action returns.
                Action refreshAudit = () =>
                {
                    audit.Rows.Clear();
                    // Newest entries first, capped at 250. The Result cell reads new / updated /
                    // removed / skipped, so a first-time invitation import shows "1 / 0 / 0 / 0".
                    foreach (W1800ExchangeAuditRecord row in W1800Storage.LoadExchangeStore(dataDirectory).Audit.OrderByDescending(x => x.Timestamp).Take(250))
                        audit.Rows.Add(row.Timestamp.ToString("dd.MM.yyyy HH:mm"), row.Action, row.CompetitionId, row.ClubName, row.Revision, row.NewRecords.ToString() + " / " + row.UpdatedRecords.ToString() + " / " + row.RemovedRecords.ToString() + " / " + row.SkippedRecords.ToString());
                };
                // Invitation creation and submission share the export switch, and both reading
                // buttons share the import switch. A blocked action returns before refreshAudit
                // runs.
                invite.Click += delegate { if (!settings.StarterExchangeExportEnabled) { W500Localization.ShowMessage("Der Export ist intern deaktiviert."); return; } ShowW2007InvitationWizard(); refreshAudit(); };
                readInvite.Click += delegate { if (!settings.StarterExchangeImportEnabled) { W500Localization.ShowMessage("Der Import ist intern deaktiviert."); return; } ImportW1800InvitationPackages(); refreshAudit(); };
                submit.Click += delegate { if (!settings.StarterExchangeExportEnabled) { W500Localization.ShowMessage("Der Export ist intern deaktiviert."); return; } CreateW1800SubmissionPackage(); refreshAudit(); };
                importSub.Click += delegate { if (!settings.StarterExchangeImportEnabled) { W500Localization.ShowMessage("Der Import ist intern deaktiviert."); return; } ImportW1800SubmissionPackages(); refreshAudit(); };
                // The catalog check is not gated by any switch.
                catalog.Click += delegate { ImportW1800CatalogContribution(); refreshAudit(); };
                // Reloads the settings after the settings dialog so the new switches apply at
                // once. The hub itself stays open even if the exchange as a whole was just
                // switched off.
                settingsButton.Click += delegate { ShowW1800FeatureSettings(); settings = W1800Storage.LoadSettings(dataDirectory); };
                Button back = MakeButton("← " + W1800Text.T("Zurück"), null, false); back.Click += delegate { form.Close(); };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                buttons.Controls.Add(back);
                layout.Controls.Add(actions, 0, 1); layout.Controls.Add(audit, 1, 1); layout.Controls.Add(buttons, 0, 2); layout.SetColumnSpan(buttons, 2);
                // The grid is first filled on Shown, after the form is on screen.
                form.Controls.Add(layout); form.Shown += delegate { refreshAudit(); }; W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Lets the user pick one competition and returns null on an empty list or on cancel.
        /// Callers must check for null before using the result.
        /// </summary>
        private CompetitionRecord SelectW1800Competition(string title)
        {
            // Null entries are dropped and the newest date comes first.
            List<CompetitionRecord> list = data.Competitions.Where(x => x != null).OrderByDescending(x => x.Date).ToList();
            // The open competition is put at the top when it is missing from the saved list, so it
            // is offered first and preselected.
            if (current != null && !list.Any(x => x.Id == current.Id)) list.Insert(0, current);
            if (list.Count == 0) { W500Localization.ShowMessage("Es ist kein Wettkampf vorhanden."); return null; }
            using (Form form = new Form { Text = title, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(680, 160), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false })
            {
                ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top, Height = 32 };
                foreach (CompetitionRecord row in list) combo.Items.Add(row);
                // Index 0 always exists here, because an empty list already returned.
                combo.SelectedIndex = 0;
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 54, FlowDirection = FlowDirection.RightToLeft };
                Button ok = MakeButton(W1800Text.T("Übernehmen"), null, true); Button cancel = MakeButton(W1800Text.T("Abbrechen"), null, false); ok.DialogResult = DialogResult.OK; cancel.DialogResult = DialogResult.Cancel;
                buttons.Controls.Add(cancel); buttons.Controls.Add(ok); form.Controls.Add(combo); form.Controls.Add(buttons); form.AcceptButton = ok; form.CancelButton = cancel;
                // The combo box shows each record through its ToString, and the chosen record is
                // returned only on OK.
                if (W400ThemeManager.ShowDialogPrepared(form, this) == DialogResult.OK) return combo.SelectedItem as CompetitionRecord;
            }
            return null;
        }

        /// <summary>
        /// Shows the invitation editor and returns true only when all four required inputs are
        /// filled. The out values are set before the dialog opens, so they hold defined values on
        /// every return path, including cancel.
        /// </summary>
        private bool EditW1800Invitation(CompetitionRecord competition, out string guestClub, out DateTime deadline, out string email, out List<string> disciplines, out List<string> classes, out List<string> starts)
        {
            // The default deadline is three weeks ahead; opened on 1 March, the picker starts at
            // 22 March. The reply address comes from the stored settings.
            guestClub = ""; deadline = DateTime.Today.AddDays(21); email = W1800Storage.LoadSettings(dataDirectory).ReplyToEmail; disciplines = new List<string>(); classes = new List<string>(); starts = new List<string>();
            using (Form form = new Form { Text = W1800Text.T("Einladungspaket erstellen"), StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(760, 520), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false })
            {
                TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 2, RowCount = 8 };
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190)); layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                TextBox guest = new TextBox { Dock = DockStyle.Fill };
                DateTimePicker deadlinePicker = new DateTimePicker { Dock = DockStyle.Left, Width = 160, Value = deadline, Format = DateTimePickerFormat.Short };
                TextBox replyMail = new TextBox { Dock = DockStyle.Fill, Text = email };
                // Prefills one line in the form "code - name", or leaves the box empty when the
                // competition has no discipline code.
                TextBox disciplineBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = string.IsNullOrWhiteSpace(competition.DisciplineCode) ? "" : competition.DisciplineCode + " - " + competition.DisciplineName };
                // Prefills the distinct, non-blank value classes of the current participants, or
                // the single line "Offen" if there are none. This prefill is de-duplicated
                // case-sensitively, while the result is de-duplicated ignoring case.
                TextBox classBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = string.Join(Environment.NewLine, competition.Participants.Select(x => x.ValueClass).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().DefaultIfEmpty("Offen").ToArray()) };
                // Three placeholder starts that the user can edit or replace.
                TextBox startBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = "Start 1\r\nStart 2\r\nStart 3" };
                layout.Controls.Add(new Label { Text = W1800Text.T("Wettkampf"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock=DockStyle.Fill }, 0, 0); layout.Controls.Add(new Label { Text = competition.ToString(), TextAlign = System.Drawing.ContentAlignment.MiddleLeft, Dock=DockStyle.Fill }, 1, 0);
                layout.Controls.Add(new Label { Text = W1800Text.T("Gastverein"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock=DockStyle.Fill }, 0, 1); layout.Controls.Add(guest, 1, 1);
                layout.Controls.Add(new Label { Text = W1800Text.T("Meldefrist"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock=DockStyle.Fill }, 0, 2); layout.Controls.Add(deadlinePicker, 1, 2);
                layout.Controls.Add(new Label { Text = W1800Text.T("Antwort-E-Mail"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock=DockStyle.Fill }, 0, 3); layout.Controls.Add(replyMail, 1, 3);
                layout.Controls.Add(new Label { Text = W1800Text.T("Disziplinen (eine je Zeile)"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock=DockStyle.Fill }, 0, 4); layout.Controls.Add(disciplineBox, 1, 4);
                layout.Controls.Add(new Label { Text = W1800Text.T("Klassen (eine je Zeile)"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock=DockStyle.Fill }, 0, 5); layout.Controls.Add(classBox, 1, 5);
                layout.Controls.Add(new Label { Text = W1800Text.T("Starts (einer je Zeile)"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock=DockStyle.Fill }, 0, 6); layout.Controls.Add(startBox, 1, 6);
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft }; Button ok = MakeButton(W1800Text.T("Paket erstellen"), null, true); Button cancel = MakeButton(W1800Text.T("Abbrechen"), null, false); ok.DialogResult = DialogResult.OK; cancel.DialogResult = DialogResult.Cancel; buttons.Controls.Add(cancel); buttons.Controls.Add(ok); layout.Controls.Add(buttons, 0, 7); layout.SetColumnSpan(buttons, 2);
                form.Controls.Add(layout); form.AcceptButton = ok; form.CancelButton = cancel;
                if (W400ThemeManager.ShowDialogPrepared(form, this) != DialogResult.OK) return false;
                // Each box becomes a list: lines are trimmed, blank lines are dropped, and
                // duplicates are removed ignoring case under the current culture, so "Start 1" and
                // "start 1 " end up as one "Start 1". The deadline keeps only its date part.
                guestClub = guest.Text.Trim(); deadline = deadlinePicker.Value.Date; email = replyMail.Text.Trim(); disciplines = disciplineBox.Lines.Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList(); classes = classBox.Lines.Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList(); starts = startBox.Lines.Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                // A missing guest club or any empty list shows a message and returns false,
                // although the out values already carry what was entered.
                if (string.IsNullOrWhiteSpace(guestClub) || disciplines.Count == 0 || classes.Count == 0 || starts.Count == 0) { W500Localization.ShowMessage("Gastverein, Disziplinen, Klassen und Starts müssen angegeben werden."); return false; }
                return true;
            }
        }

        /// <summary>
        /// Builds one invitation package from the picker and editor results, writes it to a .wsx
        /// file chosen by the user, records it in the store with an audit entry, and then offers it
        /// by mail or in Explorer.
        /// </summary>
        private void CreateW1800InvitationPackage()
        {
            string guestClub; DateTime deadline; string email; List<string> disciplines; List<string> classes; List<string> starts;
            CompetitionRecord competition = SelectW1800Competition(W1800Text.T("Einladungspaket erstellen")); if (competition == null) return;
            if (!EditW1800Invitation(competition, out guestClub, out deadline, out email, out disciplines, out classes, out starts)) return;
            // Settings and store are loaded only after both dialogs were confirmed.
            var settings = W1800Storage.LoadSettings(dataDirectory); var store = W1800Storage.LoadExchangeStore(dataDirectory);
            // Next revision = highest stored revision for the same competition and guest club
            // (club name compared ignoring case) + 1. With R1 and R2 on record this gives 3; with
            // none, 0 + 1 = 1.
            int revision = store.Invitations.Where(x => x != null && x.CompetitionId == competition.Id && string.Equals(x.GuestClubName, guestClub, StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Revision).DefaultIfEmpty(0).Max() + 1;
            // The host club ID comes from the local settings and the host name from the
            // competition. The guest club ID is left empty.
            W1800StarterPackage package = new W1800StarterPackage { PackageType = "Invitation", CompetitionId = competition.Id, CompetitionName = competition.Name, CompetitionDate = competition.Date, Deadline = deadline, HostClubId = settings.LocalClubId, HostClubName = competition.HostClub, GuestClubId = "", GuestClubName = guestClub, ReplyToEmail = email, Revision = revision, AllowedDisciplines = disciplines, AllowedClasses = classes, AllowedStarts = starts };
            // The suggested file name carries the sanitized competition name and the revision,
            // e.g. "W-Einladung-<name>-R3.wsx".
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "W-Starteraustausch (*.wsx)|*.wsx", FileName = "W-Einladung-" + SanitizeW1800FileName(competition.Name) + "-R" + revision + ".wsx" }) {
                // Cancelling here leaves both the disk and the store untouched.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // The file is written before the store changes, so the store lists only
                // invitations that were saved to disk.
                W1800Storage.SaveStarterPackage(dialog.FileName, package);
                // Removing entries with the same package ID first keeps at most one stored copy
                // per package.
                store.Invitations.RemoveAll(x => x != null && x.PackageId == package.PackageId); store.Invitations.Add(package);
                store.Audit.Add(new W1800ExchangeAuditRecord { Action = "Einladung erstellt", PackageId = package.PackageId, CompetitionId = package.CompetitionId, ClubName = guestClub, Revision = revision, SourceFile = dialog.FileName, Details = "Meldefrist " + deadline.ToString("dd.MM.yyyy") });
                // The store is saved before any mail program opens, so the audit entry exists
                // whatever happens next.
                W1800Storage.SaveExchangeStore(dataDirectory, store);
                // Passes the reply address, a subject, a body with the deadline, and the package
                // file to the mail draft; a false result selects the fallback below.
                bool opened = W1800Mail.OpenDraft(email, "Startermeldung - " + competition.Name, "Anbei das Einladungspaket für " + competition.Name + ".\r\nMeldefrist: " + deadline.ToString("dd.MM.yyyy"), dialog.FileName);
                // Fallback: highlight the file in Explorer. Any failure here is swallowed, so the
                // closing message still appears.
                if (!opened) { try { Process.Start("explorer.exe", "/select,\"" + dialog.FileName + "\""); } catch { } }
                // The closing message states which of the two hand-over routes took effect.
                W500Localization.ShowMessage("Das Einladungspaket wurde erstellt und geprüft.\n\n" + dialog.FileName + (opened ? "\n\nDas Standard-Mailprogramm wurde mit Anlage geöffnet." : "\n\nDas Standard-Mailprogramm konnte nicht automatisch geöffnet werden; die Datei wurde im Explorer markiert."), "Einladung erstellt", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Imports any number of invitation files in one pass. The store is loaded once, every file
        /// is merged into it, and it is saved once at the end.
        /// </summary>
        private void ImportW1800InvitationPackages()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "W-Starteraustausch (*.wsx)|*.wsx", Multiselect = true, Title = W1800Text.T("Einladungspaket einlesen") })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // added and replaced count stored packages; skipped counts both outdated files and
                // rejected files.
                var store = W1800Storage.LoadExchangeStore(dataDirectory); int added = 0, replaced = 0, skipped = 0;
                foreach (string file in dialog.FileNames)
                {
                    // Loading errors and any package type other than "Invitation" go to the catch
                    // below, so such files are rejected, not imported.
                    try { var package = W1800Storage.LoadStarterPackage(file); if (package.PackageType != "Invitation") throw new InvalidDataException("Die Datei ist keine Einladung.");
                          // Packages are matched by package ID. A file whose revision is not
                          // higher than the stored one is skipped with no audit entry; with R2
                          // stored, a file at R2 is skipped and one at R3 replaces it.
                          var existing = store.Invitations.FirstOrDefault(x => x != null && x.PackageId == package.PackageId); if (existing != null && existing.Revision >= package.Revision) { skipped++; continue; }
                          // Replacing removes the older revision, so one entry per package ID
                          // stays in the list.
                          if (existing != null) { store.Invitations.Remove(existing); replaced++; } else added++;
                          // The audit entry names the host club, since an invitation comes from
                          // the host, and counts the package as either one new or one updated
                          // record.
                          store.Invitations.Add(package); store.Audit.Add(new W1800ExchangeAuditRecord { Action = "Einladung eingelesen", PackageId = package.PackageId, CompetitionId = package.CompetitionId, ClubName = package.HostClubName, Revision = package.Revision, NewRecords = existing == null ? 1 : 0, UpdatedRecords = existing != null ? 1 : 0, SourceFile = file, Details = "SHA-256 geprüft" });
                    }
                    catch (Exception ex) { skipped++; store.Audit.Add(new W1800ExchangeAuditRecord { Action = "Einladung abgelehnt", SourceFile = file, SkippedRecords = 1, Details = ex.Message }); }
                }
                // Saved once after the loop, including the audit entries for rejected files.
                W1800Storage.SaveExchangeStore(dataDirectory, store);
                // The summary reports the three counters; "skipped" covers both outdated and
                // rejected files.
                W500Localization.ShowMessage("Einladungsimport abgeschlossen.\nNeu: " + added + "\nAktualisiert: " + replaced + "\nÜbersprungen/abgelehnt: " + skipped, "Einladungen eingelesen", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
