/*
 * Partial MainForm methods for the installation status view, document update import, legal notice,
 * licence dialog, pre-import safety backup, logo management and one starter-exchange setting. The
 * status dialog builds its report once and passes it to SaveW6400StatusHtml, which writes the
 * HTML, records a history event and returns the written path. Only a non-empty, existing path
 * unlocks the two sharing buttons. The licence dialog sends each entered code to the licence
 * manager, then re-evaluates the licence and refreshes the main UI and its own label. The methods
 * share the form's dataDirectory, data, licenseFile, licenseState and readOnlyMode fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using System.IO.Compression;
using System.Text;
using System.Drawing;
using System.Web.Script.Serialization;
using System.Security.Cryptography;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Opens a modal preview of the installed-status report, with buttons to save it as HTML,
        /// open a print view, or hand the last saved file to mail or a messenger share.
        /// </summary>
        private void ShowW6400InstalledStatus()
        {
            // The report is built once, before the dialog opens, and both save buttons write this
            // same object, so the files reflect the data as it was when the dialog opened.
            W6400StatusReport report = W6400ReportBuilder.BuildInstalledStatus(dataDirectory, data);
            using (Form form = new Form())
            {
                form.Text = W6400Text.T("StatusForm");
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(960, 740);
                form.MinimumSize = new Size(820, 620);
                form.AutoScaleMode = AutoScaleMode.Dpi;

                TextBox preview = new TextBox();
                preview.Dock = DockStyle.Fill;
                preview.Multiline = true;
                preview.ReadOnly = true;
                preview.ScrollBars = ScrollBars.Both;
                // A fixed-width font with wrapping off keeps each report line on one row, so text
                // that lines up in the report stays lined up.
                preview.WordWrap = false;
                preview.Font = new Font("Consolas", 10);
                preview.Text = report.CompleteText;
                preview.Tag = "NO_LOCALIZE";

                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Bottom;
                buttons.Height = 72;
                // With right-to-left flow, the first control added sits at the far right, so the
                // order of the Add calls below sets the order on screen.
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.WrapContents = false;
                buttons.AutoScroll = true;
                buttons.Padding = new Padding(8);

                Button back = new Button();
                back.Text = W6400Text.T("Back");
                back.Width = 120;
                back.Height = 44;
                // Setting a DialogResult on a button closes the modal form with that result when
                // it is clicked, so Back needs no click handler.
                back.DialogResult = DialogResult.OK;
                back.Tag = "NO_LOCALIZE";

                Button print = new Button();
                print.Text = W6400Text.T("OpenPrint");
                print.Width = 170;
                print.Height = 44;
                print.Tag = "NO_LOCALIZE";

                Button saveHtml = new Button();
                saveHtml.Text = W6400Text.T("SaveA4Html");
                saveHtml.Width = 160;
                saveHtml.Height = 44;
                saveHtml.Font = new Font("Segoe UI", 9, FontStyle.Bold);
                saveHtml.Tag = "NO_LOCALIZE";

                Button email = new Button();
                email.Text = W6400Text.T("OpenEmail");
                email.Width = 130;
                email.Height = 44;
                // Sharing becomes available only after a status file has been written.
                email.Enabled = false;
                email.Tag = "NO_LOCALIZE";

                Button whatsapp = new Button();
                whatsapp.Text = W6400Text.T("PrepareWhatsApp");
                whatsapp.Width = 170;
                whatsapp.Height = 44;
                // Starts disabled for the same reason as the e-mail button: there is no file to
                // share yet.
                whatsapp.Enabled = false;
                whatsapp.Tag = "NO_LOCALIZE";

                SetW6400Help(preview, "TipStatusPreview");
                SetW6400Help(saveHtml, "TipStatusSave");
                SetW6400Help(print, "TipStatusPrint");
                SetW6400Help(whatsapp, "TipManualShare");
                SetW6400Help(email, "TipManualShare");

                // Because of the right-to-left flow, Back ends up rightmost, followed leftward by
                // e-mail, the share button, print and save.
                buttons.Controls.Add(back);
                buttons.Controls.Add(email);
                buttons.Controls.Add(whatsapp);
                buttons.Controls.Add(print);
                buttons.Controls.Add(saveHtml);
                form.Controls.Add(preview);
                form.Controls.Add(buttons);

                // Captured by the click handlers below, this holds the most recent file that was
                // written successfully; it stays empty until the first successful save or print.
                string lastStatusPath = "";
                Action<string> remember = delegate(string path)
                {
                    // SaveW6400StatusHtml returns an empty string on cancel or failure, so this
                    // guard keeps the previous path and button state. For example, after one
                    // successful save, a cancelled second save still leaves the first file
                    // shareable.
                    if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
                    lastStatusPath = path;
                    whatsapp.Enabled = true;
                    email.Enabled = true;
                };

                saveHtml.Click += delegate
                {
                    // False sends the save through a file dialog chosen by the user.
                    remember(SaveW6400StatusHtml(form, report, false));
                };
                print.Click += delegate
                {
                    // True writes the fixed print-view file in the archive folder and opens it.
                    remember(SaveW6400StatusHtml(form, report, true));
                };
                whatsapp.Click += delegate
                {
                    // Passes whatever lastStatusPath holds at click time; the button can only be
                    // clicked once remember has set it.
                    PrepareW6400ManualShare(form, lastStatusPath, "WhatsApp");
                };
                email.Click += delegate
                {
                    // Builds a mailto URI with a percent-escaped subject and body. The body only
                    // names the file, without a directory, so the URI itself attaches nothing.
                    OpenW6400ShareTarget(form, "mailto:?subject=" + Uri.EscapeDataString(W6400Text.T("StatusEmailSubject")) + "&body=" + Uri.EscapeDataString(W6400Text.F("StatusEmailBody", Path.GetFileName(lastStatusPath))), lastStatusPath, "E-Mail");
                };

                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        // The status is written either as a print view that is opened
        // immediately or to a location chosen by the user.
        private string SaveW6400StatusHtml(IWin32Window owner, W6400StatusReport report, bool openAfterSave)
        {
            // Set by exactly one of the two branches below before the write.
            string path;
            // The print path uses a constant file name, so each print view overwrites the previous
            // one. The dialog path lets the user pick a new name.
            if (openAfterSave)
            {
                // Automatic print opening uses a dedicated archive directory
                // inside the data directory.
                string archive = Path.Combine(dataDirectory, "Nachweise");
                // CreateDirectory does nothing if the folder already exists, so this is safe to
                // repeat on every print.
                Directory.CreateDirectory(archive);
                path = Path.Combine(archive, "W-INSTALLATIONSSTATUS-DRUCKANSICHT.html");
            }
            else
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Title = W6400Text.T("SaveStatusDialog");
                    dialog.Filter = W6400Text.T("HtmlFilter");
                    // The suggested name carries the current date in year-month-day form, so saves
                    // on different days get different default names.
                    dialog.FileName = "W-KUNDEN-UND-INSTALLATIONSSTATUS-" + DateTime.Now.ToString("yyyy-MM-dd") + ".html";
                    dialog.RestoreDirectory = true;
                    // Asks before replacing an existing file. The print branch above has no such
                    // prompt.
                    dialog.OverwritePrompt = true;
                    // An empty string tells the caller that nothing was written.
                    if (dialog.ShowDialog(owner) != DialogResult.OK) return "";
                    path = dialog.FileName;
                }
            }

            try
            {
                // The returned string is shown to the user as the SHA-256 of the written file.
                string sha = W6400ReportBuilder.WriteVerifiedTextFile(path, W6400ReportBuilder.ToPrintableHtml(report), false);
                string historyTarget;
                // A failed history entry does not undo or fail the save. It only adds a warning
                // text and lowers the message icon from Information to Warning.
                bool historyOk = W6400OperationStore.RecordEvent(dataDirectory, W6400Text.T("EventStatusRecord"), openAfterSave ? W6400Text.T("EventPrintViewCreated") : W6400Text.T("EventStatusSaved"), out historyTarget);
                if (openAfterSave)
                {
                    // This inner try exists so that a file that was written but could not be
                    // opened is still reported and its path still returned, keeping sharing
                    // available.
                    try
                    {
                        ShellOpen(path);
                        // When opening succeeds, no message appears unless the history entry
                        // failed; that warning text is trimmed to stand alone.
                        if (!historyOk)
                            W500Localization.ShowMessage(owner, W6400HistoryWarning(false, historyTarget).Trim(), W6400Text.T("StatusTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return path;
                    }
                    catch (Exception openEx)
                    {
                        // The open failure message includes the path and the hash, so the user can
                        // find and check the file by hand.
                        W500Localization.ShowMessage(owner, W6400Text.F("StatusOpenFailed", path, openEx.Message) + "\r\n\r\nSHA-256: " + sha + W6400HistoryWarning(historyOk, historyTarget), W6400Text.T("StatusTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return path;
                    }
                }
                // Shown only for the dialog-based save, since the print branch has already
                // returned.
                W500Localization.ShowMessage(owner,
                    W6400Text.T("StatusSaved") + "\r\n\r\n" + path + "\r\n\r\nSHA-256: " + sha + W6400HistoryWarning(historyOk, historyTarget),
                    W6400Text.T("StatusTitle"), MessageBoxButtons.OK, historyOk ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
                return path;
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage(owner, W6400Text.T("StatusFailed") + "\r\n\r\n" + ex.Message, W6400Text.T("StatusTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }

        /// <summary>
        /// Lets the user pick one update file, imports it, and reports the result along with any
        /// history warning.
        /// </summary>
        private void ImportW6400DocumentUpdate(IWin32Window owner)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = W6400Text.T("SelectWdu");
                dlg.Filter = W6400Text.T("WduFilter");
                dlg.CheckFileExists = true;
                dlg.Multiselect = false;
                if (dlg.ShowDialog(owner) != DialogResult.OK) return;

                // The importer returns a result object with success, message and revision instead
                // of throwing for the dialog to handle.
                W6328DocumentUpdateResult result = W6328DocumentUpdater.Import(dlg.FileName);
                string message = result.Message;
                // Starts as true so a failed import, which records no history, is not also flagged
                // with a history warning.
                bool historyOk = true;
                if (result.Success)
                {
                    string historyTarget;
                    // History is written only after a successful import, and records the revision
                    // the result reports.
                    historyOk = W6400OperationStore.RecordEvent(dataDirectory, W6400Text.T("EventDocumentUpdate"), W6400Text.F("EventDocumentRevisionChecked", result.Revision), out historyTarget);
                    message += W6400HistoryWarning(historyOk, historyTarget);
                }
                // Icon choice: failed import gives Error, success with history recorded gives
                // Information, success without history gives Warning.
                W500Localization.ShowMessage(owner, message, W6400Text.T("WduTitle"), MessageBoxButtons.OK,
                    result.Success ? (historyOk ? MessageBoxIcon.Information : MessageBoxIcon.Warning) : MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Static because it only shows a localized repair guide text and uses no form state.
        /// </summary>
        private static void ShowW6400RepairGuidance(IWin32Window owner)
        {
            W500Localization.ShowMessage(owner, W6400Text.T("RepairGuide"), W6400Text.T("RepairTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowW1703LegalNotice()
        {
            // Greek and Russian are handled first by language code, because the index-based arrays
            // below cover only six languages.
            if (string.Equals(W500Localization.CurrentLanguage, "el", StringComparison.OrdinalIgnoreCase))
            {
                string greekTitle = "Πνευματικά δικαιώματα, άδεια χρήσης και νομικές πληροφορίες";
                string greekText = greekTitle + "\r\n\r\n" +
                    "© 2026 Fenridor - Software – δημιουργός και κάτοχος των δικαιωμάτων. Με την επιφύλαξη παντός δικαιώματος.\r\n\r\n" +
                    "Έκδοση: " + W1703EditionConfig.EditionText + "\r\n" +
                    "Κάτοχος άδειας: " + W1703EditionConfig.LegalLicenseeName + "\r\n" +
                    "Διεύθυνση: " + W1703EditionConfig.FixedAddress + "\r\n\r\n" +
                    "Το λογισμικό, ο πηγαίος κώδικάς του, οι κατάλογοι, τα εγχειρίδια, τα γραφικά και η τεκμηρίωση προστατεύονται από τη νομοθεσία περί πνευματικών δικαιωμάτων. " +
                    "Απαγορεύεται η μη εξουσιοδοτημένη τροποποίηση, αναπαραγωγή, διανομή, δημοσίευση ή εμπορική χρήση.\r\n\r\n" +
                    "Όλα τα δεδομένα υποβάλλονται σε επεξεργασία τοπικά. Ο χρήστης είναι υπεύθυνος για τη νομιμότητα των καταχωρίσεων, τη δημιουργία αντιγράφων ασφαλείας "
                    + "και την τήρηση των εκάστοτε ισχυόντων αθλητικών κανονισμών. Στον βαθμό που επιτρέπεται από τον νόμο, αποκλείεται η ευθύνη για σφάλματα χειρισμού, "
                    + "απώλεια δεδομένων, εσφαλμένες καταχωρίσεις ή αποφάσεις αθλητικού δικαίου.\r\n\r\n" +
                    "Οι εξατομικευμένες εκδόσεις δεν επιτρέπεται ποτέ να χρησιμοποιούνται ως γενική βάση ανάπτυξης.";
                // All three branches add the same prefix to the preview title.
                ShowTextPreview("10.00 " + greekTitle, greekText);
                return;
            }

            if (string.Equals(W500Localization.CurrentLanguage, "ru", StringComparison.OrdinalIgnoreCase))
            {
                string russianTitle = "Авторское право, лицензия и правовая информация";
                string russianText = russianTitle + "\r\n\r\n" +
                    "© 2026 Fenridor - Software — автор и правообладатель. Все права защищены.\r\n\r\n" +
                    "Версия: " + W1703EditionConfig.EditionText + "\r\n" +
                    "Лицензиат: " + W1703EditionConfig.LegalLicenseeName + "\r\n" +
                    "Адрес: " + W1703EditionConfig.FixedAddress + "\r\n\r\n" +
                    "Программа, её исходные тексты, каталоги, руководства, графика и документация защищены авторским правом. " +
                    "Несанкционированное изменение, копирование, распространение, публикация или коммерческое использование запрещены.\r\n\r\n" +
                    "Все данные обрабатываются локально. Пользователь отвечает за законность ввода, резервные копии и соблюдение действующих спортивных регламентов. " +
                    "В пределах, допускаемых законом, ответственность за ошибки управления, потерю данных, неверный ввод или спортивные решения исключается.\r\n\r\n" +
                    "Персонализированные выпуски нельзя использовать как общую основу разработки.";
                ShowTextPreview("10.00 " + russianTitle, russianText);
                return;
            }

            // The arrays below are parallel: one entry per language, in the same order, indexed
            // together by legalIndex.
            string[] localizedTitles = {
                "Urheberrecht, Lizenz und Rechtliches", "Copyright, licence and legal information",
                "Auteursrecht, licentie en juridische informatie", "Droits d’auteur, licence et informations juridiques",
                "Derechos de autor, licencia e información legal",
                "Direitos de autor, licença e informações legais"
            };
            string[] localizedAuthorships = {
                CopyrightText,
                "© 2026 Fenridor - Software – author and rights holder. All rights reserved.",
                "© 2026 Fenridor - Software – auteur en rechthebbende. Alle rechten voorbehouden.",
                "© 2026 Fenridor - Software – auteur et titulaire des droits. Tous droits réservés.",
                "© 2026 Fenridor - Software – autor y titular de los derechos. Todos los derechos reservados.",
                "© 2026 Fenridor - Software – autor e titular dos direitos. Todos os direitos reservados."
            };
            string[] localizedRightBodies = {
                "Die Software, ihre Quelltexte, Kataloge, Handbücher, Grafiken und Dokumentationen sind urheberrechtlich geschützt. Unautorisierte Veränderung, Vervielfältigung, Weitergabe, Veröffentlichung oder kommerzielle Nutzung sind untersagt.",
                "The software, source code, catalogues, manuals, graphics and documentation are protected by copyright. Unauthorised modification, reproduction, distribution, publication or commercial use is prohibited.",
                "De software, broncode, catalogi, handleidingen, afbeeldingen en documentatie zijn auteursrechtelijk beschermd. Ongeoorloofde wijziging, reproductie, verspreiding, publicatie of commercieel gebruik is verboden.",
                "Le logiciel, les codes sources, catalogues, manuels, graphiques et documents sont protégés par le droit d’auteur. Toute modification, reproduction, diffusion, publication ou utilisation commerciale non autorisée est interdite.",
                "El software, el código fuente, los catálogos, los manuales, los gráficos y la documentación están protegidos por derechos de autor. Se prohíbe toda modificación, reproducción, distribución, publicación o uso comercial no autorizado.",
                "O software, o código-fonte, os catálogos, os manuais, os gráficos e a documentação estão protegidos por direitos de autor. É proibida qualquer alteração, reprodução, distribuição, publicação ou utilização comercial não autorizada."
            };
            string[] localizedLiabilities = {
                "Alle Daten werden lokal verarbeitet. Der Anwender ist für rechtmäßige Eingaben, Datensicherungen und die Beachtung der jeweils aktuellen Sportordnungen verantwortlich. Eine Haftung für Bedienfehler, Datenverlust, fehlerhafte Eingaben oder sportrechtliche Entscheidungen ist – soweit gesetzlich zulässig – ausgeschlossen.",
                "All data are processed locally. The user is responsible for lawful data entry, backups and compliance with the current sporting rules. To the extent permitted by law, no liability is accepted for operating errors, data loss, incorrect entries or sporting decisions.",
                "Alle gegevens worden lokaal verwerkt. De gebruiker is verantwoordelijk voor rechtmatige invoer, back-ups en naleving van de actuele sportreglementen. Voor zover wettelijk toegestaan wordt geen aansprakelijkheid aanvaard voor bedieningsfouten, gegevensverlies, onjuiste invoer of sportrechtelijke beslissingen.",
                "Toutes les données sont traitées localement. L’utilisateur est responsable de la légalité des saisies, des sauvegardes et du respect des règlements sportifs en vigueur. Dans la mesure permise par la loi, aucune responsabilité n’est assumée pour les erreurs d’utilisation, les pertes de données, les saisies incorrectes ou les décisions sportives.",
                "Todos los datos se procesan localmente. El usuario es responsable de que las entradas sean legales, de las copias de seguridad y del cumplimiento de los reglamentos deportivos vigentes. En la medida permitida por la ley, no se asume responsabilidad por errores de manejo, pérdida de datos, entradas incorrectas o decisiones deportivas.",
                "Todos os dados são processados localmente. O utilizador é responsável pela legalidade das introduções, pelas cópias de segurança e pelo cumprimento dos regulamentos desportivos em vigor. Na medida permitida por lei, não é assumida responsabilidade por erros de utilização, perda de dados, introduções incorretas ou decisões desportivas."
            };
            string[] localizedPersonalisationNotices = {
                "Personalisierte Ausgaben dürfen niemals als allgemeine Entwicklungsgrundlage verwendet werden.",
                "Personalised editions must never be used as a general development basis.",
                "Gepersonaliseerde uitgaven mogen nooit als algemene ontwikkelingsbasis worden gebruikt.",
                "Les éditions personnalisées ne doivent jamais servir de base générale de développement.",
                "Las ediciones personalizadas nunca deben utilizarse como base general de desarrollo.",
                "As edições personalizadas nunca devem ser utilizadas como base geral de desenvolvimento."
            };
            string[] editionLabels = { "Ausgabe", "Edition", "Uitgave", "Édition", "Edición", "Edição" };
            string[] licenseeLabels = { "Lizenznehmer", "Licensee", "Licentiehouder", "Titulaire de licence", "Titular de la licencia", "Titular da licença" };
            string[] addressLabels = { "Adresse", "Address", "Adres", "Adresse", "Dirección", "Endereço" };
            // Maps the UI language index to an array index. Zero or less gives 0; otherwise the
            // index minus one is clamped to 0 to 5. Traced: 1 gives 0, 2 gives 1, 9 gives 5.
            int legalIndex = W500Localization.CurrentIndex <= 0
                ? 0
                : Math.Max(0, Math.Min(W500Localization.CurrentIndex - 1, 5));
            string title = localizedTitles[legalIndex];
            // Layout: title, authorship, then edition, licensee and address lines, then rights,
            // liability and personalisation paragraphs, separated by blank lines.
            string text = title + "\r\n\r\n" + localizedAuthorships[legalIndex] + "\r\n\r\n" +
                editionLabels[legalIndex] + ": " + W1703EditionConfig.EditionText + "\r\n" +
                licenseeLabels[legalIndex] + ": " + W1703EditionConfig.LegalLicenseeName + "\r\n" +
                addressLabels[legalIndex] + ": " + W1703EditionConfig.FixedAddress + "\r\n\r\n" +
                localizedRightBodies[legalIndex] + "\r\n\r\n" + localizedLiabilities[legalIndex] + "\r\n\r\n" + localizedPersonalisationNotices[legalIndex];
            ShowTextPreview("10.00 " + title, text);
        }

        /// <summary>
        /// For time-limited editions, opens a dialog to enter an unlock or extension code;
        /// otherwise it only reports permanent activation.
        /// </summary>
        private void ShowW1703LicenseDialog()
        {
            // Editions without a time limit never reach the code dialog.
            if (!W1703EditionConfig.TimeLimited)
            {
                W500Localization.ShowMessage(W500Localization.T("Diese Master-/Vollversion ist dauerhaft freigeschaltet."), W500Localization.T("Lizenzstatus"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (Form dlg = new Form())
            {
                dlg.Text = W500Localization.T("Laufzeit und Freischaltung");
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ClientSize = new Size(620, 260);
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.MaximizeBox = false;
                dlg.MinimizeBox = false;
                TableLayoutPanel root = new TableLayoutPanel();
                root.Dock = DockStyle.Fill;
                root.ColumnCount = 1;
                // Four rows, filled below in this order: status label, code box, apply button,
                // close button.
                root.RowCount = 4;
                root.Padding = new Padding(16);
                Label info = new Label();
                info.Dock = DockStyle.Fill;
                info.TextAlign = ContentAlignment.MiddleLeft;
                info.Text = LicenseStatusText();
                info.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
                TextBox code = new TextBox();
                code.Dock = DockStyle.Fill;
                // Masks the typed code like a password field.
                code.UseSystemPasswordChar = true;
                Button apply = new Button();
                apply.Text = W500Localization.T("Freischaltcode anwenden");
                apply.Dock = DockStyle.Fill;
                apply.Height = 42;
                apply.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
                Button close = new Button();
                close.Text = W500Localization.T("Schließen");
                close.Dock = DockStyle.Fill;
                close.Height = 40;
                apply.Click += delegate
                {
                    // The licence manager returns a result keyword; the chain below maps each
                    // keyword to a message.
                    string result = W1703LicenseManager.ApplyCode(licenseFile, code.Text);
                    // FULL means permanent unlock, EXT1 or EXT2 an extension, USED1 or USED2 a
                    // reused code, and ORDER a second extension entered before the first. Any
                    // other result, including an unexpected keyword, is reported as an invalid
                    // code.
                    if (result == "FULL")
                        W500Localization.ShowMessage(W500Localization.T("Die Vollversion wurde dauerhaft freigeschaltet."));
                    else if (result == "EXT1" || result == "EXT2")
                        W500Localization.ShowMessage(W500Localization.T("Die Laufzeit wurde um weitere 90 Tage verlängert."));
                    else if (result == "USED1" || result == "USED2")
                        W500Localization.ShowMessage(W500Localization.T("Dieser Verlängerungscode wurde bereits verwendet."), W500Localization.T("Code bereits verwendet"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else if (result == "ORDER")
                        W500Localization.ShowMessage(W500Localization.T("Zuerst muss der erste Verlängerungscode verwendet werden."), W500Localization.T("Reihenfolge beachten"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        W500Localization.ShowMessage(W500Localization.T("Der Freischaltcode ist ungültig."), W500Localization.T("Ungültiger Code"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Runs after every attempt, valid or not. Evaluation comes first so that the
                    // UI update and the label read the licence state as it stands after the
                    // attempt.
                    EvaluateLicense();
                    ApplyLicenseStateToUi();
                    info.Text = LicenseStatusText();
                    // Clearing the box after each attempt means a code is never left in the field
                    // for a second submission.
                    code.Clear();
                };
                close.Click += delegate { dlg.Close(); };
                root.Controls.Add(info, 0, 0);
                root.Controls.Add(code, 0, 1);
                root.Controls.Add(apply, 0, 2);
                root.Controls.Add(close, 0, 3);
                dlg.Controls.Add(root);
                W400ThemeManager.ShowDialogPrepared(dlg, this);
            }
        }

        private string LicenseStatusText()
        {
            // No loaded licence state, or an edition without a time limit, counts as a permanent
            // full version.
            if (licenseState == null || !W1703EditionConfig.TimeLimited)
                return W500Localization.T("Dauerhafte Vollversion");
            // With time remaining the text shows the day count, for example 12 gives the active
            // label, a middle dot, then 12 and the days-remaining label.
            if (!readOnlyMode)
                return W500Localization.T("Laufzeit aktiv") + " · " + licenseState.DaysRemaining + " " + W500Localization.T("Tag(e) verbleibend");
            // Reached when readOnlyMode is set for a time-limited licence, meaning the term has
            // run out.
            return W500Localization.T("Laufzeit abgelaufen – Nur-Lesen");
        }

        /// <summary>
        /// Writes a full, hashed backup of the current data before an M import and returns its
        /// path; any failure is rethrown as an IOException.
        /// </summary>
        private string CreateW1703ImportSafetyBackup()
        {
            try
            {
                // Makes sure the data folder exists before the backup subfolder inside it is
                // created.
                Directory.CreateDirectory(dataDirectory);
                string backupDirectory = Path.Combine(dataDirectory, "Import-Sicherungen");
                Directory.CreateDirectory(backupDirectory);
                // The timestamp goes down to milliseconds and a 32-hex-digit GUID is appended, so
                // two backups made in the same millisecond still get separate files.
                string backupPath = Path.Combine(backupDirectory,
                    "VOR-M-IMPORT-" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N") + ".xml");
                string hash = W6100DataSafety.SaveVerifiedFullBackup(data, backupPath);
                // The checksum file follows the sha256sum layout: hash, two spaces, file name.
                // This lets the backup be checked with standard tools.
                File.WriteAllText(backupPath + ".sha256.txt", hash + "  " + Path.GetFileName(backupPath) + Environment.NewLine, Encoding.UTF8);
                return backupPath;
            }
            catch (Exception ex)
            {
                // Wraps any failure with a German message and keeps the original as the inner
                // exception. Callers get either a usable path or an exception, never an empty
                // path.
                throw new IOException("Die automatische Sicherung vor dem M-Import konnte nicht erstellt werden. " + ex.Message, ex);
            }
        }

        private void ShowW1103LogoAdministration()
        {
            // Opens a hub with two entries, left and right logo, each tied to its own management
            // dialog.
            ShowW1805Hub("9.6 " + W1102LeftLogo.T("ManageLogos"), new Tuple<string, EventHandler>[] {
                Tuple.Create<string, EventHandler>(W1102LeftLogo.T("ManageLeft"), delegate { ShowW1103LeftLogoDialog(); }),
                Tuple.Create<string, EventHandler>(W500Localization.T("Rechtes Logo verwalten"), delegate { ShowW1703RightLogoDialog(); })
            });
        }

        private void ShowW1103LeftLogoDialog()
        {
            // If the left logo cannot be edited, the user is only told it is locked.
            if (!W1102LeftLogo.CanEdit)
            {
                W500Localization.ShowMessage(W1102LeftLogo.T("Locked"), W1102LeftLogo.T("ManageLeft"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Yes picks a new logo, No removes the current one, and Cancel changes nothing.
            DialogResult result = W500Localization.ShowMessage(W1102LeftLogo.T("ManagePrompt"), W1102LeftLogo.T("ManageLeft"),
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                // A confirmation appears only when Choose reports success, so cancelling the
                // picker stays silent.
                if (W1102LeftLogo.Choose(this, DataSubfolder))
                    W500Localization.ShowMessage(W1102LeftLogo.T("Saved"));
            }
            else if (result == DialogResult.No && W1102LeftLogo.Remove(DataSubfolder))
            {
                W500Localization.ShowMessage(W1102LeftLogo.T("Removed"));
            }
        }

        private void ShowW1703RightLogoDialog()
        {
            // When the edition fixes the right logo, the dialog only reports that and stops.
            if (!W1703EditionConfig.RightLogoEditable)
            {
                W500Localization.ShowMessage(W500Localization.T("Das rechte Logo ist in dieser Ausgabe fest hinterlegt."),
                    W500Localization.T("Logo"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DialogResult result = W500Localization.ShowMessage(
                W500Localization.T("Ja: neues rechtes Logo auswählen.\r\nNein: vorhandenes rechtes Logo entfernen.\r\nAbbrechen: nichts ändern."),
                W500Localization.T("Rechtes Logo verwalten"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                // The saved right logo is shown only after a restart, as the message tells the
                // user.
                if (W1703RightLogo.Choose(this, DataSubfolder))
                    W500Localization.ShowMessage(W500Localization.T("Das rechte Logo wurde gespeichert. Es wird nach dem Neustart angezeigt."));
            }
            else if (result == DialogResult.No)
            {
                // For the right logo, the removal confirmation follows this call without checking
                // any outcome.
                W1703RightLogo.Remove(DataSubfolder);
                W500Localization.ShowMessage(W500Localization.T("Das rechte Logo wurde entfernt. Die Position bleibt frei editierbar."));
            }
        }

        private bool IsW1800StarterExchangeEnabled()
        {
            // Loads the settings afresh on every call instead of caching them, so the value
            // reflects what is currently stored in the data folder.
            return W1800Storage.LoadSettings(dataDirectory).StarterExchangeEnabled;
        }
    }
}
