/*
 * Builds three group boxes for the main form: the W-03 entry form for a shooter and their result,
 * the W-04 participant grid and the W-05 ranking grid. It also provides the helpers that create
 * groups and form tables and that track unsaved edits. BuildEntryGroup stores its input controls
 * in MainForm fields and passes most of them to RegisterEdit, so that typing, picking or ticking
 * calls MarkDirty. MarkDirty sets hasUnsavedChanges only when dirtyTrackingEnabled is true and
 * neither isLoadingControls nor readOnlyMode is set, so code that fills the controls should raise
 * isLoadingControls first. The entry form's resize handlers share the closures fitEntryRows and
 * positionEntryTable and the field lastSeriesPanelWidth.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Creates the W-03 group in two stacked areas: a 430-pixel scrolling field area holding a
        /// nine-row table, and a 120-pixel area whose action buttons are centred. Resize handlers
        /// then keep the table sized and centred. The group is fully positioned once before it is
        /// returned, so it has a layout before the first Resize event fires.
        /// </summary>
        private GroupBox BuildEntryGroup()
        {
            GroupBox group = MakeGroup("W-03  Schütze, Wertung/Mannschaft und Ergebnis eingeben");
            // FixedSize growth means the layout keeps its single column and two rows; adding a
            // control outside them throws instead of adding a row.
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, Margin = new Padding(0), Padding = new Padding(0), BackColor = Color.White, GrowStyle = TableLayoutPanelGrowStyle.FixedSize };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 430f));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 120f));
            group.Controls.Add(layout);

            Panel fieldScroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.White, Margin = new Padding(0), Padding = new Padding(0) };
            layout.Controls.Add(fieldScroll, 0, 0);

            TableLayoutPanel table = MakeFormTable(9);
            table.Name = "W03EntryTable";
            table.AccessibleName = "W-03 Eingabetabelle";
            // These settings replace MakeFormTable's Fill docking and self-scrolling, so the table
            // can be sized and centred by hand inside fieldScroll. The height of 454 is only a
            // starting value; fitEntryRows replaces it.
            table.AutoScroll = false;
            table.AutoScrollMinSize = Size.Empty;
            table.Dock = DockStyle.None;
            table.AutoSize = false;
            table.Margin = new Padding(0);
            table.Padding = new Padding(4, 4, 4, 4);
            table.Height = 454;
            table.MinimumSize = new Size(0, 0);
            table.RowStyles.Clear();
            // Index for index these match the nine table rows, with row 4 the series values, 5 the
            // total, 6 the tie-break and 7 the hint. The minimums add up to 400 pixels and the
            // preferred heights to 430, the same range availableHeight is clamped to.
            int[] minimumEntryRowHeights = { 34, 34, 34, 34, 58, 60, 58, 42, 46 };
            int[] preferredEntryRowHeights = { 38, 38, 38, 38, 60, 66, 62, 42, 48 };
            fieldScroll.Controls.Add(table);

            Action fitEntryRows = () =>
            {
                // The space for the rows is clamped to 400..430, so the rows never shrink below
                // their minimums and never pass their preferred heights. Example: a client height
                // of 420 with 8 pixels of vertical padding gives 410.
                int availableHeight = Math.Max(400, Math.Min(430, fieldScroll.ClientSize.Height - table.Padding.Vertical - 2));
                int[] heights = (int[])minimumEntryRowHeights.Clone();
                int usedHeight = 0;
                foreach (int height in heights)
                {
                    usedHeight += height;
                }
                // With 410 available and 400 used, 10 pixels are left to share out.
                int remaining = Math.Max(0, availableHeight - usedHeight);
                // The extra pixels go one at a time in this order, so the series, total and tie
                // rows get them before the text rows. Row 7, the hint, is left out; its minimum
                // and preferred heights are both 42.
                int[] growOrder = { 4, 5, 6, 8, 0, 1, 2, 3 };
                bool grew = true;
                // Each pass gives one pixel to every row still below its preferred height. The
                // loop ends when the pixels run out or no row could grow. Example with 10 left:
                // the first pass grows rows 4,5,6,8,0,1,2,3 by one each, and the second pass grows
                // rows 4 and 5, using the last 2.
                while (remaining > 0 && grew)
                {
                    grew = false;
                    foreach (int index in growOrder)
                    {
                        if (remaining <= 0)
                        {
                            break;
                        }
                        if (heights[index] < preferredEntryRowHeights[index])
                        {
                            heights[index]++;
                            remaining--;
                            grew = true;
                        }
                    }
                }
                // The row styles are rebuilt each time, so the table always has exactly nine
                // absolute rows in index order.
                table.RowStyles.Clear();
                int totalHeight = 0;
                foreach (int height in heights)
                {
                    table.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
                    totalHeight += height;
                }
                table.Height = totalHeight + table.Padding.Vertical;
            };

            // Fits the rows and sets the table's width, left edge and two columns from the scroll
            // panel's current client size. It runs on every resize of fieldScroll.
            Action positionEntryTable = () =>
            {
                int clientWidth = fieldScroll.ClientSize.Width;
                // Example: a client width of 1200 gives 1192 available, so the table is capped at
                // 980 and the label column at min(210, 215) = 210. The left edge is then (1200 -
                // 980) / 2 = 110. With a client width of 700, the table is 692 wide, the label is
                // max(130, 152) = 152 and the left edge is max(4, 4) = 4.
                int availableWidth = Math.Max(1, clientWidth - 8);
                int tableWidth = Math.Min(980, availableWidth);
                int labelWidth = Math.Min(210, Math.Max(130, (int)(tableWidth * 0.22)));
                fitEntryRows();
                // The width is set while the old column styles are still present, and they are
                // replaced afterwards. The label width computed here therefore wins over the
                // column width that MakeFormTable's own Resize handler sets for this pass.
                table.Width = tableWidth;
                table.Left = availableWidth >= tableWidth ? Math.Max(4, (clientWidth - tableWidth) / 2) : 4;
                table.Top = 0;
                table.ColumnStyles.Clear();
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, labelWidth));
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                fieldScroll.AutoScrollMinSize = new Size(0, table.Height);
            };
            fieldScroll.Resize += (sender, args) => positionEntryTable();

            txtStartNumber = NewText();
            txtStartNumber.Name = "W0310Startnummer";
            txtStartNumber.AccessibleName = "W-03.10 Startnummer";
            AddRow(table, 0, "W-03.10", "Startnummer", txtStartNumber);

            txtFirstName = NewText();
            txtFirstName.Name = "W0320Vorname";
            txtFirstName.AccessibleName = "W-03.20 Vorname";
            AddRow(table, 1, "W-03.20", "Vorname", txtFirstName);

            txtLastName = NewText();
            txtLastName.Name = "W0330Nachname";
            txtLastName.AccessibleName = "W-03.30 Nachname";
            AddRow(table, 2, "W-03.30", "Nachname", txtLastName);

            cmbParticipantClub = NewComboEditable();
            cmbParticipantClub.Name = "W0340Verein";
            cmbParticipantClub.AccessibleName = "W-03.40 Verein";
            AddRow(table, 3, "W-03.40", "Verein", cmbParticipantClub);

            // The series-value panel gets its inputs from RebuildSeriesValueInputs at the end of
            // the build; its Resize handler only queues a rebuild.
            pnlSeriesValues = new Panel { Dock = DockStyle.Fill, AutoScroll = false, Margin = new Padding(0), Padding = new Padding(2), BackColor = Color.FromArgb(226, 232, 240), BorderStyle = BorderStyle.None, AccessibleDescription = "W_NO_UNIFORM_FRAME" };
            pnlSeriesValues.Resize += (sender, args) =>
            {
                int width = pnlSeriesValues.ClientSize.Width;
                // Rebuilds only when the width has changed by at least 70 pixels since the last
                // rebuild, so dragging the window does not rebuild on every pixel. A width of 0,
                // such as a hidden panel, never triggers a rebuild.
                if (width > 0 && Math.Abs(width - lastSeriesPanelWidth) >= 70)
                {
                    lastSeriesPanelWidth = width;
                    QueueSeriesValueRebuild();
                }
            };
            pnlSeriesValues.Name = "W0350Serienwerte";
            pnlSeriesValues.AccessibleName = "W-03.50 Ringe je Serie";
            AddRow(table, 4, "W-03.50", "Ringe je Serie", pnlSeriesValues);

            // Four columns: a fixed 78-pixel label, the calculated total, a fixed 146-pixel
            // checkbox and the corrected value. The two percentage columns share what is left in a
            // 28:72 ratio. The second row holds the reason label and a reason box that spans three
            // columns.
            TableLayoutPanel totalPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 2, Margin = new Padding(0), Padding = new Padding(0), GrowStyle = TableLayoutPanelGrowStyle.FixedSize };
            totalPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 78f));
            totalPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 28f));
            totalPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 146f));
            totalPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 72f));
            totalPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            totalPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            totalPanel.Controls.Add(new Label { Text = "W-03.55.1 Berechnet", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, AutoEllipsis = true, Margin = new Padding(2) }, 0, 0);

            txtCalculatedTotal = NewText();
            // The calculated total is read-only and is not passed to RegisterEdit, so code setting
            // it does not mark the entry dirty.
            txtCalculatedTotal.ReadOnly = true;
            txtCalculatedTotal.BackColor = Color.White;
            txtCalculatedTotal.TextAlign = HorizontalAlignment.Center;
            txtCalculatedTotal.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            totalPanel.Controls.Add(txtCalculatedTotal, 1, 0);

            chkUseCorrectedTotal = new CheckBox { Text = "W-03.55.2 Korrektur", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = false, Font = new Font("Segoe UI", 8.25f, FontStyle.Regular), Margin = new Padding(6, 2, 2, 2) };
            totalPanel.Controls.Add(chkUseCorrectedTotal, 2, 0);

            numCorrectedTotal = NewNumber(0m, 999999m, 0m);
            // Two decimal places with a step of 0.1 let the corrected total hold values such as
            // 97.30.
            numCorrectedTotal.DecimalPlaces = 2;
            numCorrectedTotal.Increment = 0.1m;
            totalPanel.Controls.Add(numCorrectedTotal, 3, 0);

            totalPanel.Controls.Add(new Label { Text = "W-03.55.3 Grund", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, AutoEllipsis = true, Margin = new Padding(2) }, 0, 1);
            txtTotalCorrectionReason = NewText();
            totalPanel.Controls.Add(txtTotalCorrectionReason, 1, 1);
            totalPanel.SetColumnSpan(txtTotalCorrectionReason, 3);

            txtCalculatedTotal.Name = "W0355BerechneteGesamtringzahl";
            txtCalculatedTotal.AccessibleName = "W-03.55.1 berechnete Gesamtringzahl";
            chkUseCorrectedTotal.Name = "W0355KorrekturAktiv";
            chkUseCorrectedTotal.AccessibleName = "W-03.55.2 Korrektur aktiv";
            numCorrectedTotal.Name = "W0355Korrekturwert";
            numCorrectedTotal.AccessibleName = "W-03.55.2 korrigierte Gesamtringzahl";
            txtTotalCorrectionReason.Name = "W0355Korrekturgrund";
            txtTotalCorrectionReason.AccessibleName = "W-03.55.3 Korrekturgrund";
            AddRow(table, 5, "W-03.55", "Gesamtringzahl", totalPanel);

            W500Localization.SetToolTip(fieldToolTip, txtCalculatedTotal, "Automatisch aus den eingegebenen Serienwerten berechnete Gesamtringzahl.");
            W500Localization.SetToolTip(fieldToolTip, chkUseCorrectedTotal, "Nur nach einer erneuten Auszählung aktivieren. Serienwerte bleiben unverändert; Korrekturwert, Grund und Zeitpunkt werden separat gespeichert.");
            W500Localization.SetToolTip(fieldToolTip, txtTotalCorrectionReason, "Pflichtangabe bei einer manuellen Korrektur, z. B. 'erneut ausgezählt'.");

            // UpdateTotalCorrectionUi runs even while controls are loading, so the correction
            // controls follow a loaded state. MarkDirty also returns when tracking is off or the
            // form is read-only. The checkbox is registered in RegisterEdit as well, so one change
            // can call MarkDirty twice, which sets the same flag.
            chkUseCorrectedTotal.CheckedChanged += (sender, args) =>
            {
                UpdateTotalCorrectionUi();
                if (!isLoadingControls)
                {
                    MarkDirty();
                }
            };
            numCorrectedTotal.ValueChanged += (sender, args) =>
            {
                if (dirtyTrackingEnabled && !isLoadingControls)
                {
                    MarkDirty();
                }
            };
            txtTotalCorrectionReason.TextChanged += (sender, args) =>
            {
                if (dirtyTrackingEnabled && !isLoadingControls)
                {
                    MarkDirty();
                }
            };
            // Brings the correction controls in line with the unchecked box before any
            // CheckedChanged event has fired.
            UpdateTotalCorrectionUi();

            // Two equal columns and rows: distance and "entered" checkbox on top, priority label
            // and value below.
            TableLayoutPanel tiePanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2, Margin = new Padding(0), Padding = new Padding(0), GrowStyle = TableLayoutPanelGrowStyle.FixedSize };
            tiePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            tiePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            tiePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            tiePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));

            numTieDistance = NewNumber(0m, 9999m, 0m);
            numTieDistance.DecimalPlaces = 2;
            numTieDistance.Increment = 0.1m;
            chkTieDistanceEntered = new CheckBox { Text = "W-03.61 erfasst", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Margin = new Padding(6, 2, 2, 2) };
            numManualPriority = NewNumber(0m, 999m, 0m);
            tiePanel.Controls.Add(numTieDistance, 0, 0);
            tiePanel.Controls.Add(chkTieDistanceEntered, 1, 0);
            tiePanel.Controls.Add(new Label { Text = "W-03.62 Priorität", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, AutoEllipsis = true, Padding = new Padding(0, 0, 8, 0) }, 0, 1);
            tiePanel.Controls.Add(numManualPriority, 1, 1);

            numTieDistance.Name = "W0360Trefferlage";
            numTieDistance.AccessibleName = "W-03.60 Trefferlage in Millimeter";
            chkTieDistanceEntered.Name = "W0361TrefferlageErfasst";
            chkTieDistanceEntered.AccessibleName = "W-03.61 Trefferlage erfasst";
            numManualPriority.Name = "W0362Prioritaet";
            numManualPriority.AccessibleName = "W-03.62 manuelle Priorität";
            AddRow(table, 6, "W-03.60", "Trefferlage / Entscheidung", tiePanel);

            W500Localization.SetToolTip(fieldToolTip, chkTieDistanceEntered, "Aktivieren, wenn die Trefferlage tatsächlich gemessen wurde. Dadurch ist auch 0,00 mm als gültiger Bestwert möglich.");
            W500Localization.SetToolTip(fieldToolTip, numManualPriority, "Nur bei weiterhin identischem Gleichstand verwenden: 1 ist besser als 2. 0 bedeutet keine manuelle Entscheidung.");

            // A distance above zero ticks "entered" automatically, but setting it back to zero
            // does not clear the box. A measured 0.00 mm therefore counts only when the user ticks
            // the box by hand, as the tooltip says. Loading data does not tick the box.
            numTieDistance.ValueChanged += (sender, args) =>
            {
                if (!isLoadingControls && numTieDistance.Value > 0m)
                {
                    chkTieDistanceEntered.Checked = true;
                }
            };

            // The hint has no label cell; it spans both columns of row 7. UseMnemonic is off so
            // any ampersand in the text is drawn as written.
            Label tieHint = new Label { Dock = DockStyle.Fill, Text = "Kleinerer mm-Wert ist besser. Bei identischen Werten kann die Priorität 1, 2, 3 ...\r\nden Gleichstand auflösen.", TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.FromArgb(30, 64, 175), Font = new Font("Segoe UI", 8.25f, FontStyle.Bold), AutoEllipsis = false, UseMnemonic = false, Padding = new Padding(4, 0, 4, 0) };
            table.Controls.Add(tieHint, 0, 7);
            table.SetColumnSpan(tieHint, 2);

            txtParticipantNote = NewText();
            txtParticipantNote.Name = "W0370Bemerkung";
            txtParticipantNote.AccessibleName = "W-03.70 Bemerkung";
            txtParticipantNote.Margin = new Padding(3);
            AddRow(table, 8, "W-03.70", "Bemerkung", txtParticipantNote);

            Panel actionsHost = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Margin = new Padding(0), Padding = new Padding(0) };
            layout.Controls.Add(actionsHost, 0, 1);

            // The height of 112 equals three 36-pixel rows plus 2 pixels of padding on the top and
            // bottom. The panel is not docked so positionActions can centre it.
            TableLayoutPanel actions = new TableLayoutPanel { Dock = DockStyle.None, ColumnCount = 2, RowCount = 3, Margin = new Padding(0), Padding = new Padding(2), Height = 112, GrowStyle = TableLayoutPanelGrowStyle.FixedSize };
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            actions.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
            actions.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
            actions.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
            actionsHost.Controls.Add(actions);

            // Example: a 500x120 host gives an available width of 488, a width of 488, a left edge
            // of max(4, 6) = 6 and a top of max(0, 4) = 4. Hosts narrower than 272 still get a
            // panel at least 260 wide, which then overflows to the right.
            Action positionActions = () =>
            {
                int availableWidth = Math.Max(260, actionsHost.ClientSize.Width - 12);
                actions.Width = Math.Min(820, availableWidth);
                actions.Left = Math.Max(4, (actionsHost.ClientSize.Width - actions.Width) / 2);
                actions.Top = Math.Max(0, (actionsHost.ClientSize.Height - actions.Height) / 2);
            };
            actionsHost.Resize += (sender, args) => positionActions();

            btnAddParticipant = MakeButton("W-03.80 Schütze und Ergebnis hinzufügen", (sender, args) => AddParticipant(), true);
            btnUpdateParticipant = MakeButton("W-03.81 Ausgewählten Eintrag speichern", (sender, args) => UpdateParticipant(), false);
            btnDeleteParticipant = MakeButton("W-03.82 Ausgewählten Eintrag löschen", (sender, args) => DeleteParticipant(), false);
            btnClearParticipant = MakeButton("W-03.83 Eingabefelder leeren", (sender, args) => ClearParticipantFields(), false);
            btnParticipantDetails = MakeButton("W-03.84 Wertung und Mannschaft festlegen", (sender, args) => ShowParticipantDetails(), false);
            btnAddParticipant.Name = "W03Hinzufuegen";
            btnUpdateParticipant.Name = "W03AenderungSpeichern";
            btnDeleteParticipant.Name = "W03Loeschen";
            btnClearParticipant.Name = "W03FelderLeeren";
            btnParticipantDetails.Name = "W03WertungMannschaft";

            // Every button fills its cell with the same margins, a 30-pixel minimum height and
            // ellipsis for long text, so the five labels fit the fixed 36-pixel rows.
            foreach (Button button in new[] { btnAddParticipant, btnUpdateParticipant, btnDeleteParticipant, btnClearParticipant, btnParticipantDetails })
            {
                button.AutoSize = false;
                button.AutoEllipsis = true;
                button.Dock = DockStyle.Fill;
                button.Margin = new Padding(3, 2, 3, 2);
                button.Padding = new Padding(8, 3, 8, 4);
                button.MinimumSize = new Size(0, 30);
                button.TextAlign = ContentAlignment.MiddleCenter;
                button.UseCompatibleTextRendering = true;
            }

            // The details button takes the whole first row. Add and save share the second row, and
            // clear and delete the third.
            actions.Controls.Add(btnParticipantDetails, 0, 0);
            actions.SetColumnSpan(btnParticipantDetails, 2);
            actions.Controls.Add(btnAddParticipant, 0, 1);
            actions.Controls.Add(btnUpdateParticipant, 1, 1);
            actions.Controls.Add(btnClearParticipant, 0, 2);
            actions.Controls.Add(btnDeleteParticipant, 1, 2);
            btnDeleteParticipant.BackColor = Color.FromArgb(254, 226, 226);
            btnDeleteParticipant.ForeColor = Color.FromArgb(153, 27, 27);

            // Only these controls trigger dirty tracking through RegisterEdit; the series inputs
            // built later are not part of this call.
            RegisterEdit(txtStartNumber, txtFirstName, txtLastName, cmbParticipantClub, chkUseCorrectedTotal, numCorrectedTotal, txtTotalCorrectionReason, numTieDistance, chkTieDistanceEntered, numManualPriority, txtParticipantNote);
            // Lays the controls out once at build time, since Resize may not fire before the group
            // is first shown.
            positionEntryTable();
            positionActions();
            RebuildSeriesValueInputs();
            return group;
        }

        /// <summary>
        /// Creates the W-04 group: a bold hint row over a grid in which selecting a row is handled
        /// by ParticipantSelectionChanged.
        /// </summary>
        private GroupBox BuildParticipantGridGroup()
        {
            GroupBox group = MakeGroup("W-04  Teilnehmer und Ringe je Serie");
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 34f));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

            Label hint = new Label { Dock = DockStyle.Fill, Text = "Zeile auswählen, um den Eintrag oben in W-03 zu bearbeiten. Nicht übernommene W-03-Eingaben werden vor dem Wechsel geschützt.", TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(6, 0, 6, 0), Font = new Font("Segoe UI", 8.5f, FontStyle.Bold) };
            layout.Controls.Add(hint, 0, 0);

            gridParticipants = NewGrid();
            gridParticipants.BorderStyle = BorderStyle.None;
            gridParticipants.AccessibleDescription = "W_NO_UNIFORM_FRAME";
            gridParticipants.Columns.Add("Start", "W-04.10  Startnr.");
            gridParticipants.Columns.Add("Name", "W-04.20  Schütze");
            gridParticipants.Columns.Add("Club", "W-04.30  Verein");
            gridParticipants.Columns.Add("ValueClass", "W-04.40  Wertungsklasse");
            gridParticipants.Columns.Add("Series", "W-04.50  Ringe je Serie");
            gridParticipants.Columns.Add("Total", "W-04.60  Gesamt");
            gridParticipants.Columns.Add("Tie", "W-04.70  Trefferlage mm");
            // The Id column stays in each row but is hidden, so a selected row can carry its
            // entry's identity without showing it.
            gridParticipants.Columns.Add("Id", "Id");
            gridParticipants.Columns["Id"].Visible = false;
            gridParticipants.SelectionChanged += ParticipantSelectionChanged;

            W2309FixedInsetPanel inset = new W2309FixedInsetPanel(1d, 3d, 1d, 1d, false);
            inset.AddContent(gridParticipants);
            layout.Controls.Add(inset, 0, 1);
            group.Controls.Add(layout);
            return group;
        }

        /// <summary>
        /// Creates the W-05 group: a summary label over the ranking grid, whose column widths are
        /// set now and again on every resize.
        /// </summary>
        private GroupBox BuildRankingGroup()
        {
            GroupBox group = MakeGroup("W-05  Rangliste – höchste Ringzahl zuerst");
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

            lblSummary = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Segoe UI", 9f, FontStyle.Bold), Padding = new Padding(4, 0, 0, 0) };
            layout.Controls.Add(lblSummary, 0, 0);

            gridRanking = NewGrid();
            gridRanking.BorderStyle = BorderStyle.None;
            gridRanking.AccessibleDescription = "W_NO_UNIFORM_FRAME";
            gridRanking.Columns.Add("Place", "W-01-05-10  Platz");
            gridRanking.Columns.Add("Name", "W-01-05-20  Schütze");
            gridRanking.Columns.Add("Club", "W-01-05-30  Verein");
            gridRanking.Columns.Add("ValueClass", "W-01-05-40  Wertungsklasse");
            gridRanking.Columns.Add("Total", "W-01-05-50  Ringe");
            gridRanking.Columns.Add("Decision", "W-01-05-60  Gleichstand / Entscheidung");
            ConfigureNumberedHeaderGrid(gridRanking);
            ConfigureRankingColumnWidths(gridRanking);
            gridRanking.Resize += (sender, args) => ConfigureRankingColumnWidths(gridRanking);

            W2309FixedInsetPanel inset = new W2309FixedInsetPanel(3d, 3d, 3d, 1d, false);
            inset.AddContent(gridRanking);
            layout.Controls.Add(inset, 0, 1);
            group.Controls.Add(layout);
            return group;
        }

        /// <summary>
        /// Records each control in editControls and hooks the change event that fits its type to
        /// MarkDirty. Nulls and controls already in the set are skipped, so calling it twice for a
        /// control does not attach a second handler. A control of any other type is recorded but
        /// gets no handler.
        /// </summary>
        private void RegisterEdit(params Control[] controls)
        {
            foreach (Control control in controls)
            {
                if (control == null || editControls.Contains(control))
                {
                    continue;
                }
                editControls.Add(control);
                TextBoxBase textBox = control as TextBoxBase;
                ComboBox comboBox = control as ComboBox;
                NumericUpDown numeric = control as NumericUpDown;
                CheckBox checkBox = control as CheckBox;
                DateTimePicker datePicker = control as DateTimePicker;
                // TextBoxBase is tested first, then ComboBox, NumericUpDown, CheckBox and
                // DateTimePicker; each control gets exactly one handler from the first type it
                // matches.
                if (textBox != null)
                {
                    textBox.TextChanged += (sender, args) => MarkDirty();
                }
                else if (comboBox != null)
                {
                    comboBox.TextChanged += (sender, args) => MarkDirty();
                }
                else if (numeric != null)
                {
                    numeric.ValueChanged += (sender, args) => MarkDirty();
                }
                else if (checkBox != null)
                {
                    checkBox.CheckedChanged += (sender, args) => MarkDirty();
                }
                else if (datePicker != null)
                {
                    datePicker.ValueChanged += (sender, args) => MarkDirty();
                }
            }
        }

        /// <summary>
        /// The only place in this code that sets hasUnsavedChanges. Changes during loading, with
        /// tracking switched off or in read-only mode are ignored, so loading an entry never asks
        /// the user to save.
        /// </summary>
        private void MarkDirty()
        {
            if (!dirtyTrackingEnabled || isLoadingControls || readOnlyMode)
            {
                return;
            }
            hasUnsavedChanges = true;
            UpdateStatus("Ungespeicherte Änderungen");
        }

        private GroupBox MakeGroup(string title)
        {
            return new GroupBox { Text = title, Dock = DockStyle.Fill, Padding = new Padding(10), Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), BackColor = Color.White };
        }

        /// <summary>
        /// Creates a two-column table with one 40-pixel row per requested row and a label column of
        /// 190 pixels. Its scroll size is rows times 40 plus padding plus 8; nine rows give 360 + 8
        /// + 8 = 376. The table also gets a Resize handler and is passed to
        /// W5209ResponsiveLayout.Attach.
        /// </summary>
        private TableLayoutPanel MakeFormTable(int rows)
        {
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = rows, Padding = new Padding(4), BackColor = Color.White, GrowStyle = TableLayoutPanelGrowStyle.FixedSize, AutoScroll = true, Margin = new Padding(0) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            for (int row = 0; row < rows; row++)
            {
                table.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
            }
            table.AutoScrollMinSize = new Size(0, rows * 40 + table.Padding.Vertical + 8);
            table.Resize += (sender, args) =>
            {
                // The usable width never drops below 440, and the label takes 31% of it, clamped
                // to 150..285. Example: a client width of 700 with a 17-pixel scroll bar gives
                // 671, so the label is 208.
                int usableWidth = Math.Max(440, table.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 12);
                int labelWidth = Math.Max(150, Math.Min(285, (int)(usableWidth * 0.31)));
                table.ColumnStyles[0].Width = labelWidth;
            };
            W5209ResponsiveLayout.Attach(table);
            return table;
        }

        /// <summary>
        /// Overload without a field code; it passes an empty code to the four-argument AddRow.
        /// </summary>
        private void AddRow(TableLayoutPanel table, int row, string label, Control control)
        {
            AddRow(table, row, "", label, control);
        }
    }
}
