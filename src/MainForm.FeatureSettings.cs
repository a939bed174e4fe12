/*
 * Two dialogs on the main form. The first loads the starter-exchange settings through W1800Storage
 * from the data directory and shows them for editing; they are written back only when the save
 * button is clicked. The second builds a performance overview from the non-inactive mobile session
 * records. Inside it, a chain of closures shares the dialog's controls: resolvePeriod fixes the
 * four period dates, calculate filters, groups and averages the sessions, and update fills the
 * grid and the summary text. The period, refresh, selection and team handlers all reuse these
 * closures, so each recalculation reads the controls' current values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The loaded settings object is changed only inside the save handler, so closing the
        /// dialog any other way writes nothing back.
        /// </summary>
        private void ShowW1800FeatureSettings()
        {
            W1800FeatureSettings settings = W1800Storage.LoadSettings(dataDirectory);
            using (Form form = new Form())
            {
                form.Text = "SSV-W-2.0.0-R1-ID2533 - " + W500Localization.ProgramText("Erweiterungsmodule");
                form.StartPosition = FormStartPosition.CenterParent;
                // Fixed client size together with FixedDialog and no minimize or maximize box
                // gives a dialog that cannot be resized.
                form.ClientSize = new System.Drawing.Size(620, 330);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;

                TableLayoutPanel layout = new TableLayoutPanel();
                layout.Dock = DockStyle.Fill;
                layout.Padding = new Padding(18);
                layout.ColumnCount = 2;
                // Seven rows: three checkboxes that span both columns, two label/text box rows,
                // the info label and the button row.
                layout.RowCount = 7;
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 44F));
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 56F));

                CheckBox enabled = new CheckBox();
                enabled.Text = W1800Text.T("Funktionsbereich aktiv");
                // Each checkbox starts from the stored flag and is copied back only on save.
                enabled.Checked = settings.StarterExchangeEnabled;
                enabled.Dock = DockStyle.Fill;
                enabled.AutoSize = true;
                CheckBox import = new CheckBox();
                import.Text = W1800Text.T("Import aktiv");
                import.Checked = settings.StarterExchangeImportEnabled;
                import.Dock = DockStyle.Fill;
                import.AutoSize = true;
                CheckBox export = new CheckBox();
                export.Text = W1800Text.T("Export aktiv");
                export.Checked = settings.StarterExchangeExportEnabled;
                export.Dock = DockStyle.Fill;
                export.AutoSize = true;
                // Both text boxes are prefilled with the stored values and are trimmed when saved.
                TextBox clubId = new TextBox(); clubId.Text = settings.LocalClubId; clubId.Dock = DockStyle.Fill;
                TextBox email = new TextBox(); email.Text = settings.ReplyToEmail; email.Dock = DockStyle.Fill;
                layout.Controls.Add(enabled, 0, 0); layout.SetColumnSpan(enabled, 2);
                layout.Controls.Add(import, 0, 1); layout.SetColumnSpan(import, 2);
                layout.Controls.Add(export, 0, 2); layout.SetColumnSpan(export, 2);
                layout.Controls.Add(new Label { Text = W1800Text.T("Lokale Vereinskennung"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock = DockStyle.Fill }, 0, 3);
                layout.Controls.Add(clubId, 1, 3);
                layout.Controls.Add(new Label { Text = W1800Text.T("Antwort-E-Mail"), TextAlign = System.Drawing.ContentAlignment.MiddleRight, Dock = DockStyle.Fill }, 0, 4);
                layout.Controls.Add(email, 1, 4);
                Label info = new Label { Text = W1800Text.T("Austausch-Hinweis"), Dock = DockStyle.Fill, AutoSize = false, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
                layout.Controls.Add(info, 0, 5); layout.SetColumnSpan(info, 2);
                // With RightToLeft flow, the first control added sits rightmost, so cancel (added
                // first) appears right of save.
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                Button save = MakeButton(W1800Text.T("Einstellungen speichern"), null, true);
                Button cancel = MakeButton(W1800Text.T("Schließen"), null, false);
                // Closing here leaves the stored settings untouched.
                cancel.Click += delegate { form.Close(); };
                save.Click += delegate
                {
                    settings.StarterExchangeEnabled = enabled.Checked;
                    settings.StarterExchangeImportEnabled = import.Checked;
                    settings.StarterExchangeExportEnabled = export.Checked;
                    // A blank or whitespace club id is replaced by a fresh GUID in "N" format (32
                    // hex digits, no hyphens), so a non-empty id is always saved; otherwise the
                    // entry is trimmed.
                    settings.LocalClubId = string.IsNullOrWhiteSpace(clubId.Text) ? Guid.NewGuid().ToString("N") : clubId.Text.Trim();
                    settings.ReplyToEmail = email.Text.Trim();
                    W1800Storage.SaveSettings(dataDirectory, settings);
                    // The confirmation states that menus only fully reflect the new flags after
                    // the main screen is opened again.
                    W500Localization.ShowMessage("Die Erweiterungseinstellungen wurden gespeichert. Menüs werden nach dem nächsten Öffnen der Hauptmaske vollständig aktualisiert.", "Einstellungen gespeichert", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    form.Close();
                };
                buttons.Controls.Add(cancel); buttons.Controls.Add(save);
                layout.Controls.Add(buttons, 0, 6); layout.SetColumnSpan(buttons, 2);
                form.Controls.Add(layout);

                // The using block disposes the dialog once ShowDialogPrepared returns.
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Builds the performance dialog; every computation runs in closures that capture the
        /// controls created below.
        /// </summary>
        private void ShowW1800PerformanceCenter()
        {
            using (Form form = new Form())
            {
                form.Text = W1800Text.T("Leistungszentrum") + " - SSV-W-2.0.0-R1-ID2533";
                form.StartPosition = FormStartPosition.CenterParent;
                form.AutoScaleMode = AutoScaleMode.Dpi;
                // Scrolling is switched off on both the form and the root layout, so the grid and
                // the details box are sized to fit instead.
                form.AutoScroll = false;
                W5209ResponsiveLayout.SuppressOuterFormScroll(form);
                form.Size = new System.Drawing.Size(1280, 820);
                form.MinimumSize = new System.Drawing.Size(980, 650);
                TableLayoutPanel layout = new TableLayoutPanel
                {
                    Name = "WPerformanceRoot",
                    Tag = "W5209-NoAutoScroll",
                    Dock = DockStyle.Fill,
                    ColumnCount = 1,
                    RowCount = 3,
                    Padding = new Padding(10),
                    AutoScroll = false,
                    AutoScrollMinSize = System.Drawing.Size.Empty
                };
                // Three rows: a 92-pixel filter band, the grid taking all remaining height, and a
                // 190-pixel details box.
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 92F));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 190F));

                FlowLayoutPanel controls = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = false, WrapContents = true };
                // Item order matters: index 0 is the previous month, 1 to 3 are the month spans
                // from MonthsForSelection, and 4 is the free period that the SelectedIndexChanged
                // handler checks for.
                ComboBox period = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 210, DropDownWidth = 300, Tag = "NO_LOCALIZE" };
                period.Items.Add(W1101Text.T("PreviousMonth"));
                for (int m = 1; m <= 3; m++) period.Items.Add(W1101Text.F("Months", WDevelopmentPeriods.MonthsForSelection(m)));
                period.Items.Add(W1101Text.T("FreePeriod"));
                period.SelectedIndex = 0;
                // Starts with option 0 and today for the custom dates; the pickers stay disabled
                // until the free period is chosen.
                DateTime[] initial = WDevelopmentPeriods.Resolve(0, DateTime.Today, DateTime.Today, DateTime.Today);
                DateTimePicker from = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 120, Value = initial[0], Enabled = false };
                DateTimePicker to = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 120, Value = initial[1], Enabled = false };
                WAttachDevelopmentPeriodHelp(form, period, from, to);
                ComboBox discipline = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
                discipline.Items.Add(W1800Text.T("Alle Disziplinen"));
                // Discipline labels are built the same way as disc inside calculate, so the
                // equality filter there matches them; for example code "A1" with an empty name
                // gives "A1 - ", trimmed to "A1". Duplicates differing only in case collapse into
                // one entry.
                foreach (string d in data.MobileSessions.Where(x => x != null).Select(x => (x.DisciplineCode + " - " + x.DisciplineName).Trim(' ', '-')).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.CurrentCultureIgnoreCase).OrderBy(x => x)) discipline.Items.Add(d);
                discipline.SelectedIndex = 0;
                // Team size is limited to 2–10 and starts at 3.
                NumericUpDown teamSize = new W3DataTools.NumberBox { Minimum = 2, Maximum = 10, Value = 3, Width = 65 };
                Button refresh = MakeButton(W1800Text.T("Aktualisieren"), null, true);
                Button team = MakeButton(W1800Text.T(""), null, false);
                Button close = MakeButton("← " + W1800Text.T("Zurück"), null, false);
                // Guards against re-entry, because moving the close button raises another Layout
                // event on the panel.
                bool applyingCloseOffset = false;
                controls.Layout += delegate
                {
                    // Skips the adjustment when either button is disposed or no longer inside this
                    // panel, for example while the dialog is torn down.
                    if (applyingCloseOffset || close.IsDisposed || team.IsDisposed || !object.ReferenceEquals(close.Parent, controls) || !object.ReferenceEquals(team.Parent, controls)) return;
                    // Places the close button one logical millimetre above the team button's top
                    // after every layout pass.
                    int desiredTop = team.Top - W2309LogicalMillimetres(close, 1D);
                    // Returning when already in place stops the move from triggering an endless
                    // chain of layout passes.
                    if (close.Top == desiredTop) return;
                    applyingCloseOffset = true;
                    try { close.Location = new System.Drawing.Point(close.Left, desiredTop); }
                    finally { applyingCloseOffset = false; }
                };
                controls.Controls.Add(new Label { Text = W1800Text.T("Zeitraum") + ":", AutoSize = true, Padding = new Padding(0, 8, 0, 0) }); controls.Controls.Add(period);
                controls.Controls.Add(new Label { Text = W1800Text.T("Von") + ":", AutoSize = true, Padding = new Padding(8, 8, 0, 0) }); controls.Controls.Add(from);
                controls.Controls.Add(new Label { Text = W1800Text.T("Bis") + ":", AutoSize = true, Padding = new Padding(8, 8, 0, 0) }); controls.Controls.Add(to);
                controls.Controls.Add(new Label { Text = W1800Text.T("Disziplin") + ":", AutoSize = true, Padding = new Padding(8, 8, 0, 0) }); controls.Controls.Add(discipline);
                // The flow break puts team size and the buttons on a second line below the period
                // and discipline filters.
                controls.SetFlowBreak(discipline, true);
                controls.Controls.Add(new Label { Text = W1800Text.T("Mannschaftsgröße") + ":", AutoSize = true, Padding = new Padding(8, 8, 0, 0) }); controls.Controls.Add(teamSize);
                controls.Controls.Add(refresh); controls.Controls.Add(team); controls.Controls.Add(close);

                DataGridView grid = new DataGridView
                {
                    Dock = DockStyle.Fill,
                    ReadOnly = true,
                    AllowUserToAddRows = false,
                    AllowUserToDeleteRows = false,
                    RowHeadersVisible = false,
                    SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                    MultiSelect = false,
                    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                    ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize
                };
                grid.BorderStyle = BorderStyle.None;
                grid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;
                grid.AccessibleDescription = "W_NO_UNIFORM_FRAME";
                grid.Columns.Add("Shooter", W1800Text.T("Schütze"));
                grid.Columns.Add("Discipline", W1800Text.T("Disziplin"));
                grid.Columns.Add("Sessions", W1800Text.T("Sitzungen"));
                grid.Columns.Add("Previous", W1800Text.T(""));
                grid.Columns.Add("Current", W1800Text.T(""));
                grid.Columns.Add("Delta", W1800Text.T("Veränderung"));
                grid.Columns.Add("Percent", "%");
                grid.Columns.Add("Trend", W1800Text.T("Trend"));
                grid.Columns.Add("Best", W1800Text.T("Bestwert"));
                TextBox details = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.None, WordWrap = true, Font = new System.Drawing.Font("Consolas", 10), BackColor = System.Drawing.Color.White };

                // Resolves the selected option into four dates and writes the first two back into
                // the pickers, so fixed periods show their actual range. Indexes 0 and 1 are the
                // evaluated range, 2 and 3 the comparison range.
                Func<DateTime[]> resolvePeriod = delegate
                {
                    DateTime[] resolved = WDevelopmentPeriods.Resolve(period.SelectedIndex, DateTime.Today, from.Value, to.Value);
                    from.Value = resolved[0]; to.Value = resolved[1];
                    return resolved;
                };

                Func<List<W1800PerformanceRow>> calculate = delegate
                {
                    DateTime[] dates = resolvePeriod();
                    // Index 0 is "all disciplines" and is turned into an empty filter.
                    string selectedDiscipline = discipline.SelectedIndex <= 0 ? "" : discipline.SelectedItem.ToString();
                    // Null records and those whose status is "inaktiv" (any case) are excluded
                    // before any other filter.
                    List<MobileSessionRecord> records = data.MobileSessions.Where(x => x != null && !string.Equals(x.RecordStatus, "inaktiv", StringComparison.OrdinalIgnoreCase)).ToList();
                    Func<MobileSessionRecord, DateTime?> sessionDate = delegate(MobileSessionRecord x)
                    {
                        DateTime parsed;
                        // Dates are parsed with the current culture first, then the invariant
                        // culture. Unparseable dates give null, and such records fall into neither
                        // range. The time of day is dropped.
                        if (!DateTime.TryParse(x.Date, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out parsed) && !DateTime.TryParse(x.Date, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsed)) return null;
                        return parsed.Date;
                    };
                    Func<MobileSessionRecord, string> disc = x => (x.DisciplineCode + " - " + x.DisciplineName).Trim(' ', '-');
                    Func<MobileSessionRecord, string> profile = delegate(MobileSessionRecord x)
                    {
                        // Profile example: disc "A1 - X", 40 shots, max 400 gives "A1 - X | 40
                        // Schuss | max. 400"; a max score of zero or less prints "?".
                        string max = x.MaxScore > 0M ? x.MaxScore.ToString("0.##", CultureInfo.InvariantCulture) : "?";
                        return disc(x) + " | " + x.ShotCount.ToString(CultureInfo.InvariantCulture) + " Schuss | max. " + max;
                    };
                    if (!string.IsNullOrWhiteSpace(selectedDiscipline)) records = records.Where(x => string.Equals(disc(x), selectedDiscipline, StringComparison.CurrentCultureIgnoreCase)).ToList();

                    // Groups by shooter plus profile. The shooter part is MemberId when it is
                    // non-blank, otherwise UserCode, falling back to SenderName only when UserCode
                    // is null. The same shooter therefore gets separate rows for different shot
                    // counts or maximum scores.
                    var groups = records.GroupBy(x => ((string.IsNullOrWhiteSpace(x.MemberId) ? (x.UserCode ?? x.SenderName ?? "") : x.MemberId) + "|" + profile(x)), StringComparer.OrdinalIgnoreCase);
                    List<W1800PerformanceRow> result = new List<W1800PerformanceRow>();
                    foreach (var g in groups)
                    {
                        // Both ranges are inclusive at each end; a group with no session in the
                        // evaluated range produces no row.
                        List<MobileSessionRecord> current = g.Where(x => sessionDate(x).HasValue && sessionDate(x).Value >= dates[0] && sessionDate(x).Value <= dates[1]).ToList();
                        if (current.Count == 0) continue;
                        List<MobileSessionRecord> previous = g.Where(x => sessionDate(x).HasValue && sessionDate(x).Value >= dates[2] && sessionDate(x).Value <= dates[3]).ToList();
                        decimal currentAverage = current.Average(x => x.Total);
                        // Without comparison sessions, the previous average, delta and percent all
                        // stay 0 and the trend is reported as steady.
                        decimal previousAverage = previous.Count == 0 ? 0M : previous.Average(x => x.Total);
                        decimal delta = previous.Count == 0 ? 0M : currentAverage - previousAverage;
                        // Example: current totals 95 and 97 average 96, previous 90 and 92 average
                        // 91, so delta = 5 and percent = 5 / 91 × 100 ≈ 5.49, trend rising.
                        decimal percent = previousAverage == 0M ? 0M : (delta / previousAverage * 100M);
                        // A change smaller than 0.005 in either direction counts as steady.
                        string trend = previous.Count == 0 || Math.Abs(delta) < 0.005M ? W1800Text.T("gleichbleibend") : (delta > 0M ? W1800Text.T("steigend") : W1800Text.T("fallend"));
                        // The first current record in source order supplies the displayed name and
                        // member id for the whole group.
                        MobileSessionRecord first = current[0];
                        string shooter = first.SenderName;
                        // A blank sender name falls back to the matching member's full name, then
                        // to the user code, then to a fixed placeholder.
                        if (string.IsNullOrWhiteSpace(shooter) && !string.IsNullOrWhiteSpace(first.MemberId)) { MemberRecord mr = data.Members.FirstOrDefault(x => x != null && string.Equals(x.Id, first.MemberId, StringComparison.OrdinalIgnoreCase)); if (mr != null) shooter = mr.FullName; }
                        if (string.IsNullOrWhiteSpace(shooter)) shooter = string.IsNullOrWhiteSpace(first.UserCode) ? "Unbekannter Schütze" : first.UserCode;
                        result.Add(new W1800PerformanceRow { Key = g.Key, MemberId = first.MemberId, Shooter = shooter, Discipline = profile(first), SessionCount = current.Count, CurrentAverage = currentAverage, PreviousAverage = previousAverage, Delta = delta, DeltaPercent = percent, Best = current.Max(x => x.Total), Trend = trend });
                    }
                    // Highest current average first, with ties ordered by shooter name; the team
                    // proposal relies on this order.
                    return result.OrderByDescending(x => x.CurrentAverage).ThenBy(x => x.Shooter).ToList();
                };

                Action update = delegate
                {
                    // Rows are cleared before recalculating, and each new row carries its data
                    // object in Tag for the selection handler.
                    grid.Rows.Clear();
                    List<W1800PerformanceRow> rows = calculate();
                    foreach (W1800PerformanceRow row in rows)
                    {
                        // Pattern "+0.##;-0.##;0" marks gains with a plus sign and prints zero
                        // bare, e.g. 5.4945 becomes "+5.49". Formatting follows the current
                        // culture.
                        int index = grid.Rows.Add(row.Shooter, row.Discipline, row.SessionCount, row.PreviousAverage.ToString("0.##"), row.CurrentAverage.ToString("0.##"), row.Delta.ToString("+0.##;-0.##;0"), row.DeltaPercent.ToString("+0.##;-0.##;0"), row.Trend, row.Best.ToString("0.##"));
                        grid.Rows[index].Tag = row;
                    }
                    // Re-reads the period so the summary shows the same dates the picker boxes now
                    // hold.
                    DateTime[] dates = resolvePeriod();
                    details.Text = W500Localization.ProgramText("Entwicklung: Veränderung des Durchschnittsergebnisses im gewählten Vergleichszeitraum.\r\n\r\n") +
                                   W500Localization.ProgramText("Gewählter Zeitraum: ") + dates[0].ToString("dd.MM.yyyy") + W500Localization.ProgramText(" bis ") + dates[1].ToString("dd.MM.yyyy") +
                                   W500Localization.ProgramText("\r\nVergleichszeitraum: ") + dates[2].ToString("dd.MM.yyyy") + W500Localization.ProgramText(" bis ") + dates[3].ToString("dd.MM.yyyy") +
                                   W500Localization.ProgramText("\r\nDisziplin: ") + (string.IsNullOrWhiteSpace(discipline.SelectedItem == null ? "" : discipline.SelectedItem.ToString()) ? W1800Text.T("Alle Disziplinen") : discipline.SelectedItem.ToString()) +
                                   W500Localization.ProgramText("\r\nAusgewertete Schützen/Disziplin-Kombinationen: ") + rows.Count;
                };
                // Selecting a row replaces the summary text with that row's figures; rows without
                // a performance object in Tag are ignored.
                grid.SelectionChanged += delegate
                {
                    if (grid.SelectedRows.Count == 0 || !(grid.SelectedRows[0].Tag is W1800PerformanceRow)) return;
                    W1800PerformanceRow row = (W1800PerformanceRow)grid.SelectedRows[0].Tag;
                    DateTime[] dates = resolvePeriod();
                    details.Text = W500Localization.ProgramText("Schütze: ") + row.Shooter + W500Localization.ProgramText("\r\nDisziplin: ") + row.Discipline +
                        W500Localization.ProgramText("\r\nGewählter Zeitraum: ") + dates[0].ToString("dd.MM.yyyy") + W500Localization.ProgramText(" bis ") + dates[1].ToString("dd.MM.yyyy") +
                        W500Localization.ProgramText("\r\nVergleichszeitraum: ") + dates[2].ToString("dd.MM.yyyy") + W500Localization.ProgramText(" bis ") + dates[3].ToString("dd.MM.yyyy") +
                        W500Localization.ProgramText("\r\nAusgangsdurchschnitt: ") + row.PreviousAverage.ToString("0.##") + W500Localization.ProgramText("\r\nAktueller Durchschnitt: ") + row.CurrentAverage.ToString("0.##") +
                        W500Localization.ProgramText("\r\nAbsolute Veränderung: ") + row.Delta.ToString("+0.##;-0.##;0") + W500Localization.ProgramText("\r\nProzentuale Veränderung: ") + row.DeltaPercent.ToString("+0.##;-0.##;0") + W500Localization.ProgramText(" %\r\nTrend: ") + W1800Text.T(row.Trend) + W500Localization.ProgramText("\r\nBestwert: ") + row.Best.ToString("0.##") + W500Localization.ProgramText("\r\nDatensätze: ") + row.SessionCount;
                };
                // Only index 4 enables the date pickers. Any period change recalculates at once,
                // while editing the picker dates needs the refresh button.
                period.SelectedIndexChanged += delegate { bool free = period.SelectedIndex == 4; from.Enabled = free; to.Enabled = free; update(); };
                refresh.Click += delegate { update(); };
                close.Click += delegate { form.Close(); };
                team.Click += delegate
                {
                    // A proposal needs one concrete discipline, so "all disciplines" (index 0) is
                    // refused.
                    if (discipline.SelectedIndex <= 0) { W500Localization.ShowMessage("Für einen Mannschaftsvorschlag muss genau eine Disziplin gewählt werden. Unterschiedliche Disziplinen werden nicht vermischt."); return; }
                    // Takes the top entries of the already sorted rows. For example, team size 3
                    // with five rows gives 3, and team size 3 with two rows gives 2.
                    var rows = calculate(); int count = Math.Min((int)teamSize.Value, rows.Count);
                    // Zero rows means no session fell into the period, so the proposal is refused.
                    if (count < 1) { W500Localization.ShowMessage("Für den gewählten Zeitraum liegen keine geeigneten Leistungsdaten vor."); return; }
                    List<W1800PerformanceRow> selected = rows.Take(count).ToList();
                    StringBuilder text = new StringBuilder();
                    text.AppendLine(W500Localization.ProgramText("MANNSCHAFTSVORSCHLAG - W ") + "2.0.0"); text.AppendLine();
                    for (int i = 0; i < selected.Count; i++) text.AppendLine((i + 1) + ". " + selected[i].Shooter + " | " + selected[i].Discipline + " | Ø " + selected[i].CurrentAverage.ToString("0.##"));
                    // The expected team average is the plain mean of the chosen current averages,
                    // e.g. 96, 94 and 92 give 94.
                    text.AppendLine(); text.AppendLine(W500Localization.ProgramText("Erwarteter Mannschaftsdurchschnitt: ") + selected.Average(x => x.CurrentAverage).ToString("0.##"));
                    text.AppendLine(W500Localization.ProgramText("Auswahlgrundlage: gewählte Disziplin, gewählter Zeitraum und Durchschnitt der importierten M-Daten."));
                    text.AppendLine(W500Localization.ProgramText("Die endgültige Entscheidung bleibt beim Verein.")); ShowTextPreview(W1800Text.T(""), text.ToString());
                };

                W2309FixedInsetPanel gridFrame = new W2309FixedInsetPanel(1D, 4D, 1D, 1D, true); gridFrame.AddContent(grid);
                layout.Controls.Add(controls, 0, 0); layout.Controls.Add(gridFrame, 0, 1); layout.Controls.Add(details, 0, 2);
                form.Controls.Add(layout);
                // The 92 here matches the absolute height of the first layout row.
                W5209ResponsiveLayout.BindWrappedFlowHeight(controls, 92);
                // The first calculation is deferred until the dialog is shown, so the grid fills
                // once it is visible.
                form.Shown += delegate { update(); };
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }
    }
}
