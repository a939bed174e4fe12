/*
 * Lets the user review and confirm an incoming SMX exchange package, and lets the user send
 * sessions back as a return package. The preview dialog asks for a decision per record and writes
 * it to each item's Apply flag. For each applied item it then settles a local discipline and, for
 * championship sessions, an external competition id. It may also ask whether external results
 * count in the shooter's statistics. Cancelling at any prompt makes the confirm method return
 * false. Separate methods export a return package to a file or over LAN, list a shooter's
 * returnable sessions, and save the statistics preference with a backup and a rollback snapshot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Linq;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        /// <summary>
        /// Returns true only when every step is confirmed, and false as soon as any dialog or
        /// prompt is cancelled. Along the way it changes the items in place (Apply,
        /// LocalDisciplineKey, ExternalCompetitionId). externalStatisticsChoice stays null unless
        /// the statistics question is actually asked.
        /// </summary>
        bool W1101ConfirmExchangePreview(SmxJsonNode package, List<W1101ExchangePreview> items, out bool? externalStatisticsChoice)
        {
            externalStatisticsChoice = null;
            var sender = package.Get("Sender");
            var resolvedMember = W1101Exchange.ResolveMember(data.Members, sender, data.MobileSessions);
            // Stops the whole import when an existing record already belongs to a member other
            // than the resolved sender (compared ignoring case). It also stops when the sender
            // cannot be resolved but an existing record has an owner.
            if (items.Any(x => x.Existing != null && !string.IsNullOrEmpty(x.Existing.MemberId) &&
                (resolvedMember == null || !string.Equals(x.Existing.MemberId, resolvedMember.Id, StringComparison.OrdinalIgnoreCase))))
                throw new InvalidDataException("Eine Datensatzkennung gehört bereits zu einem anderen Schützen. Der Import wurde abgebrochen.");
            using (var dialog = new Form { Text = W500Localization.ProgramText("SMX-Importvorschau"), Size = new Size(1140, 820), MinimumSize = new Size(850, 660), StartPosition = FormStartPosition.CenterParent })
            {
                var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, Tag = "NO_LOCALIZE" };
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Id", HeaderText = W1101Text.T("Record"), ReadOnly = true });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Date", HeaderText = W1101Text.T("Date"), ReadOnly = true });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Type", HeaderText = W1101Text.T("Type"), ReadOnly = true });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Status", HeaderText = W1101Text.T("Preview"), ReadOnly = true });
                // The cells store the key strings "M-Stand", "W-Stand" and "Überspringen", and the
                // OK handler checks for exactly these; the localized texts are only what is
                // displayed.
                var action = new DataGridViewComboBoxColumn { Name = "Decision", HeaderText = W1101Text.T("Decision"), DisplayMember = "Value", ValueMember = "Key", DataSource = new[] { new KeyValuePair<string, string>("M-Stand", W1101Text.T("MVersion")), new KeyValuePair<string, string>("W-Stand", W1101Text.T("WVersion")), new KeyValuePair<string, string>("Überspringen", W1101Text.T("Skip")) } };
                grid.Columns.Add(action);
                // The window's binding context exists before a cell is edited: Mono creates it only
                // when the first edited combo cell binds its list, and the grid then ends that edit
                // at once, writing the half-filled box's text ("[M-Stand, M-Stand]") into the cell.
                dialog.BindingContext = new BindingContext();
                // Under Mono the edited box shows the cell's own decision (none for a conflict) and
                // the shown text it commits (e.g. "W version") is turned back into its key.
                W3DataTools.KeepComboValues(grid);
                foreach (var item in items)
                {
                    // The initial decision is "W-Stand" when the incoming record cannot be
                    // applied. A conflict starts with no decision, so the user has to pick one.
                    // Any other row starts as "M-Stand" if Apply is already set, otherwise
                    // "Überspringen".
                    int row = grid.Rows.Add(SmxString(item.Incoming, "Id"), SmxString(item.Incoming, "Date"), SmxMobileTypeText(SmxString(item.Incoming, "Type")), W500Localization.ProgramText(item.Status), item.CanApplyIncoming ? (item.Conflict ? null : item.Apply ? "M-Stand" : "Überspringen") : "W-Stand");
                    grid.Rows[row].Tag = item;
                    // Rows that cannot take the incoming record are locked to their fixed
                    // "W-Stand" decision.
                    grid.Rows[row].Cells["Decision"].ReadOnly = !item.CanApplyIncoming;
                    grid.Rows[row].Cells["Status"].ToolTipText = W500Localization.ProgramText(item.Reason ?? "");
                    if (item.Conflict) grid.Rows[row].DefaultCellStyle.BackColor = Color.MistyRose;
                }
                var compare = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 300, ColumnCount = 2, RowCount = 1, Padding = new Padding(5) };
                compare.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); compare.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                var incomingBox = new GroupBox { Text = W1101Text.T("MVersion"), Dock = DockStyle.Fill };
                var existingBox = new GroupBox { Text = W1101Text.T("WVersion"), Dock = DockStyle.Fill };
                var incomingText = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                var existingText = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                incomingBox.Controls.Add(incomingText); existingBox.Controls.Add(existingText); compare.Controls.Add(incomingBox, 0, 0); compare.Controls.Add(existingBox, 1, 0);
                // Mono leaves a multi-line box docked in a group box one line high until a layout
                // pass after the window is shown; on Windows the pass changes nothing.
                dialog.Shown += delegate { incomingBox.PerformLayout(); existingBox.PerformLayout(); };
                // Fills both compare boxes from the preview item stored in the current row's Tag,
                // and clears them when no row is current.
                Action showComparison = delegate { var selected = grid.CurrentRow == null ? null : grid.CurrentRow.Tag as W1101ExchangePreview; incomingText.Text = selected == null ? "" : W2103ComparisonText(selected.Incoming, null); existingText.Text = selected == null ? "" : W2103ComparisonText(null, selected.Existing); };
                grid.SelectionChanged += delegate (object s, EventArgs ev) { showComparison(); };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 55, FlowDirection = FlowDirection.RightToLeft };
                var cancel = new Button { Text = W500Localization.ProgramText("Abbrechen"), DialogResult = DialogResult.Cancel, AutoSize = true };
                var ok = new Button { Text = W500Localization.ProgramText("Vorschau bestätigen"), AutoSize = true };
                ok.Click += delegate {
                    // Commits a combo cell that is still being edited, so its value is part of the
                    // check below.
                    grid.EndEdit();
                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        var choice = Convert.ToString(row.Cells["Decision"].Value, System.Globalization.CultureInfo.InvariantCulture);
                        // A row without one of the three keys, such as an untouched conflict
                        // holding null, shows the message and leaves the dialog open, because
                        // DialogResult is not set.
                        if (choice != "M-Stand" && choice != "W-Stand" && choice != "Überspringen")
                        {
                            W500Localization.ShowMessage("Bitte jeden Konflikt ausdrücklich entscheiden: M-Stand, W-Stand oder Überspringen.");
                            return;
                        }
                        var previewItem = (W1101ExchangePreview)row.Tag;
                        // The chosen key is turned into the item's Apply flag through
                        // W1101Exchange.ShouldApply; this flag is what the rest of the method
                        // filters on.
                        previewItem.Apply = W1101Exchange.ShouldApply(previewItem, choice);
                    }
                    dialog.DialogResult = DialogResult.OK;
                };
                buttons.Controls.Add(cancel); buttons.Controls.Add(ok);
                var notice = new Label { Dock = DockStyle.Top, Height = 72, Padding = new Padding(12), Text = W500Localization.ProgramText("Neu, geändert, unverändert, zurückgezogen/gelöscht und Konflikte werden einzeln angezeigt. M-Stand übernimmt den eingehenden Datensatz; W-Stand erhält den vorhandenen. Eine Sicherung erfolgt vor jeder Übernahme."), AutoEllipsis = false };
                // The grid is added first, so it takes the space left over after the bottom and
                // top panels are docked.
                dialog.Controls.Add(grid); dialog.Controls.Add(compare); dialog.Controls.Add(notice); dialog.Controls.Add(buttons); dialog.CancelButton = cancel;
                // The first row is made current and the boxes are filled directly, so the
                // comparison is already shown when the dialog opens.
                if (grid.Rows.Count > 0) grid.CurrentCell = grid.Rows[0].Cells[0];
                showComparison();
                if (W400ThemeManager.ShowDialogPrepared(dialog, this) != DialogResult.OK) return false;
            }
            // Mehrdeutige Disziplinsätze werden nie automatisiert auf im Ziel vorhandene Zuordnungen gemappt.
            var approvedMappings = new Dictionary<string, string>(StringComparer.Ordinal);
            // Collects discipline mappings from stored sessions that were confirmed before. A
            // session counts only if its local discipline still exists and its rule snapshot still
            // hashes to the confirmed checksum. The key is disciplineId plus ":" plus the semantic
            // rule checksum.
            foreach (var entry in data.MobileSessions.Where(x => x != null && !string.IsNullOrWhiteSpace(x.LocalDisciplineKey) && !string.IsNullOrWhiteSpace(x.SessionSnapshotJson)))
            {
                try
                {
                    var snapshot = SmxJsonParser.Parse(entry.SessionSnapshotJson);
                    if (!disciplines.ContainsKey(entry.LocalDisciplineKey) || W1101Exchange.Hash(W1101Exchange.Canonical(snapshot.Get("ruleSnapshot"))) != entry.ConfirmedRuleChecksum) continue;
                    var semanticKey = SmxString(snapshot, "disciplineId") + ":" + W1101Exchange.SemanticRuleChecksum(snapshot);
                    // When two sessions map the same key to different local disciplines, the value
                    // becomes "" (ambiguous) and stays "". Example: entries mapping to K1, then
                    // K1, then K2 give "K1", "K1", then "". A later K1 entry finds "" and leaves
                    // it unchanged.
                    string existingKey; if (approvedMappings.TryGetValue(semanticKey, out existingKey) && existingKey != entry.LocalDisciplineKey) approvedMappings[semanticKey] = "";
                    else if (!approvedMappings.ContainsKey(semanticKey)) approvedMappings[semanticKey] = entry.LocalDisciplineKey;
                }
                catch (InvalidDataException) { }
            }
            var externalEvents = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var preview in items.Where(x => x.Apply))
            {
                // The package check does not depend on the item, so for a package that is not
                // extended no item gets a discipline or event id here.
                if (!W1101Exchange.IsExtended(package)) continue;
                var snapshot = preview.Incoming.Get("SessionSnapshot");
                // A stored local key whose discipline no longer exists is cleared, so a mapping is
                // chosen again.
                if (!string.IsNullOrEmpty(preview.LocalDisciplineKey) && !disciplines.ContainsKey(preview.LocalDisciplineKey)) preview.LocalDisciplineKey = "";
                var semanticKey = SmxString(snapshot, "disciplineId") + ":" + W1101Exchange.SemanticRuleChecksum(snapshot);
                string already;
                if (string.IsNullOrWhiteSpace(preview.LocalDisciplineKey))
                {
                    // A missing or ambiguous mapping is asked for once. The answer is cached under
                    // the same key, so later items with the same rules reuse it. An empty answer
                    // (cancel) abandons the whole import.
                    if (!approvedMappings.TryGetValue(semanticKey, out already) || string.IsNullOrWhiteSpace(already))
                    {
                        already = W1101ConfirmDisciplineMapping(snapshot);
                        if (string.IsNullOrEmpty(already)) return false;
                        approvedMappings[semanticKey] = already;
                    }
                }
                // Reached only after the block above has made sure a non-empty value exists for
                // this key.
                if (string.IsNullOrWhiteSpace(preview.LocalDisciplineKey)) preview.LocalDisciplineKey = approvedMappings[semanticKey];
                // Only championship sessions ("meisterschaft") get an external competition id.
                if (SmxString(snapshot, "type") != "meisterschaft") continue;
                // Builds the event key from name, date, location and organizer, each trimmed and
                // upper-cased, so small differences in spacing or case still match.
                var key = W1101ExternalEventKey(SmxString(snapshot, "eventName"), SmxString(snapshot, "date"), SmxString(snapshot, "eventLocation"), SmxString(snapshot, "eventOrganizer"));
                if (!externalEvents.TryGetValue(key, out already))
                {
                    // The first time an event key appears in this import, the method looks for a
                    // stored championship session with the same key that already has an id. Yes
                    // reuses that id, No creates a new one, Cancel aborts. The result is cached,
                    // so each event is asked about only once per import.
                    var duplicate = data.MobileSessions.FirstOrDefault(x => x != null && x.Type == "meisterschaft" && !string.IsNullOrEmpty(x.ExternalCompetitionId) && W1101ExternalEventKey(x.EventName, x.Date, x.EventLocation, x.EventOrganizer) == key);
                    if (duplicate != null)
                    {
                        var merge = W500Localization.ShowMessage(W1101Text.F("MergeEventPrompt", duplicate.EventName, duplicate.Date, duplicate.EventLocation, duplicate.EventOrganizer), W1101Text.T("Route.external"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (merge == DialogResult.Cancel) return false;
                        already = merge == DialogResult.Yes ? duplicate.ExternalCompetitionId : Guid.NewGuid().ToString("N");
                    }
                    else already = Guid.NewGuid().ToString("N");
                    externalEvents[key] = already;
                }
                // An existing record keeps its own competition id; only records without one take
                // the resolved id.
                preview.ExternalCompetitionId = preview.Existing != null && !string.IsNullOrEmpty(preview.Existing.ExternalCompetitionId) ? preview.Existing.ExternalCompetitionId : already;
            }
            if (items.Any(x => x.Apply && SmxString(x.Incoming.Get("SessionSnapshot"), "type") == "meisterschaft"))
            {
                // The statistics question is asked only when the member is unknown or has no
                // stored preference yet. Otherwise the choice stays null and the stored setting is
                // left as it is.
                if (resolvedMember == null || resolvedMember.ExternalResultsInOverallStatistics == null)
                {
                    var answer = W500Localization.ShowMessage("Sollen die externen Wettkampfergebnisse dieses Schützen in seine vollständige Leistungsstatistik einbezogen werden?\n\nJa: einbeziehen.\nNein: getrennt anzeigen.\nDie Auswahl bleibt im Bereich Wettkämpfe außerhalb änderbar.", "Persönliche Leistungsstatistik", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (answer == DialogResult.Cancel) return false;
                    externalStatisticsChoice = (answer == DialogResult.Yes);
                }
            }
            return true;
        }
        /// <summary>
        /// Example: (" Cup ", "d", null, "Club") gives "CUP|D||CLUB"; a null part becomes an empty
        /// field.
        /// </summary>
        static string W1101ExternalEventKey(string name, string date, string location, string organizer) { var values = new[] { name, date, location, organizer }.Select(x => (x ?? "").Trim().ToUpperInvariant()); return string.Join("|", values.ToArray()); }
        /// <summary>
        /// Returns the key of the local discipline the user picks for the incoming rule snapshot,
        /// or "" when the dialog is cancelled.
        /// </summary>
        string W1101ConfirmDisciplineMapping(SmxJsonNode snapshot)
        {
            using (var dialog = new Form { Text = W500Localization.ProgramText("Disziplin ausdrücklich zuordnen"), Size = new Size(820, 470), MinimumSize = new Size(640, 400), StartPosition = FormStartPosition.CenterParent })
            {
                var info = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Tag = "NO_LOCALIZE", Text = "M: " + SmxString(snapshot, "disciplineCodeSnapshot") + " – " + SmxString(snapshot, "disciplineNameSnapshot") + "\r\n" + W1101Exchange.Canonical(snapshot.Get("ruleSnapshot")) + "\r\n\r\n" + W1101Text.T("MapHint") };
                // Entries are sorted by federation and then code. Each entry's key is the
                // discipline dictionary key, which the caller stores as LocalDisciplineKey.
                var catalog = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value", ValueMember = "Key", DataSource = disciplines.OrderBy(x => x.Value.Federation).ThenBy(x => x.Value.Code).Select(x => new KeyValuePair<string, string>(x.Key, x.Value.Federation + " · " + x.Value.SelectionText)).ToList(), SelectedIndex = -1, Height = 36 };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 52, FlowDirection = FlowDirection.RightToLeft };
                var cancel = new Button { Text = W500Localization.ProgramText("Abbrechen"), AutoSize = true, DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = W500Localization.ProgramText("Zuordnung bestätigen"), AutoSize = true };
                // OK closes the dialog only when an entry is selected, so a confirmed result
                // always has a selected item.
                ok.Click += delegate { if (catalog.SelectedIndex >= 0) dialog.DialogResult = DialogResult.OK; };
                buttons.Controls.Add(cancel); buttons.Controls.Add(ok); dialog.Controls.Add(info); dialog.Controls.Add(catalog); dialog.Controls.Add(buttons); dialog.CancelButton = cancel;
                // The list binds when the window is created and then selects its first entry, so the
                // selection is cleared once shown.
                dialog.Shown += delegate { catalog.SelectedIndex = -1; };
                // SelectedItem is one of the KeyValuePair entries bound as DataSource, and its Key
                // is the discipline key.
                return W400ThemeManager.ShowDialogPrepared(dialog, this) == DialogResult.OK ? ((KeyValuePair<string, string>)catalog.SelectedItem).Key : "";
            }
        }
        /// <summary>
        /// Builds a return package from the given sessions and, after a yes/no confirmation, either
        /// hands it to the LAN stage or saves it to a chosen file. beforeWrite runs only after
        /// confirmation and, in file mode, only after a file is chosen. Any exception ends in an
        /// error message box.
        /// </summary>
        void W1101ExportMobileSelection(IEnumerable<MobileSessionRecord> selection, Action beforeWrite = null, bool viaLan = false)
        {
            try
            {
                // Each package gets a new id and a UTC timestamp. The confirmation text uses the
                // first session's sender and shooter id.
                var sessions = selection == null ? new List<MobileSessionRecord>() : selection.ToList(); var root = W1101Exchange.CreateReturn(sessions, Guid.NewGuid().ToString("N"), DateTime.UtcNow);
                if (W500Localization.ShowMessage(W1101Text.F("ReturnPrompt", sessions.Count, sessions[0].SenderName, sessions[0].ExchangeShooterId), W1101Text.T("ReturnPackage"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                if (viaLan)
                {
                    if (beforeWrite != null) beforeWrite();
                    W2520StageReturn(root);
                    return;
                }
                using (var dialog = new SaveFileDialog { Filter = "SMX (*.smx)|*.smx", FileName = "W-M-Rueckpaket-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".smx", OverwritePrompt = true })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    if (beforeWrite != null) beforeWrite();
                    // The package is first written next to the target under a unique .tmp name, so
                    // the target file is never left half written.
                    var temporaryPath = dialog.FileName + "." + Guid.NewGuid().ToString("N") + ".tmp";
                    // The file is written as UTF-8 without BOM, with invalid bytes causing an
                    // error, and then read back. Its checksum is recomputed and compared with the
                    // stored Checksum field. Only a matching file replaces the target or is moved
                    // onto it.
                    try { File.WriteAllText(temporaryPath, root.ToCompactJson(), new UTF8Encoding(false, true)); var verified = SmxJsonParser.Parse(File.ReadAllText(temporaryPath, new UTF8Encoding(false, true))); if (W1101Exchange.Hash(verified.ToCompactJson(true)) != SmxString(verified, "Checksum")) throw new IOException("Prüfsumme der geschriebenen Datei stimmt nicht."); if (File.Exists(dialog.FileName)) File.Replace(temporaryPath, dialog.FileName, null); else File.Move(temporaryPath, dialog.FileName); }
                    finally { if (File.Exists(temporaryPath)) File.Delete(temporaryPath); }
                    W500Localization.ShowMessage(W1101Text.T("ReturnSaved"));
                }
            }
            catch (Exception error) { W500Localization.ShowMessage(error.Message, "SMX-Rückpaket", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
        /// <summary>
        /// Shows a shooter's sessions, rebuilding the grid each time the shooter changes or an
        /// action finishes. Each row's Tag holds the session's InternalSessionId, which the buttons
        /// use to find the session again.
        /// </summary>
        void ShowW2103ReturnExchange(bool viaLan = false)
        {
            using (var form = new Form { Text = W1101Text.T("PersonalExchange"), Size = new Size(1160, 760), MinimumSize = new Size(850, 580), StartPosition = FormStartPosition.CenterParent })
            {
                var shooter = W1101ShooterCombo(false);
                shooter.Dock = DockStyle.Top;
                var hint = new Label { Dock = DockStyle.Top, Height = 70, Padding = new Padding(8), Text = W1101Text.T("PersonalExchangeHint") };
                var grid = W1101NewGrid("Date", "Source", "Type", "Event", "Discipline", "Result", "Preview", "Revision");
                var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 58, FlowDirection = FlowDirection.RightToLeft };
                var close = W1101UiSettings.NewButton("Close");
                var prepare = W1101UiSettings.NewButton("ReturnToM");
                var editEvent = W1101UiSettings.NewButton("EditEvent");
                if (viaLan) prepare.Text = W2520LanText.T("Prepare");
                actions.Controls.AddRange(new Control[] { close, prepare, editEvent });
                Action refresh = delegate {
                var selected = shooter.SelectedItem as ShooterRow;
                // Status text: a closed return shows "Returned to M" and an exportable entry shows
                // "Exportable to M". Otherwise a missing event version shows as blocked by the
                // event, and an empty discipline mapping shows as blocked without M mapping.
                grid.Tag = "NO_LOCALIZE"; grid.Rows.Clear(); var rows = W1101PersonalExchangeRows(selected, viaLan); foreach (var entry in rows) { var session = entry.Data; int row = grid.Rows.Add(W500Localization.ProgramText(session.EventDate), W500Framework.ShortFederationLabel(session.SourceFederation).ToUpperInvariant(), W500Localization.ProgramText(SmxMobileTypeText(session.Type)), W500SafeUtility.OverrideText(session.EventName), W500Localization.ProgramText(session.DisciplineName), (string.IsNullOrEmpty(session.HitsText) ? "" : session.HitsText + " = ") + (string.IsNullOrEmpty(session.TotalText) ? "" : session.TotalText), W500Localization.ProgramText(session.ReturnClosed ? "Returned to M" : (entry.Exportable ? "Exportable to M" : (session.EventMissingVersion ? W1101Text.T("BlockedByEvent") : session.ReturnClosed ? "Returned to M" : (session.LocalDisciplineKey == "" ? "Blocked without M mapping" : "Exportable to M")))), session.DataRevision.ToString(System.Globalization.CultureInfo.InvariantCulture)); grid.Rows[row].Tag = session.InternalSessionId; }
                };
                shooter.SelectedIndexChanged += delegate { refresh(); };
                // Exactly one selected row is required. The selection is looked up among the
                // shooter's returnable sessions, so a non-returnable row yields an empty
                // selection. The action from W1101StoreNativeReturns is passed as beforeWrite.
                prepare.Click += delegate { if (grid.SelectedRows.Count != 1) { W500Localization.ShowMessage(W1101Text.T("ExactlyOne")); return; } var selection = W1101ReturnableRows(shooter.SelectedItem as ShooterRow).Select(x => x.Data).Where(m => m.InternalSessionId == grid.SelectedRows[0].Tag as string); W1101ExportMobileSelection(selection, W1101StoreNativeReturns(selection), viaLan); refresh(); };
                editEvent.Click += delegate { var selected = grid.SelectedRows.Count == 0 ? null : W1101RecordById(afResultsLookup(), grid.SelectedRows[0].Tag as string); if (selected != null) W1101EditMobileSession(selected); refresh(); };
                // Preparing and editing are disabled in read-only mode and when client mode is
                // selected.
                prepare.Enabled = editEvent.Enabled = !readOnlyMode && !W6100MultiUser.ClientModeSelected;
                close.Click += delegate { form.Close(); };
                form.CancelButton = close;
                form.Controls.Add(grid); form.Controls.Add(shooter); form.Controls.Add(hint); form.Controls.Add(actions);
                refresh();
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }
        /// <summary>
        /// Saves whether a member's external results count in the overall statistics. In read-only
        /// mode it shows the expired notice; in client mode or with no member it does nothing.
        /// </summary>
        void W1101SetExternalStatistics(MemberRecord member, bool include)
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (W6100MultiUser.ClientModeSelected || member == null) return;
            AppData snapshot = null;
            try
            {
                // The safety backup is made before the clone. If the backup fails, the snapshot is
                // still null and no recovery is tried, since nothing was changed.
                string safeSettingsBackup = CreateW1703ImportSafetyBackup();
                snapshot = CloneW1800AppData(data);
                member.ExternalResultsInOverallStatistics = include;
                // The log entry records the member, the choice and the backup returned above.
                data.ImportLogs.Add(new ImportLogRecord { SourceSystem = "W", ImportType = "Externe Leistungsstatistik", Details = "Schütze=" + member.Id + "; Einbeziehen=" + include + "; Sicherung=" + safeSettingsBackup });
                SaveData();
            }
            catch (Exception error) { W500Localization.ShowMessage(error.Message + W1101RecoverExchange(snapshot, error, "Externe Leistungsstatistik")); }
        }
        /// <summary>
        /// Returns extra text for the error message: empty when there is no snapshot, otherwise the
        /// text from restoring the snapshot. If the restore itself fails, further data writes are
        /// blocked and the failure is recorded for the operation.
        /// </summary>
        string W1101RecoverExchange(AppData snapshot, Exception error, string operation)
        {
            if (snapshot == null) return "";
            try { return RecoverFailedDataMutation(snapshot, error, operation); }
            catch (Exception recoveryError) { dataWriteBlocked = true; dataLoadFailure = operation + ": " + recoveryError.Message; return "\n\nW wurde schreibgesperrt, weil die Rücksetzung nicht sicher abgeschlossen werden konnte. " + recoveryError.Message; }
        }
    }
}
