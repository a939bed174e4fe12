/*
 * Shares and opens the program's external flyer PDFs, converts millimetres to device pixels, and
 * sets up the main form. For sharing, the program's language comes from the flyer's path, and
 * texts are picked from fixed tables by language and kind. WhatsApp sharing puts the file and a
 * text on the clipboard. Email sharing writes a MIME draft file and opens it, and if that fails it
 * falls back to a mailto link with the file on the clipboard. The constructor migrates and loads
 * data, evaluates the license and builds the UI, in an order where each step relies on the one
 * before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Prepares a flyer for manual sending through WhatsApp without any network access. It
        /// checks that the file exists, puts the PDF and a matching text on the clipboard, selects
        /// the file in Explorer and tells the user how to paste it.
        /// </summary>
        private void ShareExternalFlyerViaWhatsApp(string path)
        {
            // Taken first, because even the "not found" message is shown in the flyer's language
            // and not in the current program language.
            string target = ExternalDocumentLanguageFromPath(path);
            if (!File.Exists(path))
            {
                W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Der externe Flyer wurde nicht gefunden.", target) + "\n\n" + path, "WhatsApp", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Kind 0 picks the one-line text. For a normal flyer this is the sentence-style entry
            // of the subjects table. For the combined flyer it is its own short German line.
            string text = DocumentShareText(target, 0, path);
            try
            {
                // One data object carries both a file drop and Unicode text, so the target program
                // can take either the file or the text when it pastes.
                DataObject payload = new DataObject();
                payload.SetData(DataFormats.FileDrop, true, new string[] { path });
                payload.SetData(DataFormats.UnicodeText, true, text);
                // The second argument asks Windows to keep the data after this process exits, so
                // the paste still works once the program is closed.
                Clipboard.SetDataObject(payload, true);
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Der Flyer konnte nicht in die Zwischenablage gelegt werden.", target) + "\n\n" + ex.Message, "WhatsApp", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Explorer only points the user to the file. Any failure here is ignored on purpose,
            // because the clipboard is already filled and the steps below still apply.
            try { System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\""); } catch { }
            W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Der Flyer und der Begleittext liegen in der Windows-Zwischenablage. W stellt dabei selbst keine Internetverbindung her.\n\n1. WhatsApp außerhalb von W öffnen.\n2. Gewünschten Chat auswählen.\n3. Strg+V drücken und den Versand bestätigen.", target), W500Localization.ProgramTextForLanguage("1. Per WhatsApp senden", target), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Builds an unsent .eml draft with the flyer attached and opens it with the default mail
        /// program. If any step fails, it puts the file on the clipboard and opens a mailto link
        /// that carries only the subject.
        /// </summary>
        private void ShareExternalFlyerViaEmail(string path)
        {
            string target = ExternalDocumentLanguageFromPath(path);
            if (!File.Exists(path))
            {
                W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Der externe Flyer wurde nicht gefunden.", target) + "\n\n" + path, "E-Mail", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                // The drafts folder sits under the edition's data root, and it is checked against
                // the local storage policy before anything is written there.
                string draftFolder = W1703DataSeparation.ValidateLocalCStoragePolicy(Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), "Versand-Entwuerfe"),
                    "lokale Flyer-Versandentwürfe");
                Directory.CreateDirectory(draftFolder);
                // The combined flyer gets its own name prefix. The timestamp goes down to the
                // second, so drafts made at different times sit side by side.
                string draftPath = W1703DataSeparation.ValidateLocalCStoragePolicy(Path.Combine(draftFolder, (IsCombinedFlyer(path) ? "M-W-Flyer-" : "W-Flyer-") + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".eml"),
                    "lokaler Flyer-E-Mail-Entwurf");
                // A GUID-based boundary starting with dashes cannot appear in base64 text, whose
                // alphabet has no '-', so neither encoded part can end the MIME part by accident.
                string boundary = "----WFLYER" + Guid.NewGuid().ToString("N");
                // Kind 1 is the short "name" line from the table, not the sentence used for
                // WhatsApp, so the email subject stays short.
                string subject = DocumentShareText(target, 1, path);
                string body = DocumentShareText(target, 2, path);
                // InsertLineBreaks splits the base64 into 76-character lines, which keeps the body
                // within MIME line-length limits. Encoding the body as base64 also protects the
                // CR/LF breaks and non-ASCII letters in the text.
                string bodyPart = Convert.ToBase64String(Encoding.UTF8.GetBytes(body), Base64FormattingOptions.InsertLineBreaks);
                string attachmentPart = Convert.ToBase64String(File.ReadAllBytes(path), Base64FormattingOptions.InsertLineBreaks);
                StringBuilder mail = new StringBuilder();
                // Mail clients that honour this header open the file as an editable, unsent draft
                // instead of as a received message.
                mail.AppendLine("X-Unsent: 1");
                // The recipient is left empty for the user to fill in.
                mail.AppendLine("To:");
                mail.AppendLine("Subject: " + subject);
                mail.AppendLine("MIME-Version: 1.0");
                mail.AppendLine("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"");
                // This empty line ends the top-level headers. Without it, the first boundary would
                // be read as a header.
                mail.AppendLine();
                mail.AppendLine("--" + boundary);
                mail.AppendLine("Content-Type: text/plain; charset=utf-8");
                mail.AppendLine("Content-Transfer-Encoding: base64");
                mail.AppendLine();
                mail.AppendLine(bodyPart);
                mail.AppendLine("--" + boundary);
                string visibleFileName = ExternalDocumentVisibleFileName(path, target);
                // The attachment takes a visible name that depends on the language, not the name
                // of the file on disk. Name and filename are set to the same value.
                mail.AppendLine("Content-Type: application/pdf; name=\"" + visibleFileName + "\"");
                mail.AppendLine("Content-Transfer-Encoding: base64");
                mail.AppendLine("Content-Disposition: attachment; filename=\"" + visibleFileName + "\"");
                mail.AppendLine();
                mail.AppendLine(attachmentPart);
                // The trailing "--" marks the closing boundary. Content after it is ignored by
                // readers.
                mail.AppendLine("--" + boundary + "--");
                // UTF-8 without a byte order mark, so the file starts directly with the header
                // text.
                File.WriteAllText(draftPath, mail.ToString(), new UTF8Encoding(false));
                // The .eml file is opened through its file association. On Unix this goes through
                // the xdg-open fallback in ShellOpen.
                ShellOpen(draftPath);
                W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Das Standard-E-Mail-Programm wurde mit einem neuen Entwurf und dem Flyer als PDF-Anlage geöffnet.", target), W500Localization.ProgramTextForLanguage("2. Per E-Mail senden", target), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // The fallback puts only the file on the clipboard, with no text. The body text is
                // not passed along, and the user sees the original exception message.
                try
                {
                    DataObject payload = new DataObject();
                    payload.SetData(DataFormats.FileDrop, true, new string[] { path });
                    Clipboard.SetDataObject(payload, true);
                    // EscapeDataString percent-encodes the subject, including spaces and umlauts,
                    // so the URI stays valid.
                    ShellOpen("mailto:?subject=" + Uri.EscapeDataString(DocumentShareText(target, 1, path)));
                    W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Der E-Mail-Entwurf wurde ohne automatische Anlage geöffnet. Der Flyer liegt als Datei in der Zwischenablage und kann mit Strg+V eingefügt werden.", target) + "\n\n" + ex.Message, W500Localization.ProgramTextForLanguage("2. Per E-Mail senden", target), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception fallbackEx)
                {
                    W500Localization.ShowMessage(W500Localization.ProgramTextForLanguage("Der E-Mail-Entwurf konnte nicht geöffnet werden.", target) + "\n\n" + fallbackEx.Message, W500Localization.ProgramTextForLanguage("2. Per E-Mail senden", target), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Only the file name is compared, case-insensitively, so the combined flyer is recognised
        /// in any folder.
        /// </summary>
        private static bool IsCombinedFlyer(string path)
        {
            return string.Equals(Path.GetFileName(path), "M-W-Zusammenspiel.pdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a share text for a language code and a kind: 0 is the one-line share sentence, 1
        /// is the short name used as the email subject, and 2 is the email body. Kinds outside 0–2
        /// are clamped.
        /// </summary>
        private static string DocumentShareText(string languageCode, int kind, string path)
        {
            // The combined flyer exists only as a German text set, so the language code is ignored
            // for it.
            if (IsCombinedFlyer(path))
            {
                string[] combinedTexts =
                {
                    "M + W - Zusammenspiel: Praxisbeispiele für Schützen und Vereine (deutscher Flyer).",
                    "M + W - Zusammenspiel - deutscher Flyer",
                    "Guten Tag,\r\n\r\nim Anhang befindet sich der deutsche Flyer zum Zusammenspiel von M und W mit sechs Praxisbeispielen für Schützen und Vereine.\r\n\r\nViele Grüße"
                };
                // Clamping keeps any kind in range: -3 becomes 0 and 7 becomes 2.
                return combinedTexts[Math.Max(0, Math.Min(kind, combinedTexts.Length - 1))];
            }
            // Each of the three tables holds one entry per language, and the entries must follow
            // the same order as DocumentLanguageCodes, because a single index selects the entry in
            // all three.
            string[] subjects =
            {
                "W - Schießsport-Manager Wettkampf: aktueller Flyer ohne Preisliste.",
                "W - Менеджер соревнований по стрелковому спорту: актуальный флаер без прайс-листа.",
                "W - Shooting Sports Competition Manager: current flyer without a price list.",
                "W - Schietsport-Manager Wedstrijd: actuele flyer zonder prijslijst.",
                "W - Gestionnaire de compétition de tir sportif : dépliant actuel sans liste de prix.",
                "W - Gestor de competición de tiro deportivo: folleto actual sin lista de precios.",
                "W - Gestor de competição de tiro desportivo: folheto atual sem tabela de preços.",
                "W - Διαχειριστής αγώνων σκοποβολής: τρέχον φυλλάδιο χωρίς τιμοκατάλογο."
            };
            string[] names =
            {
                "W - Schießsport-Manager Wettkampf - aktueller Flyer",
                "W - Менеджер соревнований по стрелковому спорту - актуальный флаер",
                "W - Shooting Sports Competition Manager - current flyer",
                "W - Schietsport-Manager Wedstrijd - actuele flyer",
                "W - Gestionnaire de compétition de tir sportif - dépliant actuel",
                "W - Gestor de competición de tiro deportivo - folleto actual",
                "W - Gestor de competição de tiro desportivo - folheto atual",
                "W - Διαχειριστής αγώνων σκοποβολής - τρέχον φυλλάδιο"
            };
            string[] bodies =
            {
                "Guten Tag,\r\n\r\nim Anhang befindet sich der aktuelle Flyer ohne Preisliste zu W - Schießsport-Manager Wettkampf und zum Zusammenspiel mit M.\r\n\r\nViele Grüße",
                "Здравствуйте!\r\n\r\nВо вложении находится актуальный флаер без прайс-листа о W - менеджере соревнований по стрелковому спорту и его взаимодействии с M.\r\n\r\nС уважением",
                "Hello,\r\n\r\nAttached is the current flyer without a price list for W - Shooting Sports Competition Manager and its interaction with M.\r\n\r\nKind regards",
                "Goedendag,\r\n\r\nbijgevoegd vindt u de actuele flyer zonder prijslijst voor W - Schietsport-Manager Wedstrijd en de samenwerking met M.\r\n\r\nMet vriendelijke groet",
                "Bonjour,\r\n\r\nveuillez trouver ci-joint le dépliant actuel sans liste de prix pour W - Gestionnaire de compétition de tir sportif et son interaction avec M.\r\n\r\nCordialement",
                "Buenos días,\r\n\r\nse adjunta el folleto actual sin lista de precios de W - Gestor de competición de tiro deportivo y su interacción con M.\r\n\r\nUn saludo",
                "Bom dia,\r\n\r\nsegue em anexo o folheto atual sem tabela de preços do W - Gestor de competição de tiro desportivo e da sua interação com o M.\r\n\r\nCom os melhores cumprimentos",
                "Γεια σας,\r\n\r\nΣτο συνημμένο θα βρείτε το τρέχον φυλλάδιο χωρίς τιμοκατάλογο για το W - Διαχειριστή αγώνων σκοποβολής και για τη συνεργασία του με το M.\r\n\r\nΜε φιλικούς χαιρετισμούς"
            };
            // Rows follow the kind number, so table[kind][language] selects the text.
            string[][] table = { subjects, names, bodies };
            // The code is normalised first, so different spellings of a language map to the same
            // table position.
            var index = Array.IndexOf(DocumentLanguageCodes, NormalizeDocumentLanguage(languageCode));
            // An unknown language falls back to position 0, the German texts.
            if (index < 0) index = 0;
            // Example: kind 2 with a language found at position 2 returns the third body, the
            // English greeting text.
            return table[Math.Max(0, Math.Min(kind, table.Length - 1))][index];
        }

        /// <summary>
        /// Opens the document folder for a language in Explorer. A missing folder and any start
        /// failure end in the same warning.
        /// </summary>
        private void OpenExternalDocumentFolder(string languageCode)
        {
            try
            {
                string folder = W6328DocumentUpdater.OpenDocumentFolderPath(NormalizeDocumentLanguage(languageCode));
                // A missing folder is turned into an exception, so it reaches the same message as
                // a failed Explorer start.
                if (!Directory.Exists(folder)) throw new DirectoryNotFoundException(folder);
                // Quoting keeps folder paths that contain spaces as one argument.
                System.Diagnostics.Process.Start("explorer.exe", "\"" + folder + "\"");
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage(W500Localization.ProgramText("Der Dokumentordner konnte nicht geöffnet werden.") + "\n\n" + ex.Message,
                    "Dokumentordner öffnen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Finds a DPI for a control by trying sources in turn: the control itself, then its form,
        /// then the first open form that has a handle, then the screen device context, and finally
        /// 96. A source counts only when it gives a value above 0.
        /// </summary>
        static internal int W2309DeviceDpi(Control control)
        {
            if (control != null)
            {
                // DeviceDpi is read only once the handle exists, because a control without a
                // handle has no monitor to take a DPI from.
                if (control.IsHandleCreated && W2309Dpi(control) > 0) return W2309Dpi(control);
                // A Form is its own owner; any other control looks up the form that contains it.
                Form owner = control as Form ?? control.FindForm();
                if (owner != null && owner.IsHandleCreated && W2309Dpi(owner) > 0) return W2309Dpi(owner);
            }
            // Disposed forms and forms without a handle are skipped. The first form that
            // qualifies, in Application.OpenForms order, decides the DPI.
            foreach (Form open in Application.OpenForms)
                if (open != null && !open.IsDisposed && open.IsHandleCreated && W2309Dpi(open) > 0) return W2309Dpi(open);
            try
            {
                // A Graphics object for handle zero gives the screen's DPI. Values below 96 are
                // raised to 96, so a reported 72 becomes 96 while 144 is kept.
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                    return Math.Max(96, (int)Math.Round(graphics.DpiX, MidpointRounding.AwayFromZero));
            }
            catch { return 96; }
        }

        /// <summary>
        /// Control.DeviceDpi read through reflection, because Mono's Windows Forms lacks it and a
        /// method naming it fails when compiled. 0 where it does not exist.
        /// </summary>
        static readonly System.Reflection.PropertyInfo W2309DpiProperty = typeof(Control).GetProperty("DeviceDpi");
        /// <summary>
        /// Returns 0 when the property does not exist, and callers read 0 as "no value" and go on
        /// to the next source.
        /// </summary>
        static int W2309Dpi(Control control) { return W2309DpiProperty == null ? 0 : (int)W2309DpiProperty.GetValue(control, null); }

        /// <summary>
        /// Opens a document, folder, URL or mailto link with its associated program. Mono's shell
        /// start runs programs only (anything else fails with Win32Exception); there xdg-open, the
        /// desktop's opener, gets the target. Failures reach the caller as before.
        /// </summary>
        static internal void ShellOpen(string target)
        {
            // UseShellExecute is set explicitly so that documents, folders and URLs open with
            // their associated program whatever the runtime's default is.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true }); }
            catch (System.ComponentModel.Win32Exception) when (Environment.OSVersion.Platform == PlatformID.Unix) { System.Diagnostics.Process.Start("xdg-open", "\"" + target + "\""); }
        }

        /// <summary>
        /// Converts millimetres to pixels at the control's DPI, as millimetres × dpi / 25.4,
        /// rounding halves away from zero and never going below 0. Example: 10 mm at 144 dpi gives
        /// 1440 / 25.4 = 56.69, so 57 pixels.
        /// </summary>
        static internal int W2309LogicalMillimetres(Control control, double millimetres)
        {
            int dpi = W2309DeviceDpi(control);
            return Math.Max(0, (int)Math.Round(millimetres * dpi / 25.4d, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// The same conversion at a fixed 96 dpi for use without a control: 10 mm gives 960 / 25.4
        /// = 37.80, so 38 pixels, and negative input gives 0.
        /// </summary>
        static internal int W2309LogicalMillimetres(double millimetres)
        {
            return Math.Max(0, (int)Math.Round(millimetres * 96d / 25.4d, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// These properties pass through to the edition configuration on every read, so nothing is
        /// cached in the form.
        /// </summary>
        private static string VersionText { get { return W400Edition.VersionText; } }
        private static string InternalUpdateVersion { get { return "7.10.2533.0"; } }
        private static string DevelopmentShortText
        {
            get
            {
                return W400Edition.VersionText + " / " + W400Edition.InternalBuildId
                    + ": Installation, Freischaltung und Updates. M-Austausch, externe Wettkämpfe und persönliche Leistungsentwicklung.";
            }
        }
        private static bool HasTimeLimit { get { return W1703EditionConfig.TimeLimited; } }
        private static bool CertificateCreatorEnabled { get { return W1703EditionConfig.CertificateCreatorEnabled; } }
        private static bool CertificateLeftLogoEditable { get { return W1703EditionConfig.CertificateLeftLogoEditable; } }
        private static bool CertificateRightLogoEditable { get { return W1703EditionConfig.CertificateRightLogoEditable; } }
        private static string PersonalizedUser { get { return W1703EditionConfig.DashboardPersonalizedUser; } }
        private static string EditionText { get { return W1703EditionConfig.EditionText; } }
        private static string LeftLogoFile { get { return W1703EditionConfig.LeftLogoFile; } }
        private static string RightLogoFile { get { return W1703EditionConfig.DefaultRightLogoFile; } }
        private static string RightLogoTooltip { get { return W1703EditionConfig.RightLogoTooltip; } }
        private static string LicenseClub { get { return W1703EditionConfig.FixedName; } }
        private static string DataSubfolder { get { return W1703EditionConfig.DataSubfolder; } }
        private static string LegacyDataSubfolder { get { return W1703EditionConfig.LegacyDataSubfolder; } }
        private static bool HostClubEditable { get { return W1703EditionConfig.HostClubEditable; } }
        private static string FixedHostClub { get { return W1703EditionConfig.FixedHostClub; } }
        private static bool DirectorEditable { get { return W1703EditionConfig.DirectorEditable; } }
        private static string FixedDirector { get { return W1703EditionConfig.FixedDirector; } }
        private static string SoftwareClubId { get { return W1703EditionConfig.SoftwareOrganizationId; } }
        /// <summary>
        /// Read-only mode applies when the license sets it, when the license move has deactivated
        /// it, or when a client-role edition is not allowed to write. The setter changes only the
        /// license part, so setting it to false does not lift the other two conditions.
        /// </summary>
        private bool readOnlyMode
        {
            get { return licenseReadOnlyMode || W1101LicenseMove.IsDeactivated || (W1703EditionConfig.RequiresClientRole && !W6100MultiUser.ClientWritesAllowed); }
            set { licenseReadOnlyMode = value; }
        }

        /// <summary>
        /// The default constructor runs the normal, non-host mode.
        /// </summary>
        public MainForm() : this(false)
        {
        }

        /// <summary>
        /// Host mode skips the history refresh and the first-display preparation, but it still
        /// loads data, evaluates the license and builds the controls.
        /// </summary>
        internal MainForm(bool dashboardRouteHostMode)
        {
            this.dashboardRouteHostMode = dashboardRouteHostMode;
            // Profile identifiers are checked before any path is built from them.
            W1703DataSeparation.ValidateActiveProfileIdentifiers();
            // Tracking stays off while data is loaded and the controls are filled, so this setup
            // does not count as user edits. The unsaved flag is also cleared explicitly at the
            // end.
            dirtyTrackingEnabled = false;
            string productRoot = W1703DataSeparation.ProductRoot;
            string migrationFailure = "";
            // A failed migration is recorded instead of thrown, so the form still opens, in a
            // write-blocked state.
            try { MigrateW343DataToW400(productRoot, LegacyDataSubfolder, DataSubfolder); }
            catch (Exception ex) { migrationFailure = ex.Message; }
            dataDirectory = W1703DataSeparation.DataRoot(DataSubfolder);
            dataFile = W1703DataSeparation.WCompetitionFile(DataSubfolder);
            // This must be read before MigrateLegacy, which may create the files. sharedDataFile
            // is already set by its field initializer, which runs before this body.
            bool w1703FilesWereMissing = !File.Exists(dataFile) || !File.Exists(sharedDataFile);
            W1703DataSeparation.MigrateLegacy(Path.Combine(dataDirectory, "wettkaempfe.xml"), dataFile, sharedDataFile);
            W6100MultiUser.Initialize(dataFile, sharedDataFile);
            // Only when the migration created the files does the multi-user layer reload from
            // disk, so it does not keep a state from before the migration.
            if (w1703FilesWereMissing)
                W6100MultiUser.ReloadServerDataFromDiskAfterMigration();
            licenseFile = Path.Combine(dataDirectory, "lizenz-w1703.dat");
            // The folder is created before localization is initialised with it.
            Directory.CreateDirectory(dataDirectory);
            W500Localization.Initialize(dataDirectory, W500Localization.CurrentIndex);
            BuildDisciplineProfiles();
            // On migration failure, the form runs on empty normalised data, with writes blocked
            // and the failure message kept, instead of loading the new folder.
            if (string.IsNullOrWhiteSpace(migrationFailure)) LoadData(); else
            {
                dataWriteBlocked = true; dataLoadFailure = migrationFailure; data = new AppData(); NormalizeLoadedData(data);
                W500Localization.ShowMessage("Die einmalige Kopie des bisherigen W-Datenstandes in den neuen stabilen W-Datenordner ist fehlgeschlagen.\r\n\r\nDer alte Datenordner wurde nicht verändert. Der neue Datenstand bleibt schreibgesperrt.\r\n\r\n" + migrationFailure, "Datenübernahme abgebrochen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The license is evaluated before the form is built, so the controls can take the
            // license state into account. ApplyLicenseStateToUi runs again after the first
            // competition is shown.
            EvaluateLicense();
            InitializeW6400Operations();
            SuspendLayout();
            // Layout is suspended while controls are created. ResumeLayout(false) leaves out the
            // immediate layout pass.
            try { InitializeForm(); }
            finally { ResumeLayout(false); }
            // The catalog error is shown only after the window is visible, so the message box does
            // not appear before the main form.
            Shown += delegate { ShowCatalogLoadFailureIfAny(); };
            W500Localization.LanguageChanged += HandleLanguageChanged;
            // The handler is removed on close, because the static event would otherwise keep a
            // reference to the closed form.
            FormClosed += delegate { W500Localization.LanguageChanged -= HandleLanguageChanged; };
            W400ThemeManager.StartWatcher();
            if (!dashboardRouteHostMode) RefreshHistory();
            // In read-only mode with saved competitions, the most recent one by date is shown. In
            // every other case a new empty competition is started.
            if (readOnlyMode && data.Competitions.Count > 0)
            {
                current = data.Competitions.OrderByDescending(x => x.Date).First();
                LoadCurrentToControls();
            }
            else NewCompetition(false);
            ApplyLicenseStateToUi();
            StartW6100Synchronization();
            // Reset after all setup steps, because filling the controls above may have set the
            // flag.
            hasUnsavedChanges = false;
            UpdateStatus(CopyrightText);
            if (!dashboardRouteHostMode) PrepareForFirstDisplay();
        }

        /// <summary>
        /// An empty string means no failure. The constructor fills it when the migration failed.
        /// </summary>
        private string dataLoadFailure = "";
        private string catalogLoadFailure = "";
        private string selectedCompetitionIdForDelete = "";
        private readonly ToolTip fieldToolTip = new ToolTip();
        private readonly List<TextBox> seriesValueInputs = new List<TextBox>();
        private string participantBirthDate = "";
        private string participantGender = "";
        /// <summary>
        /// The value class a participant starts with until another one is chosen.
        /// </summary>
        private string participantValueClass = "Offene Wertung";
        private string participantExecution = "";
        private string participantSight = "";
        private string participantTeam = "";
        private string currentStatusText = CopyrightText;
        private readonly List<Control> editControls = new List<Control>();
        private readonly Dictionary<Control, bool> w1101PausedControls = new Dictionary<Control, bool>();
        /// <summary>
        /// MinValue stands for "not evaluated yet".
        /// </summary>
        private DateTime w1101LastLicenseEvaluation = DateTime.MinValue;
        /// <summary>
        /// Keys are compared case-insensitively, so lookups that differ only in case find the same
        /// profile.
        /// </summary>
        private readonly Dictionary<string, DisciplineProfile> disciplines = new Dictionary<string, DisciplineProfile>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// -1 and the empty signature cannot equal a real count or a real signature, so the first
        /// comparison against them always differs.
        /// </summary>
        private int lastSeriesColumnCount = -1;
        private int lastSeriesInputCount = -1;
        private string lastSeriesLabelSignature = "";
        /// <summary>
        /// Derived from the edition's data subfolder when the form is created, and used by the
        /// constructor to decide whether the files existed before the migration.
        /// </summary>
        private readonly string sharedDataFile = W1703DataSeparation.SharedFile(W1703EditionConfig.DataSubfolder);
        private string w1805ParticipantSnapshot = "";

        /// <summary>
        /// Registers the built-in discipline profiles first. Then come the profile sets added by
        /// the further catalog methods, and finally the external and shared catalogs, in this fixed
        /// order.
        /// </summary>
        private void BuildDisciplineProfiles()
        {
            // Two stages of two series each make up SeriesCount 4. At 5 shots and at most 10 per
            // shot, that gives 20 shots and at most 200 rings.
            AddProfile(new DisciplineProfile
            {
                Federation = "DSU",
                WeaponType = "Kurzwaffe",
                Code = "K2",
                Name = "Zeitserien-Mehrdistanz",
                Distance = "10 m / 15 m",
                SeriesCount = 4,
                ShotsPerSeries = 5,
                MaxPerShot = 10,
                TimeText = "60 Sekunden je 5-Schuss-Serie",
                Position = "stehend freihändig, beidhändig",
                Calibers = "Pistole oder Revolver; bis einschließlich .44 Magnum und .45 ACP",
                Targets = "2 DSU-Ovalringscheiben b2",
                RuleStatus = "DSU-Kurzprofil geprüft; K7 nicht hinterlegt",
                Description = "Beginn bei 10 m mit 2 Serien, anschließend Sicherheitskontrolle und Wechsel auf 15 m mit 2 Serien.",
                Stages = new List<DisciplineStage>
                {
                    new DisciplineStage { Title = "Teil 1", Distance = "10 m", Series = 2, ShotsPerSeries = 5, Time = "60 s je Serie" },
                    new DisciplineStage { Title = "Teil 2", Distance = "15 m", Series = 2, ShotsPerSeries = 5, Time = "60 s je Serie" }
                }
            });
            // Five stages with one series each match SeriesCount 5: 25 shots, one series per
            // distance.
            AddProfile(new DisciplineProfile
            {
                Federation = "DSU",
                WeaponType = "Kurzwaffe",
                Code = "K14",
                Name = "Mehrdistanz-Zeitserie",
                Distance = "5 / 10 / 15 / 20 / 25 m",
                SeriesCount = 5,
                ShotsPerSeries = 5,
                MaxPerShot = 10,
                TimeText = "60 Sekunden je 5-Schuss-Serie",
                Position = "stehend freihändig, beidhändig",
                Calibers = "Pistole oder Revolver; bis einschließlich .44 Magnum und .45 ACP",
                Targets = "2 DSU-Ovalringscheiben b2",
                RuleStatus = "DSU-Kurzprofil geprüft",
                Description = "Je eine 5-Schuss-Serie auf 5, 10, 15, 20 und 25 m; Standortwechsel nur auf Kommando.",
                Stages = new List<DisciplineStage>
                {
                    new DisciplineStage { Title = "Serie 1", Distance = "5 m", Series = 1, ShotsPerSeries = 5, Time = "60 s" },
                    new DisciplineStage { Title = "Serie 2", Distance = "10 m", Series = 1, ShotsPerSeries = 5, Time = "60 s" },
                    new DisciplineStage { Title = "Serie 3", Distance = "15 m", Series = 1, ShotsPerSeries = 5, Time = "60 s" },
                    new DisciplineStage { Title = "Serie 4", Distance = "20 m", Series = 1, ShotsPerSeries = 5, Time = "60 s" },
                    new DisciplineStage { Title = "Serie 5", Distance = "25 m", Series = 1, ShotsPerSeries = 5, Time = "60 s" }
                }
            });
            // This profile has no Stages list, so only the series and shot counts describe its
            // layout.
            AddProfile(new DisciplineProfile
            {
                Federation = "DSU",
                WeaponType = "Kurzwaffe",
                Code = "K24",
                Name = "Präzision und Zeitserie",
                Distance = "25 m",
                SeriesCount = 6,
                ShotsPerSeries = 5,
                MaxPerShot = 10,
                Position = "stehend freihändig, beidhändig",
                Calibers = "gemäß DSU-Kaliberklasse",
                TimeText = "Präzisions- und Zeitserienteil gemäß Sporthandbuch",
                Targets = "DSU-Scheiben gemäß Sporthandbuch",
                Description = "Automatische Grundwerte; Einzelzeiten und Ablauf vor offiziellem Wettkampf anhand der gültigen DSU-Unterlagen prüfen.",
                RuleStatus = "Arbeitsprofil – Detailprüfung erforderlich"
            });
            AddProfile(new DisciplineProfile
            {
                Federation = "DSU",
                WeaponType = "Kurzwaffe",
                Code = "K27",
                Name = "Präzision, Intervall und Zeitserie",
                Distance = "25 m",
                SeriesCount = 6,
                ShotsPerSeries = 5,
                MaxPerShot = 10,
                Position = "stehend freihändig, beidhändig",
                Calibers = "gemäß DSU-Kaliberklasse",
                TimeText = "Präzision, Intervall und Zeitserie gemäß Sporthandbuch",
                Targets = "DSU-Scheiben gemäß Sporthandbuch",
                Description = "Automatische Grundwerte; Einzelzeiten und Ablauf vor offiziellem Wettkampf anhand der gültigen DSU-Unterlagen prüfen.",
                RuleStatus = "Arbeitsprofil – Detailprüfung erforderlich"
            });
            // Series count, shots per series and maximum per shot are all 0, so no plain ring
            // layout is filled in automatically. Totals come only from the counted shots and the
            // maximum result of 480, which is above the 450 that 45 shots × 10 would allow.
            AddProfile(new DisciplineProfile
            {
                Federation = "DSU",
                WeaponType = "Kurzwaffe",
                Code = "K36",
                Name = "Dynamische Mehrdistanz",
                Distance = "5–25 m",
                SeriesCount = 0,
                ShotsPerSeries = 0,
                MaxPerShot = 0,
                Position = "mehrere Positionen; beidhändig",
                Calibers = "gemäß DSU-Kaliberklasse",
                TimeText = "Zeitwertung gemäß Sporthandbuch",
                Targets = "mehrere DSU-Zielbilder",
                Description = "45 Ringschüsse ergeben höchstens 450 Ringe; durch die Zeitwertung beträgt der offizielle Maximalwert 480. Diese Sonderwertung wird nicht als einfache Ringwertung automatisch vorbelegt.",
                RuleStatus = "DSU-Sporthandbuch 2018 – Sonderwertung codeweise geprüft",
                TotalShotsFired = 45,
                CountedShots = 45,
                MaximumResult = 480,
                ScoringMode = "Ringwertung mit Zeit-Zu-/Abschlägen; manuelle Wettkampfparameter erforderlich"
            });
            // 4 series × 10 shots gives a 40-shot profile with at most 400 rings.
            AddProfile(new DisciplineProfile
            {
                Federation = "DSB",
                WeaponType = "Druckluft",
                Code = "2.10",
                Name = "Luftpistole 10 m",
                Distance = "10 m",
                SeriesCount = 4,
                ShotsPerSeries = 10,
                MaxPerShot = 10,
                Position = "stehend, freihändig, einhändig",
                Calibers = "4,5 mm Druckluft",
                TimeText = "Zeitvorgabe gemäß aktueller DSB-Sportordnung und Klasse",
                Targets = "Luftpistolenscheibe",
                Description = "40-Schuss-Grundprofil; Klassen- und Ausschreibungsvorgaben prüfen.",
                RuleStatus = "DSB-Sportordnung Stand 01.01.2026"
            });
            AddProfile(new DisciplineProfile
            {
                Federation = "DSB",
                WeaponType = "Kurzwaffe",
                Code = "2.40",
                Name = "25 m Pistole",
                Distance = "25 m",
                SeriesCount = 6,
                ShotsPerSeries = 5,
                MaxPerShot = 10,
                Position = "stehend, freihändig, einhändig",
                Calibers = ".22 l.r.",
                TimeText = "Präzisions- und Duellteil gemäß DSB-Sportordnung",
                Targets = "Präzisions- und Duellscheibe",
                Description = "Grundprofil für die Ergebniserfassung; Klassenvorgaben prüfen.",
                RuleStatus = "DSB-Sportordnung Stand 01.01.2026"
            });
            // Three series of 5 shots at up to 10 rings each give 15 shots and 150 rings, which
            // matches TotalShotsFired and MaximumResult. Only this profile is marked as fully
            // modelled.
            AddProfile(new DisciplineProfile
            {
                Federation = "BDMP",
                WeaponType = "Kurzwaffe",
                Code = "C.5",
                Name = "Dienstpistole 3",
                Distance = "25 m",
                SeriesCount = 3,
                ShotsPerSeries = 5,
                MaxPerShot = 10,
                Position = "gemäß BDMP-Sportordnung",
                Calibers = "gemäß BDMP-Disziplin C.5",
                TimeText = "120 / 90 / 60 Sekunden",
                Targets = "ISSF-Scheibe 25 m/50 m Pistole",
                Description = "15 Schuss in drei Kurzzeitserien zu je fünf Schuss.",
                RuleStatus = "BDMP-Sportordnung 24.02.2026 – Register C.5 geprüft",
                DetailLevel = DisciplineDetailLevel.FullyModeled,
                TotalShotsFired = 15,
                CountedShots = 15,
                MaximumResult = 150,
                Stages = new List<DisciplineStage>
                {
                    new DisciplineStage { Title = "Serie 1", Distance = "25 m", Series = 1, ShotsPerSeries = 5, Time = "120 s" },
                    new DisciplineStage { Title = "Serie 2", Distance = "25 m", Series = 1, ShotsPerSeries = 5, Time = "90 s" },
                    new DisciplineStage { Title = "Serie 3", Distance = "25 m", Series = 1, ShotsPerSeries = 5, Time = "60 s" }
                }
            });
            AddDsuAdmiralProfiles();
            AddGenericDsuCatalog();
            AddDsbCatalog();
            AddBssbCatalog();
            AddBdmpCatalog();
            // External and shared catalogs are loaded after all built-in profiles are registered.
            LoadExternalDisciplineCatalogs();
            LoadW2103SharedCatalog();
        }
    }
}
