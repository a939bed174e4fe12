/*
 * Shows the imported mobile session records in a modal dialog built entirely in code: a header
 * with a count summary, a toolbar with text search and a type filter, a sortable read-only grid, a
 * details box for the selected record, and a close button. The records are sorted once into a
 * list. refreshGrid rebuilds the rows from that list whenever a filter changes and keeps the
 * selection by record Id. refreshDetails renders the selected row's record through
 * BuildSmxMobileDetails. Helpers turn type codes into localized labels and combine a discipline's
 * code and name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        private void ShowImportedMobileData()
        {
            // A missing or empty list shows an information message and returns without building
            // the dialog.
            if (data.MobileSessions == null || data.MobileSessions.Count == 0)
            {
                W500Localization.ShowMessage("Es wurden noch keine M-Datensätze importiert.",
                    "Importierte M-Daten", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (Form form = new Form())
            {
                form.Text = W500Localization.ProgramText("5.2 Importierte M-Daten");
                form.StartPosition = FormStartPosition.CenterParent;
                Rectangle workingArea = Screen.FromControl(this).WorkingArea;
                // The working area minus 80 is clamped to 980–1280 for width and 660–820 for
                // height. For example, a width of 1920 gives 1840, clamped to 1280; a width of
                // 1024 gives 944, raised to 980.
                form.Size = new Size(Math.Min(1280, Math.Max(980, workingArea.Width - 80)),
                    Math.Min(820, Math.Max(660, workingArea.Height - 80)));
                form.MinimumSize = new Size(980, 660);
                form.FormBorderStyle = FormBorderStyle.Sizable;
                form.AutoScroll = false;
                form.MaximizeBox = true;
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;

                TableLayoutPanel root = new TableLayoutPanel();
                root.Dock = DockStyle.Fill;
                root.Padding = new Padding(14);
                root.ColumnCount = 1;
                // There are five rows: header 68, toolbar 52, then the grid at 59% and the details
                // at 41% of the remaining height, and a footer of 54.
                root.RowCount = 5;
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 68));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 59));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 41));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 54));

                Panel header = new Panel();
                header.Dock = DockStyle.Fill;
                Label title = new Label();
                title.Dock = DockStyle.Top;
                title.Height = 36;
                title.TextAlign = ContentAlignment.MiddleLeft;
                title.Font = new Font("Segoe UI", 16F, FontStyle.Bold);
                title.Text = "W-05-02-00  Importierte M-Daten";
                Label summaryLabel = new Label();
                summaryLabel.Dock = DockStyle.Fill;
                summaryLabel.TextAlign = ContentAlignment.MiddleLeft;
                summaryLabel.Font = new Font("Segoe UI", 10.5F, FontStyle.Regular);
                // The summary label is added before the title. The title, added last, docks to the
                // top first, and the fill label takes the rest of the header.
                header.Controls.Add(summaryLabel);
                header.Controls.Add(title);

                FlowLayoutPanel toolbar = new FlowLayoutPanel();
                toolbar.Dock = DockStyle.Fill;
                toolbar.FlowDirection = FlowDirection.LeftToRight;
                toolbar.WrapContents = true;
                toolbar.AutoScroll = false;
                toolbar.Padding = new Padding(0, 5, 0, 3);
                Label searchLabel = new Label();
                searchLabel.Text = W500Localization.ProgramText("Suche");
                searchLabel.TextAlign = ContentAlignment.MiddleLeft;
                searchLabel.AutoSize = false;
                searchLabel.Width = 58;
                searchLabel.Height = 34;
                TextBox search = new TextBox();
                search.Width = 300;
                search.Height = 34;
                search.Name = "W0502Search";
                Label typeLabel = new Label();
                typeLabel.Text = W500Localization.ProgramText("Art");
                typeLabel.TextAlign = ContentAlignment.MiddleLeft;
                typeLabel.AutoSize = false;
                typeLabel.Width = 44;
                typeLabel.Height = 34;
                typeLabel.Margin = new Padding(18, 0, 0, 0);
                ComboBox typeFilter = new ComboBox();
                typeFilter.DropDownStyle = ComboBoxStyle.DropDownList;
                typeFilter.Width = 170;
                typeFilter.Height = 34;
                typeFilter.Name = "W0502TypeFilter";
                // The item order matters. refreshGrid tests SelectedIndex 1, 2 and 3 against
                // "training", "wettkampf" and "meisterschaft", and index 0 shows all records.
                // Reordering or adding items needs the same change there.
                typeFilter.Items.Add(W500Localization.ProgramText("Alle"));
                typeFilter.Items.Add(W500Localization.ProgramText("Training"));
                typeFilter.Items.Add(W500Localization.ProgramText("Wettkampf"));
                typeFilter.Items.Add(W500Localization.ProgramText("Meisterschaft/Turnier"));
                typeFilter.SelectedIndex = 0;
                Button resetButton = new Button();
                resetButton.Text = W500Localization.ProgramText("Filter zurücksetzen");
                resetButton.AutoSize = false;
                resetButton.Width = 170;
                resetButton.Height = 34;
                resetButton.Margin = new Padding(18, 0, 0, 0);
                toolbar.Controls.Add(searchLabel);
                toolbar.Controls.Add(search);
                toolbar.Controls.Add(typeLabel);
                toolbar.Controls.Add(typeFilter);
                toolbar.Controls.Add(resetButton);

                DataGridView grid = new DataGridView();
                grid.Name = "W0502ImportedMobileGrid";
                grid.Tag = "W5209-PreserveGridLayout";
                grid.Dock = DockStyle.Fill;
                grid.ReadOnly = true;
                grid.AllowUserToAddRows = false;
                grid.AllowUserToDeleteRows = false;
                grid.AllowUserToResizeRows = false;
                grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                grid.MultiSelect = false;
                // Automatic sizing is off and heights are fixed. Only the Discipline column fills
                // the leftover width. ConfigureSmxMobileGrid reapplies these settings after the
                // form is shown.
                grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                grid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
                grid.RowHeadersVisible = false;
                grid.BorderStyle = BorderStyle.FixedSingle;
                grid.Font = new Font("Segoe UI", 10.5F, FontStyle.Regular);
                grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                grid.ColumnHeadersHeight = 38;
                grid.RowTemplate.Height = 30;
                // The column order must match the order of the values passed to Rows.Add in
                // refreshGrid. Only "Discipline" is looked up by name, in ConfigureSmxMobileGrid.
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Date", HeaderText = "Datum", Width = 104, MinimumWidth = 94, SortMode = DataGridViewColumnSortMode.Automatic });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Shooter", HeaderText = "Schütze", Width = 180, MinimumWidth = 145, SortMode = DataGridViewColumnSortMode.Automatic });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Type", HeaderText = "Art", Width = 100, MinimumWidth = 86, SortMode = DataGridViewColumnSortMode.Automatic });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Discipline", HeaderText = "Disziplin", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, MinimumWidth = 260, FillWeight = 100F, SortMode = DataGridViewColumnSortMode.Automatic });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Organization", HeaderText = "Organisation", Width = 170, MinimumWidth = 140, SortMode = DataGridViewColumnSortMode.Automatic });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Shots", HeaderText = "Schüsse", Width = 78, MinimumWidth = 72, SortMode = DataGridViewColumnSortMode.Automatic });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Total", HeaderText = "Gesamt", Width = 86, MinimumWidth = 76, SortMode = DataGridViewColumnSortMode.Automatic });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Percent", HeaderText = "%", Width = 70, MinimumWidth = 62, SortMode = DataGridViewColumnSortMode.Automatic });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Revision", HeaderText = "Revision", Width = 72, MinimumWidth = 66, SortMode = DataGridViewColumnSortMode.Automatic });

                GroupBox detailsGroup = new GroupBox();
                detailsGroup.Dock = DockStyle.Fill;
                detailsGroup.Text = W500Localization.ProgramText("Details zum ausgewählten M-Datensatz");
                detailsGroup.Padding = new Padding(10, 26, 10, 10);
                TextBox details = new TextBox();
                details.Dock = DockStyle.Fill;
                details.Multiline = true;
                details.ReadOnly = true;
                details.ScrollBars = ScrollBars.Vertical;
                details.WordWrap = true;
                details.Font = new Font("Segoe UI", 10.5F, FontStyle.Regular);
                details.ShortcutsEnabled = true;
                detailsGroup.Controls.Add(details);

                FlowLayoutPanel footer = new FlowLayoutPanel();
                footer.Dock = DockStyle.Fill;
                footer.FlowDirection = FlowDirection.RightToLeft;
                footer.WrapContents = false;
                footer.Padding = new Padding(0, 7, 0, 0);
                Button closeButton = new Button();
                closeButton.Text = W500Localization.ProgramText("← Zurück");
                // With this button as CancelButton, both a click and the Escape key close the
                // dialog.
                closeButton.DialogResult = DialogResult.Cancel;
                closeButton.Width = 160;
                closeButton.Height = 36;
                footer.Controls.Add(closeButton);
                form.CancelButton = closeButton;

                // Null entries are dropped, and the rest are sorted by Date descending, with ties
                // broken by SenderName. The list is built once, so each filter pass reuses this
                // order, and records added to data.MobileSessions while the dialog is open do not
                // appear.
                List<MobileSessionRecord> ordered = data.MobileSessions
                    .Where(x => x != null)
                    .OrderByDescending(x => x.Date)
                    .ThenBy(x => x.SenderName)
                    .ToList();

                // With no selected row the details are cleared. A selected row without a record in
                // its Tag leaves the current text unchanged. Otherwise the text is replaced and
                // scrolled back to the top.
                Action refreshDetails = delegate()
                {
                    if (grid.SelectedRows.Count == 0) { details.Text = ""; return; }
                    MobileSessionRecord item = grid.SelectedRows[0].Tag as MobileSessionRecord;
                    if (item == null) { return; }
                    details.Text = BuildSmxMobileDetails(item);
                    details.SelectionStart = 0;
                    details.SelectionLength = 0;
                    details.ScrollToCaret();
                };

                Action refreshGrid = delegate()
                {
                    // The selected record's Id is kept before the rows are cleared so that the
                    // same record can be reselected after filtering.
                    string selectedId = "";
                    if (grid.SelectedRows.Count > 0)
                    {
                        MobileSessionRecord selected = grid.SelectedRows[0].Tag as MobileSessionRecord;
                        if (selected != null) { selectedId = selected.Id ?? ""; }
                    }

                    string filter = (search.Text ?? "").Trim();
                    int typeIndex = typeFilter.SelectedIndex;
                    grid.Rows.Clear();
                    foreach (MobileSessionRecord item in ordered)
                    {
                        // The type filter compares the stored code ignoring case. An index of 0,
                        // meaning "all", skips all three tests.
                        if (typeIndex == 1 && !string.Equals(item.Type, "training", StringComparison.OrdinalIgnoreCase)) { continue; }
                        if (typeIndex == 2 && !string.Equals(item.Type, "wettkampf", StringComparison.OrdinalIgnoreCase)) { continue; }
                        if (typeIndex == 3 && !string.Equals(item.Type, "meisterschaft", StringComparison.OrdinalIgnoreCase)) { continue; }

                        string discipline = SmxMobileDisciplineText(item);
                        // The searchable fields are joined with newlines, so a single-line search
                        // term cannot match across the boundary between two fields, for example
                        // the end of a sender name and the start of the type.
                        string haystack = item.Date + "\n" + item.SenderName + "\n" + item.Type + "\n" + discipline + "\n" +
                            item.OrganizationNameSnapshot + "\n" + item.UserCode;
                        // A blank filter keeps every row. Otherwise the match is a culture-aware
                        // substring search that ignores case.
                        if (!string.IsNullOrWhiteSpace(filter) && haystack.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) < 0) { continue; }

                        // Total and Percent are formatted with at most two decimals, so 98.50
                        // shows as "98.5" and 100 shows as "100". Each row's Tag holds its record
                        // for the selection and details code.
                        int idx = grid.Rows.Add(item.Date, item.SenderName, SmxMobileTypeText(item.Type), discipline,
                            item.OrganizationNameSnapshot, item.ShotCount, item.Total.ToString("0.##"), item.Percent.ToString("0.##"), item.Revision);
                        grid.Rows[idx].Tag = item;
                        // The selection is restored only when the earlier selection had a
                        // non-empty Id and that Id matches this record, ignoring case.
                        if (!string.IsNullOrWhiteSpace(selectedId) && string.Equals(item.Id, selectedId, StringComparison.OrdinalIgnoreCase))
                        {
                            grid.Rows[idx].Selected = true;
                        }
                    }

                    // The summary shows visible rows against all records, for example "Angezeigt:
                    // 3 / 12".
                    summaryLabel.Text = W500Localization.ProgramText("Angezeigt: ") + grid.Rows.Count.ToString() + " / " + ordered.Count.ToString() + "   ·   " +
                        W500Localization.ProgramText("Doppelklick oder Auswahl zeigt alle Details und Schusswerte.");
                    // When no row was reselected, the first row is selected and made current, so
                    // the details are filled whenever any rows are visible.
                    if (grid.Rows.Count > 0 && grid.SelectedRows.Count == 0)
                    {
                        grid.ClearSelection();
                        grid.Rows[0].Selected = true;
                        grid.CurrentCell = grid.Rows[0].Cells[0];
                    }
                    // Called explicitly so the details match the final selection even if no
                    // SelectionChanged event fired during the rebuild.
                    refreshDetails();
                };

                grid.SelectionChanged += delegate { refreshDetails(); };
                search.TextChanged += delegate { refreshGrid(); };
                typeFilter.SelectedIndexChanged += delegate { refreshGrid(); };
                // Reset relies on the TextChanged and SelectedIndexChanged events to rebuild the
                // grid. Each event fires only if its value actually changed, so the grid may
                // rebuild zero, one or two times.
                resetButton.Click += delegate { search.Text = ""; typeFilter.SelectedIndex = 0; search.Focus(); };

                root.Controls.Add(header, 0, 0);
                root.Controls.Add(toolbar, 0, 1);
                root.Controls.Add(grid, 0, 2);
                root.Controls.Add(detailsGroup, 0, 3);
                root.Controls.Add(footer, 0, 4);
                W5209ResponsiveLayout.BindWrappedFlowHeight(toolbar, 52);
                form.Controls.Add(root);
                // The first fill is queued with BeginInvoke from Shown, so it runs after the form
                // is displayed and laid out. Until then the grid is empty. It then reapplies the
                // grid sizing, fills the rows and focuses the search box.
                form.Shown += delegate
                {
                    form.BeginInvoke(new MethodInvoker(delegate
                    {
                        ConfigureSmxMobileGrid(grid);
                        refreshGrid();
                        search.Focus();
                    }));
                };
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        private void ConfigureSmxMobileGrid(DataGridView grid)
        {
            // Returns without effect for a null or disposed grid.
            if (grid == null || grid.IsDisposed) { return; }
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            grid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            grid.RowTemplate.Height = 30;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            grid.ColumnHeadersHeight = 38;
            if (grid.Columns["Discipline"] != null)
            {
                grid.Columns["Discipline"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
        }

        /// <summary>
        /// The three known codes are matched ignoring case and return localized labels. Any other
        /// value is returned unchanged, and null becomes "".
        /// </summary>
        private string SmxMobileTypeText(string value)
        {
            if (string.Equals(value, "training", StringComparison.OrdinalIgnoreCase)) { return W500Localization.ProgramText("Training"); }
            if (string.Equals(value, "wettkampf", StringComparison.OrdinalIgnoreCase)) { return W500Localization.ProgramText("Wettkampf"); }
            if (string.Equals(value, "meisterschaft", StringComparison.OrdinalIgnoreCase)) { return W500Localization.ProgramText("Meisterschaft/Turnier"); }
            return value ?? "";
        }

        /// <summary>
        /// Code and name are trimmed. If one is blank, the other is returned. If the name already
        /// starts with the code, the name is returned alone. Otherwise both are joined, for example
        /// code "1.10" and name "Luftgewehr" give "1.10 – Luftgewehr", while the name "1.10
        /// Luftgewehr" is returned as is.
        /// </summary>
        private string SmxMobileDisciplineText(MobileSessionRecord item)
        {
            if (item == null) { return ""; }
            string code = (item.DisciplineCode ?? "").Trim();
            string name = (item.DisciplineName ?? "").Trim();
            if (string.IsNullOrWhiteSpace(code)) { return name; }
            if (string.IsNullOrWhiteSpace(name)) { return code; }
            if (name.StartsWith(code, StringComparison.CurrentCultureIgnoreCase)) { return name; }
            return code + " – " + name;
        }

        /// <summary>
        /// Builds the multi-line text for the details box. Optional lines and suffixes such as the
        /// user code, end time, distance and note appear only when their fields are not blank.
        /// </summary>
        private string BuildSmxMobileDetails(MobileSessionRecord item)
        {
            if (item == null) { return ""; }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(W500Localization.ProgramText("Schütze: ") + item.SenderName + (string.IsNullOrWhiteSpace(item.UserCode) ? "" : " (" + item.UserCode + ")"));
            sb.AppendLine(W500Localization.ProgramText("Datum/Zeit: ") + item.Date + " " + item.StartTime + (string.IsNullOrWhiteSpace(item.EndTime) ? "" : " – " + item.EndTime));
            sb.AppendLine(W500Localization.ProgramText("Art: ") + SmxMobileTypeText(item.Type) + (string.IsNullOrWhiteSpace(item.ChampionshipLevel) ? "" : " · " + W500Localization.ProgramText(item.ChampionshipLevel)));
            // This test is case-sensitive, unlike the type filter and SmxMobileTypeText, so only
            // the exact lowercase code adds the event line.
            if (item.Type == "meisterschaft")
            {
                sb.AppendLine(W500Localization.ProgramText("M / externe Veranstaltung: ") + item.EventName + " · " + item.EventLocation + " · " + item.EventOrganizer + " · " + item.Placement + "/" + item.ParticipantCount);
            }
            sb.AppendLine(W500Localization.ProgramText("Status: ") + item.RecordStatus + " · SMX: " + item.SmxExportId + " · " + W500Localization.ProgramText("Ursprung: ") + item.OriginRecordId + " · " + W500Localization.ProgramText("Eingabeart: ") + item.InputMode);
            sb.AppendLine(W500Localization.ProgramText("Disziplin: ") + W500Localization.ProfileNameText(SmxMobileDisciplineText(item)));
            sb.Append(W500Localization.ProgramText("Organisation: ") + item.OrganizationNameSnapshot);
            // The member number goes on the same line as the organization, and that line is ended
            // by the AppendLine that follows.
            if (!string.IsNullOrWhiteSpace(item.MemberNumberSnapshot)) { sb.Append(" · " + W500Localization.ProgramText("Mitgliedsnummer: ") + item.MemberNumberSnapshot); }
            sb.AppendLine();
            sb.AppendLine(W500Localization.ProgramText("Wertung: ") + item.Total.ToString("0.##") + " / " + item.MaxScore.ToString("0.##") + " · " + item.Percent.ToString("0.##") + " % · " + item.ShotCount.ToString() + " " + W500Localization.ProgramText("Schüsse"));
            sb.AppendLine(W500Localization.ProgramText("Freigabestufe: ") + W500Localization.ProgramText(item.ReleaseLevel) + " · " + W500Localization.ProgramText("Revision: ") + item.Revision.ToString() + " · UUID: " + item.Id);
            if (!string.IsNullOrWhiteSpace(item.Distance)) { sb.AppendLine(W500Localization.ProgramText("Entfernung: ") + W500Localization.ProfileText(item.Distance)); }
            if (!string.IsNullOrWhiteSpace(item.Position)) { sb.AppendLine(W500Localization.ProgramText("Anschlag: ") + W500Localization.ProfileValueText(item.Position)); }
            if (!string.IsNullOrWhiteSpace(item.Caliber)) { sb.AppendLine(W500Localization.ProgramText("Kaliber: ") + W500Localization.ProfileValueText(item.Caliber)); }
            if (!string.IsNullOrWhiteSpace(item.TimeRule)) { sb.AppendLine(W500Localization.ProgramText("Zeitregel: ") + W500Localization.ProfileValueText(item.TimeRule)); }
            if (item.ShotSeries != null && item.ShotSeries.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine(W500Localization.ProgramText("Schusswerte:"));
                foreach (MobileShotSeries serie in item.ShotSeries)
                {
                    // Each series prints its values joined by " | " and then its total, for
                    // example "Serie 1: 10 | 9.5 = 19.5".
                    sb.AppendLine(W500Localization.ProgramText("Serie ") + serie.Number.ToString() + ": " + string.Join(" | ", serie.Values.Select(x => x.ToString("0.##")).ToArray()) + " = " + serie.Total.ToString("0.##"));
                }
            }
            if (!string.IsNullOrWhiteSpace(item.Note)) { sb.AppendLine(); sb.AppendLine(W500Localization.ProgramText("Bemerkung: ") + item.Note); }
            sb.AppendLine();
            // The import time is shown as day.month.year followed by 24-hour time with seconds.
            sb.AppendLine(W500Localization.ProgramText("Importiert: ") + item.ImportedAt.ToString("dd.MM.yyyy HH:mm:ss"));
            sb.AppendLine(W500Localization.ProgramText("Quelldatei: ") + item.SourceFile);
            return sb.ToString();
        }
    }
}
