/*
 * Builds three modal dialogs for the main form: a per-shooter performance development view, a
 * license center, and a license move dialog. Each one lays out its controls in code and wires
 * lambdas that capture local controls and flags. Each is shown through
 * W400ThemeManager.ShowDialogPrepared and disposed in a finally block. The development view
 * rebuilds both of its grids through one refresh lambda on every filter change. The license center
 * reads license state before it builds its controls and reads it again after each action through
 * refreshPresentation, and its move button opens the license move dialog with the center as owner.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {

        /// <summary>
        /// Performance samples come from W1101Performance.Build for the selected member, period and
        /// session type. The summary grid gets one row per RuleKey group, and the samples grid
        /// lists every sample, newest first.
        /// </summary>
        void ShowW1101PersonalDevelopment()
        {
            // The finally block below disposes this form even if building the layout throws before
            // it is shown.
            Form dialog = new Form { Text = W1101Text.T("Route.development"), Size = new Size(1160, 760), MinimumSize = new Size(850, 580), StartPosition = FormStartPosition.CenterParent, AutoScaleMode = AutoScaleMode.Dpi };
            try
            {
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 7, Padding = new Padding(12), Tag = "NO_LOCALIZE" };
                // Rows 0 to 3 have fixed pixel heights. The summary and samples grids split the
                // remaining height 40/60, and the action bar at the bottom is a fixed 104 pixels.
                float[] rows = { 72, 44, 70, 44 };
                foreach (float height in rows) root.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 40));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 60));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 104));
                root.Controls.Add(new Label { Text = W1101Text.T("PerformanceHint"), Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" }, 0, 0);

                ComboBox shooter = W1101ShooterCombo(false);
                ComboBox category = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240, Tag = "NO_LOCALIZE" };
                // The item order must stay aligned with the scope array in refresh, because index
                // 0 maps to "", index 1 to "training", and so on.
                foreach (string key in new[] { "AllTypes", "Training", "Competition", "Championship" }) category.Items.Add(W1101Text.T(key));
                category.SelectedIndex = 0;
                FlowLayoutPanel filters = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, Tag = "NO_LOCALIZE" };
                filters.Controls.AddRange(new Control[] { W1101FilterLabel("Shooter"), shooter, W1101FilterLabel("Type"), category });
                root.Controls.Add(filters, 0, 1);

                // The returned value exposes Panel, Period, From and To, and refresh reads the
                // From and To pickers directly.
                var dates = W1101CreatePeriodControls();
                root.Controls.Add(dates.Panel, 0, 2);
                CheckBox include = new CheckBox { Text = W1101Text.T("ExternalInclude"), Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                root.Controls.Add(include, 0, 3);
                // The column order here must match the argument order of summary.Rows.Add in
                // refresh.
                DataGridView summary = W1101NewGrid("Discipline", "RuleVersion", "Source", "Count", "AverageResult", "Unit", "Average", "Change");
                // Single selection, because SelectionChanged looks only at the first selected row.
                summary.MultiSelect = false;
                root.Controls.Add(summary, 0, 4);
                DataGridView samples = W1101NewGrid("Date", "Type", "Discipline", "RuleVersion", "Result", "Maximum", "%", "Source");
                root.Controls.Add(samples, 0, 5);

                FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, Tag = "NO_LOCALIZE" };
                Button close = W1101UiSettings.NewButton("Close");
                Button print = W1101UiSettings.NewButton("PrintPdf");
                Button csv = W1101UiSettings.NewButton("ExportCsv");
                // Index 0 makes print and CSV export use the summary grid; any other index uses
                // the samples grid.
                ComboBox report = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 235, Tag = "NO_LOCALIZE", Margin = new Padding(4, 11, 4, 4) };
                report.Items.AddRange(new object[] { W1101Text.T("Summary"), W1101Text.T("IndividualResults") });
                report.SelectedIndex = 0;
                actions.Controls.AddRange(new Control[] { close, print, csv, report });
                root.Controls.Add(actions, 0, 6);

                // Set while refresh assigns include.Checked, so that CheckedChanged does not save
                // the value back and start another refresh.
                bool changing = false;
                Action refresh = () =>
                {
                    MemberRecord member = W1101CurrentMember(shooter);
                    changing = true;
                    // Editing is allowed only with a member selected, outside read-only mode, and
                    // when multi-user client mode is not selected.
                    include.Enabled = member != null && !readOnlyMode && !W6100MultiUser.ClientModeSelected;
                    // The comparison with true makes a null setting show as unchecked.
                    include.Checked = member != null && member.ExternalResultsInOverallStatistics == true;
                    changing = false;
                    // Both grids are cleared before the early return, so an invalid filter leaves
                    // them empty rather than stale.
                    summary.Rows.Clear(); samples.Rows.Clear();
                    if (member == null || dates.From.Value.Date > dates.To.Value.Date) return;
                    // Math.Max covers SelectedIndex -1 by falling back to the first entry (all
                    // types). For example, "Competition" at index 2 selects "wettkampf".
                    string scope = new[] { "", "training", "wettkampf", "meisterschaft" }[Math.Max(0, category.SelectedIndex)];
                    List<W1101PerformanceSample> values = W1101Performance.Build(data, member.Id, dates.From.Value, dates.To.Value, scope);
                    // The first sample of each group supplies the discipline, rule version, source
                    // and unit for the summary row.
                    foreach (var group in values.GroupBy(x => x.RuleKey))
                    {
                        // Only samples with a percent value count toward the average and the
                        // change. Sorting by date makes the change equal the latest percent minus
                        // the earliest.
                        List<W1101PerformanceSample> calculable = group.Where(x => x.Percent.HasValue).OrderBy(x => x.Date).ToList();
                        W1101PerformanceSample first = group.First();
                        string average = calculable.Count == 0 ? "—" : calculable.Average(x => x.Percent.Value).ToString("0.##");
                        // With percents 82 on the first date and 88 on the last, the cell shows
                        // "+6". The third format section makes a zero difference show as "0" with
                        // no sign.
                        string change = calculable.Count < 2 ? "—" : (calculable.Last().Percent.Value - calculable.First().Percent.Value).ToString("+0.##;-0.##;0");
                        // The average result uses Total only from samples that report derived
                        // metrics and have a non-blank score unit. Otherwise the cell shows a
                        // dash.
                        List<W1101PerformanceSample> derived = group.Where(x => x.DerivedMetricsAvailable && !string.IsNullOrWhiteSpace(x.ScoreUnit)).ToList();
                        string averageResult = derived.Count == 0 ? "—" : derived.Average(x => x.Total).ToString("0.##");
                        // The Count column counts every sample in the group, including those
                        // without a percent.
                        int index = summary.Rows.Add(first.Discipline, string.IsNullOrWhiteSpace(first.RuleVersion) ? W1101Text.T("Unknown") : first.RuleVersion, first.Source, group.Count(), averageResult, W500Localization.ProgramText(first.ScoreUnit), average, change);
                        // The RuleKey tag lets SelectionChanged find the matching sample rows.
                        summary.Rows[index].Tag = group.Key;
                    }
                    foreach (W1101PerformanceSample sample in values.OrderByDescending(x => x.Date))
                    {
                        // A maximum of zero or less, or a missing percent, is shown as a dash.
                        int row = samples.Rows.Add(sample.Date.ToShortDateString(), W1101Text.SessionType(sample.Type), sample.Discipline, sample.RuleVersion, sample.Total.ToString("0.##"), sample.Maximum > 0 ? sample.Maximum.ToString("0.##") : "—", sample.Percent.HasValue ? sample.Percent.Value.ToString("0.##") : "—", sample.Source);
                        // Each sample row keeps its sample object so it can be matched by RuleKey.
                        samples.Rows[row].Tag = sample;
                    }
                };
                // Every filter or date change triggers a full rebuild of both grids.
                shooter.SelectedIndexChanged += (a, b) => refresh();
                category.SelectedIndexChanged += (a, b) => refresh();
                dates.Period.SelectedIndexChanged += (a, b) => refresh();
                dates.From.ValueChanged += (a, b) => refresh();
                dates.To.ValueChanged += (a, b) => refresh();
                // The setting is saved as soon as the box changes. A failed save is reported, and
                // refresh then resets the box from the member's stored flag.
                include.CheckedChanged += (a, b) =>
                {
                    if (changing) return;
                    MemberRecord member = W1101CurrentMember(shooter);
                    if (member == null) return;
                    try { W1101SetExternalStatistics(member, include.Checked); }
                    catch (Exception ex) { MessageBox.Show(dialog, W1101Text.T("SaveFailed") + Environment.NewLine + ex.Message, dialog.Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
                    refresh();
                };
                summary.SelectionChanged += (a, b) =>
                {
                    // With no summary row selected, selected is null.
                    string selected = summary.SelectedRows.Count == 0 ? null : summary.SelectedRows[0].Tag as string;
                    samples.ClearSelection();
                    foreach (DataGridViewRow row in samples.Rows)
                    {
                        W1101PerformanceSample rowSample = row.Tag as W1101PerformanceSample;
                        // Every sample row whose RuleKey equals the selected key is selected, so
                        // one summary row can highlight many samples.
                        if (rowSample != null && rowSample.RuleKey == selected) row.Selected = true;
                    }
                };
                print.Click += (a, b) =>
                {
                    MemberRecord member = W1101CurrentMember(shooter);
                    // With no member selected, the name part of the title is empty but the
                    // separators stay.
                    string title = dialog.Text + " · " + (member == null ? "" : member.FullName) + " · " + dates.From.Value.ToShortDateString() + " – " + dates.To.Value.ToShortDateString();
                    W1101PrintGrid(report.SelectedIndex == 0 ? summary : samples, title);
                };
                csv.Click += (a, b) => W1101ExportGridCsv(report.SelectedIndex == 0 ? summary : samples);
                close.Click += (a, b) => dialog.Close();
                // Pressing Escape triggers the Close button.
                dialog.CancelButton = close;
                dialog.Controls.Add(root);
                // Fills the grids once before the dialog is shown, because no change event has
                // fired yet.
                refresh();
                W400ThemeManager.ShowDialogPrepared(dialog, this);
            }
            finally { if (dialog != null) dialog.Dispose(); }
        }

        /// <summary>
        /// The center shows the current status, the installation id and the activation actions.
        /// Each action re-evaluates the license and updates both this dialog and the main form.
        /// </summary>
        void ShowW1101LicenseCenter()
        {
            // Both license sources are refreshed before EvaluateLicense, so the status text and
            // the initial button states reflect current data.
            W6320ProLicense.Refresh(); W6320Activation.Refresh(); EvaluateLicense();
            Form dialog = new Form { Text = W1101LicenseWords.Title, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(820, 470), MinimumSize = new Size(720, 430), AutoScaleMode = AutoScaleMode.Dpi };
            try
            {
                FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(18) };
                Label status = new Label { AutoSize = true, MaximumSize = new Size(740, 0), Font = new Font("Segoe UI", 13F, FontStyle.Bold), Text = W1130ActivationGuide.LicenseCenterStatusText() };
                panel.Controls.Add(status);
                // Declared before the buttons so their click lambdas can call it. It is assigned
                // before the dialog is shown, so a click never finds it null.
                Action refreshPresentation = null;
                Button customer = new Button { Text = W2000ActivationUi.Title, AutoSize = true, Enabled = W1703InstalledRole.IsW1 && !W1101RoleSetup.RoleChangePending };
                // After the activation UI closes, the license is re-evaluated, the main form is
                // updated, and this dialog's texts and button states are recomputed.
                customer.Click += (a, b) => { W2000ActivationUi.Show(dialog); EvaluateLicense(); ApplyLicenseStateToUi(); refreshPresentation(); };
                panel.Controls.Add(customer);
                panel.Controls.Add(new Label { Text = W1101LicenseWords.Identity + " (" + W1703InstalledRole.FolderName + ")", AutoSize = true, Margin = new Padding(0, 20, 0, 6) });
                TextBox id = new TextBox { ReadOnly = true, Text = W6320ProLicense.InstallationId, Width = 650, Font = new Font("Consolas", 13F) };
                panel.Controls.Add(id);
                Button copy = new Button { Text = W1101LicenseWords.Copy, AutoSize = true };
                // Clipboard.SetText throws on an empty string, so an empty id is not copied.
                copy.Click += (a, b) => { if (!string.IsNullOrEmpty(id.Text)) Clipboard.SetText(id.Text); };
                panel.Controls.Add(copy);
                panel.Controls.Add(new Label { Text = W1101LicenseWords.UpdateHint, AutoSize = true, MaximumSize = new Size(740, 0), Margin = new Padding(0, 14, 0, 14) });
                // The initial text and enabled state repeat the rules in refreshPresentation, so
                // both places must change together.
                Button activate = new Button { Text = W1130ActivationGuide.ReadState() == W1130GuideState.Full ? W2530Navigation.T("Vorhandene Lizenzdatei verwalten") : W1101LicenseWords.Import, AutoSize = true, Enabled = W1703InstalledRole.IsW1 && !W1101LicenseMove.IsDeactivated && !W1101RoleSetup.RoleChangePending };
                activate.Click += (a, b) =>
                {
                    // Only an existing .wliz file can be chosen.
                    using (OpenFileDialog open = new OpenFileDialog { Filter = "W (*.wliz)|*.wliz", CheckFileExists = true, Multiselect = false })
                    {
                        if (open.ShowDialog(dialog) != DialogResult.OK) return;
                        W6320ActivationImportResult result;
                        // An import exception is shown as a warning and ends the handler. A null
                        // result ends it silently.
                        try { result = W2000ActivationUi.ImportLicense(dialog, open.FileName); }
                        catch (Exception exception) { MessageBox.Show(dialog, exception.Message, W1101LicenseWords.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                        if (result == null) return;
                        W500Localization.ShowMessage(dialog, result.Message, W1101LicenseWords.Title, MessageBoxButtons.OK, result.Success ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
                        // On a successful import the main form's license state and club lists are
                        // updated, and the center closes instead of refreshing itself.
                        if (result.Success)
                        {
                            EvaluateLicense();
                            ApplyLicenseStateToUi();
                            RefreshClubCombos();
                            dialog.Close();
                        }
                    }
                };
                panel.Controls.Add(activate);
                // Moving the license is possible with a full version, or to finish a move after
                // deactivation.
                Button move = new Button { Text = W1101LicenseWords.Move, AutoSize = true, Enabled = W1703InstalledRole.IsW1 && (W6320Activation.IsFullVersion || W1101LicenseMove.IsDeactivated) };
                move.Click += (a, b) => { ShowW1101LicenseMove(dialog); EvaluateLicense(); ApplyLicenseStateToUi(); refreshPresentation(); };
                panel.Controls.Add(move);
                Button clientSetup = new Button { Text = W1101RoleSetupWords.Title, AutoSize = true, Visible = W1703InstalledRole.IsW1 && !W6320Activation.IsFullVersion && !W1101LicenseMove.IsDeactivated };
                // If client setup leaves a role change pending, the center closes, because most of
                // its actions are disabled in that state.
                clientSetup.Click += (a, b) => { ShowW1101ClientSetup(); if (W1101RoleSetup.RoleChangePending) dialog.Close(); };
                panel.Controls.Add(clientSetup);
                // Recomputes the same conditions used when the buttons were created, after an
                // action may have changed the license or role state.
                refreshPresentation = () =>
                {
                    bool fullGuide = W1130ActivationGuide.ReadState() == W1130GuideState.Full;
                    status.Text = W1130ActivationGuide.LicenseCenterStatusText();
                    customer.Text = W2000ActivationUi.Title;
                    customer.Enabled = W1703InstalledRole.IsW1 && !W1101RoleSetup.RoleChangePending;
                    activate.Text = fullGuide ? W2530Navigation.T("Vorhandene Lizenzdatei verwalten") : W1101LicenseWords.Import;
                    activate.Enabled = W1703InstalledRole.IsW1 && !W1101LicenseMove.IsDeactivated && !W1101RoleSetup.RoleChangePending;
                    move.Enabled = W1703InstalledRole.IsW1 && (W6320Activation.IsFullVersion || W1101LicenseMove.IsDeactivated);
                    clientSetup.Visible = W1703InstalledRole.IsW1 && !W6320Activation.IsFullVersion && !W1101LicenseMove.IsDeactivated;
                };
                refreshPresentation();
                // This label is added only once at build time and is placed above the close
                // button.
                if (W1101RoleSetup.RoleChangePending)
                    panel.Controls.Add(new Label { Text = W1101RoleSetupWords.PendingMessage, AutoSize = true, MaximumSize = new Size(740, 0) });
                // DialogResult.Cancel makes the button close the modal dialog without a click
                // handler.
                Button closeButton = new Button { Text = W500Localization.ProgramText("Schließen"), AutoSize = true, DialogResult = DialogResult.Cancel };
                panel.Controls.Add(closeButton);
                dialog.CancelButton = closeButton;
                dialog.Controls.Add(panel);
                W400ThemeManager.ShowDialogPrepared(dialog, this);
            }
            finally { if (dialog != null) dialog.Dispose(); }
        }

        /// <summary>
        /// Offers a backup, a request for a new activation, and, where it applies, the legacy move.
        /// The dialog is shown over the given owner.
        /// </summary>
        void ShowW1101LicenseMove(IWin32Window owner)
        {
            Form dialog = new Form { Text = W1101LicenseWords.Move, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(790, 430), MinimumSize = new Size(440, 350), AutoScaleMode = AutoScaleMode.Dpi };
            try
            {
                // If the owner is not a Control, the screen is taken from the dialog itself.
                Rectangle work = Screen.FromControl(owner as Control ?? (Control)dialog).WorkingArea;
                // Shrinks the window to fit the working area with a 24-pixel margin. For example,
                // on a 400-pixel-high work area the height becomes 376.
                dialog.Size = new Size(Math.Min(dialog.Width, work.Width - 24), Math.Min(dialog.Height, work.Height - 24));
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1, Padding = new Padding(14), Tag = "NO_LOCALIZE;NO_NUMBER" };
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                root.Controls.Add(new TextBox { Text = W2000ActivationUi.V6Words("MoveSteps"), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Tag = "NO_LOCALIZE;NO_NUMBER" }, 0, 0);
                FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, WrapContents = true, Tag = "NO_LOCALIZE;NO_NUMBER" };
                Button backup = new Button { Text = W1101LicenseWords.Backup, AutoSize = true, Tag = "NO_LOCALIZE;NO_NUMBER" };
                // SaveData runs first so the verified backup contains the current in-memory data.
                // The timestamped file name gives each backup its own default name, and a check
                // mark on the button confirms success.
                backup.Click += (a, b) => { using (SaveFileDialog save = new SaveFileDialog { Title = W1101LicenseWords.Backup, Filter = "W (*.xml)|*.xml", FileName = "W-Lizenzumzug-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".xml", OverwritePrompt = true }) if (save.ShowDialog(dialog) == DialogResult.OK) { try { SaveData(); W6100DataSafety.SaveVerifiedFullBackup(data, save.FileName); backup.Text = "✓ " + W1101LicenseWords.Backup; } catch (Exception exception) { MessageBox.Show(dialog, exception.Message, W1101LicenseWords.Backup, MessageBoxButtons.OK, MessageBoxIcon.Warning); } } };
                // Requesting a new activation is disabled once the license has been deactivated.
                Button request = new Button { Text = W2000ActivationUi.V6Words("RequestHere"), AutoSize = true, Enabled = !W1101LicenseMove.IsDeactivated, Tag = "NO_LOCALIZE;NO_NUMBER" };
                request.Click += (a, b) => W2000ActivationUi.Show(dialog, true);
                actions.Controls.Add(backup); actions.Controls.Add(request);
                W2000LicensedIdentity signedIdentity = W6320Activation.VerifiedPersonalIdentity;
                // The legacy move is offered when there is no verified personal identity, when
                // that identity is not V6, or after deactivation.
                if (signedIdentity == null || !signedIdentity.IsV6 || W1101LicenseMove.IsDeactivated)
                {
                    Button legacy = new Button { Text = W2000ActivationUi.V6Words("LegacyMove"), AutoSize = true, Tag = "NO_LOCALIZE;NO_NUMBER" };
                    legacy.Click += (a, b) => ShowW1101LegacyLicenseMove(dialog);
                    actions.Controls.Add(legacy);
                }
                Button close = new Button { Text = W500Localization.ProgramText("Schließen"), AutoSize = true, DialogResult = DialogResult.Cancel, Tag = "NO_LOCALIZE;NO_NUMBER" };
                actions.Controls.Add(close);
                dialog.CancelButton = close;
                root.Controls.Add(actions, 0, 1);
                dialog.Controls.Add(root);
                // The given owner, not the main form, is passed as parent, so the dialog stacks
                // over the license center.
                W400ThemeManager.ShowDialogPrepared(dialog, owner);
            }
            finally { if (dialog != null) dialog.Dispose(); }
        }
    }
}
