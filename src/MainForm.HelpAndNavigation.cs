/*
 * Builds several modal dialogs and the workspace navigation of the main form: a settings dialog
 * that edits one communication settings object and saves it on request, and a help center with a
 * card for each installed document and a row of action buttons. Tracks unsaved W-03 participant
 * input by comparing a text fingerprint of the fields with a snapshot taken after each load or
 * save, and asks before that input is lost. Navigation to a workspace section scrolls at once, or
 * is stored and later run by ActivatePendingW1805Workspace while the form is transparent or a
 * modal dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Loads the settings from dataDirectory, shows them in a 4-column, 5-row grid and writes
        /// them back only from the Save handler, so leaving with Zurück or the close box leaves the
        /// stored file untouched.
        /// </summary>
        private void ShowW2007CommunicationSettings()
        {
            var settings = W2007CommunicationStorage.Load(dataDirectory);
            using (var form = new Form())
            {
                form.Text = "9.7 " + W2007Text.T("E-Mail- und Ausgabeeinstellungen");
                form.StartPosition=FormStartPosition.CenterParent;
                form.Size=new Size(1000,390);
                form.MinimumSize=new Size(860,350);

                // Label columns are fixed at 190 and 240 px and the two input columns split the
                // rest evenly. Because the grid does not grow, every control must be placed inside
                // these five rows.
                var layout=new TableLayoutPanel{Dock=DockStyle.Fill,AutoScroll=true,Padding=new Padding(16),ColumnCount=4,RowCount=5,GrowStyle=TableLayoutPanelGrowStyle.FixedSize};
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,190));
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,240));
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));
                for(int i=0;i<3;i++) layout.RowStyles.Add(new RowStyle(SizeType.Absolute,52));
                // Rows 0 to 2 are fixed at 52 px, row 3 with the note takes all leftover height,
                // and row 4 holds the buttons at 64 px.
                layout.RowStyles.Add(new RowStyle(SizeType.Percent,100));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute,64));

                var enabled=new CheckBox{Checked=settings.Enabled,Dock=DockStyle.Fill,Text="Bereich 8.0 aktiv"};
                var defaultMode=new ComboBox{Dock=DockStyle.Fill,DropDownStyle=ComboBoxStyle.DropDownList};
                defaultMode.Items.AddRange(new object[]{"E-Mail-Programm","PDF"});
                defaultMode.SelectedItem=settings.DefaultOutputMode;
                var internalRecipients=new TextBox{Dock=DockStyle.Fill,Text=settings.InternalRecipients};
                // The stored day count is clamped to 0..3650 before it reaches the box. For
                // example, -5 becomes 0 and 5000 becomes 3650.
                var retention=new W3DataTools.NumberBox{Dock=DockStyle.Left,Width=140,Minimum=0,Maximum=3650,Value=Math.Min(3650,Math.Max(0,settings.RetentionDays))};
                var note=new Label{Dock=DockStyle.Fill,AutoSize=false,TextAlign=ContentAlignment.MiddleLeft,Text="W baut keine Internetverbindung auf und versendet nichts automatisch. E-Mail-Ausgaben werden als Entwurf an Ihr Standard-Mailprogramm übergeben; dort prüfen und senden Sie selbst."};

                AddW2007PairRow(layout,0,"Funktionsschalter",enabled,"Standard-Ausgabe",defaultMode);
                AddW2007WideRow(layout,1,"Interne Empfänger",internalRecipients);
                // An empty label fills the right half of this row, so the pair helper gets a
                // control for both of its cells.
                AddW2007PairRow(layout,2,"Aufbewahrung in Tagen (0 = unbegrenzt)",retention,"",new Label());
                layout.Controls.Add(note,0,3); layout.SetColumnSpan(note,4);

                var buttons=new FlowLayoutPanel{Dock=DockStyle.Fill,FlowDirection=FlowDirection.RightToLeft};
                var save=MakeButton(W2007Text.T("Speichern"),null,true);
                var cancel=MakeButton("← "+W2007Text.T("Zurück"),(a,b)=>form.Close(),false);
                // Copies the control values into the loaded settings object in place. Recipients
                // are trimmed and the day count is cast to int.
                Action apply=()=>{settings.Enabled=enabled.Checked;settings.DefaultOutputMode=Convert.ToString(defaultMode.SelectedItem);settings.InternalRecipients=internalRecipients.Text.Trim();settings.RetentionDays=(int)retention.Value;};
                // If apply or Save throws, the message is shown and the dialog stays open for
                // correction. The dialog closes only after a successful save, although apply has
                // already changed the in-memory object.
                save.Click+=(a,b)=>{try{apply();W2007CommunicationStorage.Save(dataDirectory,settings);W500Localization.ShowMessage("Einstellungen wurden gespeichert.");form.Close();}catch(Exception ex){W500Localization.ShowMessage(ex.Message,"Einstellungen",MessageBoxButtons.OK,MessageBoxIcon.Error);}};
                // The panel flows right to left, so the first control added (cancel) sits
                // rightmost and save sits to its left.
                buttons.Controls.Add(cancel);buttons.Controls.Add(save);
                layout.Controls.Add(buttons,0,4); layout.SetColumnSpan(buttons,4);
                form.Controls.Add(layout);
                W400ThemeManager.ShowDialogPrepared(form,this);
            }
        }
        /// <summary>
        /// Looks up the path and page count for five document roles in the current document
        /// language, then stacks a status header, one card per document and a row of help actions.
        /// </summary>
        private void ShowHelpCenter()
        {
            using (var form = new Form())
            {
                string selectedLanguage = NormalizeDocumentLanguage(W500Localization.CurrentDocumentSuffix);
                int pageShort, pageStandard, pageComplete, pageFlyer, pageCombo;
                // A role that cannot be found yields "" and 0 pages, and its card then disables
                // its buttons and shows the missing-document text.
                string shortPath = ExternalDocumentPath(selectedLanguage, "KURZ", out pageShort);
                string standardPath = ExternalDocumentPath(selectedLanguage, "STANDARD", out pageStandard);
                string completePath = ExternalDocumentPath(selectedLanguage, "KOMPLETT", out pageComplete);
                string flyerPath = ExternalDocumentPath(selectedLanguage, "FLYER", out pageFlyer);
                string comboPath = ExternalDocumentPath(selectedLanguage, "COMBO", out pageCombo);
                // This flag chooses between the revision text and the no-documents text in the
                // header, and it enables or disables the folder button.
                bool hasDocuments = W6328DocumentUpdater.HasInstalledDocumentSet;
                form.Text = W6400Text.T("HelpCenterForm");
                form.StartPosition = FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.Sizable;
                form.MinimizeBox = false;
                form.MaximizeBox = true;
                form.ClientSize = new Size(1080, 780);
                form.MinimumSize = new Size(920, 650);
                form.AutoScaleMode = AutoScaleMode.Dpi;

                var root = new W2101HelpStack { Dock = DockStyle.Fill, Padding = new Padding(20) };
                W5209ResponsiveLayout.PreserveReadableLayout(root);
                W5209ResponsiveLayout.SuppressOuterFormScroll(form);
                string statusText = (W6400Text.T("HelpCenterTitle") + "\n" + W6400Text.T("LabelInternalVersion") + ": A02533  ·  " + W6400Text.T("HelpDocumentLanguage") + ": " + W500Localization.CurrentLanguageName + "  ·  " + (hasDocuments ? W6400Text.T("DocumentRevision") + ": " + W6328DocumentUpdater.DocumentRevisionText : W6400Text.T("HelpNoDocuments")));
                var status = new Label { Text = statusText, AutoEllipsis = false, Font = new Font("Segoe UI", 14.5f, System.Drawing.FontStyle.Bold), ForeColor = Color.FromArgb(11, 78, 162), TextAlign = ContentAlignment.MiddleLeft, Tag = "NO_LOCALIZE" };
                SetW6400Help(status, "HelpCenterStatus");
                root.Controls.Add(status);
                root.Controls.Add(MakeDocumentCard("W-11-02-00 Kurzhandbuch", DocumentDescription(pageShort, W6400Text.T("HelpShortManual")), shortPath, "W-11-02-80 Öffnen", false));
                root.Controls.Add(MakeDocumentCard("W-11-01-20 Standardhandbuch", DocumentDescription(pageStandard, W6400Text.T("HelpStandardManual")), standardPath, "W-11-01-80 Öffnen", false));
                root.Controls.Add(MakeDocumentCard("W-11-03-00 Kompletthandbuch", DocumentDescription(pageComplete, W6400Text.T("HelpCompleteManual")), completePath, "W-11-03-80 Öffnen", false));
                // Only the flyer and the combo card pass allowShare, so only they get WhatsApp and
                // E-Mail buttons. The three manuals show the document-folder note instead.
                root.Controls.Add(MakeDocumentCard("W-11-04-00 Aktueller W-Flyer", DocumentDescription(pageFlyer, W6400Text.T("HelpFlyer")), flyerPath, "W-11-04-80 Öffnen", true));
                // combo is true only here, and it switches the share captions to their W6400Text
                // entries.
                root.Controls.Add(MakeDocumentCard(W6400Text.T("HelpComboTitle"), DocumentDescription(pageCombo, W6400Text.T("HelpComboDescription")), comboPath, W6400Text.T("HelpComboOpen"), true, true));

                var actions = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = true };
                var folder = MakeHelpActionButton("W-11-05-00 Dokumentordner öffnen");
                folder.Click += (a,b) => OpenExternalDocumentFolder(selectedLanguage);
                folder.Enabled = hasDocuments;
                var fields = MakeHelpActionButton("W-11-06-00 Feldkennungen und Feldhilfe");
                fields.Click += (a,b) => ShowFieldHelpOverview();
                var logbook = MakeHelpActionButton("W-11-07-00 " + W2510History.MenuText);
                logbook.Click += (a,b) => ShowProgramHistory();
                var glossary = MakeHelpActionButton(W6400Text.T("OpenGlossary"));
                glossary.Tag="NO_LOCALIZE";
                glossary.Click += (a,b) => ShowW6400Glossary();
                var close = MakeHelpActionButton("← Zurück");
                close.Click += (a,b) => form.Close();
                // These widths replace the 220 px default set by MakeHelpActionButton.
                folder.Width = 190; fields.Width = 200; logbook.Width = 175; glossary.Width = 205; close.Width = 130;
                SetW6400Help(folder, "TipDocumentFolder");
                SetW6400Help(fields, "TipFieldHelp");
                SetW6400Help(logbook, "TipProgramHistory");
                SetW6400Help(glossary, "TipGlossary");
                var crest = MakeHelpActionButton("Wappen-Info");
                crest.Click += (a,b) => W2530CrestInfo.Show(form);
                // Added first, so the crest button leads the left-to-right action row.
                actions.Controls.Add(crest);
                actions.Controls.Add(folder); actions.Controls.Add(fields); actions.Controls.Add(logbook); actions.Controls.Add(glossary); actions.Controls.Add(close);
                root.Controls.Add(actions);
                form.Controls.Add(root);
                // Localization and theme are applied before the first layout pass. Layout runs
                // again on Shown, once the dialog has its final size.
                W500Localization.Apply(form);
                W400ThemeManager.ApplyNow(form);
                root.PerformLayout();
                form.Shown += (a,b) => root.PerformLayout();
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }
        /// <summary>
        /// Wraps TryGetDocumentPath. On failure it forces path "" and pages 0, which are the values
        /// the card and DocumentDescription treat as a missing document.
        /// </summary>
        private static string ExternalDocumentPath(string languageCode, string role, out int pages)
        {
            string path;
            if (W6328DocumentUpdater.TryGetDocumentPath(languageCode, role, out path, out pages)) return path;
            pages = 0; return "";
        }
        private static string DocumentDescription(int pages, string installedDescription)
        {
            // Any count of zero or less gives the missing text and ignores installedDescription.
            // For example, 12 gives "12 " + the Pages text + " - " + installedDescription.
            return pages <= 0 ? W6400Text.T("HelpDocumentMissing") : pages.ToString() + " " + W6400Text.T("Pages") + " - " + installedDescription;
        }
        /// <summary>
        /// Builds one document card with a title, a description and an action row. The open button
        /// and both share buttons are disabled when filePath is blank. The description doubles as
        /// tooltip and accessible description for the open button or the note.
        /// </summary>
        private Control MakeDocumentCard(string titleText, string description, string filePath, string openText, bool allowShare, bool combo = false)
        {
            var card = new W2101HelpCard { Padding = new Padding(12), Margin = new Padding(0, 6, 0, 6), BorderStyle = BorderStyle.FixedSingle };
            var title = new Label { Text = W500Localization.ProgramText(titleText), Font = new Font("Segoe UI", 12f, System.Drawing.FontStyle.Bold), ForeColor = Color.FromArgb(16, 109, 89), AutoEllipsis = false, Tag = "NO_LOCALIZE" };
            var label = new Label { Text = description, Font = new Font("Segoe UI", 11f), AutoEllipsis = false, Tag = "NO_LOCALIZE" };
            var actions = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = true, Margin = new Padding(0, 8, 0, 0) };
            var open = MakeHelpActionButton(openText);
            // Each lambda captures its own card's filePath, so every card opens or shares its own
            // document.
            open.Click += (a,b) => OpenExternalDocument(filePath);
            open.Enabled = !string.IsNullOrWhiteSpace(filePath);
            open.AccessibleDescription = description;
            fieldToolTip.SetToolTip(open, description);
            actions.Controls.Add(open);
            if (allowShare)
            {
                var whatsapp = MakeHelpActionButton(combo ? W6400Text.T("HelpComboWhatsApp") : "W-11-04-81 WhatsApp");
                whatsapp.Click += (a,b) => ShareExternalFlyerViaWhatsApp(filePath);
                var email = MakeHelpActionButton(combo ? W6400Text.T("HelpComboEmail") : "W-11-04-82 E-Mail");
                email.Click += (a,b) => ShareExternalFlyerViaEmail(filePath);
                whatsapp.Enabled = !string.IsNullOrWhiteSpace(filePath);
                email.Enabled = !string.IsNullOrWhiteSpace(filePath);
                SetW6400Help(whatsapp, "TipManualShare");
                SetW6400Help(email, "TipManualShare");
                actions.Controls.Add(whatsapp);
                actions.Controls.Add(email);
            }
            else
            {
                var noShare = new Label { Text = W500Localization.ProgramText("PDF im Dokumentordner"), Font = new Font("Segoe UI", 10.5f, System.Drawing.FontStyle.Italic), AutoEllipsis = false, Tag = "NO_LOCALIZE", Margin = new Padding(8) };
                noShare.AccessibleDescription = description;
                fieldToolTip.SetToolTip(noShare, description);
                actions.Controls.Add(noShare);
            }
            card.Controls.Add(title); card.Controls.Add(label); card.Controls.Add(actions);
            return card;
        }
        private Button MakeHelpActionButton(string text)
        {
            // AutoSize is off and the size is fixed at 220x44, so callers and ArrangeHelpActions
            // can set the final size themselves.
            return new Button { Text = W500Localization.ProgramText(text), Tag = "NO_LOCALIZE", AutoSize = false, Width = 220, Height = 44, Font = new Font("Segoe UI", 11f, System.Drawing.FontStyle.Bold), Padding = new Padding(10, 6, 10, 6), Margin = new Padding(4), AutoEllipsis = false, UseCompatibleTextRendering = false, UseVisualStyleBackColor = true };
        }

        /// <summary>
        /// Measures the control's text word-wrapped to width minus horizontal padding, with
        /// unlimited height. NoPrefix keeps '&amp;' literal. Math.Max(1, …) keeps the wrap width
        /// positive when padding exceeds width.
        /// </summary>
        private static Size MeasureHelpText(Control control, int width)
        {
            using (var graphics = control.CreateGraphics())
            {
                Size measured = TextRenderer.MeasureText(graphics, control.Text ?? "", control.Font,
                    new Size(Math.Max(1, width - control.Padding.Horizontal), int.MaxValue),
                    TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);
                // The width is capped at the requested width, and the height adds vertical padding
                // plus 4 px. Example: width 200 with padding 10/6 and text measured at 150x40
                // gives Min(200, 170) = 170 by 40 + 12 + 4 = 56.
                return new Size(Math.Min(width, measured.Width + control.Padding.Horizontal), measured.Height + control.Padding.Vertical + 4);
            }
        }

        /// <summary>
        /// Lays the children out the way a wrapping flow panel would and returns the total height.
        /// With arrange false it only computes; with true it also resizes each child. Each child is
        /// measured unwrapped, given 12 px slack, clamped between its minimum width and the row
        /// width, then re-measured at that width for its wrapped height.
        /// </summary>
        private static int ArrangeHelpActions(FlowLayoutPanel actions, int width, bool arrange)
        {
            // y starts at the panel's top plus bottom padding, and the returned value adds only
            // the last row's height to it.
            int rowWidth = 0, rowHeight = 0, y = actions.Padding.Vertical;
            int available = Math.Max(1, width - actions.Padding.Horizontal);
            foreach (Control child in actions.Controls)
            {
                int maxWidth = Math.Max(1, available - child.Margin.Horizontal);
                Size full = MeasureHelpText(child, 32767);
                int childWidth = Math.Min(maxWidth, Math.Max(child.MinimumSize.Width, full.Width + 12));
                Size measured = MeasureHelpText(child, childWidth);
                // Buttons get 8 extra pixels of height over the measured text, while other
                // controls get none.
                int childHeight = Math.Max(child.MinimumSize.Height, measured.Height + (child is Button ? 8 : 0));
                if (arrange) child.Size = new Size(childWidth, childHeight);
                int itemWidth = childWidth + child.Margin.Horizontal, itemHeight = childHeight + child.Margin.Vertical;
                // A new row starts only when the current row already holds something. An item
                // wider than the space therefore sits alone on its own row. Example: with 400
                // available, items of 198 and 258 give 198 + 258 = 456 > 400, so the second item
                // wraps.
                if (rowWidth > 0 && rowWidth + itemWidth > available) { y += rowHeight; rowWidth = 0; rowHeight = 0; }
                rowWidth += itemWidth; rowHeight = Math.Max(rowHeight, itemHeight);
            }
            return y + rowHeight;
        }



        /// <summary>
        /// Joins the trimmed W-03 field values, the stored participant attributes and the selected
        /// id with '|'. Any difference from the saved snapshot counts as unsaved input. Returns ""
        /// while the entry controls are not yet built.
        /// </summary>
        private string W1805ParticipantFingerprint()
        {
            if (txtStartNumber==null) return "";
            var sb=new System.Text.StringBuilder();
            sb.Append((txtStartNumber.Text??"").Trim()).Append('|');
            sb.Append((txtFirstName.Text??"").Trim()).Append('|');
            sb.Append((txtLastName.Text??"").Trim()).Append('|');
            sb.Append((cmbParticipantClub.Text??"").Trim()).Append('|');
            // Empty boxes at the end are left out: a new discipline rebuilds the boxes with another
            // count, which is no W-03 input of its own.
            sb.Append(string.Join(";",seriesValueInputs.Select(input=>(input.Text??"").Trim())).TrimEnd(';'));
            // Booleans are appended as True or False, and a missing checkbox counts as False.
            sb.Append('|').Append(chkUseCorrectedTotal!=null && chkUseCorrectedTotal.Checked);
            // Numbers are written with the invariant culture, so the string for the same value
            // does not depend on the UI culture.
            sb.Append('|').Append(numCorrectedTotal==null?"":numCorrectedTotal.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append('|').Append(txtTotalCorrectionReason==null?"":(txtTotalCorrectionReason.Text??"").Trim());
            sb.Append('|').Append(chkTieDistanceEntered!=null && chkTieDistanceEntered.Checked);
            sb.Append('|').Append(numTieDistance==null?"":numTieDistance.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append('|').Append(numManualPriority==null?"":numManualPriority.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append('|').Append(txtParticipantNote==null?"":(txtParticipantNote.Text??"").Trim());
            sb.Append('|').Append(participantBirthDate??"");
            sb.Append('|').Append(participantGender??"");
            sb.Append('|').Append(participantValueClass??"");
            sb.Append('|').Append(participantExecution??"");
            sb.Append('|').Append(participantSight??"");
            sb.Append('|').Append(participantTeam??"");
            // The selected id is part of the fingerprint, so selecting another participant without
            // reloading the fields also counts as a change.
            sb.Append('|').Append(selectedParticipantId??"");
            return sb.ToString();
        }

        private void W1805MarkParticipantDraftClean()
        {
            // Records the current field state as the baseline that counts as saved.
            w1805ParticipantSnapshot=W1805ParticipantFingerprint();
        }

        private bool W1805HasParticipantDraft()
        {
            // Compared ordinally, with a null snapshot treated as "". There is never a draft while
            // the entry controls do not exist.
            return txtStartNumber!=null && !string.Equals(w1805ParticipantSnapshot??"", W1805ParticipantFingerprint(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true when the caller may go on with nextAction. No check is made in read-only
        /// mode, while loading, or when nothing differs. Cancel is the default button and returns
        /// false. No reloads the stored participant and goes on. Yes adds or updates depending on
        /// whether a participant is selected.
        /// </summary>
        private bool W1805ConfirmParticipantDraft(string nextAction)
        {
            if (readOnlyMode || isLoadingControls || !W1805HasParticipantDraft()) return true;
            var answer=W500Localization.ShowMessage("In W-03 stehen noch nicht übernommene Angaben.\n\nJa: Angaben jetzt speichern\nNein: Angaben verwerfen\nAbbrechen: "+nextAction+" nicht ausführen","W-03 Eingaben noch nicht übernommen",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button3);
            if (answer==DialogResult.Cancel) return false;
            if (answer==DialogResult.No) { W1805ReloadParticipantDraft(); return true; }
            if (string.IsNullOrWhiteSpace(selectedParticipantId)) AddParticipant(); else UpdateParticipant();
            // Goes on only if the fields now match the snapshot, so a save that did not take
            // cancels the pending action.
            return !W1805HasParticipantDraft();
        }

        private void W1805ReloadParticipantDraft()
        {
            // Looks the selected id up in the current competition. A missing competition, a
            // missing list or no match clears the fields instead.
            ParticipantResult p=current==null || current.Participants==null?null:current.Participants.FirstOrDefault(x=>x!=null && x.Id==selectedParticipantId);
            if (p==null) ClearParticipantFields(); else W1805LoadParticipantToFields(p);
            W1805MarkParticipantDraftClean();
        }

        private void W1805LoadParticipantToFields(ParticipantResult p)
        {
            if (p==null) return;
            // The previous loading flag is saved and restored in finally, so a nested call does
            // not end an outer load. The confirm check is skipped while the flag is set.
            bool previous=isLoadingControls; isLoadingControls=true;
            try
            {
                selectedParticipantId=p.Id;
                txtStartNumber.Text=p.StartNumber; txtFirstName.Text=p.FirstName; txtLastName.Text=p.LastName; cmbParticipantClub.Text=p.Club;
                SetSeriesValueInputs(p.SeriesValues); chkUseCorrectedTotal.Checked=p.HasTotalCorrection;
                // Shows the corrected total when a correction exists and the calculated total
                // otherwise, clamped to the control's range.
                numCorrectedTotal.Value=Clamp(p.HasTotalCorrection?p.CorrectedTotal:p.CalculatedTotal,numCorrectedTotal.Minimum,numCorrectedTotal.Maximum);
                txtTotalCorrectionReason.Text=p.TotalCorrectionReason??""; UpdateTotalCorrectionUi();
                UpdateTotalDisplay(); numTieDistance.Value=Clamp(p.TieDistanceMm,numTieDistance.Minimum,numTieDistance.Maximum);
                chkTieDistanceEntered.Checked=p.TieDistanceEntered; numManualPriority.Value=Clamp(p.ManualPriority,numManualPriority.Minimum,numManualPriority.Maximum);
                // An empty value class becomes "Offene Wertung", so the fingerprint after loading
                // holds that text rather than "".
                txtParticipantNote.Text=p.Note??""; participantBirthDate=p.BirthDate??""; participantGender=p.Gender??""; participantValueClass=string.IsNullOrWhiteSpace(p.ValueClass)?"Offene Wertung":p.ValueClass; participantExecution=p.Execution??""; participantSight=p.Sight??""; participantTeam=p.Team??"";
            }
            finally { isLoadingControls=previous; }
            // The snapshot is taken after the flag is restored, so it reflects exactly the loaded
            // values.
            W1805MarkParticipantDraftClean();
        }

        /// <summary>
        /// While the form is fully transparent, or a visible modal dialog owned by this form or by
        /// its owner is open, stores the target and status and closes that dialog. The scroll then
        /// runs later through ActivatePendingW1805Workspace. Otherwise it scrolls now.
        /// </summary>
        private void W1805GoTo(Control control,string status)
        {
            if (control==null || mainLayout==null) return;
            // LastOrDefault picks the most recently opened matching dialog, and only that one is
            // closed.
            Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(form => form != this && form != Owner
                    && form.Visible && form.Modal && (form.Owner == this || (Owner != null && form.Owner == Owner)));
            if (Opacity <= 0 || modal != null)
            {
                w1805PendingWorkspaceTarget = control;
                w1805PendingWorkspaceStatus = status;
                if (modal != null) modal.Close();
                return;
            }
            ScrollW1805WorkspaceTo(control, status);
        }

        /// <summary>
        /// True while a stored navigation target waits to be applied.
        /// </summary>
        internal bool HasPendingW1805Workspace { get { return w1805PendingWorkspaceTarget != null; } }

        /// <summary>
        /// Brings the target into view, then sets the vertical scroll to the target's top plus the
        /// layout's top margin, with x = 0. It then focuses the target and shows the status. A
        /// disposed or null target is ignored.
        /// </summary>
        private void ScrollW1805WorkspaceTo(Control target, string status)
        {
            if (target == null || target.IsDisposed) return;
            if (mainViewport != null)
            {
                mainViewport.ScrollControlIntoView(target);
                mainViewport.AutoScrollPosition = new Point(0, Math.Max(0, target.Top + mainLayout.Margin.Top));
            }
            else mainLayout.ScrollControlIntoView(target);
            target.Focus();
            UpdateStatus(status);
        }

        /// <summary>
        /// Does nothing while the form is hidden or transparent, so the pending target is kept. The
        /// fields are cleared before scrolling, so a second call finds a null target and returns at
        /// once.
        /// </summary>
        internal void ActivatePendingW1805Workspace()
        {
            if (!this.Visible || Opacity <= 0) return;
            Control target = w1805PendingWorkspaceTarget;
            string status = w1805PendingWorkspaceStatus;
            w1805PendingWorkspaceTarget = null;
            w1805PendingWorkspaceStatus = null;
            ScrollW1805WorkspaceTo(target, status);
        }

        /// <summary>
        /// Each of these three section entries navigates through W1805GoTo and therefore follows
        /// its deferral rules.
        /// </summary>
        private void ShowW1805EntrySection(){W1805GoTo(entryGroupControl,"3.1 Ergebniserfassung - W-03");}

        private void ShowW1805ControlSection(){W1805GoTo(participantGroupControl,"3.2 Teilnehmer und Ergebnisse kontrollieren - W-04");}

        private void ShowW1805RankingSection(){W1805GoTo(rankingGroupControl,"3.3 Vorläufige Rangliste - W-05");}

        /// <summary>
        /// Hub buttons fill their cell and never shrink below 250x62.
        /// </summary>
        private Button W1805HubButton(string text,EventHandler click,bool primary)
        {
            Button b=MakeButton(text,click,primary);
            b.Dock=DockStyle.Fill;
            b.Margin=new Padding(8);
            b.MinimumSize=new Size(250,62);
            b.Font=new Font("Segoe UI",10.0f,System.Drawing.FontStyle.Bold);
            return b;
        }

        private void ShowW1805NominationsHub()
        {
            // Each tuple pairs a button caption with the click handler that opens that function.
            ShowW1805Hub("2.0 Mitglieder, Starts und Meldungen",
                Tuple.Create<string,EventHandler>("2.1 Mitglieder und gemeldete Starts",(a,b)=>ShowMembersAndStarts()),
                Tuple.Create<string,EventHandler>("2.2 Digitaler W-zu-W-Starterlistenaustausch",(a,b)=>ShowW1800StarterExchange()),
                Tuple.Create<string,EventHandler>("2.3 Excel-Meldevorlage erstellen",(a,b)=>CreateExcelRegistrationTemplate()),
                Tuple.Create<string,EventHandler>("2.4 Excel-Meldung importieren",(a,b)=>ImportExcelRegistration()));
        }

        private void ShowW1805AnalysisHub()
        {
            ShowW1805Hub("3.0 Ergebnisse und Auswertungen",
                Tuple.Create<string,EventHandler>("3.1 Ergebniserfassung - W-03",(a,b)=>ShowW1805EntrySection()),
                Tuple.Create<string,EventHandler>("3.2 Teilnehmer und Ergebnisse kontrollieren - W-04",(a,b)=>ShowW1805ControlSection()),
                Tuple.Create<string,EventHandler>("3.3 Vorläufige Rangliste - W-05",(a,b)=>ShowW1805RankingSection()),
                Tuple.Create<string,EventHandler>("3.4 Leistungszentrum und Mitgliedervergleich",(a,b)=>ShowW1800PerformanceCenter()),
                Tuple.Create<string,EventHandler>("Leistungsentwicklung",(a,b)=>ShowW1101PersonalDevelopment()),
                Tuple.Create<string,EventHandler>("Wettkämpfe außerhalb",(a,b)=>ShowW1101ExternalCompetitions()));
        }

        private void ShowW1805OutputHub()
        {
            ShowW1805Hub("7.0 Druck, PDF und CSV",
                Tuple.Create<string,EventHandler>("7.1 Rangliste drucken oder als PDF ausgeben",(a,b)=>PrintRanking()),
                Tuple.Create<string,EventHandler>("7.2 Daten als CSV exportieren",(a,b)=>ExportCsv()),
                Tuple.Create<string,EventHandler>("7.3 "+W2510FormatsText.T("Title"),(a,b)=>ShowW2510Formats()));
        }
    }
}
