using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The program's main window after the intro. Its buttons are the routes of
    /// MainForm.OpenDashboardTarget. One MainForm(true), made when the dashboard is first shown
    /// and reused until the dashboard closes, runs the routes unseen (opacity 0) and is also the
    /// competition workspace: shown modally over the dashboard, it hides itself again on
    /// "← Zurück" or its close box. Closing the dashboard ends the program after the workspace
    /// has saved open input.
    /// </summary>
    internal sealed class W400DashboardForm : Form
    {
        /// <summary>The open dashboard, whose workspace the network role dialog saves and reloads.</summary>
        static W400DashboardForm active;
        MainForm host;
        Label status;

        internal W400DashboardForm()
        {
            active = this;
            // The dashboard speaks the stored language from its first text on; the workspace
            // initialises the same file again when it loads.
            W500Localization.Initialize(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), W500Localization.CurrentIndex);
            Icon = SystemIcons.Application; StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1120, 780); MinimumSize = new Size(900, 640); AutoScaleMode = AutoScaleMode.Dpi;
            Font = new Font("Segoe UI", 9.5F);
            Build();
            EventHandler rebuild = delegate { Build(); };
            W500Localization.LanguageChanged += rebuild;
            FormClosed += delegate { W500Localization.LanguageChanged -= rebuild; };
            // A rebuild while a dialog disables the dashboard takes the muted colours of disabled
            // controls; they are themed again once it is enabled.
            EnabledChanged += delegate { if (Enabled) W400ThemeManager.ApplyNow(this); };
            Shown += delegate
            {
                // The workspace loads the data, evaluates the trial and starts the multi-user
                // role now, so the first route opens at once. The update check starts after it.
                Host();
                W2300AutoUpdateUi.Initialize(this);
            };
        }

        /// <summary>
        /// Builds the window anew; texts that come from the text classes follow a language
        /// change this way, the others are translated by W500Localization.Apply.
        /// </summary>
        void Build()
        {
            SuspendLayout();
            // Disposing the old controls also ends their navigation registrations.
            while (Controls.Count > 0) Controls[0].Dispose();
            Text = "Schießsport-Manager Wettkampf - " + W400Edition.VersionText;
            TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(18) };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 74)); root.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); root.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
            Label title = new Label { Text = "W-00  Schießsport-Manager - Wettkampf", Dock = DockStyle.Fill, Font = new Font("Segoe UI", 17F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft };
            root.Controls.Add(title, 0, 0); root.SetColumnSpan(title, 2);
            root.Controls.Add(Heading("1 Arbeiten"), 0, 1); root.Controls.Add(Heading("2 Grunddaten, Einstellungen und Verwaltung"), 1, 1);

            FlowLayoutPanel work = Column(), administration = Column();
            Button workspace = Add(work, "1.1 Wettkampf öffnen und Grunddaten erfassen", null, null);
            workspace.Click += delegate { ShowWorkspace(); };
            Add(work, "1.2 Ergebnisse und Auswertungen", "analysis", null);
            Add(work, "3.1 Ergebniserfassung - W-03", "entry", null);
            Add(work, "3.2 Teilnehmer und Ergebnisse kontrollieren - W-04", "control", null);
            Add(work, "1.3 Mitglieder, Starts und Meldungen", "nominations", null);
            Add(work, "2.1 Mitglieder und gemeldete Starts", "members", null);
            Add(work, "1.4 M-Daten, Import und Export", "mobile", "mobile");
            Add(work, "Wettkämpfe außerhalb", "external", "external");
            Add(work, "Leistungsentwicklung", "development", "development");
            Add(work, "1.5 Druck, PDF, CSV und Urkunden", "output", null);
            if (W1703EditionConfig.CertificateCreatorEnabled) Add(work, "10.0 Urkunden erstellen", "certificates", "certificates");
            Add(work, "1.7 Wettkampf abschließen und sichern", "finish", null);
            Add(work, "1.8 Einladungen und Vereinskommunikation", "communications", "invitations");

            Add(administration, "2.1 Katalogzentrum", "catalog", "catalog");
            Add(administration, "4.3 Freie Disziplinen", "catalog-custom", "free-disciplines");
            Add(administration, "4.4 Katalogergänzung importieren und prüfen", "catalog-import", null);
            Add(administration, "4.6 Freie Disziplinen austauschen", "catalog-exchange", null);
            Add(administration, "4.7 " + W2103CatalogText.T("Import"), "catalog-signed-import", null);
            Add(administration, "4.8 " + W2103CatalogText.T("Export"), "catalog-signed-export", null);
            Add(administration, "2.2 Einstellungen und Verwaltung", "administration", null);
            Add(administration, "Menü und Online-Updates", "ui-settings", null);
            Add(administration, "9.9 " + W2500Text.T("Title"), "onedrive", null);
            Button network = Add(administration, W6400Text.T("ConfigureMode"), null, null);
            network.Click += delegate { ShowNetworkRoleDialog(this); };
            Add(administration, W1101LicenseWords.Title, "license", null);
            Add(administration, "2.3 Hilfe und Dokumentation", "help", null);
            root.Controls.Add(work, 0, 2); root.Controls.Add(administration, 1, 2);

            status = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Tag = "NO_LOCALIZE" };
            Button exit = new Button { Text = "Programm beenden", Width = 220, Height = 40 };
            exit.Click += delegate { Close(); };
            // W-00-00-81 Farbe: the program theme is the "Theme" entry of dashboard-w5201.ini;
            // W400ThemeManager's watcher recolours every open window when it changes.
            ComboBox theme = new ComboBox { Name = "W000081Farbe", AccessibleName = "W-00-00-81 Farbe", DropDownStyle = ComboBoxStyle.DropDownList, Width = 220, Margin = new Padding(3, 9, 12, 3), Tag = "NO_LOCALIZE" };
            for (int key = 0; key < W400ThemeManager.ThemeCount; key++) theme.Items.Add(W2300StartupText.ColorName(key, W500Localization.CurrentIndex));
            theme.SelectedIndex = Array.IndexOf(Enumerable.Range(0, W400ThemeManager.ThemeCount).Select(W400ThemeManager.DefinitionAt).ToArray(), W400ThemeManager.Current);
            theme.SelectedIndexChanged += delegate
            {
                try { W1131StartupOptions.WriteNumber(W1131StartupOptions.DefaultSettingsPath, "Theme", theme.SelectedIndex); }
                catch (Exception ex) { W500Localization.ShowMessage(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            };
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Margin = new Padding(0) };
            bottom.Controls.Add(exit); bottom.Controls.Add(theme); bottom.Controls.Add(new Label { Text = "Farbe", AutoSize = true, Margin = new Padding(3, 13, 3, 3) });
            root.Controls.Add(status, 0, 3); root.Controls.Add(bottom, 1, 3);
            Controls.Add(root);
            RefreshStatus();
            W500Localization.Apply(this);
            W400ThemeManager.ApplyNow(this);
            ResumeLayout(true);
        }

        static Label Heading(string text) { return new Label { Text = text, Dock = DockStyle.Fill, Font = new Font("Segoe UI", 11F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft }; }

        /// <summary>A column of buttons that keeps them as wide as itself; hidden areas leave no gap.</summary>
        static FlowLayoutPanel Column()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Margin = new Padding(0, 0, 12, 0) };
            panel.ClientSizeChanged += delegate { foreach (Control child in panel.Controls) child.Width = ButtonWidth(panel); };
            return panel;
        }

        /// <summary>Room is kept for the vertical scroll bar, so no horizontal one is needed.</summary>
        static int ButtonWidth(FlowLayoutPanel panel) { return Math.Max(200, panel.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8); }

        /// <summary>
        /// Adds a route button. navigation names the optional area (W1101UiSettings) that may
        /// hide it.
        /// </summary>
        Button Add(FlowLayoutPanel panel, string caption, string route, string navigation)
        {
            Button button = new Button { Text = caption, Height = 36, Width = ButtonWidth(panel), Margin = new Padding(2), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0) };
            if (route != null) button.Click += delegate { Open(route); };
            panel.Controls.Add(button);
            if (navigation != null) W1101UiSettings.RegisterNavigation(button, navigation);
            return button;
        }

        /// <summary>
        /// The workspace, made on first use. Null when it cannot be made; the reason was shown.
        /// </summary>
        MainForm Host()
        {
            if (host != null && !host.IsDisposed) return host;
            Cursor = Cursors.WaitCursor;
            try
            {
                host = new MainForm(true) { Opacity = 0 };
                host.EnableDashboardReuse();
                // A route that leads into the workspace leaves its section pending; it is
                // scrolled to once the workspace is in front. Mono can leave a form that owned a
                // dialog disabled when it is next shown modally, so a shown workspace is enabled.
                MainForm created = host;
                EventHandler settle = delegate
                {
                    if (!created.Visible) return;
                    if (!created.Enabled) created.Enabled = true;
                    if (created.HasPendingW1805Workspace) created.BeginInvoke((Action)created.ActivatePendingW1805Workspace);
                };
                created.VisibleChanged += settle; created.Activated += settle;
            }
            catch (Exception ex)
            {
                host = null;
                W500Localization.ShowMessage(this, W500Localization.ProgramText("Der Arbeitsbereich konnte nicht geöffnet werden.") + "\r\n\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor = Cursors.Default; RefreshStatus(); }
            return host;
        }

        /// <summary>
        /// Runs a route on the unseen workspace. Dialogs it opens are owned by the workspace (a
        /// hidden owner would hide them under Mono), so it is shown for the route, fully
        /// transparent, on the dashboard's place, and hidden again afterwards. A route into a
        /// workspace section (3.1, 3.2 ...) shows the workspace.
        /// </summary>
        void Open(string route)
        {
            MainForm workspace = Host();
            if (workspace == null) return;
            workspace.Opacity = 0;
            workspace.WindowState = FormWindowState.Normal; workspace.Bounds = Bounds;
            workspace.Show(); Activate();
            try { workspace.OpenDashboardTarget(route); }
            finally { if (!workspace.IsDisposed) workspace.Hide(); }
            if (!workspace.IsDisposed && workspace.HasPendingW1805Workspace) ShowWorkspace();
            RefreshStatus();
        }

        void ShowWorkspace()
        {
            MainForm workspace = Host();
            if (workspace == null || workspace.Visible) return;
            workspace.PrepareForFirstDisplay();
            workspace.Opacity = 1; workspace.WindowState = FormWindowState.Maximized;
            // Returns when the workspace hides itself. Mono then leaves the owner disabled.
            workspace.ShowDialog(this);
            Enabled = true;
            RefreshStatus();
        }

        void RefreshStatus()
        {
            if (status == null || status.IsDisposed) return;
            status.Text = W400Edition.VersionText + (host == null ? "" : " · " + W6100MultiUser.StatusMessage);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Open input of the workspace is saved before the program ends; if that fails the
            // dashboard stays open with the reason.
            string failure;
            if (host != null && !host.IsDisposed && !host.TryPrepareDashboardShutdown(out failure))
            {
                e.Cancel = true;
                W500Localization.ShowMessage(this, failure, W500Localization.ProgramText("Programm beenden"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (host != null && !host.IsDisposed) host.ReleaseDashboardReusableInstance();
            host = null;
            if (active == this) active = null;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Closes the dashboard so an update can install. FormClosed is raised only when the
        /// workspace saved its open input; otherwise the dashboard stays open.
        /// </summary>
        internal void TryCloseForW2300Update() { Close(); }

        /// <summary>
        /// Chooses the network role of this workstation: single workstation, server, or client
        /// of a server (its address and pairing code). Before the change the workspace saves its
        /// open input under the present role; after it the workspace reloads under the new one.
        /// </summary>
        internal static void ShowNetworkRoleDialog(Form owner)
        {
            using (Form form = new Form())
            {
                form.Text = W6400Text.T("ConfigureMode"); form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(560, 340); form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false; form.MaximizeBox = false; form.AutoScaleMode = AutoScaleMode.Dpi;
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6, Padding = new Padding(16) };
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170)); root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                W6100NetworkRole[] roles = { W6100NetworkRole.Local, W6100NetworkRole.Server, W6100NetworkRole.Client };
                RadioButton[] choices = new RadioButton[roles.Length];
                for (int i = 0; i < roles.Length; i++)
                {
                    choices[i] = new RadioButton { Text = W6400Text.NetworkRoleText(roles[i]), AutoSize = true, Checked = W6100MultiUser.ConfiguredRole == roles[i], Tag = "NO_LOCALIZE" };
                    root.Controls.Add(choices[i], 0, i); root.SetColumnSpan(choices[i], 2);
                }
                W6100NetworkSettings stored = W6100NetworkSettings.Load(Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), W6100NetworkSettings.FileName));
                TextBox server = new TextBox { Dock = DockStyle.Fill, Text = stored.Server };
                TextBox code = new TextBox { Dock = DockStyle.Fill, Text = stored.Role == W6100NetworkRole.Client ? stored.Code : "" };
                root.Controls.Add(new Label { Text = "Server (leer: suchen)", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 3); root.Controls.Add(server, 1, 3);
                root.Controls.Add(new Label { Text = "Kopplungscode", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 4); root.Controls.Add(code, 1, 4);
                EventHandler clientFields = delegate { server.Enabled = code.Enabled = choices[2].Checked; };
                choices[2].CheckedChanged += clientFields; clientFields(null, EventArgs.Empty);
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                Button cancel = new Button { Text = "Abbrechen", AutoSize = true, MinimumSize = new Size(120, 38), DialogResult = DialogResult.Cancel };
                Button apply = new Button { Text = "Übernehmen", AutoSize = true, MinimumSize = new Size(120, 38) };
                buttons.Controls.Add(cancel); buttons.Controls.Add(apply); root.Controls.Add(buttons, 0, 5); root.SetColumnSpan(buttons, 2);
                apply.Click += delegate
                {
                    W6100NetworkRole role = roles[Math.Max(0, Array.FindIndex(choices, x => x.Checked))];
                    MainForm workspace = active == null || active.host == null || active.host.IsDisposed ? null : active.host;
                    string failure;
                    if (workspace != null && !workspace.TryPrepareClientDisconnect(out failure))
                    { W500Localization.ShowMessage(form, failure, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                    // The role lives in w6100-netzwerk.ini beside the data; initialising again
                    // stops the previous server or client and starts the new role.
                    try
                    {
                        string competitionFile = W1703DataSeparation.WCompetitionFile(W1703EditionConfig.DataSubfolder), file = Path.Combine(Path.GetDirectoryName(competitionFile), W6100NetworkSettings.FileName);
                        W6100NetworkSettings settings = W6100NetworkSettings.Load(file);
                        settings.Role = role;
                        if (role == W6100NetworkRole.Client) { settings.Server = server.Text.Trim(); settings.Code = code.Text.Replace(" ", "").Trim(); }
                        settings.Save(file);
                        W6100MultiUser.Initialize(competitionFile, W1703DataSeparation.SharedFile(W1703EditionConfig.DataSubfolder));
                    }
                    catch (Exception ex) { W500Localization.ShowMessage(form, ex.Message, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                    if (workspace != null && !workspace.TryReloadAfterNetworkModeChange(out failure))
                        W500Localization.ShowMessage(form, failure, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    if (active != null) active.RefreshStatus();
                    form.DialogResult = DialogResult.OK;
                };
                form.Controls.Add(root); form.AcceptButton = apply; form.CancelButton = cancel;
                W400ThemeManager.ShowDialogPrepared(form, owner);
            }
        }
    }
}
