/*
 * Builds the modal hub for invitations and club communication, plus a smaller sub-dialog for
 * starter-list exchange. The hub opens only if the communication settings loaded from the data
 * directory are enabled. If they are not, the user is offered the settings dialog instead. Inside
 * the hub, seven action buttons on the left each open their own dialog. On the right, a read-only
 * grid summarises data.InvitationCampaigns and is rebuilt every time the hub is shown or
 * reactivated. W2007Button is the shared button factory for both dialogs, and callers override its
 * fixed width so buttons fill their layout cells.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        /// <summary>Zentrale Einladungen und Vereinskommunikation.</summary>
        private void ShowW2007InvitationCenter()
        {
            // Settings are reloaded on every call, so enabling the feature takes effect the next
            // time the hub is opened.
            if (!W2007CommunicationStorage.Load(dataDirectory).Enabled)
            {
                // Both answers return without showing the hub, so after enabling the feature in
                // the settings the user has to open the hub again.
                if (W500Localization.ShowMessage("Der Bereich 8.0 ist derzeit deaktiviert. Einstellungen jetzt öffnen?", "8.0", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    ShowW2007CommunicationSettings();
                return;
            }
            using (var dialog = new Form())
            {
                dialog.Text = "8.0 " + W2007Text.T("Einladungen und Vereinskommunikation") + " – " + W400Edition.VersionText;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Size = new Size(1180, 760);
                dialog.MinimumSize = new Size(940, 620);
                // Columns split 42/58 between buttons and grid; rows are a fixed 72-pixel header,
                // a stretching content row and a fixed 62-pixel footer.
                var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(16) };
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42f));
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58f));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 72f));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 62f));
                root.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Segoe UI", 12F, FontStyle.Bold), Text = "8.0 " + W2007Text.T("Einladungen und Vereinskommunikation") + "\r\n" + W500Localization.ProgramText("Persönliche Einladungen, PDF, Übergabe an das Standard-Mailprogramm und Rückmeldungen."), Tag = "NO_LOCALIZE" }, 0, 0);
                // The last control in the collection is the header label just added, so it spans
                // both columns.
                root.SetColumnSpan(root.Controls[root.Controls.Count - 1], 2);
                var actions = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 7, Margin = new Padding(0), Padding = new Padding(0) };
                actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                // Seven equal percentage rows, one per button; this count must stay in step with
                // the buttons array below.
                for (int index = 0; index < 7; index++) actions.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / 7f));
                var create = W2007Button("8.1–8.4 " + W2007Text.T("Neue Einladung erstellen"), true, (_, __) => ShowW2007InvitationWizard());
                var clubs = W2007Button("8.2 " + W2007Text.T("Vereinsverzeichnis und Kontaktdaten"), false, (_, __) => ShowClubDirectory());
                var status = W2007Button("8.5 " + W2007Text.T("Versandstatus und Rückmeldungen"), false, (_, __) => ShowW2007CampaignOverview(false));
                // The status and reminder buttons open the same overview method and differ only in
                // its boolean argument.
                var reminders = W2007Button("8.6 " + W2007Text.T("Erinnerungen und Fristen"), false, (_, __) => ShowW2007CampaignOverview(true));
                var exchange = W2007Button("8.7 " + W2007Text.T("W-zu-W-/Excel-Starterlistenaustausch"), false, (_, __) => ShowW2007ExchangeCenter());
                var settings = W2007Button("9.7 " + W2007Text.T("E-Mail- und Ausgabeeinstellungen"), false, (_, __) => ShowW2007CommunicationSettings());
                var retention = W2007Button("8.8 " + W500Localization.ProgramText("Aufbewahrung und alte Durchläufe"), false, (_, __) => CleanupW2007Retention());
                var buttons = new[] { create, clubs, status, reminders, exchange, settings, retention };
                for (int buttonIndex = 0; buttonIndex < buttons.Length; buttonIndex++)
                {
                    // Turning off AutoSize and setting Width to 0 discards the 430-pixel width
                    // from W2007Button, so Dock.Fill sizes each button to its row.
                    buttons[buttonIndex].AutoSize = false; buttons[buttonIndex].Dock = DockStyle.Fill; buttons[buttonIndex].Width = 0; actions.Controls.Add(buttons[buttonIndex], 0, buttonIndex);
                }
                var campaigns = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
                campaigns.BorderStyle = BorderStyle.None; campaigns.AccessibleDescription = "W_NO_UNIFORM_FRAME";
                campaigns.Columns.Add("Date", "Termin"); campaigns.Columns.Add("Competition", W2007Text.T("Wettkampf")); campaigns.Columns.Add("Clubs", W2007Text.T("Vereine")); campaigns.Columns.Add("Mode", W2007Text.T("Versandart")); campaigns.Columns.Add("State", W2007Text.T("Status"));
                // Clears and refills the grid, skipping null campaigns and listing the newest
                // CreatedAt first.
                Action refresh = () =>
                {
                    campaigns.Rows.Clear();
                    foreach (var campaign in data.InvitationCampaigns.Where(x => x != null).OrderByDescending(x => x.CreatedAt))
                    {
                        // Recipients are matched by exact status text, so any other status is
                        // counted only in the Clubs column. Example: 5 recipients, 2 drafts, 1
                        // local and no failures gives "2 Entwurf / 1 lokal / 0 Fehler", while
                        // Clubs shows 5.
                        int draftCount = campaign.Recipients.Count(x => x.DispatchStatus == "E-Mail-Entwurf geöffnet");
                        int local = campaign.Recipients.Count(x => x.DispatchStatus == "Einladung erstellt");
                        int failed = campaign.Recipients.Count(x => x.DispatchStatus == "Versand fehlgeschlagen");
                        string state = draftCount.ToString() + " Entwurf / " + local.ToString() + " lokal / " + failed.ToString() + " Fehler";
                        campaigns.Rows.Add(campaign.CompetitionDate.ToString("dd.MM.yyyy"), campaign.CompetitionName, campaign.Recipients.Count, campaign.OutputMode, state);
                    }
                };
                // Right-to-left flow places the back button at the right edge of the footer.
                var bottom = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                // The click handler is passed as null and attached afterwards, because it needs
                // the dialog instance to close.
                var close = MakeButton("← " + W2007Text.T("Zurück"), null, false); close.Click += (_, __) => dialog.Close(); bottom.Controls.Add(close);
                // Insets the grid by 1 logical millimetre on the left, right and bottom and 4 at
                // the top.
                var campaignContentInset = new W2309FixedInsetPanel(new Padding(W2309LogicalMillimetres(1), W2309LogicalMillimetres(4), W2309LogicalMillimetres(1), W2309LogicalMillimetres(1)), true);
                campaignContentInset.AddContent(campaigns);
                root.Controls.Add(actions, 0, 1); root.Controls.Add(campaignContentInset, 1, 1); root.Controls.Add(bottom, 0, 2); root.SetColumnSpan(bottom, 2);
                dialog.Controls.Add(root);
                // Shown fills the grid on first display; Activated refreshes it when focus returns
                // from a child dialog, so campaigns created or changed there appear without
                // reopening the hub.
                dialog.Shown += (_, __) => refresh();
                dialog.Activated += (_, __) => refresh();
                // Shows the dialog modally over the main form; the using block disposes it once it
                // closes.
                W400ThemeManager.ShowDialogPrepared(dialog, this);
            }
        }

        /// <summary>
        /// Gives every hub button a fixed 430×64 size, 6-pixel margins and a bold 10.5-point font;
        /// the primary flag is passed through to MakeButton.
        /// </summary>
        private Button W2007Button(string text, bool primary, EventHandler click)
        {
            var button = MakeButton(text, click, primary);
            button.Width = 430;
            button.Height = 64;
            button.Margin = new Padding(6);
            button.Font = new Font("Segoe UI", 10.5F, FontStyle.Bold);
            return button;
        }

        /// <summary>
        /// Routes starter-list exchange to either the package-based exchange or the Excel
        /// registration hub, one large button per column.
        /// </summary>
        private void ShowW2007ExchangeCenter()
        {
            using (var dialog = new Form())
            {
                dialog.Text = "8.7 " + W2007Text.T("W-zu-W-/Excel-Starterlistenaustausch");
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ClientSize = new Size(780, 360);
                var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(18) };
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f)); root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 70f)); root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f)); root.RowStyles.Add(new RowStyle(SizeType.Absolute, 60f));
                root.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "W-zu-W-Pakete bleiben mit UUID, Revision und SHA-256 geschützt. Excel steht als Ersatzweg bereit." }, 0, 0);
                root.SetColumnSpan(root.Controls[root.Controls.Count - 1], 2);
                // As in the hub, Width 0 with Dock.Fill lets each button take the full 50 % column
                // instead of the factory width.
                var wzw = W2007Button("8.7.1 W-zu-W-Pakete und Startermeldungen", true, (_, __) => ShowW1800StarterExchange()); wzw.Dock = DockStyle.Fill; wzw.Width = 0;
                var excel = W2007Button("8.7.2 Excel-Meldungen", false, (_, __) => ShowExcelRegistrationHub()); excel.Dock = DockStyle.Fill; excel.Width = 0;
                root.Controls.Add(wzw, 0, 1); root.Controls.Add(excel, 1, 1);
                // The back button fills the fixed 60-pixel bottom row across both columns.
                var close = MakeButton("← " + W2007Text.T("Zurück"), (_, __) => dialog.Close(), false); close.Dock = DockStyle.Fill; root.Controls.Add(close, 0, 2); root.SetColumnSpan(close, 2);
                dialog.Controls.Add(root);
                W400ThemeManager.ShowDialogPrepared(dialog, this);
            }
        }
    }
}
