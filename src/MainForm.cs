/*
 * Holds MainForm's working state and adds the club-import and data-format parts of the form. A
 * club import committed elsewhere reaches the form in three ways. VerifyW2510ClubImportEditor
 * checks beforehand that the editor can take it. AdoptW2510ClubImport copies the prepared club
 * sections into the live data and refreshes the club lists. BlockW2510ClubWrites stops further
 * writes after a failure. The dialog helpers build modal forms: an export/import hub, a
 * single-value picker, and a field-to-column mapping screen. The club-import methods share
 * dataWriteBlocked and dataLoadFailure, which together record why saving is stopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        W2103SignedCatalog w2103ActiveCatalog;
        const string CopyrightText = "© 2026 Fenridor - Software – Urheber und Rechteinhaber. Alle Rechte vorbehalten.";
        const int DemoDays = 45;

        readonly string dataDirectory;
        readonly string dataFile;
        readonly string licenseFile;
        /// <summary>
        /// Live application data that club imports are fingerprinted against and merged into.
        /// </summary>
        AppData data = new AppData();
        CompetitionRecord current = new CompetitionRecord();
        string selectedParticipantId = "";
        DemoLicenseState licenseState = new DemoLicenseState();
        bool licenseReadOnlyMode = false;
        bool isLoadingControls = false;
        bool hasUnsavedChanges = false;
        bool dirtyTrackingEnabled = false;
        /// <summary>
        /// Set by the club-import methods when adopted data cannot be written safely; nothing in
        /// this part clears it again.
        /// </summary>
        bool dataWriteBlocked = false;
        bool catalogLoadFailureShown = false;
        bool profileSnapshotRefreshRequested = false;
        bool suppressProfileApplication = false;
        int printPageNumber = 0;

        ComboBox cmbHistory;
        CheckBox chkDeleteCompetition;
        Button btnDeleteCompetition;
        ComboBox cmbVenueMode;
        TextBox txtCompetitionName, txtLocation, txtDirector;
        DateTimePicker dtCompetition;
        ComboBox cmbHostClub, cmbGuestClub, cmbFederation, cmbType, cmbWeaponType, cmbDiscipline, cmbDistance, cmbChampionship, cmbParticipantClub;
        Label lblGuestClubs, lblChampionship, lblDiscipline;
        TableLayoutPanel pnlGuestClubs;
        TextBox txtGuestClubSummary;
        Button btnEditGuestClubs;
        NumericUpDown numSeriesCount, numShotsPerSeries, numMaxPerShot, numTieDistance, numManualPriority, numCorrectedTotal;
        CheckBox chkTieDistanceEntered, chkUseCorrectedTotal;
        TextBox txtProfileSummary, txtStartNumber, txtFirstName, txtLastName, txtCalculatedTotal, txtTotalCorrectionReason, txtParticipantNote;
        Panel pnlProfileDetailOverlay;
        Label lblProfileDetailText;
        Button btnProfileInfoToggle;
        W2309FixedInsetPanel profileButtonFrameHost;
        Button btnProfileDetailClose;
        Timer profileDetailCloseTimer;
        Control disciplineBottomInfoPanel;
        Label lblStandWarning;
        Panel pnlSeriesValues;
        Button btnParticipantDetails;
        DataGridView gridParticipants, gridRanking;
        Label lblSummary, lblStatus, lblDemoBanner;
        PrintDocument printDocument = new PrintDocument();
        /// <summary>
        /// Rows and the running index used while paging a printout; printRowIndex marks where the
        /// next page continues.
        /// </summary>
        List<RankedRow> printRows = new List<RankedRow>();
        int printRowIndex = 0;
        Button btnNew, btnSave, btnRestore, btnParameters, btnAddParticipant, btnUpdateParticipant, btnDeleteParticipant, btnClearParticipant, btnExcelTemplate, btnExcelImport, btnCustomDisciplines, btnCertificateCreator;

        bool w1101InputsPaused, w1101LastClientHealthy;
        TableLayoutPanel mainLayout;
        Panel mainViewport;
        TableLayoutPanel disciplineEntryTable;
        Control competitionGroupControl, disciplineGroupControl, entryGroupControl, participantGroupControl, rankingGroupControl;
        int lastSeriesPanelWidth;
        bool initialDisplayPrepared;
        bool preparingInitialDisplay;
        bool applyingResponsiveLayout;
        bool? lastResponsivePortraitOrNarrow;
        Timer seriesRebuildTimer;
        Timer w6100SyncTimer;
        /// <summary>
        /// Generation number of the data currently loaded, taken from the last adopted club commit.
        /// </summary>
        long w6100LoadedGeneration;
        readonly bool dashboardRouteHostMode;
        bool dashboardReusableInstance;
        bool dashboardBackNavigationRequested;

        bool w1703FullVersion;

        bool w1805SelectionGuard;
        Control w1805PendingWorkspaceTarget;
        string w1805PendingWorkspaceStatus = "";

        W2520LanServer w2520Lan;
        W2520LanServer.Packet w2520Pending;
        bool w2520Imported;
        string w2520LastId;
        Label w2520Status;

        /// <summary>
        /// Precondition check before a club import. It throws rather than returning a flag, so the
        /// caller's import stops at the first refusal.
        /// </summary>
        internal void VerifyW2510ClubImportEditor(AppData authoritative)
        {
            // Message priority: a write block reports the stored failure text, otherwise unsaved
            // changes report "Changed", otherwise read-only mode reports "ReadOnly".
            if (readOnlyMode || dataWriteBlocked || hasUnsavedChanges)
            {
                throw new InvalidOperationException(dataWriteBlocked ? dataLoadFailure : W2510ClubText.T(hasUnsavedChanges ? "Changed" : "ReadOnly"));
            }
            // The in-memory data must fingerprint exactly, with ordinal comparison, like the
            // authoritative copy. Any difference means the data changed since the plan was made,
            // and the import is refused.
            if (!string.Equals(W2510ClubImportPlan.Fingerprint(data), W2510ClubImportPlan.Fingerprint(authoritative), StringComparison.Ordinal))
                throw new InvalidDataException(W2510ClubText.T("Changed"));
        }
        /// <summary>
        /// Returns an empty string on full success, or the committed text plus the error when the
        /// commit landed but the form could not refresh.
        /// </summary>
        internal string AdoptW2510ClubImport(W2510ClubCommitResult result, AppData prepared)
        {
            // The prepared sections go into data before anything can fail, so the commit is never
            // rolled back here.
            W2510ClubCommit.AdoptPreparedClubSections(data, prepared);
            // The generation is recorded before the refresh, so it matches the adopted data even
            // if the refresh throws.
            w6100LoadedGeneration = result.Generation;
            // A commit that reports a write block keeps its receipt as the failure text shown by
            // later save attempts.
            if (result.WriteBlocked)
            {
                dataWriteBlocked = true;
                dataLoadFailure = result.Receipt;
            }
            // A refresh failure is caught rather than passed on. The data is already adopted, so
            // writes are blocked and the receipt plus the exception text is kept instead.
            try { RefreshClubCombos(); }
            catch (Exception ex)
            {
                dataWriteBlocked = true;
                dataLoadFailure = result.Receipt + "\r\n" + ex.Message;
                return W2510ClubCommitText.Committed + "\r\n" + ex.Message;
            }
            return "";
        }
        /// <summary>
        /// A null message is stored as an empty string, so dataLoadFailure never becomes null
        /// through this path.
        /// </summary>
        internal void BlockW2510ClubWrites(string message)
        {
            dataWriteBlocked = true;
            dataLoadFailure = message ?? "";
        }

        static string F2510(string key) { return W2510FormatsText.T(key); }
        /// <summary>
        /// Builds an auto-sizing button of at least 145 by 38 pixels with localized text, marked
        /// with the same NO_LOCALIZE tag as the other dialog controls here.
        /// </summary>
        static Button F2510Button(string key, EventHandler action)
        {
            Button b = new Button { Text = F2510(key), AutoSize = true, MinimumSize = new Size(145, 38), Margin = new Padding(6), Tag = "NO_LOCALIZE" };
            b.Click += action;
            return b;
        }
        /// <summary>
        /// Modal hub for moving data in and out: the top row picks scope and format and exports,
        /// the middle shows help text, and the bottom offers Import and Close.
        /// </summary>
        void ShowW2510Formats()
        {
            using (Form form = new Form { Text = F2510("Title"), StartPosition = FormStartPosition.CenterParent, Size = new Size(920, 570), MinimumSize = new Size(700, 450), Font = new Font("Segoe UI", 10F), Tag = "NO_LOCALIZE" })
            {
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(16) };
                // Row heights: 58 pixels for the selectors, the rest for the help box, and 64
                // pixels for the button bar.
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 64));
                FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Fill };
                ComboBox scope = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 280, Tag = "NO_LOCALIZE" };
                // Index 0 is the member scope. Export receives true only for it and false for the
                // ranking scope.
                scope.Items.AddRange(new object[] { F2510("Members"), F2510("Ranking") }); scope.SelectedIndex = 0;
                ComboBox format = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130, Tag = "NO_LOCALIZE" };
                format.Items.AddRange(new object[] { "XLSX", "PDF", "CSV", "JSON" }); format.SelectedIndex = 0;
                top.Controls.Add(scope);
                top.Controls.Add(format);
                top.Controls.Add(F2510Button("Export", delegate {
                    // Export errors appear in a message box owned by the dialog, which stays open
                    // so the user can change the choice.
                    try { ExportW2510Data(scope.SelectedIndex == 0, format.SelectedItem.ToString(), form); }
                    catch (Exception ex) { MessageBox.Show(form, ex.Message, F2510("Title"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }));
                TextBox help = new TextBox { Text = F2510("Help"), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
                // Right-to-left flow puts the first-added Close button at the far right, with
                // Import to its left.
                FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                bottom.Controls.Add(F2510Button("Close", delegate { form.Close(); }));
                bottom.Controls.Add(F2510Button("Import", delegate { ImportW2510Members(); }));
                root.Controls.Add(top, 0, 0); root.Controls.Add(help, 0, 1); root.Controls.Add(bottom, 0, 2);
                form.Controls.Add(root); W400ThemeManager.ApplyNow(form); form.ShowDialog(this);
            }
        }
        /// <summary>
        /// Asks for one value from a list and returns it as a string, or null when cancelled.
        /// </summary>
        static string F2510Choose(IWin32Window owner, string title, IEnumerable<string> values)
        {
            using (Form form = new Form { Text = title, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(620, 150), MinimumSize = new Size(460, 180), Font = new Font("Segoe UI", 10F), Tag = "NO_LOCALIZE" })
            {
                ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top, Height = 38, Tag = "NO_LOCALIZE" };
                // The first entry is preselected. With no entries, nothing is selected and Next
                // stays disabled, so only Cancel can close the dialog and the result is null.
                combo.Items.AddRange(values.Cast<object>().ToArray()); if (combo.Items.Count > 0) combo.SelectedIndex = 0;
                FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                Button cancel = F2510Button("Cancel", delegate { form.DialogResult = DialogResult.Cancel; });
                Button ok = F2510Button("Next", delegate { form.DialogResult = DialogResult.OK; }); ok.Enabled = combo.Items.Count > 0;
                bar.Controls.Add(cancel); bar.Controls.Add(ok); form.Controls.Add(combo); form.Controls.Add(bar); form.CancelButton = cancel; W400ThemeManager.ApplyNow(form);
                // SelectedItem is turned into text with the invariant culture. This also works for
                // items that are not strings.
                return form.ShowDialog(owner) == DialogResult.OK ? Convert.ToString(combo.SelectedItem, CultureInfo.InvariantCulture) : null;
            }
        }
        /// <summary>
        /// Lets the user map each known field to a column of the imported table. It returns field
        /// name to zero-based column index, or null when cancelled.
        /// </summary>
        static Dictionary<string,int> F2510Map(IWin32Window owner, W2510Table input)
        {
            using (Form form = new Form { Text = F2510("Mapping"), StartPosition = FormStartPosition.CenterParent, Size = new Size(1000, 780), MinimumSize = new Size(740, 550), Font = new Font("Segoe UI", 10F), Tag = "NO_LOCALIZE" })
            {
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(12) };
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 60)); root.RowStyles.Add(new RowStyle(SizeType.Percent, 40)); root.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
                TableLayoutPanel map = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = W2510FormatsCore.Fields.Length, AutoScroll = true };
                map.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40)); map.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
                // Boxes are keyed by field name with ordinal comparison, matching the dictionary
                // returned later.
                var guess = W2510FormatsCore.GuessMapping(input); var boxes = new Dictionary<string, ComboBox>(StringComparer.Ordinal);
                foreach (string field in W2510FormatsCore.Fields)
                {
                    // One box is added per row, so the current box count is also the row index for
                    // the next label and combo.
                    int r = boxes.Count; map.RowStyles.Add(new RowStyle(SizeType.Absolute, 35));
                    // FirstName and LastName get an asterisk to mark them as required.
                    map.Controls.Add(new Label { Text = F2510(field) + ((field == "FirstName" || field == "LastName") ? " *" : ""), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, r);
                    ComboBox c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                    // Item 0 is "Ignore", and header i sits at item i+1. A guessed column 2
                    // therefore selects item 3, while a field with no guess stays on Ignore.
                    c.Items.Add(F2510("Ignore")); c.Items.AddRange(input.Headers.Cast<object>().ToArray()); int sel; c.SelectedIndex = guess.TryGetValue(field, out sel) ? sel + 1 : 0;
                    map.Controls.Add(c, 1, r); boxes.Add(field, c);
                }
                DataGridView preview = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells, Tag = "NO_LOCALIZE" };
                for (int i = 0; i < input.Headers.Count; i++) preview.Columns.Add("c" + i.ToString(), input.Headers[i]);
                // The preview shows at most the first 20 data rows under the original headers.
                foreach (var row in input.Rows.Take(20)) preview.Rows.Add(row.Cast<object>().ToArray());
                FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                Button cancel = F2510Button("Cancel", delegate { form.DialogResult = DialogResult.Cancel; });
                Dictionary<string,int> result = null;
                Button ok = F2510Button("Next", delegate {
                    // Fields left on Ignore are dropped, and the others are shifted back by one to
                    // column indexes. Map is then run once as a check. If it throws, a warning
                    // appears and the dialog stays open.
                    try { result = boxes.Where(x => x.Value.SelectedIndex > 0).ToDictionary(x => x.Key, x => x.Value.SelectedIndex - 1, StringComparer.Ordinal); W2510FormatsCore.Map(input, result); form.DialogResult = DialogResult.OK; }
                    catch (Exception ex) { MessageBox.Show(form, ex.Message, F2510("Mapping"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                });
                bar.Controls.Add(cancel); bar.Controls.Add(ok);
                root.Controls.Add(map, 0, 0); root.Controls.Add(preview, 0, 1); root.Controls.Add(bar, 0, 2);
                form.Controls.Add(root); form.CancelButton = cancel; W400ThemeManager.ApplyNow(form);
                // Cancel returns null. OK returns the mapping built by the last successful Next.
                return form.ShowDialog(owner) == DialogResult.OK ? result : null;
            }
        }
    }
}
