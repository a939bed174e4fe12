/*
 * Builds a certificate tab page. The participants returned by BuildRanking fill a grid, and the
 * user ticks who gets a certificate. The user also sets the document type, place, date, signer,
 * logos and body text, then previews or prints. Each grid row keeps its RankedRow in Tag. The
 * selection lambdas rewrite the Print checkboxes and refresh the count label, and collectItems
 * turns the ticked rows into CertificatePrintItem objects whose body text is resolved per place.
 * The placement text rules are copied from the settings into a local list. The rules dialog, the
 * save button, the reset button and collectItems all share that list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace SchiesssportManagerW {
    public partial class MainForm : Form {
        /// <summary>
        /// Returns a finished TabPage. owner is the parent for the rules dialog, the image pickers
        /// and the preview, and the back button closes it.
        /// </summary>
        private TabPage BuildAutomaticCertificatePage(Form owner)
        {
            var page = new TabPage("W-10-01-00 Platzierte automatisch");
            // Five rows: header label (58 px), grid (fills the rest), selection controls (auto
            // size), document settings (220 px) and action buttons (70 px); the row indexes 0–4
            // used in the Controls.Add calls below depend on this order.
            var main = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Padding = new Padding(12) };
            main.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
            main.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            main.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            main.RowStyles.Add(new RowStyle(SizeType.Absolute, 220));
            main.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));

            // Falls back to a localized placeholder when no competition is loaded or its name is
            // blank, so the header never shows an empty name.
            string competition = current == null || string.IsNullOrWhiteSpace(current.Name) ? W500Localization.ProgramText("Kein Wettkampf gewählt") : current.Name;
            var info = new Label { Dock = DockStyle.Fill, AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Segoe UI", 10, FontStyle.Bold), Text = W500Localization.ProgramText("Wettkampf: ") + competition + W500Localization.ProgramText("\r\nDie Platzierungen, Namen, Vereine, Wertungsklassen und Ergebnisse werden direkt aus der Rangliste übernommen."), Tag = "NO_LOCALIZE" };
            main.Controls.Add(info, 0, 0);

            var grid = new DataGridView {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false,
                BackgroundColor = Color.White,
                GridColor = Color.FromArgb(148, 163, 184),
                BorderStyle = BorderStyle.FixedSingle,
                EnableHeadersVisualStyles = false
            };
            grid.BorderStyle = BorderStyle.None;
            grid.AccessibleDescription = "W_NO_UNIFORM_FRAME";
            grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9, FontStyle.Bold);
            grid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(30, 41, 59);
            grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(37, 99, 235);
            grid.DefaultCellStyle.SelectionForeColor = Color.White;
            grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(241, 245, 249);

            // The Print checkbox is the only editable column and must stay first: the
            // CellValueChanged handler below identifies it by ColumnIndex == 0.
            var printColumn = new DataGridViewCheckBoxColumn {
                Name = "Print",
                HeaderText = "Drucken",
                FillWeight = 42,
                MinimumWidth = 62
            };
            grid.Columns.Add(printColumn);
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Place", HeaderText = "Platz", ReadOnly = true, FillWeight = 40, MinimumWidth = 55 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Name", HeaderText = "Schütze", ReadOnly = true, FillWeight = 115, MinimumWidth = 140 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Club", HeaderText = "Verein", ReadOnly = true, FillWeight = 100, MinimumWidth = 120 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ValueClass", HeaderText = "Wertungsklasse", ReadOnly = true, FillWeight = 95, MinimumWidth = 120 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Result", HeaderText = "Ergebnis", ReadOnly = true, FillWeight = 60, MinimumWidth = 80 });

            // The first three places are ticked in advance, matching the preselected
            // "Siegerurkunde" type; places 1, 2 and 3 start checked and place 4 onward unchecked.
            var ranking = BuildRanking();
            foreach (var participant in ranking) {
                int index = grid.Rows.Add(new object[] {
                    participant.Place <= 3,
                    participant.Place,
                    participant.Name,
                    participant.Club,
                    participant.ValueClass,
                    participant.Total.ToString("0.##")
                });
                // The participant object travels with the row so that selection and printing read
                // the ranking data, not the displayed text; a row without a RankedRow tag is never
                // ticked or printed.
                grid.Rows[index].Tag = participant;
            }

            var gridFrame = new W2309FixedInsetPanel(1.0, 3.0, 1.0, 1.0, true);
            gridFrame.FixMargin(new Padding(3), 4.0);
            gridFrame.AddContent(grid);
            main.Controls.Add(gridFrame, 0, 1);

            var selectionPanel = new W10ButtonLiftTableLayoutPanel(5.0) {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                RowCount = 2,
                Padding = new Padding(0, 4, 0, 0)
            };
            selectionPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
            selectionPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
            var selectionButtons = new W10StationaryFlowLayoutPanel(5.0) { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, WrapContents = true, AutoScroll = false, Padding = new Padding(0, 2, 0, 0) };
            var selectRangeLabel = new Label { AutoSize = true, Text = "Plätze je Wertungsklasse:", Margin = new Padding(0, 9, 8, 0), Font = new Font("Segoe UI", 9, FontStyle.Bold) };
            var fromLabel = new Label { AutoSize = true, Text = "von", Margin = new Padding(0, 9, 5, 0) };
            // Both place boxes accept 1 to 999; the "to" box starts at 3 so the default range is
            // places 1–3.
            var numPlaceFrom = new W3DataTools.NumberBox { Minimum = 1, Maximum = 999, Value = 1, Width = 66, Margin = new Padding(0, 4, 8, 0), TextAlign = HorizontalAlignment.Center };
            var toLabel = new Label { AutoSize = true, Text = "bis", Margin = new Padding(0, 9, 5, 0) };
            var numPlaceTo = new W3DataTools.NumberBox { Minimum = 1, Maximum = 999, Value = 3, Width = 66, Margin = new Padding(0, 4, 8, 0), TextAlign = HorizontalAlignment.Center };
            var selectRangeButton = MakeButton("Bereich auswählen", null, true);
            var selectAllButton = MakeButton("Alle Platzierungen", null, false);
            var clearSelectionButton = MakeButton("Auswahl aufheben", null, false);
            SetCertificateNumber(selectRangeLabel, "W-10-01-10");
            SetCertificateNumber(fromLabel, "W-10-01-11");
            SetCertificateNumber(toLabel, "W-10-01-12");
            SetCertificateNumber(selectRangeButton, "W-10-01-20");
            SetCertificateNumber(selectAllButton, "W-10-01-21");
            SetCertificateNumber(clearSelectionButton, "W-10-01-22");
            selectionButtons.Controls.Add(selectRangeLabel);
            selectionButtons.Controls.Add(fromLabel);
            selectionButtons.Controls.Add(numPlaceFrom);
            selectionButtons.Controls.Add(toLabel);
            selectionButtons.Controls.Add(numPlaceTo);
            selectionButtons.Controls.Add(selectRangeButton);
            selectionButtons.Controls.Add(selectAllButton);
            selectionButtons.Controls.Add(clearSelectionButton);
            selectionButtons.KeepAtOriginalVerticalPosition(new Control[] { selectRangeLabel, fromLabel, numPlaceFrom, toLabel, numPlaceTo });

            // Settings are created if missing and normalized before the rules are read, so
            // CertificateTextRules can be enumerated here.
            if (data.Settings == null) data.Settings = StandSettings.CreateDefaults();
            data.Settings.Normalize();
            // Copies each rule into a new object, so editing this list's rules does not change the
            // settings' own rule objects; the settings only receive the list through
            // SaveCertificateTextSettings.
            var placementTextRules = data.Settings.CertificateTextRules.Select(x => new CertificateTextRule { FromPlace = x.FromPlace, ToPlace = x.ToPlace, Text = x.Text }).ToList();

            var textButtons = new W10StationaryFlowLayoutPanel(5.0) { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, WrapContents = true, AutoScroll = false, Padding = new Padding(0, 1, 0, 0) };
            var winnerButton = MakeButton("Platz 1–3", null, false);
            var onlyWinnerButton = MakeButton("Nur Sieger", null, false);
            var individualButton = MakeButton("Individuelle Platztexte 1–x", null, false);
            SetCertificateNumber(winnerButton, "W-10-01-30");
            SetCertificateNumber(onlyWinnerButton, "W-10-01-31");
            SetCertificateNumber(individualButton, "W-10-01-32");
            var placementRuleCount = new Label { AutoSize = true, Text = "Keine individuellen Platztexte", Margin = new Padding(10, 9, 0, 0), ForeColor = Color.FromArgb(71, 85, 105) };
            var selectionInfo = new Label { AutoSize = true, Text = "Der Bereich gilt in jeder Wertungsklasse separat.", Margin = new Padding(14, 9, 0, 0), ForeColor = Color.FromArgb(71, 85, 105) };
            var selectionCount = new Label { AutoSize = true, Margin = new Padding(18, 9, 0, 0), Font = new Font("Segoe UI", 9, FontStyle.Bold) };
            textButtons.Controls.Add(winnerButton);
            textButtons.Controls.Add(onlyWinnerButton);
            textButtons.Controls.Add(individualButton);
            textButtons.Controls.Add(placementRuleCount);
            textButtons.Controls.Add(selectionInfo);
            textButtons.Controls.Add(selectionCount);
            textButtons.KeepAtOriginalVerticalPosition(new Control[] { placementRuleCount, selectionInfo, selectionCount });

            selectionPanel.Controls.Add(selectionButtons, 0, 0);
            selectionPanel.Controls.Add(textButtons, 0, 1);
            main.Controls.Add(selectionPanel, 0, 2);
            W5209ResponsiveLayout.BindWrappedFlowHeight(selectionButtons, 52);
            W5209ResponsiveLayout.BindWrappedFlowHeight(textButtons, 52);

            // Counts the rows whose Print value converts to true; a null cell counts as not
            // selected.
            Action updateSelectionCount = () => {
                int count = 0;
                foreach (DataGridViewRow row in grid.Rows) {
                    object value = row.Cells["Print"].Value;
                    if (value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture)) count++;
                }
                selectionCount.Text = count.ToString() + W500Localization.ProgramText(" Urkunde(n) ausgewählt");
            };

            // EndEdit first commits any checkbox still being edited, so it cannot overwrite the
            // new values afterwards. Every row is then set from the predicate, so the selection is
            // replaced, not added to.
            Action<Func<RankedRow, bool>> applySelection = predicate => {
                grid.EndEdit();
                foreach (DataGridViewRow row in grid.Rows) {
                    var participant = row.Tag as RankedRow;
                    row.Cells["Print"].Value = participant != null && predicate(participant);
                }
                updateSelectionCount();
            };

            // Reads the inclusive place range. If the bounds are reversed they are swapped and
            // written back, e.g. from 5 and to 2 becomes 2 to 5 in both boxes.
            Action applyRangeSelection = () => {
                int fromPlace = (int)numPlaceFrom.Value;
                int toPlace = (int)numPlaceTo.Value;
                if (fromPlace > toPlace) {
                    int swap = fromPlace;
                    fromPlace = toPlace;
                    toPlace = swap;
                    numPlaceFrom.Value = fromPlace;
                    numPlaceTo.Value = toPlace;
                }
                // The test looks at Place only, not at ValueClass, so the same place numbers are
                // ticked in every value class.
                applySelection(r => r.Place >= fromPlace && r.Place <= toPlace);
            };
            selectRangeButton.Click += (s, e) => applyRangeSelection();
            // Enter in either box applies the range; SuppressKeyPress stops the key from being
            // passed on to the box.
            numPlaceFrom.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { applyRangeSelection(); e.SuppressKeyPress = true; } };
            numPlaceTo.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { applyRangeSelection(); e.SuppressKeyPress = true; } };
            // Shortcut buttons first set the boxes (1–3, or 1–1 for the winner only) and then
            // reuse the range logic, so the boxes always show the range that was applied.
            winnerButton.Click += (s, e) => { numPlaceFrom.Value = 1; numPlaceTo.Value = 3; applyRangeSelection(); };
            onlyWinnerButton.Click += (s, e) => { numPlaceFrom.Value = 1; numPlaceTo.Value = 1; applyRangeSelection(); };
            // The rule count label is refreshed only when the dialog reports true; otherwise it
            // keeps its old text.
            individualButton.Click += (s, e) => { if (EditCertificateTextRules(owner, placementTextRules)) placementRuleCount.Text = placementTextRules.Count == 0 ? W500Localization.ProgramText("Keine individuellen Platztexte") : placementTextRules.Count.ToString() + " " + W500Localization.ProgramText("Bereich(e) festgelegt"); };
            selectAllButton.Click += (s, e) => applySelection(r => true);
            clearSelectionButton.Click += (s, e) => applySelection(r => false);
            // A checkbox click otherwise stays uncommitted until the cell loses focus; committing
            // on the dirty state makes CellValueChanged fire at once, so the count follows each
            // click.
            grid.CurrentCellDirtyStateChanged += (s, e) => { if (grid.IsCurrentCellDirty) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            // RowIndex -1 would be the header; column 0 is Print, so changes in other columns are
            // ignored.
            grid.CellValueChanged += (s, e) => { if (e.RowIndex >= 0 && e.ColumnIndex == 0) updateSelectionCount(); };
            // Sets the initial count and rule label once, because the handlers above only react to
            // later changes.
            updateSelectionCount();
            placementRuleCount.Text = placementTextRules.Count == 0 ? W500Localization.ProgramText("Keine individuellen Platztexte") : placementTextRules.Count.ToString() + " " + W500Localization.ProgramText("Bereich(e) festgelegt");

            // Two label/field pairs per row. The 145 px columns hold the labels, and the two 50 %
            // columns share the remaining width.
            var panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 4, Padding = new Padding(8), BackColor = Color.FromArgb(248, 250, 252) };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 145));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 145));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            var type = NewCombo();
            type.Items.AddRange(new object[] { "Siegerurkunde", "Urkunde", "Teilnahmebescheinigung" });
            // The index is set before SelectedIndexChanged is attached below, so this initial
            // choice does not trigger the type-switch selection logic.
            type.SelectedIndex = 0;
            var location = NewText();
            location.Text = current == null ? "" : current.Location;
            var date = NewText();
            // Uses the competition date, or today when no competition is loaded, formatted as
            // day.month.year with dots.
            date.Text = current == null ? DateTime.Today.ToString("dd.MM.yyyy") : current.Date.ToString("dd.MM.yyyy");
            var signer = NewText();
            // A placeholder director is shown as an input prompt; preview and print later send an
            // empty signer if the field still holds a placeholder.
            signer.Text = current == null ? "" : (IsDirectorPlaceholder(current.Director) ? W500Localization.ProgramText("Bitte eingeben") : current.Director);
            var leftImage = NewText();
            var rightImage = NewText();
            // Fills both logo path boxes from stored values, then attaches handlers that keep
            // later changes stored.
            LoadCertificateLogoPaths(leftImage, rightImage);
            AttachCertificateLogoPersistence(leftImage, rightImage);

            // Starts with the saved text for "Siegerurkunde", matching the type selected at index
            // 0.
            var body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = GetSavedCertificateBodyText("Siegerurkunde") };
            type.SelectedIndexChanged += (s, e) => {
                // The combo text is mapped to its canonical form before the comparisons, so the
                // German document names below still match.
                string document = W500Localization.Canonical(type.Text);
                body.Text = GetSavedCertificateBodyText(document);
                // "Teilnahmebescheinigung" ticks everyone and "Siegerurkunde" ticks places 1–3;
                // "Urkunde" only reloads the body text and keeps the current ticks.
                if (string.Equals(document, "Teilnahmebescheinigung", StringComparison.OrdinalIgnoreCase)) applySelection(r => true);
                else if (string.Equals(document, "Siegerurkunde", StringComparison.OrdinalIgnoreCase)) applySelection(r => r.Place <= 3);
            };

            AddRowFourColumns(panel, 0, "W-10-01-40 Dokumentart", type, "W-10-01-41 Ort", location);
            AddRowFourColumns(panel, 1, "W-10-01-42 Datum", date, "W-10-01-43 Unterzeichner", signer);
            panel.Controls.Add(NewRightLabel("W-10-01-44 Grafik links"), 0, 2);
            panel.Controls.Add(BuildImagePicker(leftImage, owner, CertificateLeftLogoEditable, "W-10-01-45", true), 1, 2);
            panel.Controls.Add(NewRightLabel("W-10-01-46 Grafik rechts"), 2, 2);
            panel.Controls.Add(BuildImagePicker(rightImage, owner, CertificateRightLogoEditable, "W-10-01-47", false), 3, 2);
            panel.Controls.Add(NewRightLabel("W-10-01-48 Urkundentext"), 0, 3);
            var bodyPanel = new W2309FixedInsetPanel(0.0, 5.0, 0.0, 0.0, false);
            bodyPanel.Margin = new Padding(3);
            bodyPanel.AddContent(body);
            panel.Controls.Add(bodyPanel, 1, 3);
            // The body text spans the three columns right of its label.
            panel.SetColumnSpan(bodyPanel, 3);

            main.Controls.Add(panel, 0, 3);

            // Gathers one print item per ticked, tagged row in grid order. EndEdit first makes
            // sure a pending checkbox edit is counted.
            Func<List<CertificatePrintItem>> collectItems = () => {
                grid.EndEdit();
                var result = new List<CertificatePrintItem>();
                // Only a participation certificate drops the place; the other types print the
                // participant's place number.
                bool perPlacementDocument = !string.Equals(W500Localization.Canonical(type.Text), "Teilnahmebescheinigung", StringComparison.OrdinalIgnoreCase);
                string certificateDisciplineText = GetCurrentCertificateDisciplineText();
                foreach (DataGridViewRow row in grid.Rows) {
                    object value = row.Cells["Print"].Value;
                    if (value == null || !Convert.ToBoolean(value, CultureInfo.InvariantCulture)) continue;
                    var participant = row.Tag as RankedRow;
                    if (participant == null) continue;
                    // Club and ClubLocation describe the host club of the competition, while
                    // ParticipantClub is the shooter's own club. The result gets the unit " Ringe"
                    // appended.
                    result.Add(new CertificatePrintItem {
                        Recipient = participant.Name,
                        Club = current == null ? "" : current.HostClub,
                        ClubLocation = current == null ? "" : GetClubLocation(current.HostClub),
                        ParticipantClub = participant.Club,
                        Competition = current == null ? "" : current.Name,
                        Discipline = certificateDisciplineText,
                        ValueClass = participant.ValueClass,
                        Result = participant.Total.ToString("0.##") + " Ringe",
                        Place = perPlacementDocument ? participant.Place.ToString(CultureInfo.InvariantCulture) : "",
                        Location = location.Text.Trim(),
                        DateText = date.Text.Trim(),
                        BodyText = ResolveCertificateBodyText(participant.Place, body.Text, placementTextRules)
                    });
                }
                return result;
            };

            // RightToLeft flow puts the first added control at the right edge. The print button
            // therefore sits rightmost, followed by preview, save and reset.
            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = true, Padding = new Padding(0, 6, 0, 0) };
            var backButton = MakeButton("← Zurück", null, false);
            var printButton = MakeButton("Auswahl drucken / PDF", null, true);
            var previewButton = MakeButton("Auswahl als Vorschau", null, false);
            var saveTextButton = MakeButton("Texte speichern", null, true);
            var resetTextButton = MakeButton("Standardtexte wiederherstellen", null, false);
            SetCertificateNumber(backButton, "W-10-01-90");
            SetCertificateNumber(printButton, "W-10-01-83");
            SetCertificateNumber(previewButton, "W-10-01-82");
            SetCertificateNumber(saveTextButton, "W-10-01-81");
            SetCertificateNumber(resetTextButton, "W-10-01-80");

            backButton.Click += (s, e) => owner.Close();
            saveTextButton.Click += (s, e) => {
                // In read-only mode saving is refused with a message, and nothing is written.
                if (readOnlyMode) { W500Localization.ShowMessage("Im Lesemodus können keine Urkundentexte gespeichert werden.", "Lesemodus", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                // Stores the body text under the current type together with the local rule list.
                SaveCertificateTextSettings(type.Text, body.Text, placementTextRules);
                W500Localization.ShowMessage("Die individuellen Urkundentexte wurden dauerhaft gespeichert.", "Urkundentexte gespeichert", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            resetTextButton.Click += (s, e) => {
                if (readOnlyMode) { W500Localization.ShowMessage("Im Lesemodus können keine Urkundentexte geändert werden.", "Lesemodus", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                // Resets the stored texts for the current type, then clears the local rules and
                // reloads the body so the page matches the stored defaults.
                ResetCertificateTextSettings(type.Text, true);
                placementTextRules.Clear();
                body.Text = GetSavedCertificateBodyText(W500Localization.Canonical(type.Text));
                placementRuleCount.Text = W500Localization.ProgramText("Keine individuellen Platztexte");
                W500Localization.ShowMessage("Die Standardtexte wurden wiederhergestellt.", "Standardtexte", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            previewButton.Click += (s, e) => {
                var items = collectItems();
                // An empty selection shows a message and returns before any document is created.
                if (items.Count == 0) { W500Localization.ShowMessage("Bitte mindestens einen Platzierten auswählen.", "Keine Auswahl", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                string signerText = IsDirectorPlaceholder(signer.Text) ? "" : signer.Text.Trim();
                // The using block disposes the document after the preview call returns.
                using (var doc = CreateCertificateDocument(items, type.Text, leftImage.Text, rightImage.Text, signerText, body.Text))
                ShowPrintPreviewWithConfiguredPrinter(doc, owner, 1180, 860);
            };
            printButton.Click += (s, e) => {
                var items = collectItems();
                if (items.Count == 0) { W500Localization.ShowMessage("Bitte mindestens einen Platzierten auswählen.", "Keine Auswahl", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                string signerText = IsDirectorPlaceholder(signer.Text) ? "" : signer.Text.Trim();
                // Same item collection and signer handling as the preview, but the document goes
                // to the configured printer and is disposed afterwards.
                using (var doc = CreateCertificateDocument(items, type.Text, leftImage.Text, rightImage.Text, signerText, body.Text))
                PrintWithConfiguredPrinter(doc, owner);
            };

            buttonPanel.Controls.Add(printButton);
            buttonPanel.Controls.Add(previewButton);
            buttonPanel.Controls.Add(saveTextButton);
            buttonPanel.Controls.Add(resetTextButton);
            // The flow break after the reset button moves the back button to the next line.
            buttonPanel.SetFlowBreak(resetTextButton, true);
            buttonPanel.Controls.Add(backButton);
            main.Controls.Add(buttonPanel, 0, 4);
            W5209ResponsiveLayout.BindWrappedFlowHeight(buttonPanel, 70);

            // When the ranking is empty the header gets a notice appended; the grid stays empty
            // and both print buttons only report that nothing is selected.
            if (ranking.Count == 0) info.Text += W500Localization.ProgramText("\r\nFür den aktuellen Wettkampf sind noch keine Ranglistendaten vorhanden.");
            page.Controls.Add(main);
            return page;
        }
    }
}
