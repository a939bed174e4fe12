/*
 * Drives the interactive side of updates from the dashboard window. A one-second WinForms timer
 * waits until the dashboard is usable. It then installs a verified download, presents a found
 * package, or starts at most one automatic check per UTC day. Checks and downloads run on
 * thread-pool tasks, and their results come back to the UI thread. Manual checks answer at once,
 * while automatic ones park their result in static fields for a later tick. A shared busy flag
 * keeps checks, offers and installs from overlapping.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static class W2300AutoUpdateUi
    {
        /// <summary>
        /// Process-wide state: offer and ready hold work deferred until the dashboard is idle,
        /// checking is the token of the running check, and startupCheckAttempted allows one
        /// automatic check per process.
        /// </summary>
        private static W400DashboardForm dashboard; private static System.Windows.Forms.Timer idle; private static CancellationTokenSource checking; private static W2300UpdatePackage offer; private static W2300VerifiedUpdate ready; private static bool busy; private static bool startupCheckAttempted;
        internal static void Initialize(W400DashboardForm form)
        {
            // Only the first call takes effect. Closing that form stops and disposes the timer and
            // cancels a running check, so its result is dropped.
            if (dashboard != null) return; dashboard = form; idle = new System.Windows.Forms.Timer { Interval = 1000 }; idle.Tick += delegate { OnIdle(); }; form.FormClosed += delegate { idle.Stop(); idle.Dispose(); if (checking != null) checking.Cancel(); }; idle.Start();
        }
        /// <summary>
        /// True only while the user can act on the dashboard itself; any other visible modal form
        /// makes it false, so deferred work waits until dialogs close.
        /// </summary>
        private static bool AtDashboard { get { return dashboard != null && !dashboard.IsDisposed && dashboard.Visible && dashboard.Enabled && dashboard.WindowState != FormWindowState.Minimized && !Application.OpenForms.Cast<Form>().Any(delegate(Form f) { return !object.ReferenceEquals(f, dashboard) && f.Visible && f.Modal; }); } }
        private static void OnIdle()
        {
            if (busy || !AtDashboard) return;
            // Pending work is taken in a fixed order: install, then offer, then check. Each field
            // is cleared before use so a tick during the resulting dialogs cannot repeat it.
            if (ready != null) { W2300VerifiedUpdate verified = ready; ready = null; Install(verified); return; }
            if (offer != null) { W2300UpdatePackage found = offer; offer = null; Offer(dashboard, found); return; }
            // The flag is set before preferences are read, so even when updates are disabled or
            // today was already used, no later tick tries again.
            if (startupCheckAttempted) return; startupCheckAttempted = true;
            W1101UiPreferenceData preferences = W1101UiSettings.Load(); if (preferences.AutomaticUpdatesEnabled == false) return;
            // Days are compared as yyyy-MM-dd in UTC, so two launches on the same UTC day run only
            // one automatic check between them.
            string today = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); if (string.Equals(today, preferences.LastAutomaticUpdateUtcDay, StringComparison.Ordinal)) return;
            // The day is stored before checking; if saving throws, the automatic check is skipped.
            preferences.LastAutomaticUpdateUtcDay = today; try { W1101UiSettings.Save(preferences); } catch { return; } Check(dashboard, false);
        }
        /// <summary>
        /// Prefers the usable active form, then the requested control if it is a usable form, and
        /// falls back to the dashboard.
        /// </summary>
        private static Form Owner(Control requested) { Form active = Form.ActiveForm; if (active != null && !active.IsDisposed && active.Visible && active.Enabled) return active; Form requestedForm = requested as Form; return requestedForm != null && !requestedForm.IsDisposed && requestedForm.Visible && requestedForm.Enabled ? requestedForm : dashboard; }
        /// <summary>
        /// Starts on the UI thread and continues there after the await. A manual call reports busy,
        /// up to date, failure or an offer directly; an automatic call only stores a found package
        /// in offer.
        /// </summary>
        internal static async void Check(Control requested, bool manual)
        {
            if (busy) { if (manual) Show(Owner(requested), "Busy", MessageBoxIcon.Information); return; }
            // For manual checks the owner's caption gets a Checking suffix, which finally restores
            // if that form still exists.
            busy = true; checking = new CancellationTokenSource(); Form statusOwner = manual ? Owner(requested) : null; string previousCaption = statusOwner == null ? null : statusOwner.Text;
            if (statusOwner != null) statusOwner.Text = previousCaption + " — " + W2300AutoUpdateText.T("Checking");
            // The current version is fixed here and passed to the check on a worker thread; a
            // result arriving after the dashboard is disposed is discarded.
            try { Version current = new Version("7.10.2533.0"); var package = await Task.Run(delegate { return W2300AutoUpdate.Check(current, checking.Token); }); if (dashboard == null || dashboard.IsDisposed) return; if (package == null) { if (manual) Show(Owner(requested), "Current", MessageBoxIcon.Information); } else if (manual) Offer(Owner(requested), package); else offer = package; }
            catch (OperationCanceledException) { }
            catch (Exception error) { if (manual && dashboard != null && !dashboard.IsDisposed) ShowFailure(Owner(requested), error); }
            finally { checking.Dispose(); checking = null; busy = false; if (statusOwner != null && !statusOwner.IsDisposed) statusOwner.Text = previousCaption; }
        }
        private static void Offer(Form owner, W2300UpdatePackage package)
        {
            // Keeps busy set across the nested dialogs and the download, then restores the
            // caller's value: true when called from Check, false when called from OnIdle.
            bool previous = busy; busy = true;
            try
            {
                // With OwnerMaster set, the package is only announced with a localized notice and
                // nothing is downloaded.
                if (W1703EditionConfig.OwnerMaster) { MessageBox.Show(owner, package.DisplayVersion + "\r\n\r\n" + W1101LicenseWords.L("Für Ihre private Vollversion verwenden Sie bitte das persönliche Installationspaket aus Ihrer Downloadübersicht.", "Для частной полной версии используйте персональный установочный пакет из вашего списка загрузок.", "For your private full edition, use the personal installation package from your download page.", "Gebruik voor uw privé volledige versie het persoonlijke installatiepakket van uw downloadpagina.", "Pour votre version complète privée, utilisez le paquet d’installation personnel de votre page de téléchargements.", "Para su versión completa privada, utilice el paquete de instalación personal de su página de descargas.", "Para a sua versão completa privada, utilize o pacote de instalação pessoal da sua página de transferências.", "Για την ιδιωτική πλήρη έκδοση, χρησιμοποιήστε το προσωπικό πακέτο εγκατάστασης από τη σελίδα λήψεών σας."), W2300AutoUpdateText.T("Title"), MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                // No is the default button, so pressing Enter declines the download.
                if (MessageBox.Show(owner, string.Format(CultureInfo.CurrentCulture, W2300AutoUpdateText.T("Found"), package.DisplayVersion), W2300AutoUpdateText.T("Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                // A verified download is not installed here but stored in ready for the next idle
                // tick; if the dashboard is not usable now, the user is told to return to it.
                W2300VerifiedUpdate update = Download(owner, package); if (update == null) return; ready = update; if (!AtDashboard) Show(Owner(owner), "Return", MessageBoxIcon.Information);
            }
            finally { busy = previous; }
        }
        private static W2300VerifiedUpdate Download(Form owner, W2300UpdatePackage package)
        {
            // Returns the verified update, or null on cancellation or failure; a failure is shown
            // only after the progress dialog has closed.
            W2300VerifiedUpdate result = null; Exception failure = null; using (CancellationTokenSource cancel = new CancellationTokenSource())
            using (Form form = new Form { Text = W2300AutoUpdateText.T("Title"), ClientSize = new System.Drawing.Size(620, 205), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, AutoScaleMode = AutoScaleMode.Dpi, Tag = "NO_LOCALIZE;NO_NUMBER" })
            {
                TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(18), ColumnCount = 1, RowCount = 3, Tag = "NO_LOCALIZE;NO_NUMBER" };
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 35)); layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
                Label status = new Label { Text = W2300AutoUpdateText.T("Downloading"), Dock = DockStyle.Fill, Tag = "NO_LOCALIZE;NO_NUMBER", TextAlign = System.Drawing.ContentAlignment.MiddleLeft }; ProgressBar bar = new ProgressBar { Dock = DockStyle.Fill, Minimum = 0, Maximum = 100 };
                Button stop = new Button { Text = W2300AutoUpdateText.T("Cancel"), AutoSize = true, Dock = DockStyle.Right, Tag = "NO_LOCALIZE;NO_NUMBER" }; stop.Click += delegate { cancel.Cancel(); stop.Enabled = false; };
                layout.Controls.Add(status, 0, 0); layout.Controls.Add(bar, 0, 1); layout.Controls.Add(stop, 0, 2); form.Controls.Add(layout);
                // While the download runs, any attempt to close the window becomes a cancel
                // request; the dialog actually closes from the Shown handler's finally once the
                // task ends.
                bool running = true; form.FormClosing += delegate(object sender, FormClosingEventArgs args) { if (running) { args.Cancel = true; cancel.Cancel(); stop.Enabled = false; } };
                form.Shown += async delegate
                {
                    // Progress is clamped to 0..100, so 130 shows as 100. Files go to a sibling of
                    // the product root named after it plus -Updates, e.g. root C:\App gives
                    // C:\App-Updates.
                    try { IProgress<int> progress = new Progress<int>(delegate(int value) { if (!bar.IsDisposed) bar.Value = Math.Max(0, Math.Min(100, value)); }); result = await Task.Run(delegate { return W2300AutoUpdate.DownloadAndVerify(package, Path.Combine(Path.GetDirectoryName(W1101Installation.ProductRoot), Path.GetFileName(W1101Installation.ProductRoot) + "-Updates"), cancel.Token, progress); }); }
                    catch (OperationCanceledException) { }
                    catch (Exception error) { failure = error; }
                    finally { running = false; form.Close(); }
                };
                W400ThemeManager.ShowDialogPrepared(form, owner);
            }
            if (failure != null) ShowFailure(Owner(owner), failure);
            return result;
        }
        private static void Install(W2300VerifiedUpdate update)
        {
            // The update was already taken out of ready, so declining or any failure here drops
            // it.
            busy = true;
            try
            {
                string executable = Path.GetFullPath(Application.ExecutablePath);
                // Installs only on Windows NT when running as PROGRAMM\W.exe under the product
                // root, comparing full paths case-insensitively.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT || !string.Equals(executable, Path.Combine(W1101Installation.ProductRoot, "PROGRAMM", "W.exe"), StringComparison.OrdinalIgnoreCase))
                {
                    Show(dashboard, "Unsupported", MessageBoxIcon.Information); return;
                }
                if (MessageBox.Show(dashboard, string.Format(CultureInfo.CurrentCulture, W2300AutoUpdateText.T("Ready"), update.Package.DisplayVersion), W2300AutoUpdateText.T("Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                // The helper script must sit next to the installer, and PowerShell is taken from
                // the system folder; either one missing throws and is reported.
                string helper = Path.Combine(Path.GetDirectoryName(update.InstallerPath), "W-Update.ps1");
                if (!File.Exists(helper)) throw new FileNotFoundException("W-Update.ps1", helper);
                string powershell = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell", "v1.0", "powershell.exe");
                if (!File.Exists(powershell)) throw new FileNotFoundException("Windows PowerShell", powershell);
                using (Process current = Process.GetCurrentProcess())
                {
                    // Passes the process id with its start time in UTC ticks, the UI language, the
                    // install root and the staging folder; every path and text argument is wrapped
                    // by Quote.
                    ProcessStartInfo start = new ProcessStartInfo(powershell)
                    {
                        Arguments = "-NoLogo -NoProfile -ExecutionPolicy Bypass -File " + Quote(helper) + " -WProcessId " + current.Id.ToString(CultureInfo.InvariantCulture) + " -WProcessStartUtcTicks " + current.StartTime.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture) + " -Sprache " + Quote(W500Localization.CurrentLanguage) + " -InstallRoot " + Quote(W1101Installation.ProductRoot) + " -StagingRoot " + Quote(Path.GetDirectoryName(update.ArchivePath)),
                        WorkingDirectory = Path.GetDirectoryName(helper), UseShellExecute = true, WindowStyle = ProcessWindowStyle.Normal
                    };
                    // The helper starts from the dashboard's FormClosed event, so it launches only
                    // if the dashboard really closed. A start failure is shown without an owner
                    // because the dashboard is gone.
                    bool closed = false; FormClosedEventHandler handler = delegate
                    {
                        closed = true;
                        try { using (Process started = Process.Start(start)) { if (started == null) throw new IOException("Windows PowerShell"); } }
                        catch (Exception error) { ShowFailure(null, error); }
                    };
                    // The handler is removed in finally so a later close cannot launch the helper;
                    // if closing was vetoed, closed stays false and the user is told.
                    dashboard.FormClosed += handler; try { dashboard.TryCloseForW2300Update(); } finally { dashboard.FormClosed -= handler; }
                    if (!closed) Show(dashboard, "CloseCancelled", MessageBoxIcon.Information);
                }
            }
            catch (Exception error) { ShowFailure(dashboard != null && !dashboard.IsDisposed ? dashboard : null, error); }
            finally { busy = false; }
        }
        /// <summary>
        /// Quotes a value for a Windows command line. Backslashes stay single unless they precede a
        /// quote, where they are doubled and the quote escaped. Trailing backslashes are doubled
        /// before the closing quote. Examples: C:\dir\ becomes "C:\dir\\" and say "hi" becomes "say
        /// \"hi\"".
        /// </summary>
        internal static string Quote(string value)
        {
            if (value == null) throw new ArgumentNullException("value");
            StringBuilder result = new StringBuilder("\""); int slashes = 0;
            foreach (char c in value)
            {
                if (c == '\\') { slashes++; continue; }
                if (c == '"') { result.Append('\\', slashes * 2 + 1); result.Append(c); }
                else { result.Append('\\', slashes); result.Append(c); }
                // Any character other than a backslash ends the current backslash run.
                slashes = 0;
            }
            result.Append('\\', slashes * 2); result.Append('"'); return result.ToString();
        }
        private static void Show(Form owner, string key, MessageBoxIcon icon) { MessageBox.Show(owner, W2300AutoUpdateText.T(key), W2300AutoUpdateText.T("Title"), MessageBoxButtons.OK, icon); }
        /// <summary>
        /// Appends the exception message below the localized failure text; a null owner leaves the
        /// box without a parent window.
        /// </summary>
        private static void ShowFailure(Form owner, Exception error) { MessageBox.Show(owner, W2300AutoUpdateText.T("Failed") + "\r\n\r\n" + error.Message, W2300AutoUpdateText.T("Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }
}
