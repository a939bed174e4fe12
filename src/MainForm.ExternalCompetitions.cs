/*
 * Builds the main form's dialog for external competition results and its correction dialog.
 * ShowW1101ExternalCompetitions lays out a shooter filter, period controls from
 * W1101CreatePeriodControls, a grid and a detail box. A local refresh delegate rebuilds the grid
 * from data.MobileSessions whenever a filter changes. Editing one row goes to
 * W1101EditMobileSession, which edits the session's parsed JSON snapshot in a modal dialog and,
 * only if the canonical checksum changed, makes a backup, clones data, writes the new revision,
 * logs it and calls SaveData. readOnlyMode and W6100MultiUser.ClientModeSelected block every path
 * that writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        /// <summary>
        /// Corrects one mobile session by editing its stored rule snapshot rather than the record
        /// fields directly; the record fields are then rebuilt from the snapshot by ApplySnapshot,
        /// so the snapshot stays the single source for the new revision.
        /// </summary>
        private void W1101EditMobileSession(MobileSessionRecord session)
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (W6100MultiUser.ClientModeSelected || session == null) return;
            // Without a stored snapshot there is nothing to edit or checksum, so the correction is
            // refused with a message.
            if (string.IsNullOrEmpty(session.SessionSnapshotJson))
            {
                W500Localization.ShowMessage("Für eine sichere Rückkorrektur ist ein erweitertes M-SMX-Paket mit unveränderlichem Regelsnapshot erforderlich.");
                return;
            }

            // Stays null until just before the session is mutated, so failures while parsing or in
            // the dialog reach the recovery call in the catch block with null.
            AppData beforeCorrection = null;
            try
            {
                // The parsed snapshot is edited in place by the Save handler and later serialized
                // back, so the dialog and the write-back share this one object.
                var snapshot = SmxJsonParser.Parse(session.SessionSnapshotJson);
                using (var dialog = new Form
                {
                    Text = W500Localization.ProgramText("M-Datensatz korrigieren"),
                    Size = new Size(740, 620),
                    MinimumSize = new Size(640, 520),
                    StartPosition = FormStartPosition.CenterParent
                })
                {
                    var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(15) };
                    table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32)); table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 68));
                    // keys and labels are parallel arrays indexed together below; championship
                    // sessions expose seven fields, every other type only the note.
                    var editableKeys = session.Type == "meisterschaft"
                        ? new[] { "eventName", "eventOrganizer", "eventLocation", "championshipLevel", "placement", "participantCount", "note" }
                        : new[] { "note" };
                    var labels = session.Type == "meisterschaft"
                        ? new[] { "Veranstaltung", "Veranstalter", "Ort", "Meisterschaftsebene/Turnierart", "Platzierung", "Teilnehmerzahl", "Bemerkung" }
                        : new[] { "Bemerkung" };
                    var inputs = new Dictionary<string, TextBox>();
                    for (int i = 0; i < editableKeys.Length; i++)
                    {
                        // Each field is prefilled from the snapshot and kept in inputs under its
                        // snapshot key, which the Save handler uses to write values back.
                        var input = new TextBox { Text = SmxString(snapshot, editableKeys[i]), Dock = DockStyle.Fill, MaxLength = 4000 };
                        inputs[editableKeys[i]] = input; table.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
                        table.Controls.Add(new Label { Text = W500Localization.ProgramText(labels[i]), Dock = DockStyle.Fill }, 0, i); table.Controls.Add(input, 1, i);
                    }
                    // Starts from the record's current status and sits in the row after the last
                    // text field.
                    var withdraw = new CheckBox { Text = W500Localization.ProgramText("Datensatz zurückziehen"), Checked = W1101Exchange.IsWithdrawn(session.RecordStatus), AutoSize = true };
                    table.Controls.Add(withdraw, 1, editableKeys.Length);
                    var correctTotal = new CheckBox { Text = W1101Text.T("CorrectTotal"), AutoSize = true };
                    // G29 with the invariant culture writes the total with a dot separator and no
                    // trailing zeros, for example 95.5.
                    var totalInput = new TextBox { Text = session.Total.ToString("G29", CultureInfo.InvariantCulture), Enabled = false, Dock = DockStyle.Fill };
                    // The total can only be typed once the user has explicitly ticked the
                    // correction box.
                    correctTotal.CheckedChanged += delegate { totalInput.Enabled = correctTotal.Checked; };
                    table.Controls.Add(correctTotal, 0, editableKeys.Length + 1); table.Controls.Add(totalInput, 1, editableKeys.Length + 1);
                    var help = new Label { Dock = DockStyle.Bottom, Height = 80, Padding = new Padding(12), Text = W1101Text.T("CorrectionHint") };
                    var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 52, FlowDirection = FlowDirection.RightToLeft };
                    var cancel = new Button { Text = W500Localization.ProgramText("Abbrechen"), DialogResult = DialogResult.Cancel, AutoSize = true };
                    var save = new Button { Text = W500Localization.ProgramText("Neue Revision speichern"), AutoSize = true };
                    // Writes every field into the snapshot and validates it; only on success does
                    // setting DialogResult close the dialog, otherwise the message is shown and
                    // the dialog stays open.
                    save.Click += delegate
                    {
                        try
                        {
                            foreach (var pair in inputs)
                            {
                                var value = pair.Value.Text.Trim();
                                // Placement and participant count are stored as numbers when
                                // filled and as an empty string when left blank.
                                if ((pair.Key == "placement" || pair.Key == "participantCount") && value != "")
                                {
                                    // NumberStyles.None accepts digits only, so "3" becomes 3
                                    // while "-1", " 3" after trim is fine, and "1.000" or "+3" are
                                    // rejected.
                                    int number; if (!Int32.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number)) throw new InvalidDataException("Platzierung/Teilnehmerzahl müssen ganze Zahlen sein.");
                                    W1101Exchange.Set(snapshot, pair.Key, W1101Exchange.Number(number));
                                }
                                else W1101Exchange.Set(snapshot, pair.Key, W1101Exchange.String(value));
                            }
                            if (correctTotal.Checked)
                            {
                                // For shot-by-shot sessions the user must confirm replacing the
                                // shots with a typed total; No is the default button, and
                                // declining returns without closing the dialog.
                                if (SmxString(snapshot, "inputMode") == "shots" && W500Localization.ShowMessage(W1101Text.T("ReplaceShotsPrompt"), W1101Text.T("CorrectTotal"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                                W1101Exchange.SetCorrectedTotal(snapshot, totalInput.Text);
                            }
                            // The status is rewritten on every save, so unticking the box turns a
                            // withdrawn record back to active.
                            W1101Exchange.Set(snapshot, "recordStatus", W1101Exchange.String(withdraw.Checked ? "zurueckgezogen" : "aktiv"));
                            W1101Exchange.ValidateSnapshot(snapshot); dialog.DialogResult = DialogResult.OK;
                        }
                        catch (Exception exception) { W500Localization.ShowMessage(exception.Message); }
                    };
                    buttons.Controls.Add(cancel); buttons.Controls.Add(save); dialog.Controls.Add(table); dialog.Controls.Add(help); dialog.Controls.Add(buttons); dialog.CancelButton = cancel;
                    // Cancel or closing the window leaves the session untouched.
                    if (W400ThemeManager.ShowDialogPrepared(dialog, this) != DialogResult.OK) return;

                    // A checksum equal to the stored one means the edits produced no content
                    // change, so no revision, backup or log entry is created.
                    var checksum = W1101Exchange.Hash(W1101Exchange.Canonical(snapshot));
                    if (checksum == session.ContentChecksum) return;
                    // The new revision is one above the current one, for example revision 2
                    // becomes 3.
                    var revision = session.Revision + 1;
                    // The backup and the clone of data are taken before any session field is
                    // overwritten, so the catch block can hand the pre-correction state to
                    // W1101RecoverExchange.
                    var backup = CreateW1703ImportSafetyBackup();
                    beforeCorrection = CloneW1800AppData(data);
                    session.SessionSnapshotJson = snapshot.ToCompactJson(false);
                    // The session is marked as modified now, in UTC, by the W system, with the new
                    // checksum and revision.
                    session.ContentChecksum = checksum; session.Revision = revision; session.ModifiedAt = DateTime.UtcNow; session.SourceSystem = "W";
                    W1101Exchange.ApplySnapshot(session, snapshot);
                    // Withdrawal time is stamped as UTC ISO 8601 with milliseconds, for example
                    // 2024-05-01T08:15:30.123Z style, on every save while withdrawn, and cleared
                    // when active.
                    session.WithdrawnAt = withdraw.Checked ? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) : "";
                    // The log entry records the session id, new revision, checksum and backup so
                    // the correction can be traced.
                    data.ImportLogs.Add(new ImportLogRecord { SourceSystem = "W", ImportType = "SMX-Korrektur", UpdatedRecords = 1, Details = "Datensatz=" + session.Id + "; Revision=" + revision + "; Inhaltsprüfsumme=" + checksum + "; Sicherung=" + backup });
                    SaveData();
                }
            }
            catch (Exception exception)
            {
                // Any failure, including from SaveData, shows the message together with the text
                // returned by the recovery routine.
                W500Localization.ShowMessage(exception.Message + W1101RecoverExchange(beforeCorrection, exception, "SMX-Korrektur"), "SMX-Korrektur", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Builds the period selector: index 0 is the previous month, indices 1 to 3 are month
        /// spans, and index 4 is the free period where From and To are editable.
        /// </summary>
        private W1101PeriodControls W1101CreatePeriodControls()
        {
            // The initial dates come from resolving index 0, matching the initially selected
            // entry.
            var initial = WDevelopmentPeriods.Resolve(0, DateTime.Today, DateTime.Today, DateTime.Today);
            var result = new W1101PeriodControls
            {
                Period = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 210, DropDownWidth = 300, Tag = "NO_LOCALIZE" },
                From = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 125, Value = initial[0] },
                To = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 125, Value = initial[1] },
                Panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, WrapContents = true, Tag = "NO_LOCALIZE" }
            };
            result.Period.Items.Add(W1101Text.T("PreviousMonth"));
            for (var months = 1; months < 4; months++)
                result.Period.Items.Add(W1101Text.F("Months", WDevelopmentPeriods.MonthsForSelection(months)));
            result.Period.Items.Add(W1101Text.T("FreePeriod"));
            // Selecting index 0 before the handler is attached means the handler does not run
            // during construction.
            result.Period.SelectedIndex = 0;
            result.Panel.Controls.AddRange(new Control[] { W1101FilterLabel("Period"), result.Period, W1101FilterLabel("From"), result.From, W1101FilterLabel("To"), result.To });
            result.Period.SelectedIndexChanged += delegate
            {
                // The free period is identified by position, so the item order added above must
                // stay as it is.
                var free = result.Period.SelectedIndex == 4;
                result.From.Enabled = free; result.To.Enabled = free;
                // Fixed choices recompute From and To relative to today; assigning them raises
                // ValueChanged on both pickers.
                if (!free) { var fixedRange = WDevelopmentPeriods.Resolve(result.Period.SelectedIndex, DateTime.Today, result.From.Value, result.To.Value); result.From.Value = fixedRange[0]; result.To.Value = fixedRange[1]; }
            };
            // Pickers start disabled because a fixed period is selected initially.
            result.From.Enabled = false; result.To.Enabled = false; WAttachDevelopmentPeriodHelp(result.Panel, result.Period, result.From, result.To);
            return result;
        }

        /// <summary>
        /// Puts the same period hint on every field as tooltip and accessible description.
        /// </summary>
        private static void WAttachDevelopmentPeriodHelp(Control owner, params Control[] fields)
        {
            var help = W1101Text.T("PeriodHint");
            var tip = new ToolTip { ShowAlways = true, AutoPopDelay = 15000 };
            foreach (var field in fields) { field.AccessibleDescription = help; tip.SetToolTip(field, help); }
            // The tooltip is disposed together with the owner control.
            owner.Disposed += delegate { tip.Dispose(); };
        }
        private static Label W1101FilterLabel(string key)
        {
            return new Label { Text = W1101Text.T(key), AutoSize = true, Margin = new Padding(7, 7, 4, 2), Tag = "NO_LOCALIZE" };
        }
        /// <summary>
        /// The optional first entry is a choice without a member, which the callers read as all
        /// shooters; demo members and null entries are left out and the rest are sorted by last
        /// name, then first name.
        /// </summary>
        private ComboBox W1101ShooterCombo(bool includeAll)
        {
            var combo = new ComboBox { Width = 310, DropDownStyle = ComboBoxStyle.DropDownList, Tag = "NO_LOCALIZE" };
            if (includeAll) combo.Items.Add(new W1101ShooterChoice());
            foreach (var member in (data.Members ?? new List<MemberRecord>()).Where(delegate(MemberRecord x) { return x != null && !x.IsDemo; }).OrderBy(delegate(MemberRecord x) { return x.LastName; }).ThenBy(delegate(MemberRecord x) { return x.FirstName; }))
                combo.Items.Add(new W1101ShooterChoice { Member = member });
            // An empty list leaves nothing selected.
            if (combo.Items.Count > 0) combo.SelectedIndex = 0;
            return combo;
        }
        /// <summary>
        /// Looks the selected member up again in data.Members by id, ignoring case, so the current
        /// record is returned; the all-shooters entry or a member no longer present yields null.
        /// </summary>
        private MemberRecord W1101CurrentMember(ComboBox combo)
        {
            var item = combo.SelectedItem as W1101ShooterChoice;
            if (item == null || item.Member == null) return null;
            return (data.Members ?? new List<MemberRecord>()).FirstOrDefault(delegate(MemberRecord x) { return x != null && String.Equals(x.Id, item.Member.Id, StringComparison.OrdinalIgnoreCase); });
        }
        /// <summary>
        /// Builds a read-only grid whose column names are the given keys and whose headers are
        /// their W1101Text texts, except the literal percent column.
        /// </summary>
        private static DataGridView W1101NewGrid(params string[] columns)
        {
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = true, RowHeadersVisible = false,
                AutoGenerateColumns = false, Tag = "NO_LOCALIZE"
            };
            foreach (var key in columns) grid.Columns.Add(key, key == "%" ? "%" : W1101Text.T(key));
            return grid;
        }
        /// <summary>
        /// Shows the external competitions dialog; all filtering, editing and export actions work
        /// on the grid rows rebuilt by the refresh delegate.
        /// </summary>
        private void ShowW1101ExternalCompetitions()
        {
            using (var form = new Form { Text = W1101Text.T("Route.external"), Size = new Size(1160, 760), MinimumSize = new Size(850, 580), StartPosition = FormStartPosition.CenterParent, AutoScaleMode = AutoScaleMode.Dpi })
            {
                // Seven rows: hint, shooter filter, period, statistics checkbox, grid, detail text
                // and buttons.
                var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 7, Padding = new Padding(12), Tag = "NO_LOCALIZE" };
                foreach (var height in new[] { 60f, 42f, 70f, 52f }) table.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
                // Grid and detail share the remaining height 65 to 35.
                table.RowStyles.Add(new RowStyle(SizeType.Percent, 65f)); table.RowStyles.Add(new RowStyle(SizeType.Percent, 35f));
                table.RowStyles.Add(new RowStyle(SizeType.Absolute, 104f));
                table.Controls.Add(new Label { Text = W1101Text.T("ExternalHint"), Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" }, 0, 0);
                var shooter = W1101ShooterCombo(true);
                var filterPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                filterPanel.Controls.AddRange(new Control[] { W1101FilterLabel("Shooter"), shooter });
                table.Controls.Add(filterPanel, 0, 1);
                var dates = W1101CreatePeriodControls();
                table.Controls.Add(dates.Panel, 0, 2);
                var include = new CheckBox { Text = W1101Text.T("ExternalInclude"), Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                table.Controls.Add(include, 0, 3);
                var grid = W1101NewGrid("Date", "Shooter", "Event", "Organizer", "Location", "Level", "Discipline", "Result", "Placement", "Participants", "Revision");
                table.Controls.Add(grid, 0, 4);
                var detail = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                table.Controls.Add(detail, 0, 5);
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = true, Tag = "NO_LOCALIZE" };
                var close = W1101UiSettings.NewButton("Close"); var back = W1101UiSettings.NewButton("ReturnToM"); var edit = W1101UiSettings.NewButton("EditEvent"); var print = W1101UiSettings.NewButton("PrintPdf"); var csv = W1101UiSettings.NewButton("ExportCsv"); buttons.Controls.AddRange(new Control[] { close, back, edit, print, csv }); table.Controls.Add(buttons, 0, 6);
                // Set while refresh assigns include.Checked, so the CheckedChanged handler does
                // not treat that assignment as a user change and save it.
                bool changing = false;
                Action refresh = delegate
                {
                    var member = W1101CurrentMember(shooter);
                    changing = true;
                    // The statistics option applies to one member only, so it is disabled for all
                    // shooters and wherever writes are blocked.
                    include.Enabled = member != null && !readOnlyMode && !W6100MultiUser.ClientModeSelected;
                    include.Checked = member != null && member.ExternalResultsInOverallStatistics == true;
                    changing = false;
                    grid.Rows.Clear(); detail.Clear();
                    // A reversed period leaves the grid empty and shows a hint instead.
                    if (dates.From.Value.Date > dates.To.Value.Date) { detail.Text = W1101Text.T("InvalidPeriod"); return; }
                    // Only sessions whose type key is meisterschaft are listed, sorted descending
                    // by their Date value.
                    foreach (var session in (data.MobileSessions ?? new List<MobileSessionRecord>()).Where(delegate(MobileSessionRecord x) { return x != null && W1101Performance.TypeKey(x.Type) == "meisterschaft"; }).OrderByDescending(delegate(MobileSessionRecord x) { return x.Date; }))
                    {
                        // Sessions with an unreadable date are skipped; both period ends are
                        // inclusive and compared by day only.
                        DateTime d; if (!W1101Performance.TryDate(session.Date, out d) || d.Date < dates.From.Value.Date || d.Date > dates.To.Value.Date) continue;
                        // With all shooters selected member is null and every session passes.
                        if (member != null && !String.Equals(member.Id, session.MemberId, StringComparison.OrdinalIgnoreCase)) continue;
                        // The total is shown with at most two decimals in the current culture, for
                        // example 95.456 becomes 95.46 and 95 stays 95.
                        var index = grid.Rows.Add(d.ToShortDateString(), session.SenderName, session.EventName, session.EventOrganizer, session.EventLocation, session.ChampionshipLevel, SmxMobileDisciplineText(session), session.Total.ToString("0.##"), session.Placement, session.ParticipantCount, session.Revision);
                        // The row keeps its session, which detail view, export and edit read back.
                        grid.Rows[index].Tag = session;
                    }
                    edit.Enabled = !readOnlyMode && !W6100MultiUser.ClientModeSelected;
                };
                // Any filter change rebuilds the grid; a fixed period change also sets both
                // pickers and so can refresh several times.
                shooter.SelectedIndexChanged += delegate { refresh(); }; dates.Period.SelectedIndexChanged += delegate { refresh(); }; dates.From.ValueChanged += delegate { refresh(); }; dates.To.ValueChanged += delegate { refresh(); };
                include.CheckedChanged += delegate
                {
                    // The user's change is saved for the selected member, and the following
                    // refresh reloads the checkbox from the member's stored flag.
                    if (changing) return; var member = W1101CurrentMember(shooter); if (member == null) return;
                    try { W1101SetExternalStatistics(member, include.Checked); } catch (Exception exception) { MessageBox.Show(form, W1101Text.T("SaveFailed") + Environment.NewLine + exception.Message, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
                    refresh();
                };
                // The detail box follows the first selected row.
                grid.SelectionChanged += delegate { var first = grid.SelectedRows.Count == 0 ? null : grid.SelectedRows[0].Tag as MobileSessionRecord; detail.Text = first == null ? "" : BuildSmxMobileDetails(first); };
                // Exports all selected sessions back; at least one row must be selected.
                back.Click += delegate { var selected = grid.SelectedRows.Cast<DataGridViewRow>().Select(delegate(DataGridViewRow x) { return x.Tag as MobileSessionRecord; }).Where(delegate(MobileSessionRecord x) { return x != null; }).ToList(); if (selected.Count == 0) { MessageBox.Show(form, W1101Text.T("SelectRows"), form.Text); return; } W1101ExportMobileSelection(selected, null, false); };
                // Editing needs exactly one selected row, and the grid is refreshed afterwards to
                // show the new revision.
                edit.Click += delegate { if (grid.SelectedRows.Count != 1) { MessageBox.Show(form, W1101Text.T("SelectRows"), form.Text); return; } var session = grid.SelectedRows[0].Tag as MobileSessionRecord; if (session != null) { W1101EditMobileSession(session); refresh(); } };
                print.Click += delegate { W1101PrintGrid(grid, form.Text); }; csv.Click += delegate { W1101ExportGridCsv(grid); }; close.Click += delegate { form.Close(); }; form.CancelButton = close;
                // The first refresh fills the grid before the dialog is shown.
                form.Controls.Add(table); refresh(); W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }
    }
}
