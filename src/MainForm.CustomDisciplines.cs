/*
 * Builds two modal dialogs for the main form: an editor for self-defined shooting disciplines, and
 * a tabbed dialog for certificates. In the editor, a filtered list sits on the left and an input
 * grid on the right. The local lambdas share one `selected` variable: null means a new record is
 * being entered, otherwise it is the record loaded from the list. Saving and hiding follow the
 * same order. They clone the whole data set, change the record through
 * `W6400FreeDisciplineService`, persist with `SaveData`, and on any exception hand the clone to
 * the recovery routine and reset the editor. `NextCustomCode` proposes the code used for new
 * records and for renamed foreign variants.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        #region Methods / Teil A

        /// <summary>
        /// Opens the discipline editor and blocks until it closes; in read-only mode it shows the
        /// expiry notice and builds nothing.
        /// </summary>
        private void ShowCustomDisciplines()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            using (Form f = new Form())
            {
                f.Text = W6400Text.T("CustomDisciplineEditor");
                f.StartPosition = FormStartPosition.CenterParent;
                f.Size = new Size(1160, 650); // Dialog kompakt, damit Bearbeitung und Speichern bei 125 % sichtbar bleiben.
                f.MinimumSize = new Size(940, 560); // Mindestgröße passend zur Dialoghöhe.
                f.AutoScaleMode = AutoScaleMode.Dpi;
                f.AutoScroll = false;
                W5209ResponsiveLayout.SuppressOuterFormScroll(f);

                // The left panel is fixed, so enlarging the dialog only widens the input grid.
                SplitContainer sc = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 335, FixedPanel = FixedPanel.Panel1 };
                ComboBox viewMode = new ComboBox { Dock = DockStyle.Top, Height = 34, DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Segoe UI", 9.5f), Tag = "NO_LOCALIZE" };
                viewMode.Items.AddRange(new object[] { W6400Text.T("OnlyMine"), W6400Text.T("AllCustom") });
                viewMode.SelectedIndex = 0;
                CheckBox showHidden = new CheckBox { Dock = DockStyle.Top, Height = 32, Text = W6400Text.T("ShowHiddenDisciplines"), Padding = new Padding(4, 3, 0, 0), Tag = "NO_LOCALIZE" };
                ListBox list = new ListBox { Dock = DockStyle.Fill, Font = new Font("Segoe UI", 10f), Tag = "NO_LOCALIZE" };
                sc.Panel1.Padding = new Padding(10);
                // The Fill-docked list is added first and the Top-docked controls after it, so
                // WinForms docks the later ones first. The scope combo then ends up topmost, the
                // checkbox below it, and the list fills the rest.
                sc.Panel1.Controls.Add(list); sc.Panel1.Controls.Add(showHidden); sc.Panel1.Controls.Add(viewMode);
                // Column pairs are label/field, label/field; rows 0 to 5 hold the fields, row 6
                // the stretching note and row 7 the action buttons.
                TableLayoutPanel grid = new TableLayoutPanel
                {
                    Name = "WCustomDisciplinesTable",
                    Tag = "W5209-NoAutoScroll",
                    Dock = DockStyle.Fill,
                    ColumnCount = 4,
                    RowCount = 8,
                    Padding = new Padding(12),
                    GrowStyle = TableLayoutPanelGrowStyle.FixedSize,
                    AutoScroll = false,
                    AutoScrollMinSize = Size.Empty // Kein interner Innenscroll; die restlichen Felder und Kontrollen bleiben im Dialog erreichbar.
                };
                grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 115)); grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 125)); grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                for (int r = 0; r < 6; r++) grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 42)); // Native Feldhöhe statt 44 px, damit die kompakte Maske trotz 72-pt-Schrift nicht durch den Button abgeschnitten wirkt.
                // Only this row is percentage-sized, so all extra height goes to the note box.
                grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
                // The weapon types are fixed German entries, and the selected text is stored as-is
                // in `WeaponType`; a stored value outside this list is still set through
                // `weapon.Text` when a record is loaded.
                TextBox code = NewText(), name = NewText(); ComboBox weapon = NewCombo(); weapon.Items.AddRange(new object[] { "Kurzwaffe", "Langwaffe", "Flinte", "Halbautomatische Flinte", "Druckluft", "Vorderlader" }); W500Localization.SetToolTip(fieldToolTip, code, "Kennung der eigenen Disziplin. Der Punkt ist das bevorzugte Trennzeichen, zum Beispiel K.23.LV. Leerzeichen, Bindestrich und Schrägstrich werden bei der Sortierung ebenfalls erkannt.");
                // Ranges: series 1–100 (default 1), shots 1–500 (default 10), maximum per shot
                // 1.0–100.0 (default 10.0) with one decimal place; `clear` resets to these same
                // defaults.
                TextBox caliber = NewText(), distance = NewText(); NumericUpDown series = NewNumber(1, 100, 1), shots = NewNumber(1, 500, 10), max = NewNumber(1.0m, 100.0m, 10.0m); max.DecimalPlaces = 1;
                TextBox time = NewText(), position = NewText(), target = NewText(); TextBox note = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.None, WordWrap = true }; // Bemerkung nicht als zusätzlichen Innenscroll anbieten; der volle Kompaktdialog ist ebenfalls nicht überlaufend.
                AddCompactPairRow(grid, 0, "", "Kürzel", code, "", "Waffenart", weapon);
                AddCompactWideRow(grid, 1, "", "Bezeichnung", name);
                AddCompactPairRow(grid, 2, "", "Kaliber", caliber, "", "Entfernung", distance);
                // Die kompakte Serienleiste lag in der Sortieransicht im Positions-Paar; dadurch
                // konnten die zusätzlichen Wettbewerbsfelder überdeckt wirken. Jetzt belegt sie bewusst
                // die volle Breite der Zeile Serien/Schritte, damit keine Überlagerung mehr möglich ist.
                TableLayoutPanel inline = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 6, RowCount = 1, Margin = new Padding(0), GrowStyle = TableLayoutPanelGrowStyle.FixedSize };
                inline.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70)); inline.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33));
                inline.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120)); inline.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33));
                inline.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 125)); inline.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 34));
                inline.Controls.Add(NewRightLabel("Serien"), 0, 0); inline.Controls.Add(series, 1, 0);
                inline.Controls.Add(NewRightLabel("Schüsse je Serie"), 2, 0); inline.Controls.Add(shots, 3, 0);
                inline.Controls.Add(NewRightLabel("Max. je Schuss"), 4, 0); inline.Controls.Add(max, 5, 0);
                grid.Controls.Add(inline, 0, 3); grid.SetColumnSpan(inline, 4); // Kein 380-px-Serien-Mindestformat; die gleiche Logik wie im Hauptformular passt auch bei Skalierung 125 %.
                AddCompactPairRow(grid, 4, "", "Zeit", time, "", "Anschlag", position);
                AddCompactWideRow(grid, 5, "", "Scheibe", target);
                AddCompactWideRow(grid, 6, "", "Bemerkung", note);
                TableLayoutPanel actions = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 1, GrowStyle = TableLayoutPanelGrowStyle.FixedSize, AutoScroll = false, Margin = new Padding(0), Padding = new Padding(0) }; // Vier gleich breite Aktionen statt 760 px, damit 125 % Darstellungsskalierung keine horizontale Überlappung erzwingt.
                // Die vier Aktionen benötigen eine komplette 25-%-Spalte; 22/28 % schnitten die 72-pt-Beschriftungen sichtbar ab.
                for (int percentActionColumn = 0; percentActionColumn < 4; percentActionColumn++) actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
                Button load = MakeButton(W6400Text.T("New"), null, false), save = MakeButton(W6400Text.T("Save"), null, true), hide = MakeButton(W6400Text.T("Hide"), null, false), back = MakeButton(W6400Text.T("Back"), null, false); back.Name = "WCustomDisciplinesBack";
                foreach (Button actionButton in new[] { load, save, hide, back })
                {
                    // Feste Schaltflächenmaße verhindern die in der Messung auffällige Kollision;
                    // die schlanke Buttonhöhe und der vertikale Rand halten Text und Hilfebox bei Skalierung 125 % ohne Rest.
                    actionButton.AutoSize = false; actionButton.MinimumSize = Size.Empty; actionButton.Dock = DockStyle.Fill; actionButton.Margin = new Padding(4, 3, 4, 3);
                    // The column index is the button's position in the array, so the buttons
                    // appear left to right as New, Save, Hide, Back.
                    actions.Controls.Add(actionButton, Array.IndexOf(new[] { load, save, hide, back }, actionButton), 0);
                }
                grid.Controls.Add(actions, 0, 7); grid.SetColumnSpan(actions, 4);
                Label identity = new Label { Dock = DockStyle.Top, Height = 54, Padding = new Padding(16, 7, 10, 4), Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(55, 65, 81), TextAlign = ContentAlignment.MiddleLeft, Tag = "NO_LOCALIZE" };
                SetW6400Help(viewMode, "TipDisciplineScope");
                SetW6400Help(showHidden, "TipShowHidden");
                SetW6400Help(list, "TipDisciplineEditorList");
                SetW6400Help(load, "TipDisciplineNew");
                SetW6400Help(save, "TipDisciplineSave");
                SetW6400Help(hide, "TipDisciplineHideAction");
                SetW6400Help(identity, "DefDisciplineId");
                // The grid is added before the Top-docked identity label, so the label takes the
                // upper edge and the grid fills below it.
                sc.Panel2.Controls.Add(grid); sc.Panel2.Controls.Add(identity); f.Controls.Add(sc);
                // Shared by all handlers below; every path that changes the list or filter resets
                // it to null so no stale record is edited.
                CustomDisciplineRecord selected = null;
                // Rebuilds the list from scratch and drops null entries. Index 0 of the scope
                // combo restricts the list to records submitted by the current customer, and
                // hidden records appear only when the checkbox is set. Sorting uses the natural
                // sort key first, then the raw code and then the name as tie-breakers.
                Action refresh = () =>
                {
                    list.Items.Clear();
                    IEnumerable<CustomDisciplineRecord> q = data.CustomDisciplines.Where(x => x != null);
                    if (viewMode.SelectedIndex == 0) q = q.Where(W6400FreeDisciplineService.IsSubmittedByCurrentCustomer);
                    if (!showHidden.Checked) q = q.Where(x => !x.Hidden);
                    foreach (CustomDisciplineRecord item in q.OrderBy(x => NaturalDisciplineSortKey(x.Code), StringComparer.OrdinalIgnoreCase).ThenBy(x => x.Code, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)) list.Items.Add(item);
                    list.DisplayMember = "SelectionText";
                };
                // Switches to new-record mode: it proposes the next free code, restores the field
                // defaults, shows the customer id in the header, and disables Hide because there
                // is nothing to hide yet.
                Action clear = () => { selected = null; code.Text = NextCustomCode(); name.Clear(); weapon.SelectedIndex = 0; caliber.Clear(); distance.Clear(); series.Value = 1; shots.Value = 10; max.Value = 10; time.Clear(); position.Clear(); target.Clear(); note.Clear(); identity.Text = W6400Text.F("NewOwnDiscipline", W1703EditionConfig.CustomerId); hide.Text = W6400Text.T("Hide"); hide.Enabled = false; };
                // Clearing the list can raise this event with no item, and the early return then
                // keeps the fields unchanged; metadata is ensured before the identity line reads
                // `DisciplineId` and the owner.
                list.SelectedIndexChanged += delegate
                {
                    selected = list.SelectedItem as CustomDisciplineRecord; if (selected == null) return;
                    W6400FreeDisciplineService.EnsureMetadata(selected);
                    code.Text = selected.Code; name.Text = selected.Name; weapon.Text = selected.WeaponType; caliber.Text = selected.Caliber; distance.Text = selected.Distance;
                    // Stored counts are clamped to each control's range, because setting
                    // `NumericUpDown.Value` outside Minimum/Maximum throws.
                    series.Value = Clamp(selected.SeriesCount, series.Minimum, series.Maximum); shots.Value = Clamp(selected.ShotsPerSeries, shots.Minimum, shots.Maximum); max.Value = Clamp(selected.MaxPerShot, max.Minimum, max.Maximum);
                    time.Text = selected.TimeText; position.Text = selected.Position; target.Text = selected.Target; note.Text = selected.Note;
                    // Two-line header; the origin part is appended only for records that carry an
                    // origin id, such as derived variants.
                    identity.Text = W6400Text.T("DisciplineIdLabel") + ": " + selected.DisciplineId + "\r\n" + W6400Text.T("CreatorLabel") + ": " + selected.OwnerCustomerId + (string.IsNullOrWhiteSpace(selected.OriginDisciplineId) ? "" : " · " + W6400Text.T("OriginLabel") + ": " + selected.OriginDisciplineId);
                    // The Hide button doubles as a restore button for hidden records.
                    hide.Text = selected.Hidden ? W6400Text.T("ShowAgain") : W6400Text.T("Hide"); hide.Enabled = true;
                };
                load.Click += (a, b) => clear();
                // Saves the form as a new record, an update, or a variant of another customer's
                // record, depending on `selected` and ownership.
                save.Click += delegate
                {
                    if (string.IsNullOrWhiteSpace(code.Text) || string.IsNullOrWhiteSpace(name.Text)) { W500Localization.ShowMessage(W6400Text.T("EnterCodeAndName")); return; }
                    // Always a fresh record built from the fields; only `RuleVersion` is carried
                    // over from the loaded record, and it is empty for new ones.
                    CustomDisciplineRecord edited = new CustomDisciplineRecord { Code = code.Text.Trim(), Name = name.Text.Trim(), WeaponType = weapon.Text, Caliber = caliber.Text.Trim(), Distance = distance.Text.Trim(), SeriesCount = (int)series.Value, ShotsPerSeries = (int)shots.Value, MaxPerShot = max.Value, TimeText = time.Text.Trim(), Position = position.Text.Trim(), Target = target.Text.Trim(), Note = note.Text.Trim(), RuleVersion = selected == null ? "" : selected.RuleVersion };
                    // True only when a record was loaded and its semantic hash differs from the
                    // edited values; for a new record both flags below are false.
                    bool semanticChanged = selected != null && !string.Equals(W6400FreeDisciplineService.SemanticHash(selected), W6400FreeDisciplineService.SemanticHash(edited), StringComparison.OrdinalIgnoreCase);
                    // A real change to a record owned by another customer, which the service saves
                    // as a separate variant.
                    bool foreignChanged = selected != null && !W6400FreeDisciplineService.IsOwnedByCurrentCustomer(selected) && semanticChanged;
                    bool automaticCodeAssigned = false;
                    // For a foreign variant the comparison includes the loaded record itself.
                    // Keeping the original code therefore always collides, and a fresh F-code is
                    // assigned silently instead of refusing the save.
                    if (foreignChanged && data.CustomDisciplines.Any(x => x != null && string.Equals(x.Code, edited.Code, StringComparison.OrdinalIgnoreCase)))
                    {
                        edited.Code = NextCustomCode();
                        code.Text = edited.Code;
                        automaticCodeAssigned = true;
                    }
                    else if (!foreignChanged && data.CustomDisciplines.Any(x => x != null && !ReferenceEquals(x, selected) && string.Equals(x.Code, edited.Code, StringComparison.OrdinalIgnoreCase)))
                    {
                        W500Localization.ShowMessage(W6400Text.T("CodeAlreadyExists")); return;
                    }
                    // Full snapshot taken before the mutation so a failure in the service or in
                    // `SaveData` can be rolled back.
                    AppData backup = CloneW1800AppData(data);
                    bool foreignMode;
                    try
                    {
                        // The returned record becomes the new selection, so a second Save in a row
                        // updates that record rather than creating another; `foreignMode` tells
                        // which message to show.
                        selected = W6400FreeDisciplineService.SaveEditedRecord(data.CustomDisciplines, selected, edited, out foreignMode);
                        SaveData();
                    }
                    catch (Exception ex)
                    {
                        // The recovery text is appended to the error message, and the editor and
                        // the discipline choices are reset because the in-memory list may have
                        // been replaced.
                        string purge = RecoverW6400DisciplineMutation(backup, ex, "Freie-Disziplin-Bearbeitung");
                        selected = null;
                        refresh();
                        clear();
                        RefreshDisciplineChoices(true, false);
                        W500Localization.ShowMessage(f, W6400Text.T("DisciplineChangeFailed") + "\r\n\r\n" + ex.Message + purge, W6400Text.T("CustomDisciplineEditor"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // The fields keep the saved values and `selected` still points at the saved
                    // record, even though the list is rebuilt.
                    refresh();
                    RefreshDisciplineChoices(true, false);
                    string savedMessage = foreignMode
                        ? W6400Text.T("ForeignVariantSaved")
                        : W6400Text.T("CustomDisciplineSaved");
                    // Tells the user the code actually used, since the code box was overwritten
                    // above.
                    if (automaticCodeAssigned) savedMessage += "\r\n\r\n" + W6400Text.F("AutomaticCodeAssigned", edited.Code);
                    W500Localization.ShowMessage(savedMessage);
                };
                // Toggles visibility of the loaded record: a hidden record is restored without
                // asking, while hiding needs a Yes that is not the default button.
                hide.Click += delegate
                {
                    if (selected == null) return;
                    bool shouldShow = selected.Hidden;
                    if (!shouldShow && W500Localization.ShowMessage(W6400Text.T("HideDisciplinePrompt"), W6400Text.T("HideDisciplineTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                    AppData backup = CloneW1800AppData(data);
                    try
                    {
                        if (shouldShow) W6400FreeDisciplineService.Restore(selected);
                        else W6400FreeDisciplineService.Hide(selected);
                        SaveData();
                    }
                    catch (Exception ex)
                    {
                        // Die Editoraktion darf nicht in eine native Exception laufen. Danach wird
                        // frisch neu geladen, um etwaige Teilzustände des Dateispeichers auszuschließen.
                        string purge = RecoverW6400DisciplineMutation(backup, ex, "Freie-Disziplin-Sichtbarkeit");
                        selected = null;
                        refresh();
                        clear();
                        RefreshDisciplineChoices(true, false);
                        W500Localization.ShowMessage(f, W6400Text.T("DisciplineChangeFailed") + "\r\n\r\n" + ex.Message + purge, W6400Text.T("CustomDisciplineEditor"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // The form is cleared on success because the record may disappear from the
                    // list when hidden entries are filtered out.
                    refresh();
                    clear();
                    RefreshDisciplineChoices(true, false);
                };
                back.Click += (a, b) => f.Close();
                // A scope or filter change can drop the loaded record from the list, so the
                // selection and fields are reset.
                viewMode.SelectedIndexChanged += delegate { selected = null; refresh(); clear(); };
                showHidden.CheckedChanged += delegate { selected = null; refresh(); clear(); };
                // Fills the list and proposes a first code before the dialog becomes visible.
                refresh(); clear();
                W400ThemeManager.ShowDialogPrepared(f, this);
            }
        }

        #endregion

        #region Methods / Teil B

        /// <summary>
        /// Takes the largest number formed by the trailing digits of any code, whatever its prefix,
        /// adds one and pads it to three digits with "F". For example, codes "F007", "X12" and
        /// "K.23.LV" give 12 and return "F013"; "K.23.LV" ends in letters and is ignored. Null
        /// entries and null codes count as empty, and digit runs too large for int fail TryParse
        /// and are skipped. Results above 999 simply get more digits.
        /// </summary>
        private string NextCustomCode()
        {
            int next = 0;
            foreach (CustomDisciplineRecord item in data.CustomDisciplines)
            {
                Match match = Regex.Match(item == null ? "" : item.Code ?? "", @"(\d+)$");
                int value;
                if (match.Success && int.TryParse(match.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) next = Math.Max(next, value);
            }
            return "F" + (next + 1).ToString("000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Does nothing unless the certificate feature is enabled. Pending edits of the current
        /// record are written back first, unless in read-only mode, so both tabs build from the
        /// latest values.
        /// </summary>
        private void ShowCertificateCreator()
        {
            if (!CertificateCreatorEnabled) return;
            if (current != null && !readOnlyMode) ReadControlsToCurrent();
            using (Form f = new Form())
            {
                f.Text = W500Localization.ProgramText("Urkunden und Teilnahmebescheinigungen – Eigentümerversion");
                f.StartPosition = FormStartPosition.CenterParent;
                f.Size = new Size(1180, 820); f.MinimumSize = new Size(980, 700);
                TabControl tabs = new TabControl { Dock = DockStyle.Fill, Font = new Font("Segoe UI", 9F) };
                // Both pages receive the dialog itself as their owner form; the automatic page is
                // added first and therefore opens selected.
                tabs.TabPages.Add(BuildAutomaticCertificatePage(f));
                tabs.TabPages.Add(BuildManualCertificatePage(f));
                f.Controls.Add(tabs);
                W400ThemeManager.ShowDialogPrepared(f, this);
            }
        }

        #endregion
    }
}
