/*
 * Builds two modal dialogs for the main form. The first is a network assistant. It reports
 * machine, license, multi-user role and local port status, and can add inbound firewall rules
 * through elevated netsh. The second exchanges custom disciplines: it exports checked records to a
 * .wfd file, imports such a file with a verified backup and a rollback if saving fails, and passes
 * the exported file to e-mail or Explorer for manual sharing. Each dialog keeps its state in local
 * variables captured by event lambdas, and a shared refresh action rebuilds the visible content
 * after filter changes or actions. Errors are caught and shown as message boxes, and a failed
 * history record only adds a warning to the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds the assistant form as three rows: header, read-only report and button bar. One
        /// refresh action rewrites the whole report from BuildW6400NetworkCheck. The role, firewall
        /// and re-check buttons all call it afterwards, so the report always reflects the latest
        /// state once their work has finished.
        /// </summary>
        private void ShowW6400NetworkAssistant()
        {
            using (Form form = new Form())
            {
                form.Text = W6400Text.T("NetworkForm");
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(860, 590);
                form.MinimumSize = new Size(760, 520);
                form.AutoScaleMode = AutoScaleMode.Dpi;
                TableLayoutPanel root = new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    ColumnCount = 1,
                    RowCount = 3,
                    Padding = new Padding(18)
                };
                // Header and button rows have fixed heights of 70 and 78, and the report row takes
                // all remaining space when the form is resized.
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 78));
                Label header = new Label
                {
                    Dock = DockStyle.Fill,
                    Text = W6400Text.T("NetworkHeader"),
                    Font = new Font("Segoe UI", 14F, FontStyle.Bold),
                    ForeColor = Color.FromArgb(11, 78, 162),
                    TextAlign = ContentAlignment.MiddleLeft,
                    Tag = "NO_LOCALIZE"
                };
                TextBox report = new TextBox
                {
                    Dock = DockStyle.Fill,
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Vertical,
                    Font = new Font("Consolas", 10F),
                    BackColor = Color.White,
                    Tag = "NO_LOCALIZE"
                };
                // Buttons flow right to left, so the first one added (close) sits at the far right
                // and later ones line up to its left.
                FlowLayoutPanel buttons = new FlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    FlowDirection = FlowDirection.RightToLeft,
                    WrapContents = false,
                    Padding = new Padding(0, 8, 0, 0)
                };
                // Setting DialogResult makes this button close the modal form without a click
                // handler.
                Button close = new Button { Text = W6400Text.T("Back"), Width = 130, Height = 46, DialogResult = DialogResult.OK, Tag = "NO_LOCALIZE" };
                Button firewall = new Button { Text = W6400Text.T("FirewallRules"), Width = 150, Height = 46, Tag = "NO_LOCALIZE" };
                Button refreshNetwork = new Button { Text = W6400Text.T("CheckAgain"), Width = 140, Height = 46, Tag = "NO_LOCALIZE" };
                Button changeRole = new Button { Text = W6400Text.T("ConfigureMode"), Width = 190, Height = 46, Font = new Font("Segoe UI", 9F, FontStyle.Bold), Tag = "NO_LOCALIZE" };
                SetW6400Help(report, "TipNetworkReport");
                SetW6400Help(firewall, "TipFirewall");
                SetW6400Help(refreshNetwork, "TipNetworkRefresh");
                SetW6400Help(changeRole, "TipNetworkRole");
                buttons.Controls.Add(close);
                buttons.Controls.Add(firewall);
                buttons.Controls.Add(refreshNetwork);
                buttons.Controls.Add(changeRole);
                root.Controls.Add(header, 0, 0);
                root.Controls.Add(report, 0, 1);
                root.Controls.Add(buttons, 0, 2);
                form.Controls.Add(root);
                // The report text is replaced, not appended, so each check shows a fresh snapshot
                // rather than a growing log.
                Action refresh = () => { report.Text = BuildW6400NetworkCheck(); };
                changeRole.Click += (sender, e) =>
                {
                    // The role dialog runs modally over this form, and the refresh afterwards
                    // shows the changed configured and active role.
                    W400DashboardForm.ShowNetworkRoleDialog(form);
                    refresh();
                };
                refreshNetwork.Click += (sender, e) => { refresh(); };
                // The refresh runs even when the firewall step was cancelled or failed, because
                // ConfigureW6400Firewall handles its own errors and never throws.
                firewall.Click += (sender, e) => { ConfigureW6400Firewall(form); refresh(); };
                // Fills the report before the form is shown so the dialog never opens empty.
                refresh();
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Collects one plain-text status snapshot, one "label: value" line per fact. Blank lines
        /// separate three blocks: identity and multi-user state, port status, and a closing notice.
        /// The port block runs inside its own try, so a failure to query listeners replaces only
        /// those two lines with an error line and the rest of the report is still returned.
        /// </summary>
        private string BuildW6400NetworkCheck()
        {
            StringBuilder result = new StringBuilder();
            // The timestamp uses a fixed day.month.year pattern regardless of the current culture,
            // while the counts below use CurrentCulture.
            result.AppendLine(W6400Text.T("LabelTime") + ": " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
            result.AppendLine(W6400Text.T("LabelComputer") + ": " + Environment.MachineName);
            result.AppendLine(W6400Text.T("WindowsNetworkAvailable") + ": " + (NetworkInterface.GetIsNetworkAvailable() ? W6400Text.T("Yes") : W6400Text.T("No")));
            result.AppendLine(W6400Text.T("LabelLicense") + ": " + W6320ProLicense.StatusText);
            result.AppendLine(W6400Text.T("AllowedWorkstations") + ": " + W6320ProLicense.TotalWorkstations.ToString(System.Globalization.CultureInfo.CurrentCulture));
            result.AppendLine(W6400Text.T("ConfiguredRole") + ": " + W6400Text.NetworkRoleText(W6100MultiUser.ConfiguredRole));
            result.AppendLine(W6400Text.T("ActiveRole") + ": " + W6400Text.NetworkRoleText(W6100MultiUser.ActiveRole));
            result.AppendLine(W6400Text.T("StatusLabel") + ": " + W6100MultiUser.StatusMessage);
            result.AppendLine(W6400Text.T("ConnectedWorkstations") + ": " + W6100MultiUser.ConnectedClientCount.ToString(System.Globalization.CultureInfo.CurrentCulture));
            // The pairing code is shown only when this instance runs as server, followed by its
            // notice on the same line.
            if (W6100MultiUser.IsServer) result.AppendLine(W6400Text.T("PairingCode") + ": " + W6100MultiUser.ServerPairingCodeDisplay + " " + W6400Text.T("PairingCodeNotice"));
            result.AppendLine();
            try
            {
                // These calls list every endpoint listening on this machine on any local address,
                // so a match below says the port is taken locally, not who holds it.
                IPEndPoint[] tcp = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
                IPEndPoint[] udp = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners();
                // TCP is matched against the literal 52100, while UDP is matched against the
                // configured DiscoveryPort.
                bool tcpBound = tcp.Any(x => x.Port == 52100);
                bool udpBound = udp.Any(x => x.Port == W6100MultiUser.DiscoveryPort);
                // A bound port counts as this instance's own listener only when it is the server.
                // For example, a client finding TCP 52100 bound reports it as already in use, and
                // an unbound port reports as locally free in either role.
                result.AppendLine("TCP " + 52100 + ": " + (tcpBound ? (W6100MultiUser.IsServer ? W6400Text.T("ServerListening") : W6400Text.T("AlreadyInUse")) : W6400Text.T("LocallyFree")));
                result.AppendLine("UDP " + W6100MultiUser.DiscoveryPort + ": " + (udpBound ? (W6100MultiUser.IsServer ? W6400Text.T("SearchListening") : W6400Text.T("AlreadyInUse")) : W6400Text.T("LocallyFree")));
            }
            catch (Exception ex) { result.AppendLine(W6400Text.T("PortCheckFailed") + ": " + ex.Message); }
            result.AppendLine();
            result.AppendLine(W6400Text.T("NetworkOfflineNotice"));
            return result.ToString();
        }

        /// <summary>
        /// Asks first, with No as the default button, and returns silently on any answer other than
        /// Yes. It then adds the TCP and UDP rules one after the other. The first netsh failure
        /// throws into the catch, so the UDP rule is not tried once the TCP rule fails. The history
        /// event is written only after both rules succeed, and a failed history write turns the
        /// success icon into a warning.
        /// </summary>
        private void ConfigureW6400Firewall(IWin32Window owner)
        {
            if (W500Localization.ShowMessage(owner, W6400Text.T("FirewallPrompt"), W6400Text.T("FirewallTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            try
            {
                // Rules allow inbound traffic only on the private firewall profile, so public or
                // domain networks are not opened.
                RunElevatedNetsh("advfirewall firewall add rule name=\"W Schießsport-Manager TCP 52100\" dir=in action=allow protocol=TCP localport=52100 profile=private");
                RunElevatedNetsh("advfirewall firewall add rule name=\"W Schießsport-Manager UDP 52101\" dir=in action=allow protocol=UDP localport=52101 profile=private");
                string historyError;
                bool historyTracked = W6400OperationStore.RecordEvent(dataDirectory, W6400Text.T("EventNetwork"), W6400Text.T("EventFirewallRequested"), out historyError);
                W500Localization.ShowMessage(owner, W6400Text.T("FirewallDone") + W6400HistoryWarning(historyTracked, historyError), W6400Text.T("FirewallTitle"), MessageBoxButtons.OK, historyTracked ? MessageBoxIcon.Asterisk : MessageBoxIcon.Warning);
            }
            catch (Exception ex) { W500Localization.ShowMessage(owner, W6400Text.T("FirewallFailed") + "\r\n\r\n" + ex.Message, W6400Text.T("FirewallTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Starts netsh through the shell with the runas verb, which is what triggers the elevation
        /// prompt; runas requires UseShellExecute. If the user declines the prompt, Process.Start
        /// throws and the exception goes to the caller. The call blocks the calling UI thread until
        /// netsh exits, and any nonzero exit code is turned into an exception carrying that code.
        /// </summary>
        private static void RunElevatedNetsh(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("netsh.exe", arguments);
            info.UseShellExecute = true;
            info.Verb = "runas";
            info.WindowStyle = ProcessWindowStyle.Hidden;
            using (Process process = Process.Start(info))
            {
                // With shell execution Process.Start may return no process object, so this is
                // treated as a start failure rather than a success.
                if (process == null) throw new InvalidOperationException(W6400Text.T("NetshStartFailed"));
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException(W6400Text.F("NetshExitCode", process.ExitCode));
            }
        }

        /// <summary>
        /// In read-only mode only the expiry notice is shown and no dialog opens. Otherwise it
        /// builds four rows: header, a filter line (scope combo, show-hidden box, hint), a
        /// checklist of records, and a wrapping button bar. The e-mail and WhatsApp buttons start
        /// disabled and are enabled by the first successful export. lastExport holds that file path
        /// for the share buttons.
        /// </summary>
        private void ShowW6400DisciplineExchange()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            using (Form form = new Form())
            {
                form.Text = W6400Text.T("DisciplineForm");
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(940, 670);
                form.MinimumSize = new Size(800, 560);
                form.AutoScaleMode = AutoScaleMode.Dpi;
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Padding = new Padding(18) };
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 82));
                Label header = new Label { Dock = DockStyle.Fill, Text = W6400Text.T("DisciplineHeader"), Font = new Font("Segoe UI", 14F, FontStyle.Bold), ForeColor = Color.FromArgb(11, 78, 162), TextAlign = ContentAlignment.MiddleLeft, Tag = "NO_LOCALIZE" };
                FlowLayoutPanel filterLine = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
                ComboBox view = new ComboBox { Width = 260, Height = 34, DropDownStyle = ComboBoxStyle.DropDownList, Tag = "NO_LOCALIZE" };
                // Item order matters: index 0 is "only mine" and index 1 is "all". Both refresh
                // and import test SelectedIndex == 0.
                view.Items.AddRange(new object[] { W6400Text.T("OnlyMine"), W6400Text.T("AllCustom") });
                view.SelectedIndex = 0;
                CheckBox showHidden = new CheckBox { Width = 245, Height = 34, Text = W6400Text.T("ShowHidden"), Padding = new Padding(8, 4, 0, 0), Tag = "NO_LOCALIZE" };
                Label hint = new Label { AutoSize = true, Padding = new Padding(8, 7, 0, 0), Text = W6400Text.T("CheckHint"), Tag = "NO_LOCALIZE" };
                filterLine.Controls.Add(view);
                filterLine.Controls.Add(showHidden);
                filterLine.Controls.Add(hint);
                CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, Font = new Font("Segoe UI", 10F), IntegralHeight = false, Tag = "NO_LOCALIZE" };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = true, AutoScroll = false, Padding = new Padding(0, 12, 0, 0) };
                Button close = new Button { Text = W6400Text.T("Back"), Width = 120, Height = 46, DialogResult = DialogResult.OK, Tag = "NO_LOCALIZE" };
                Button export = new Button { Text = W6400Text.T("ExportSelection"), Width = 175, Height = 46, Font = new Font("Segoe UI", 9F, FontStyle.Bold), Tag = "NO_LOCALIZE" };
                Button importButton = new Button { Text = W6400Text.T("ImportFile"), Width = 155, Height = 46, Tag = "NO_LOCALIZE" };
                Button email = new Button { Text = W6400Text.T("OpenEmail"), Width = 130, Height = 46, Enabled = false, Tag = "NO_LOCALIZE" };
                Button whatsapp = new Button { Text = W6400Text.T("PrepareWhatsApp"), Width = 170, Height = 46, Enabled = false, Tag = "NO_LOCALIZE" };
                SetW6400Help(view, "TipDisciplineScope");
                SetW6400Help(showHidden, "TipShowHidden");
                SetW6400Help(list, "TipDisciplineList");
                SetW6400Help(export, "TipDisciplineExport");
                SetW6400Help(importButton, "TipDisciplineImport");
                SetW6400Help(whatsapp, "TipManualShare");
                SetW6400Help(email, "TipManualShare");
                buttons.Controls.Add(close);
                buttons.Controls.Add(email);
                buttons.Controls.Add(whatsapp);
                buttons.Controls.Add(export);
                buttons.Controls.Add(importButton);
                root.Controls.Add(header, 0, 0);
                root.Controls.Add(filterLine, 0, 1);
                root.Controls.Add(list, 0, 2);
                root.Controls.Add(buttons, 0, 3);
                form.Controls.Add(root);
                W5209ResponsiveLayout.BindWrappedFlowHeight(buttons, 82);
                // Stays empty until an export succeeds, and the share helpers reject an empty or
                // missing path with an "export first" message.
                string lastExport = "";
                // Rebuilds the checklist from data.CustomDisciplines. It skips null entries,
                // narrows to the current customer's submissions when index 0 is selected, and
                // drops hidden records unless show-hidden is checked. It then sorts
                // case-insensitively by Code, then by Name. Every item is re-added unchecked, so
                // any ticks are lost whenever a filter changes or an import completes.
                Action refresh = () =>
                {
                    list.Items.Clear();
                    IEnumerable<CustomDisciplineRecord> rows = data.CustomDisciplines.Where(x => x != null);
                    if (view.SelectedIndex == 0) rows = rows.Where(W6400FreeDisciplineService.IsSubmittedByCurrentCustomer);
                    if (!showHidden.Checked) rows = rows.Where(x => !x.Hidden);
                    foreach (CustomDisciplineRecord record in rows.OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)) list.Items.Add(record, false);
                    // Items are the records themselves, and the list shows their SelectionText
                    // property.
                    list.DisplayMember = "SelectionText";
                };

                export.Click += (sender, e) =>
                {
                    // Hidden records are excluded even when they are shown and ticked, so ticking
                    // only hidden ones leads to the "select at least one" message.
                    List<CustomDisciplineRecord> selected = list.CheckedItems.Cast<object>().OfType<CustomDisciplineRecord>().Where(x => !x.Hidden).ToList();
                    if (selected.Count == 0) { W500Localization.ShowMessage(form, W6400Text.T("SelectAtLeastOne")); return; }
                    using (SaveFileDialog dialog = new SaveFileDialog())
                    {
                        dialog.Title = W6400Text.T("SaveExchange");
                        dialog.Filter = W6400Text.T("ExchangeFilter");
                        // The suggested name combines the customer id with a minute-precision
                        // timestamp. Two exports in the same minute propose the same name, and
                        // OverwritePrompt then asks before replacing it.
                        dialog.FileName = "W-FREIE-DISZIPLINEN-" + W1703EditionConfig.CustomerId + "-" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".wfd";
                        dialog.RestoreDirectory = true;
                        dialog.OverwritePrompt = true;
                        if (dialog.ShowDialog(form) != DialogResult.OK) return;
                        try
                        {
                            // Export returns the hash shown as SHA-256 in the confirmation. If it
                            // throws, lastExport and the share buttons stay as they were.
                            string hash = W6400FreeDisciplineService.Export(dialog.FileName, selected);
                            lastExport = dialog.FileName;
                            whatsapp.Enabled = true;
                            email.Enabled = true;
                            string historyError;
                            // The history entry records how many records were exported, using the
                            // hidden-filtered count.
                            bool historyTracked = W6400OperationStore.RecordEvent(dataDirectory, W6400Text.T("EventCustomDisciplines"), W6400Text.F("EventDisciplinesExported", selected.Count), out historyError);
                            W500Localization.ShowMessage(form, W6400Text.T("DefWfd") + "\r\n\r\n" + lastExport + "\r\n\r\nSHA-256: " + hash + "\r\n\r\n" + W6400Text.T("ManualTransferNotice") + W6400HistoryWarning(historyTracked, historyError), W6400Text.T("ExportTitle"), MessageBoxButtons.OK, historyTracked ? MessageBoxIcon.Asterisk : MessageBoxIcon.Warning);
                        }
                        catch (Exception ex) { W500Localization.ShowMessage(form, W6400Text.T("ExportFailed") + "\r\n\r\n" + ex.Message, W6400Text.T("ExportTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
                    }
                };
                importButton.Click += (sender, e) =>
                {
                    using (OpenFileDialog dialog = new OpenFileDialog())
                    {
                        dialog.Title = W6400Text.T("SelectExchange");
                        dialog.Filter = W6400Text.T("ExchangeFilter");
                        dialog.CheckFileExists = true;
                        dialog.Multiselect = false;
                        if (dialog.ShowDialog(form) != DialogResult.OK) return;
                        // The scope shown in the prompt matches the flag passed to Import below,
                        // so the user confirms exactly what will be merged.
                        string selectedView = view.SelectedIndex == 0 ? W6400Text.T("OnlyMine") : W6400Text.T("AllCustom");
                        if (W500Localization.ShowMessage(form, W6400Text.T("ImportPrompt") + "\r\n\r\n" + W6400Text.T("ImportScope") + ": " + selectedView, W6400Text.T("ImportTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                        try
                        {
                            // A verified backup is taken before anything changes. If it throws,
                            // the outer catch reports the failure and data is untouched.
                            string backupPath = W6100DataSafety.CreateVerifiedMergedSnapshot(data, Path.Combine(dataDirectory, "Import-Sicherungen"), "VOR-FREIE-DISZIPLINEN-IMPORT");
                            string backupHistoryError;
                            bool backupTracked = W6400OperationStore.RecordBackup(dataDirectory, true, backupPath, out backupHistoryError);
                            // Two copies serve different failures. Import works on a cloned list,
                            // so a failed import never touches data. The full snapshot restores
                            // everything if saving the new list fails.
                            AppData rollbackSnapshot = CloneW1800AppData(data);
                            List<CustomDisciplineRecord> updated = W6400FreeDisciplineService.CloneRecords(data.CustomDisciplines);
                            // The last argument is true for "only mine" scope, so Import receives
                            // the same scope the user confirmed.
                            W6400DisciplineImportReport report = W6400FreeDisciplineService.Import(dialog.FileName, updated, view.SelectedIndex == 0);
                            // The list is swapped in and saved together. On save failure, recovery
                            // from the snapshot runs first. The rethrown message then carries the
                            // save error plus any recovery error text, which is empty when
                            // recovery succeeded.
                            try { data.CustomDisciplines = updated; SaveData(); }
                            catch (Exception saveError) { string rollback = RecoverW6400DisciplineMutation(rollbackSnapshot, saveError, "WFD-Import"); throw new InvalidOperationException(saveError.Message + rollback, saveError); }
                            // Discipline choices elsewhere in the form are refreshed before the
                            // local list, and only after a successful save.
                            RefreshDisciplineChoices(true, false);
                            refresh();
                            string historyError;
                            bool historyTracked = W6400OperationStore.RecordEvent(dataDirectory, W6400Text.T("EventCustomDisciplines"), W6400Text.F("EventExchangeImported", Path.GetFileName(dialog.FileName)), out historyError);
                            // History failures are added to the import report rather than
                            // aborting, because data is already saved at this point.
                            if (!backupTracked) report.Messages.Add(W6400Text.F("HistoryRecordFailed", backupHistoryError));
                            if (!historyTracked) report.Messages.Add(W6400Text.F("HistoryRecordFailed", historyError));
                            // The warning icon appears if the import reported conflicts or either
                            // history write failed. Otherwise the report shows as information.
                            W500Localization.ShowMessage(form, report.ToDisplayText(), W6400Text.T("ImportTitle"), MessageBoxButtons.OK, report.Conflicts > 0 || !backupTracked || !historyTracked ? MessageBoxIcon.Warning : MessageBoxIcon.Asterisk);
                        }
                        catch (Exception ex) { W500Localization.ShowMessage(form, W6400Text.T("ImportFailed") + "\r\n\r\n" + ex.Message, W6400Text.T("ImportTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
                    }
                };
                // Subject and body are percent-escaped for the mailto URI, and the body names only
                // the file. lastExport is read when the button is clicked, because the lambda
                // captures the variable, so it always uses the latest export.
                email.Click += (sender, e) => OpenW6400ShareTarget(form, "mailto:?subject=" + Uri.EscapeDataString(W6400Text.T("EmailSubject")) + "&body=" + Uri.EscapeDataString(W6400Text.F("EmailBody", Path.GetFileName(lastExport))), lastExport, "E-Mail");
                whatsapp.Click += (sender, e) => PrepareW6400ManualShare(form, lastExport, "WhatsApp");
                view.SelectedIndexChanged += (sender, e) => refresh();
                showHidden.CheckedChanged += (sender, e) => refresh();
                refresh();
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Refuses to run without an existing exported file. Otherwise it opens the target through
        /// the shell, copies the file path to the clipboard and confirms with that path. If opening
        /// throws, the clipboard is left unchanged and the error is shown instead.
        /// </summary>
        private static void OpenW6400ShareTarget(IWin32Window owner, string target, string filePath, string name)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) { W500Localization.ShowMessage(owner, W6400Text.T("ExportFirst"), name, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            try { ShellOpen(target); Clipboard.SetText(filePath); W500Localization.ShowMessage(owner, name + " " + W6400Text.T("ShareOpened") + "\r\n\r\n" + filePath, name, MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }
            catch (Exception ex) { W500Localization.ShowMessage(owner, name + " " + W6400Text.T("ShareFailed") + "\r\n\r\n" + ex.Message, name, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Same existence check as the e-mail path. It then copies the file path to the clipboard
        /// and opens Explorer with that file selected, so the user can attach or drag it manually.
        /// </summary>
        private static void PrepareW6400ManualShare(IWin32Window owner, string filePath, string name)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) { W500Localization.ShowMessage(owner, W6400Text.T("ExportFirst"), name, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            try
            {
                Clipboard.SetText(filePath);
                // The path is quoted after /select, so folders or names containing spaces still
                // resolve to the file.
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + filePath + "\"") { UseShellExecute = true });
                W500Localization.ShowMessage(owner, W6400Text.T("ManualWhatsApp") + "\r\n\r\n" + filePath, name, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex) { W500Localization.ShowMessage(owner, W6400Text.T("ExplorerFailed") + "\r\n\r\n" + ex.Message, name, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Wraps the general rollback so it never throws to the import handler. It returns an empty
        /// string when recovery succeeds, or a blank-line-prefixed message for the recovery error,
        /// which the caller appends to the save error text.
        /// </summary>
        private string RecoverW6400DisciplineMutation(AppData snapshot, Exception failure, string operation)
        {
            try
            {
                RecoverFailedDataMutation(snapshot, failure, operation);
                return "";
            }
            catch (Exception recoveryError)
            {
                return "\r\n\r\n" + W6400Text.F("DisciplineRollbackFailed", recoveryError.Message);
            }
        }

        /// <summary>
        /// Returns an empty string when the history write succeeded, so callers can always append
        /// the result. Otherwise it returns a blank line plus the failure text, with a null error
        /// treated as empty.
        /// </summary>
        private static string W6400HistoryWarning(bool tracked, string error)
        {
            return tracked ? "" : "\r\n\r\n" + W6400Text.F("HistoryRecordFailed", error ?? "");
        }
    }
}
