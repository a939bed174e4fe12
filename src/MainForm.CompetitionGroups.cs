/*
 * Builds two groups of the main form's input area: the W-01 group for a competition's basic data
 * and the W-02 group for event type, federation, discipline, distance and scoring. Each builder
 * creates its controls, stores most of them in form fields, places them in table layouts by
 * explicit row index, wires their events to the form's handlers, and returns the finished group.
 * The W-02 group also adds a hidden detail overlay with its own auto-close timer. On every layout
 * pass of the discipline table, KeepW0102WithoutInternalScrollbar turns its scrolling off and
 * keeps the profile row's height tied to the discipline row's height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds the W-01 group on a 9-row form table. Row 0 holds the saved-competition picker
        /// with its manage button, rows 1 to 7 hold the data fields, and row 8 holds a two-column
        /// note describing the workflow.
        /// </summary>
        private GroupBox BuildCompetitionGroup()
        {
            GroupBox group = MakeGroup("W-01  Wettkampf öffnen und Grunddaten erfassen");
            TableLayoutPanel table = MakeFormTable(9);
            group.Controls.Add(table);

            // The combo takes all remaining width through the 100% column, and the manage button's
            // column autosizes to fit its text.
            TableLayoutPanel historyRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Margin = new Padding(0) };
            historyRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            historyRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            cmbHistory = NewCombo();
            Button btnManage = MakeButton("W-01.21 Verwalten ...", delegate { ShowCompetitionManagementDialog(); }, false);
            historyRow.Controls.Add(cmbHistory, 0, 0);
            historyRow.Controls.Add(btnManage, 1, 0);
            table.Controls.Add(NewRightLabel("W-01.20", "Gespeicherter Wettkampf"), 0, 0);
            // Only row 0 gets its height changed here, to 60. Indexing RowStyles[0] requires
            // MakeFormTable to have created the row styles; without them this line throws.
            table.RowStyles[0].Height = 60;
            table.Controls.Add(historyRow, 1, 0);
            SetFieldHelp(cmbHistory, "Gespeicherter Wettkampf");
            cmbHistory.SelectedIndexChanged += HistoryChanged;

            // The delete checkbox and delete button are created hidden and are never added to the
            // table, so they exist only as fields.
            chkDeleteCompetition = new CheckBox { Visible = false };
            btnDeleteCompetition = MakeButton("Wettkampf löschen", delegate { DeleteSelectedCompetition(); }, false);
            btnDeleteCompetition.Visible = false;
            txtCompetitionName = NewText();
            AddRow(table, 1, "W-01.30", "Bezeichnung", txtCompetitionName);
            dtCompetition = new DateTimePicker { Dock = DockStyle.Fill, Format = DateTimePickerFormat.Short };
            AddRow(table, 2, "W-01.40", "Datum", dtCompetition);
            cmbHostClub = NewComboEditable();
            AddRow(table, 3, "W-01.50", "Gastgeber", cmbHostClub);
            // The host club combo is enabled only when HostClubEditable is true and the form is
            // not read-only. This is evaluated once, at build time.
            cmbHostClub.Enabled = HostClubEditable && !readOnlyMode;
            lblGuestClubs = NewRightLabel("W-01.60", "Gastvereine");
            // Three columns: the 100% column holds the guest-club panel, the middle column is
            // absolute width 0 and stays empty, and the autosized third column holds the "Vereine
            // ..." button.
            pnlGuestClubs = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1, Margin = new Padding(0) };
            pnlGuestClubs.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            pnlGuestClubs.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0));
            pnlGuestClubs.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            cmbGuestClub = NewComboEditable();
            txtGuestClubSummary = NewText();
            txtGuestClubSummary.ReadOnly = true;
            txtGuestClubSummary.BackColor = Color.White;
            // The editable guest combo and the read-only summary text box share this one panel
            // cell. How the two are shown is left to UpdateGuestClubModeUi, which runs at the end
            // of this method.
            Panel selectedGuestPanel = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0) };
            selectedGuestPanel.Controls.Add(cmbGuestClub);
            selectedGuestPanel.Controls.Add(txtGuestClubSummary);
            btnEditGuestClubs = MakeButton("Vereine ...", delegate { EditGuestClubs(); }, false);
            pnlGuestClubs.Controls.Add(selectedGuestPanel, 0, 0);
            pnlGuestClubs.Controls.Add(btnEditGuestClubs, 2, 0);
            table.Controls.Add(lblGuestClubs, 0, 4);
            table.Controls.Add(pnlGuestClubs, 1, 4);
            SetFieldHelp(pnlGuestClubs, "Gastvereine");
            cmbVenueMode = NewCombo();
            cmbVenueMode.Items.AddRange(new object[] { "Vereinsheim", "Auswärts" });
            // The venue-mode row goes into row 5 even though its label code is W-01.10. Screen
            // order follows the row index passed to AddRow, not the code.
            AddRow(table, 5, "W-01.10", "Austragungsart", cmbVenueMode);
            txtLocation = NewText();
            AddRow(table, 6, "W-01.70", "Schießstand / Ort", txtLocation);
            txtDirector = NewText();
            AddRow(table, 7, "W-01.80", "Wettkampfleitung", txtDirector);
            txtDirector.Enabled = DirectorEditable && !readOnlyMode;
            Label flow = new Label { Dock = DockStyle.Fill, Text = "Ablauf: gespeicherten Wettkampf öffnen oder neuen Wettkampf anlegen, danach Bezeichnung, Datum, Vereine, Austragungsart, Ort und Wettkampfleitung prüfen.", ForeColor = Color.FromArgb(51, 65, 85), AutoEllipsis = true };
            table.Controls.Add(flow, 0, 8);
            table.SetColumnSpan(flow, 2);
            // Venue-mode changes call VenueOrWeaponChanged, the same handler the W-02 weapon-type
            // combo calls, so both inputs trigger the same update.
            cmbVenueMode.SelectedIndexChanged += delegate { VenueOrWeaponChanged(); };
            // Passes this group's input controls to RegisterEdit. The history combo and the hidden
            // delete controls are not included.
            RegisterEdit(new Control[] { txtCompetitionName, dtCompetition, cmbHostClub, cmbGuestClub, btnEditGuestClubs, cmbVenueMode, txtLocation, txtDirector });
            // Must stay after the guest combo, summary box and guest button are assigned, because
            // it is the first call made once all of them exist.
            UpdateGuestClubModeUi();
            return group;
        }

        /// <summary>
        /// Builds the W-02 group in a one-column container with three rows. The top row is the
        /// autosized entry table, the middle row is 100% filler, and the bottom row is a fixed
        /// 104-pixel info panel. The detail overlay is added straight to the group so it can float
        /// above the container.
        /// </summary>
        private GroupBox BuildDisciplineGroup()
        {
            GroupBox group = MakeGroup("W-02  Veranstaltungsart, Verband, Disziplin und Wertung");
            TableLayoutPanel container = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Margin = new Padding(0), Padding = new Padding(0), BackColor = Color.White, GrowStyle = TableLayoutPanelGrowStyle.FixedSize };
            container.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            container.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            container.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            container.RowStyles.Add(new RowStyle(SizeType.Absolute, 104F));
            group.Controls.Add(container);

            // AutoSize with GrowAndShrink makes the table's height follow its row styles. With the
            // FixedSize grow style, adding a control outside the 2-by-8 grid throws instead of
            // adding rows.
            TableLayoutPanel table = new TableLayoutPanel { Name = "W0102DisciplineTable", Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 2, RowCount = 8, Padding = new Padding(4), BackColor = Color.White, GrowStyle = TableLayoutPanelGrowStyle.FixedSize, AutoScroll = false, Margin = new Padding(0) };
            disciplineEntryTable = table;
            // Every layout pass of this table re-applies the no-scroll settings and the row 5
            // height correction.
            table.Layout += delegate { KeepW0102WithoutInternalScrollbar(); };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // Rows 0 to 6 are 40 pixels high. Row 7 is 72 pixels so it can hold the two-row
            // scoring panel (38 + 30 pixels).
            for (int rowIndex = 0; rowIndex < 7; rowIndex++)
                table.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 72F));
            table.Resize += delegate
            {
                // The label column is 31% of the client width minus 12, clamped to 150..285, and
                // the working width is never below 440. Examples: a width of 800 gives 788 * 0.31
                // = 244; a width of 400 is raised to 440, giving 136, which is clamped up to 150;
                // a width of 1200 gives 368, which is capped at 285.
                int tableClientWidth = Math.Max(440, table.ClientSize.Width - 12);
                int labelColumnWidth = Math.Max(150, Math.Min(285, (int)(tableClientWidth * 0.31)));
                table.ColumnStyles[0].Width = labelColumnWidth;
                PositionProfileDetailOverlay();
            };
            container.Controls.Add(table, 0, 0);

            cmbFederation = NewCombo();
            // Rows are filled out of order: federation in row 2, event type in row 0, championship
            // in row 1, weapon type in row 3, discipline in row 4, profile in row 5, distance in
            // row 6 and scoring in row 7.
            AddRow(table, 2, "W-02.10", "Verband", cmbFederation);
            cmbType = NewCombo();
            cmbType.Items.AddRange(new object[] { "Training", "Wettkampf", "Vergleichsschießen", "Meisterschaft" });
            AddRow(table, 0, "W-02.20", "Veranstaltungsart", cmbType);
            // The championship and discipline labels are built as fields and placed directly,
            // unlike the labels AddRow creates, so later code can refer to them.
            lblChampionship = NewRightLabel("W-02.30", "Meisterschaft");
            cmbChampionship = NewCombo();
            cmbChampionship.Items.AddRange(new object[] { "Kreismeisterschaft", "Landesmeisterschaft", "Deutsche Meisterschaft", "Europameisterschaft", "Weltmeisterschaft" });
            table.Controls.Add(lblChampionship, 0, 1);
            table.Controls.Add(cmbChampionship, 1, 1);
            SetFieldHelp(cmbChampionship, "Meisterschaft");
            cmbWeaponType = NewCombo();
            AddRow(table, 3, "W-02.40", "Waffenart", cmbWeaponType);
            lblDiscipline = NewRightLabel("W-02.50", "Disziplin");
            cmbDiscipline = NewComboEditable();
            table.Controls.Add(lblDiscipline, 0, 4);
            table.Controls.Add(cmbDiscipline, 1, 4);
            SetFieldHelp(cmbDiscipline, "Disziplin");
            cmbDistance = NewComboEditable();
            AddRow(table, 6, "W-02.60", "Entfernung", cmbDistance);

            // Three equal columns, each with a help label in row 0 (38 pixels) and its numeric
            // field in row 1 (30 pixels).
            TableLayoutPanel scoringPanel = new TableLayoutPanel { Name = "W02ReadableScoringFields", Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 2, Margin = new Padding(0), Padding = new Padding(0), GrowStyle = TableLayoutPanelGrowStyle.FixedSize };
            scoringPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38F));
            scoringPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            for (int columnIndex = 0; columnIndex < 3; columnIndex++)
                scoringPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.333F));
            Label seriesHelp = NewInlineHelpLabel("W-02.71", "Serien");
            scoringPanel.Controls.Add(seriesHelp, 0, 0);
            numSeriesCount = NewNumber(0, 60, 4);
            PrepareInlineNumber(numSeriesCount);
            scoringPanel.Controls.Add(numSeriesCount, 0, 1);
            Label shotsHelp = NewInlineHelpLabel("W-02.72", "Schüsse je Serie");
            scoringPanel.Controls.Add(shotsHelp, 1, 0);
            numShotsPerSeries = NewNumber(0, 100, 5);
            PrepareInlineNumber(numShotsPerSeries);
            scoringPanel.Controls.Add(numShotsPerSeries, 1, 1);
            Label valueHelp = NewInlineHelpLabel("W-02.73", "Max. Ringwert je Schuss");
            scoringPanel.Controls.Add(valueHelp, 2, 0);
            numMaxPerShot = NewNumber(0, 100, 10);
            // One decimal place allows fractional ring values such as 10.9 for the maximum per
            // shot. The series and shot counts stay whole numbers.
            numMaxPerShot.DecimalPlaces = 1;
            PrepareInlineNumber(numMaxPerShot);
            scoringPanel.Controls.Add(numMaxPerShot, 2, 1);
            table.Controls.Add(NewRightLabel("W-02.70", "Wertung"), 0, 7);
            table.Controls.Add(scoringPanel, 1, 7);
            SetFieldHelp(scoringPanel, "Wertung");

            TableLayoutPanel profilePanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Margin = new Padding(0), Padding = new Padding(0) };
            profilePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            profilePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170F));
            // The summary box is tagged LOCALIZE_CONTENT. The button is tagged NO_LOCALIZE and
            // gets its text through W500Localization.SetLocalizedText, so the two are localized by
            // different paths.
            txtProfileSummary = new TextBox { Dock = DockStyle.Fill, ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.None, BackColor = Color.White, ForeColor = Color.FromArgb(15, 23, 42), BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 8.5F), Margin = new Padding(0), Tag = "LOCALIZE_CONTENT" };
            btnProfileInfoToggle = MakeButton("W-02.81 Details anzeigen", delegate { ShowProfileInfo(); }, false);
            btnProfileInfoToggle.Tag = "NO_LOCALIZE";
            W500Localization.SetLocalizedText(btnProfileInfoToggle, "W-02.81 Details anzeigen");
            btnProfileInfoToggle.AutoSize = false;
            btnProfileInfoToggle.AutoEllipsis = false;
            btnProfileInfoToggle.UseMnemonic = false;
            btnProfileInfoToggle.TextAlign = ContentAlignment.MiddleCenter;
            btnProfileInfoToggle.Font = new Font("Segoe UI", 8.5F, FontStyle.Bold);
            btnProfileInfoToggle.MinimumSize = new System.Drawing.Size(160, 0);
            btnProfileInfoToggle.Margin = new Padding(0);
            W2309FixedInsetPanel profileTextFrameHost = new W2309FixedInsetPanel(0, 5, 0, 0, false);
            profileTextFrameHost.Margin = new Padding(0);
            profileTextFrameHost.AddContent(txtProfileSummary);
            profilePanel.Controls.Add(profileTextFrameHost, 0, 0);
            // The button host is kept as a field and docked to the top because
            // KeepW0102WithoutInternalScrollbar sets its height to match row 4.
            profileButtonFrameHost = new W2309FixedInsetPanel(1.5, 1.5, 0, 0, false);
            profileButtonFrameHost.Dock = DockStyle.Top;
            profileButtonFrameHost.Margin = new Padding(0);
            profileButtonFrameHost.AddContent(btnProfileInfoToggle);
            profilePanel.Controls.Add(profileButtonFrameHost, 1, 0);
            W2309FixedInsetPanel profileLabelFrameHost = new W2309FixedInsetPanel(0, 5, 0, 0, false);
            profileLabelFrameHost.Margin = new Padding(0);
            profileLabelFrameHost.AddContent(NewRightLabel("W-02.80", "Disziplinprofil"));
            table.Controls.Add(profileLabelFrameHost, 0, 5);
            table.Controls.Add(profilePanel, 1, 5);
            SetFieldHelp(txtProfileSummary, "Disziplinprofil");
            TableLayoutPanel infoPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Margin = new Padding(0), Padding = new Padding(4, 0, 4, 0), BackColor = Color.White, GrowStyle = TableLayoutPanelGrowStyle.FixedSize };
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 19F));
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            Label profileInfo = new Label { Dock = DockStyle.Fill, Text = "Profilwerte werden automatisch übernommen und bleiben für abweichende Ausschreibungen editierbar.", ForeColor = Color.FromArgb(51, 65, 85), TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Padding = new Padding(4, 0, 4, 0) };
            lblStandWarning = new Label { Dock = DockStyle.Fill, ForeColor = W400ThemeManager.Current.Text, Font = new Font("Segoe UI", 8F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Padding = new Padding(4, 0, 4, 0) };
            infoPanel.Controls.Add(profileInfo, 0, 0);
            infoPanel.Controls.Add(lblStandWarning, 0, 2);
            disciplineBottomInfoPanel = infoPanel;
            container.Controls.Add(infoPanel, 0, 2);
            // The overlay starts hidden and is a child of the group, not of the entry table.
            // PositionProfileDetailOverlay places it from the table's and the group's Resize
            // handlers.
            pnlProfileDetailOverlay = new Panel
            {
                Visible = false,
                BackColor = Color.FromArgb(248, 250, 252),
                ForeColor = Color.FromArgb(15, 23, 42),
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(6),
                Margin = new Padding(0),
                TabStop = true
            };
            TableLayoutPanel profileOverlay = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, Margin = new Padding(0), Padding = new Padding(0), BackColor = Color.FromArgb(248, 250, 252) };
            profileOverlay.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            profileOverlay.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            TableLayoutPanel titleRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Margin = new Padding(0), Padding = new Padding(0), BackColor = Color.FromArgb(226, 232, 240) };
            titleRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            titleRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 36F));
            Label profileTitle = new Label { Dock = DockStyle.Fill, Text = "W-02.80 - vollständige Disziplininformationen", TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Segoe UI", 8.5F, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Padding = new Padding(6, 0, 4, 0), AutoEllipsis = true, UseMnemonic = false };
            btnProfileDetailClose = new Button { Dock = DockStyle.Fill, Text = "X", FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 9F, FontStyle.Bold), BackColor = Color.FromArgb(254, 226, 226), ForeColor = Color.FromArgb(153, 27, 27), Margin = new Padding(2), Padding = new Padding(0), TabStop = true, UseMnemonic = false };
            btnProfileDetailClose.FlatAppearance.BorderSize = 1;
            btnProfileDetailClose.Click += delegate { CloseProfileInfo(); };
            lblProfileDetailText = new Label { Dock = DockStyle.Fill, AutoSize = false, BackColor = Color.FromArgb(248, 250, 252), ForeColor = Color.FromArgb(15, 23, 42), Font = new Font("Segoe UI", 8.5F), TextAlign = ContentAlignment.TopLeft, Padding = new Padding(6), UseMnemonic = false };
            titleRow.Controls.Add(profileTitle, 0, 0);
            titleRow.Controls.Add(btnProfileDetailClose, 1, 0);
            profileOverlay.Controls.Add(titleRow, 0, 0);
            profileOverlay.Controls.Add(lblProfileDetailText, 0, 1);
            pnlProfileDetailOverlay.Controls.Add(profileOverlay);
            group.Controls.Add(pnlProfileDetailOverlay);
            // One-shot auto-close timer set to 5000 ms. The Tick handler stops the timer first,
            // then closes the overlay only if it is still visible and the cursor is outside its
            // screen rectangle.
            profileDetailCloseTimer = new Timer();
            profileDetailCloseTimer.Interval = 5000;
            profileDetailCloseTimer.Tick += delegate
            {
                profileDetailCloseTimer.Stop();
                if (pnlProfileDetailOverlay == null || !pnlProfileDetailOverlay.Visible)
                    return;
                // This cursor check covers the case where the timer fires while the pointer is
                // over the overlay, for example after a MouseLeave from a parent control into one
                // of its children.
                if (pnlProfileDetailOverlay.RectangleToScreen(pnlProfileDetailOverlay.ClientRectangle).Contains(Cursor.Position))
                    return;
                CloseProfileInfo();
            };
            // Entering any part of the overlay stops the countdown, and leaving any part restarts
            // it from a full 5 seconds. Stop before Start resets a timer that is already running.
            EventHandler keepProfileVisible = delegate
            {
                if (profileDetailCloseTimer != null)
                    profileDetailCloseTimer.Stop();
            };
            EventHandler rearmProfileClose = delegate
            {
                if (profileDetailCloseTimer != null)
                {
                    profileDetailCloseTimer.Stop();
                    profileDetailCloseTimer.Start();
                }
            };
            foreach (Control profileBar in new Control[] { pnlProfileDetailOverlay, profileOverlay, titleRow, profileTitle, btnProfileDetailClose, lblProfileDetailText })
            {
                profileBar.MouseEnter += keepProfileVisible;
                profileBar.MouseLeave += rearmProfileClose;
            }
            // Puts the overlay above the container in z-order, so it draws over the entry rows
            // when it is shown.
            pnlProfileDetailOverlay.BringToFront();
            group.Resize += delegate { PositionProfileDetailOverlay(); };
            // WinForms raises SelectedIndexChanged for both programmatic and user changes, so the
            // weapon-type and discipline lists are refreshed in that order either way.
            // SelectionChangeCommitted fires only for user picks, and it sets the refresh flag
            // only when controls are not being loaded.
            cmbFederation.SelectedIndexChanged += delegate { RefreshWeaponTypeChoices(); RefreshDisciplineChoices(); };
            cmbFederation.SelectionChangeCommitted += delegate { if (!isLoadingControls) profileSnapshotRefreshRequested = true; };
            cmbWeaponType.SelectedIndexChanged += delegate { VenueOrWeaponChanged(); RefreshDisciplineChoices(); };
            cmbWeaponType.SelectionChangeCommitted += delegate { if (!isLoadingControls) profileSnapshotRefreshRequested = true; };
            cmbDiscipline.SelectedIndexChanged += delegate { ApplySelectedProfile(); };
            // A user pick sets the refresh flag before applying the profile, so
            // ApplySelectedProfile sees the flag set.
            cmbDiscipline.SelectionChangeCommitted += delegate { if (!isLoadingControls) profileSnapshotRefreshRequested = true; ApplySelectedProfile(); };
            // When the dropdown closes, the profile is applied again, but only if a refresh is
            // pending and the text is not an own-discipline entry.
            cmbDiscipline.DropDownClosed += delegate { if (profileSnapshotRefreshRequested && !IsOwnDisciplineSelection(cmbDiscipline.Text)) ApplySelectedProfile(); };
            // Typed text sets the refresh flag only while the combo has focus, so text set by code
            // does not mark a refresh.
            cmbDiscipline.TextChanged += delegate { UpdateOwnDisciplineLabel(); if (!isLoadingControls && cmbDiscipline.Focused) profileSnapshotRefreshRequested = true; };
            cmbType.SelectedIndexChanged += delegate { UpdateChampionshipVisibility(); };
            // A change in the series count queues a rebuild of the series values instead of
            // rebuilding on every step.
            numSeriesCount.ValueChanged += delegate { QueueSeriesValueRebuild(); };
            RegisterEdit(new Control[] { cmbFederation, cmbType, cmbChampionship, cmbWeaponType, cmbDiscipline, cmbDistance, numSeriesCount, numShotsPerSeries, numMaxPerShot });
            // Links the scoring panel to row 7 of the entry table, the container and the group for
            // responsive layout.
            W5209ResponsiveLayout.BindReadableScoringFields(scoringPanel, table, 7, container, group);
            return group;
        }

        /// <summary>
        /// Each property is written only when its value differs, so a layout pass that finds
        /// everything already in place changes nothing.
        /// </summary>
        private void KeepW0102WithoutInternalScrollbar()
        {
            if (disciplineEntryTable == null || disciplineEntryTable.IsDisposed)
                return;
            if (disciplineEntryTable.AutoScroll)
                disciplineEntryTable.AutoScroll = false;
            if (disciplineEntryTable.AutoScrollMinSize != Size.Empty)
                disciplineEntryTable.AutoScrollMinSize = Size.Empty;
            // Rows 4 and 5 are read, so at least six row styles must exist. Row 5 (profile) is set
            // to row 4's height (discipline) plus 5 logical millimetres. If row 4 is 40 and 5 mm
            // converts to 19, row 5 becomes 59.
            if (disciplineEntryTable.RowStyles.Count > 5)
            {
                float profileRowHeight = disciplineEntryTable.RowStyles[4].Height;
                float grossActionRow = profileRowHeight + W2309LogicalMillimetres(disciplineEntryTable, 5d);
                if (profileButtonFrameHost != null && !profileButtonFrameHost.IsDisposed)
                {
                    // The button host matches row 4's height, rounded away from zero and never
                    // less than 1, so a height of 40.5 becomes 41.
                    int actionHeight = Math.Max(1, (int)Math.Round(profileRowHeight, MidpointRounding.AwayFromZero));
                    if (profileButtonFrameHost.Height != actionHeight)
                        profileButtonFrameHost.Height = actionHeight;
                }
                // The 0.5 tolerance skips sub-pixel differences, so the height is not rewritten on
                // every layout pass.
                if (Math.Abs(disciplineEntryTable.RowStyles[5].Height - grossActionRow) > 0.5F)
                    disciplineEntryTable.RowStyles[5].Height = grossActionRow;
            }
        }
    }
}
