/*
 * Builds a modal settings dialog with tabs for stand distances, optional features and certificate
 * placement style. On save it writes the choices into data.Settings, aligns the open competition's
 * guest list with the new settings, persists, and refreshes the main form. It also applies license
 * and network-role state to the main form's controls; read-only mode pauses edit inputs and
 * remembers each one's earlier enabled state so it can be restored. Entry points open master data,
 * the dual stand view, history and data management, and most are blocked in read-only mode. K2
 * demo data creation takes exclusive maintenance, changes a transaction copy of the authoritative
 * data, saves it against the loaded generation, then swaps the form's data and reselects the
 * current competition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        #region Programmeinstellungen (W9.02)

        private void ShowStandSettings()
        {
            // In read-only mode the dialog is never built; only the expired notice appears.
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            // The using block disposes the dialog and all its child controls once the modal
            // display returns, whether the user saved or cancelled.
            using (Form settings = new Form())
            {
                settings.Text = W500Localization.ProgramText("W-09-02-00 Darstellung und Einstellungen");
                settings.StartPosition = FormStartPosition.CenterParent;
                settings.Size = new Size(940, 690);
                settings.MinimumSize = new Size(820, 600);
                settings.MinimizeBox = false;
                settings.MaximizeBox = true;

                // Row 0 takes all remaining height for the tabs, and row 1 is a fixed 52 px strip
                // for the buttons.
                var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, Padding = new Padding(10) };
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));

                var tabs = new TabControl { Dock = DockStyle.Fill };
                var distancePage = new TabPage("W-09-02-10 Schießstände / Entfernungen");
                // A 2x2 grid of distance lists, with a 44 px bottom row for the 50 m checkbox that
                // spans both columns.
                var distanceLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(10) };
                distanceLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                distanceLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                distanceLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 48));
                distanceLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 48));
                distanceLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));

                // Each list offers only the fixed distances given here, and an entry is
                // pre-checked only when the stored list contains exactly the same string. A stored
                // value outside these choices is never shown, and because CheckedValues reads back
                // only checked items, that value is dropped on save.
                var homeHand = MakeDistanceList("W-09-02-11 Vereinsheim – Kurzwaffe", new[] { "5 m", "10 m", "15 m", "20 m", "25 m", "50 m" }, data.Settings.HomeHandgunDistances);
                var homeLong = MakeDistanceList("W-09-02-12 Vereinsheim – Langwaffe", new[] { "50 m", "100 m" }, data.Settings.HomeLonggunDistances);
                var awayHand = MakeDistanceList("W-09-02-13 Auswärts – Kurzwaffe", new[] { "5 m", "10 m", "15 m", "20 m", "25 m", "50 m", "100 m" }, data.Settings.AwayHandgunDistances);
                var awayLong = MakeDistanceList("W-09-02-14 Auswärts – Langwaffe", new[] { "50 m", "100 m", "300 m", "500 m", "600 m", "1000 m", "1200 m" }, data.Settings.AwayLonggunDistances);
                distanceLayout.Controls.Add(homeHand.Item1, 0, 0);
                distanceLayout.Controls.Add(homeLong.Item1, 1, 0);
                distanceLayout.Controls.Add(awayHand.Item1, 0, 1);
                distanceLayout.Controls.Add(awayLong.Item1, 1, 1);

                var chk50 = new CheckBox { Text = "W-09-02-15 Vereinsheim – Kurzwaffe: 50 m auf dem Langwaffenstand zusätzlich anzeigen", AutoSize = true, Checked = data.Settings.ShowHomeHandgun50RifleRange, Margin = new Padding(10, 8, 20, 0) };
                distanceLayout.Controls.Add(chk50, 0, 2);
                distanceLayout.SetColumnSpan(chk50, 2);
                distancePage.Controls.Add(distanceLayout);

                var extraPage = new TabPage("W-09-02-20 Zusatzfunktionen / Vereine");
                var extraLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 8, Padding = new Padding(18) };
                extraLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 320));
                extraLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                // Row 0 gets 64 px for the wrapped info text and rows 1 to 7 get 48 px each, 400
                // px in total.
                for (int i = 0; i < 8; i++) extraLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, i == 0 ? 64 : 48));

                var info = new Label { Dock = DockStyle.Fill, Text = "Optionale Funktionen werden hier zentral ein- oder ausgeschaltet. Deaktivierte Funktionen verschwinden aus der Hauptmaske.", AutoSize = false, ForeColor = Color.FromArgb(51,65,85) };
                extraLayout.Controls.Add(info, 0, 0);
                extraLayout.SetColumnSpan(info, 2);

                var chkMulti = new CheckBox { Text = "Vergleichsschießen mit mehreren Gastvereinen", AutoSize = true, Checked = data.Settings.EnableMultipleClubs, Margin = new Padding(3, 10, 3, 3) };
                extraLayout.Controls.Add(chkMulti, 0, 1);
                extraLayout.SetColumnSpan(chkMulti, 2);
                extraLayout.Controls.Add(new Label { Text = "Anzahl zusätzlicher Gastvereine", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 10, 0) }, 0, 2);
                // The stored count is clamped before assignment, so Value always lies within
                // Minimum and Maximum; for example, 0 becomes 1 and 12 becomes 8.
                var numGuests = new W3DataTools.NumberBox { Minimum = 1, Maximum = 8, Value = Math.Max(1, Math.Min(8, data.Settings.AdditionalGuestClubCount)), Width = 100, Anchor = AnchorStyles.Left, TextAlign = HorizontalAlignment.Right };
                numGuests.Controls.OfType<TextBox>().First().BringToFront(); // beside Mono's spin buttons, as in NewNumber
                extraLayout.Controls.Add(numGuests, 1, 2);

                // When the host club is not editable, the label, the disabled text box and the
                // hint all show FixedHostClub instead of the stored default.
                extraLayout.Controls.Add(new Label { Text = HostClubEditable ? "Standard-Gastgeber" : "Fest hinterlegter Gastgeber", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 10, 0) }, 0, 3);
                var txtDefaultHost = NewText(); txtDefaultHost.Text = HostClubEditable ? data.Settings.DefaultHostClub : FixedHostClub; txtDefaultHost.Enabled = HostClubEditable;
                extraLayout.Controls.Add(txtDefaultHost, 1, 3);
                var hint = new Label { Dock = DockStyle.Fill, Text = HostClubEditable ? "Der Gastgeber wird bei neuen Wettkämpfen vorbelegt und bleibt in der Hauptmaske editierbar." : "Diese Version ist fest auf " + FixedHostClub + " personalisiert. Der Gastgeber ist nicht änderbar.", ForeColor = Color.FromArgb(51,65,85) };
                extraLayout.Controls.Add(hint, 0, 4);
                extraLayout.SetColumnSpan(hint, 2);
                var hint2 = new Label { Dock = DockStyle.Fill, Text = "Bei deaktivierter Mehrvereinsfunktion steht in der Hauptmaske nur ein einzelnes Feld 'Gastverein' zur Verfügung.", ForeColor = Color.FromArgb(51,65,85) };
                extraLayout.Controls.Add(hint2, 0, 5);
                extraLayout.SetColumnSpan(hint2, 2);

                var chkDualStand = new CheckBox { Text = "Zweifachansicht für zwei parallele Erfassungsstände aktivieren", AutoSize = true, Checked = data.Settings.EnableDualStandView, Margin = new Padding(3, 10, 3, 3) };
                extraLayout.Controls.Add(chkDualStand, 0, 6);
                extraLayout.SetColumnSpan(chkDualStand, 2);

                // The box is checked unless PrintMode equals "Direct" ignoring case, so any other
                // stored value, including null, counts as dialog mode.
                var chkPrinterDialog = new CheckBox { Text = W500Localization.ProgramText("Vor jedem Druck die Windows-Druckerauswahl anzeigen (empfohlen; enthält auch PDF-Drucker)"), AutoSize = true, Checked = !string.Equals(data.Settings.PrintMode, "Direct", StringComparison.OrdinalIgnoreCase), Margin = new Padding(3, 10, 3, 3) };
                extraLayout.Controls.Add(chkPrinterDialog, 0, 7);
                extraLayout.SetColumnSpan(chkPrinterDialog, 2);
                // The guest count can be edited only while multi-club mode is checked. The next
                // line sets the initial state, because assigning Checked in the initializer ran
                // before this handler was attached.
                chkMulti.CheckedChanged += (a, b) => numGuests.Enabled = chkMulti.Checked;
                numGuests.Enabled = chkMulti.Checked;
                extraPage.Controls.Add(extraLayout);

                // This page is always built but is added to the tabs only when
                // CertificateCreatorEnabled is set. When it is hidden, the combo still holds its
                // value and save writes it back.
                var certPage = new TabPage("W-09-02-30 Urkundendruck");
                var certLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(22) };
                certLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 290));
                certLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                certLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 72));
                certLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
                certLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 72));
                certLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                var certInfo = new Label { Dock = DockStyle.Fill, Text = "Darstellung der Platzierung auf Urkunden und Siegerurkunden. Die Eingabe im Creator bleibt eine einfache Zahl, z. B. 1, 2 oder 3.", ForeColor = Color.FromArgb(51,65,85), AutoSize = false };
                certLayout.Controls.Add(certInfo, 0, 0); certLayout.SetColumnSpan(certInfo, 2);
                certLayout.Controls.Add(new Label { Text = "Platzierungsdarstellung", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 0, 12, 0) }, 0, 1);
                var cmbPlacementStyle = NewCombo();
                cmbPlacementStyle.Items.AddRange(new object[] { "Platz: 1", "1. Platz", "Erster Platz" });
                cmbPlacementStyle.Text = data.Settings.CertificatePlacementStyle;
                // When setting Text did not select one of the three entries, the first style
                // "Platz: 1" is selected, so save never stores an unknown style from here.
                if (cmbPlacementStyle.SelectedIndex < 0) cmbPlacementStyle.SelectedIndex = 0;
                certLayout.Controls.Add(cmbPlacementStyle, 1, 1);
                var certExample = new Label { Dock = DockStyle.Fill, Text = "Beispiele: Platz: 1  ·  1. Platz  ·  Erster Platz. Bei ausgeschriebener Schreibweise werden die Plätze 1 bis 20 automatisch als Wörter ausgegeben; höhere Plätze erscheinen als Zahl.", ForeColor = Color.FromArgb(30,64,175), AutoSize = false };
                certLayout.Controls.Add(certExample, 0, 2); certLayout.SetColumnSpan(certExample, 2);
                certPage.Controls.Add(certLayout);

                tabs.TabPages.Add(distancePage);
                tabs.TabPages.Add(extraPage);
                if (CertificateCreatorEnabled) tabs.TabPages.Add(certPage);
                root.Controls.Add(tabs, 0, 0);

                // With right-to-left flow, save is added first and sits at the right edge, with
                // cancel to its left.
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                var save = MakeButton("Speichern", null, true);
                var cancel = MakeButton("Abbrechen", null, false);
                cancel.Click += (a, b) => { settings.DialogResult = DialogResult.Cancel; settings.Close(); };
                save.Click += (a, b) =>
                {
                    // This validation runs before anything is written. Returning here keeps the
                    // dialog open and leaves data.Settings untouched.
                    string newDefaultHost = HostClubEditable ? txtDefaultHost.Text.Trim() : FixedHostClub;
                    if (string.IsNullOrWhiteSpace(newDefaultHost))
                    {
                        W500Localization.ShowMessage("Bitte einen Standard-Gastgeber eintragen.", "Gastgeber fehlt", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        txtDefaultHost.Focus();
                        return;
                    }

                    // Each distance list is rebuilt from its checked items in display order, not
                    // in its previous stored order.
                    data.Settings.HomeHandgunDistances = CheckedValues(homeHand.Item2);
                    data.Settings.HomeLonggunDistances = CheckedValues(homeLong.Item2);
                    data.Settings.AwayHandgunDistances = CheckedValues(awayHand.Item2);
                    data.Settings.AwayLonggunDistances = CheckedValues(awayLong.Item2);
                    data.Settings.ShowHomeHandgun50RifleRange = chk50.Checked;
                    data.Settings.EnableMultipleClubs = chkMulti.Checked;
                    data.Settings.EnableDualStandView = chkDualStand.Checked;
                    // The checkbox maps back to exactly "Dialog" or "Direct", whatever casing was
                    // stored before.
                    data.Settings.PrintMode = chkPrinterDialog.Checked ? "Dialog" : "Direct";
                    data.Settings.AdditionalGuestClubCount = (int)numGuests.Value;
                    data.Settings.DefaultHostClub = newDefaultHost;
                    data.Settings.CertificatePlacementStyle = cmbPlacementStyle.Text;
                    // The schema version is set before Normalize runs, so normalization sees
                    // version 9.
                    data.Settings.SchemaVersion = 9;
                    data.Settings.Normalize();
                    // FixedHostClub is applied again after Normalize, so a non-editable host
                    // always ends up as the fixed value.
                    if (!HostClubEditable) data.Settings.DefaultHostClub = FixedHostClub;
                    // Only the open competition, if any, is adjusted. With multi-club mode off,
                    // its guest list is left as it is.
                    if (current != null)
                    {
                        if (!HostClubEditable) current.HostClub = FixedHostClub;
                        if (data.Settings.EnableMultipleClubs)
                        {
                            if (current.GuestClubs == null) current.GuestClubs = new List<string>();
                            while (current.GuestClubs.Count < data.Settings.AdditionalGuestClubCount) current.GuestClubs.Add("");
                            // The guest list ends up with exactly the configured count. For
                            // example, a count of 3 keeps the first 3 of 5 entries, or pads a list
                            // of 1 with two empty strings.
                            if (current.GuestClubs.Count > data.Settings.AdditionalGuestClubCount) current.GuestClubs = current.GuestClubs.Take(data.Settings.AdditionalGuestClubCount).ToList();
                        }
                    }
                    // Data is persisted before the main form's distance, stand, guest-club and
                    // club views are refreshed from the new settings.
                    SaveData();
                    RefreshDistanceChoices();
                    CheckStandAvailability();
                    UpdateGuestClubModeUi();
                    RefreshClubCombos();
                    settings.DialogResult = DialogResult.OK;
                    settings.Close();
                };
                buttons.Controls.Add(save);
                buttons.Controls.Add(cancel);
                root.Controls.Add(buttons, 0, 1);
                settings.Controls.Add(root);
                // Control numbering is attached before the dialog is shown modally over this form.
                W5210ControlNumbering.Attach(settings); W400ThemeManager.ShowDialogPrepared(settings, this);
            }
        }

        /// <summary>
        /// Returns the group for layout and the list for reading back on save. selected is queried
        /// with Contains for each offered distance, so it must not be null.
        /// </summary>
        private Tuple<GroupBox, CheckedListBox> MakeDistanceList(string title, string[] available, List<string> selected)
        {
            var group = MakeGroup(title);
            var list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            foreach (string d in available) list.Items.Add(d, selected.Contains(d));
            group.Controls.Add(list);
            return Tuple.Create(group, list);
        }

        private List<string> CheckedValues(CheckedListBox list)
        {
            // Converts each checked item to a string in list order; with nothing checked, the
            // result is an empty list.
            return list.CheckedItems.Cast<object>().Select(x => Convert.ToString(x)).ToList();
        }
        #endregion
        /// <summary>
        /// Input pausing and the network role are applied first, then the license branch. The
        /// full-version branch returns early, so the host club, director, total-correction and
        /// championship updates at the end run only for the trial and read-only states.
        /// </summary>
        private void ApplyLicenseStateToUi()
        {
            // Einheitliche Lizenzzustände.
            // - Echte Vollversion: dauerhaft frei, keine Testwarnung.
            // - 45-Tage-Testversion: im Zeitfenster voll bedienbar, danach Nur-Lesen.
            UpdateW1101InputPause();
            ApplyNetworkRoleToUi();
            // This counts as full version when not read-only and either there is no time limit or
            // the activation reports a full version.
            if (!readOnlyMode && (!HasTimeLimit || W6320Activation.IsFullVersion))
            {
                lblDemoBanner.Visible = false;
                UpdateStatus("Vollversion - dauerhaft freigeschaltet");
                return;
            }
            else
            {
                lblDemoBanner.Visible = true;
                if (readOnlyMode)
                {
                    // The banner text is chosen in priority order: deactivated license first, then
                    // the multi-user status for client-role editions, then the expired-trial text.
                    lblDemoBanner.Text = W1101LicenseMove.IsDeactivated ? W1101LicenseWords.Inactive : W1703EditionConfig.RequiresClientRole ? W500Localization.ProgramText(W6100MultiUser.StatusMessage) : W500Localization.ProgramText("TESTZEIT ABGELAUFEN – Nur-Lesen. Vorhandene Daten bleiben erhalten. Upgrade auf die Vollversion möglich.");
                    lblDemoBanner.BackColor = Color.FromArgb(127, 29, 29);
                    lblDemoBanner.ForeColor = Color.White;
                    // Every edit control and the main action buttons are disabled, while the
                    // history combo stays enabled.
                    foreach (Control c in editControls) c.Enabled = false;
                    btnNew.Enabled = false; btnSave.Enabled = false; btnRestore.Enabled = false; btnParameters.Enabled = false;
                    cmbHistory.Enabled = true;
                    if (chkDeleteCompetition != null) chkDeleteCompetition.Enabled = false;
                    if (btnDeleteCompetition != null) btnDeleteCompetition.Visible = false;
                    UpdateStatus(lblDemoBanner.Text);
                }
                else
                {
                    // Fragments are localized one at a time and the club name is inserted as it
                    // stands. For example, DemoDays 45 and 12 days remaining give
                    // "45-Tage-Laufzeitversion für <club> · noch 12 Tag(e) · danach Nur-Lesen".
                    lblDemoBanner.Text = W500Localization.ProgramText(DemoDays + "-Tage-Laufzeitversion für ") + LicenseClub + W500Localization.ProgramText(" · noch ") + licenseState.DaysRemaining + W500Localization.ProgramText(" Tag(e) · danach Nur-Lesen");
                    UpdateStatus("Bearbeitungszeit aktiv · " + licenseState.DaysRemaining + " Tag(e) verbleibend");
                }
            }
            if (cmbHostClub != null)
            {
                // The host club and director fields are editable only when their edition allows it
                // and the program is not read-only; otherwise the fixed value is filled in.
                cmbHostClub.Enabled = HostClubEditable && !readOnlyMode;
                if (!HostClubEditable) cmbHostClub.Text = FixedHostClub;
            }
            if (txtDirector != null)
            {
                txtDirector.Enabled = DirectorEditable && !readOnlyMode;
                if (!DirectorEditable) txtDirector.Text = FixedDirector;
            }
            UpdateTotalCorrectionUi();
            UpdateChampionshipVisibility();
        }

        private void ApplyNetworkRoleToUi()
        {
            // A control listed here is enabled only when neither client mode nor read-only mode is
            // active. Null entries are skipped, so this can run before every control exists.
            bool clientMode = W6100MultiUser.ClientModeSelected;
            var mainOnly = new Control[] { cmbVenueMode, txtCompetitionName, dtCompetition, cmbHostClub, cmbGuestClub, txtGuestClubSummary, btnEditGuestClubs, txtLocation, txtDirector, cmbFederation, cmbType, cmbChampionship, cmbWeaponType, cmbDiscipline, cmbDistance, numSeriesCount, numShotsPerSeries, numMaxPerShot, txtProfileSummary, txtStartNumber, txtFirstName, txtLastName, cmbParticipantClub };
            foreach (var c in mainOnly) if (c != null) c.Enabled = !clientMode && !readOnlyMode;
            if (btnNew != null) btnNew.Enabled = !clientMode && !readOnlyMode;
            if (btnSave != null) btnSave.Enabled = !clientMode && !readOnlyMode;
            if (btnRestore != null) btnRestore.Enabled = !clientMode && !readOnlyMode;
            if (btnParameters != null) btnParameters.Enabled = !clientMode && !readOnlyMode;
            if (btnAddParticipant != null) btnAddParticipant.Enabled = !clientMode && !readOnlyMode;
            if (btnDeleteParticipant != null) btnDeleteParticipant.Enabled = !clientMode && !readOnlyMode;
            if (btnParticipantDetails != null) btnParticipantDetails.Enabled = !clientMode && !readOnlyMode;
            // The tooltip is set only in client mode and is not removed when client mode ends.
            if (clientMode && lblStatus != null)
                W500Localization.SetToolTip(fieldToolTip, lblStatus, "Ergebnis-Arbeitsplatz: Nur Serien, Korrektur, Stechwert, Priorität und Ergebnisnotiz sind änderbar.");
        }

        private void UpdateW1101InputPause()
        {
            // Beim Lesezugriff werden bestehende Inhalte gehalten, aber die
            // Bearbeitungselemente der Programmmaske und die Serieneingaben deaktiviert.
            // Der vorherige Freigabezustand wird gemerkt und beim Aufheben wiederhergestellt.
            bool shouldPause = readOnlyMode;
            // The early return when the state is unchanged keeps a second pause from overwriting
            // the saved states with the already-disabled ones.
            if (shouldPause == w1101InputsPaused) return;
            if (shouldPause)
            {
                w1101PausedControls.Clear();
                // Distinct records each control only once. A duplicate would otherwise be stored a
                // second time as disabled, after the first pass had already turned it off.
                foreach (Control c in editControls.Concat(seriesValueInputs.Cast<Control>()).Distinct())
                {
                    if (c == null || c.IsDisposed) continue;
                    w1101PausedControls[c] = c.Enabled;
                    c.Enabled = false;
                }
            }
            else
            {
                // Saved states are restored only for controls that still exist, and the map is
                // then cleared for the next pause.
                foreach (var saved in w1101PausedControls)
                    if (!saved.Key.IsDisposed) saved.Key.Enabled = saved.Value;
                w1101PausedControls.Clear();
            }
            w1101InputsPaused = shouldPause;
            // Series inputs are set directly after the restore, so unpausing enables them even if
            // they were disabled before the pause.
            foreach (TextBox box in seriesValueInputs) box.Enabled = !shouldPause;
            UpdateTotalCorrectionUi();
        }
        #region Stammdaten / Dateiverwaltung / Urkundendruck

        private void ShowW3MasterData()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            // The data object is captured at open time, so the save callback can tell whether data
            // was replaced while the editor was open.
            AppData editorData = data;
            using (W3MasterDataForm form = new W3MasterDataForm(editorData, () => SaveDataEditorState(editorData))) W400ThemeManager.ShowDialogPrepared(form, this);
        }

        private void SaveDataEditorState(AppData editorData)
        {
            // This trips when data now points to another object, for example after
            // CreateK2DemoData assigns the freshly saved state. Saving the old object would then
            // overwrite the newer state.
            if (!ReferenceEquals(data, editorData))
                throw new InvalidOperationException("Der autoritative Serverstand wurde inzwischen neu geladen. Diese Stammdatenmaske arbeitet noch mit dem alten Stand und darf nicht erneut speichern. Bitte die Maske schließen und neu öffnen.");
            SaveData();
        }

        private void ShowDualStandView()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            // Null Settings skips this check, and the view opens.
            if (data.Settings != null && !data.Settings.EnableDualStandView)
            {
                W500Localization.ShowMessage("Die Zweifachansicht ist in den Parametern deaktiviert.", "Zweifachansicht", MessageBoxButtons.OK, MessageBoxIcon.Information); return;
            }
            using (W3DualStandForm form = new W3DualStandForm(data, () => SaveData())) W400ThemeManager.ShowDialogPrepared(form, this);
            // After the dialog closes, history and participant views are refreshed whether or not
            // anything changed.
            RefreshHistory();
            RefreshParticipantViews();
        }

        private void ShowProgramHistory()
        {
            W2510History.Show(this);
        }

        private void ShowDataManagement()
        {
            // The form receives the actions as callbacks, and each one runs its own checks; no
            // read-only check is made here before opening.
            using (W3DataManagementForm form = new W3DataManagementForm(() => BackupData(), () => RestoreData(), () => CreateK2DemoData(), () => DeleteK2DemoData(), () => ResetAllData(), () => StartUninstall(), dataDirectory)) W400ThemeManager.ShowDialogPrepared(form, this);
        }

        private void CreateK2DemoData()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            // No is the default button, and any answer other than Yes aborts before the
            // maintenance lock is requested.
            if (W500Localization.ShowMessage(W1713DemoData.Exists(data)
                    ? "Die vorhandenen K2-Demodaten werden vollständig durch einen frischen Demobestand ersetzt. Echte Daten bleiben unverändert.\r\n\r\nFortfahren?"
                    : "Es werden vier eindeutig als DEMO gekennzeichnete Fantasievereine mit jeweils sechs Fantasieschützen in einem gemeinsamen K2-Vereinsvergleich angelegt. Echte Daten bleiben unverändert.\r\n\r\nFortfahren?",
                    "K2-Demodaten", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                != DialogResult.Yes) return;

            string exclusiveError;
            // Exclusive maintenance must be granted before anything is loaded. If it is refused,
            // the reason is shown and nothing else happens.
            if (!W6100MultiUser.TryBeginExclusiveMaintenance("K2-Demodaten anlegen", out exclusiveError))
            {
                W500Localization.ShowMessage(exclusiveError, "Demodaten gesperrt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // This is set only after CompleteExclusiveMaintenance has run. The finally block
            // therefore cancels maintenance whenever load, snapshot, demo creation or save throws
            // first.
            bool exclusiveGranted = false;
            try
            {
                long baseGeneration;
                AppData authoritative = W6100MultiUser.LoadAuthoritativeData(out baseGeneration);
                // A verified snapshot of the authoritative state is written under "Datenrettung"
                // in the data directory before any change is made.
                W6100DataSafety.CreateVerifiedMergedSnapshot(authoritative, Path.Combine(dataDirectory, "Datenrettung"), "NOTFALL-VOR-DEMODATEN");
                // Demo records are built on the object returned by CloneForTransaction rather than
                // on authoritative itself.
                AppData candidate = W6100MultiUser.CloneForTransaction(authoritative);
                W1713DemoDataResult result = W1713DemoData.CreateOrReplace(candidate);
                // The save is given the generation read at load time, tying the write to that
                // loaded state.
                AppData saved = W6100MultiUser.SaveAuthoritativeData(candidate, baseGeneration);
                W6100MultiUser.CompleteExclusiveMaintenance(saved);
                exclusiveGranted = true;

                // The current competition's Id is taken before data is swapped. current is then
                // looked up by Id in the saved data, falling back to the previous object when
                // there is no Id or no match.
                string currentId = current == null ? "" : current.Id;
                CompetitionRecord previous = current;
                bool hadUnsavedChanges = hasUnsavedChanges;
                data = saved;
                NormalizeLoadedData(data);
                current = !string.IsNullOrWhiteSpace(currentId)
                    ? (data.Competitions.FirstOrDefault(x => x != null && x.Id == currentId) ?? previous)
                    : previous;
                // Wenn der bisherige Arbeitsstand bereits gespeichert war, bleibt er gespeichert. Wenn bisher
                // Ungesichertes vorhanden war, bleibt der neu geladene K2-Wettkampf der bereits gespeicherte Arbeitsstand.
                hasUnsavedChanges = hadUnsavedChanges && current == previous;
                // The form's known generation is updated to the one now in effect, so later saves
                // are checked against it.
                w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
                RefreshHistory(current == null ? "" : current.Id);
                RefreshClubCombos();
                W500Localization.ShowMessage("K2-Demodaten wurden angelegt.\r\n\r\n"
                    + "Vereine: " + result.Clubs + "\r\nSchützen: " + result.Members + "\r\n"
                    + "K2-Wettkämpfe: " + result.Competitions + "\r\nStartmeldungen: " + result.Starts
                    + "\r\n\r\nAlle Demodatensätze tragen die feste Demo-Gruppen-ID W-DEMO-K2-4X6-V1 und können getrennt von echten Daten gelöscht werden.",
                    "K2-Demodaten angelegt", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage("Die K2-Demodaten konnten nicht angelegt werden.\r\n\r\n" + ex.Message,
                    "Demodatenfehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // An exception after maintenance was completed, for example in the refresh steps,
                // leaves exclusiveGranted true, so no cancel is sent then.
                if (!exclusiveGranted) W6100MultiUser.CancelExclusiveMaintenance();
            }
        }
        #endregion
    }
}
