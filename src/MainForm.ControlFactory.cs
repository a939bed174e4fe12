/*
 * Builds the form's shared controls (labelled rows, inputs, buttons and grids) in one consistent
 * style and attaches German field help to them. A field name such as "Datum" is the key that ties
 * things together: GetFieldHelp maps it to a help text, which then feeds label captions, tooltips,
 * click-to-show messages and the field-ID overview dialog. Grids whose header text starts with a
 * field ID get a custom two-line header painter. Input controls get focus highlighting that
 * depends on the form's readOnlyMode field. Loading saved data goes through a verified backup
 * reader and is then normalized.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Puts the caption in column 0 and the control in column 1 of the given row. SetSupportId
        /// runs after SetFieldHelp, so when a support ID is present its combined "ID - field"
        /// tooltip is the last one set on the control. With an empty support ID, only the plain
        /// help tooltip is set.
        /// </summary>
        private void AddRow(TableLayoutPanel table, int row, string supportId, string label, Control control) { table.Controls.Add(NewRightLabel(supportId, label), 0, row); table.Controls.Add(control, 1, row); SetFieldHelp(control, label); SetSupportId(control, supportId, label); }
        private Label NewRightLabel(string text) { return NewRightLabel(string.Empty, text); }
        /// <summary>
        /// The label text is built as "supportId␣␣text" plus "␣␣[?]" only when help exists. For
        /// example, ("W-01-01-40", "Datum") gives "W-01-01-40  Datum  [?]". The help is looked up
        /// with the raw text, so the text must be one of GetFieldHelp's German keys or no marker,
        /// help cursor or click handler is added.
        /// </summary>
        private Label NewRightLabel(string supportId, string text) {
            string help = GetFieldHelp(text);
            Label label = new Label { Text = (string.IsNullOrWhiteSpace(supportId) ? "" : supportId + "  ") + text + (string.IsNullOrWhiteSpace(help) ? "" : "  [?]"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(6, 0, 6, 0), AutoEllipsis = true, UseMnemonic = false, ForeColor = Color.FromArgb(15, 23, 42), Font = new Font("Segoe UI", 9f, text == "Ringe je Serie" ? FontStyle.Bold : FontStyle.Regular), Cursor = string.IsNullOrWhiteSpace(help) ? Cursors.Default : Cursors.Help };
            // The lambda captures help and text, so the message box shows the help that was found
            // when the label was built.
            if (!string.IsNullOrWhiteSpace(help)) { W500Localization.SetToolTip(fieldToolTip, label, help); label.Click += (sender, e) => W500Localization.ShowMessage(help, text, MessageBoxButtons.OK, MessageBoxIcon.Information); }
            return label;
        }
        /// <summary>
        /// Returns the help text for an exact, case-sensitive German field name, or an empty string
        /// for any other name. Every caller treats empty or whitespace as "no help", so an unknown
        /// name only leaves out the help decoration.
        /// </summary>
        private string GetFieldHelp(string fieldName)
        {
            switch (fieldName)
            {
                case "Austragungsort": return "Vereinsheim oder Auswärts. Die Auswahl steuert, welche Schießstände und Entfernungen angeboten werden.";
                case "Gespeichert": return "Hier einen bereits gespeicherten Wettkampf auswählen. Zum endgültigen Löschen rechts 'zum Löschen' markieren.";
                case "Bezeichnung": return "Eindeutiger Name des Wettkampfs, zum Beispiel 'Vergleichsschießen Verein A - Verein B'.";
                case "Datum": return "Datum, an dem der Wettkampf stattfindet oder stattgefunden hat.";
                case "Veranstalter": return "Verein, der den Wettkampf ausrichtet.";
                case "Gastgeber": return "Gastgebender Verein. In personalisierten Vereinsversionen ist dieses Feld fest vorgegeben.";
                case "Gastverein": return "Teilnehmender Gastverein. Bei einem internen Wettkampf kann das Feld leer bleiben.";
                case "Gastvereine": return "Bei aktivierter Mehrvereinsfunktion werden hier alle zusätzlichen Gastvereine verwaltet. Der Gastgeber wird separat geführt.";
                case "Schießstand / Ort": return "Name oder Ort des verwendeten Schießstands.";
                case "Wettkampfleitung": return "Name der Person, die für Durchführung und Auswertung verantwortlich ist.";
                case "Verband": return "Sportverband auswählen. Dadurch werden die passenden Disziplinen angeboten.";
                case "Art": return "Training, Wettkampf oder Meisterschaft. Nur bei Meisterschaft wird zusätzlich die Meisterschaftsstufe eingeblendet.";
                case "Meisterschaft": return "Stufe der Meisterschaft, zum Beispiel Kreis-, Landes- oder Deutsche Meisterschaft.";
                case "Waffenart": return "Waffenart der Disziplin. Die Auswahl beeinflusst Disziplinen und verfügbare Entfernungen.";
                case "Disziplin": return "Offizielle Disziplin auswählen oder eine eigene Disziplin eintragen. Hinterlegte Profilwerte werden automatisch übernommen.";
                case "Entfernung": return "Schussentfernung. Bei offiziellen Disziplinen wird sie automatisch vorbelegt, bleibt bei Bedarf aber änderbar.";
                case "Wertung": return "Serien = Anzahl der Serien; Schuss = Schüsse je Serie; Max = maximaler Ringwert je Schuss.";
                case "Profil": return "Kurzbeschreibung der gewählten Disziplin mit Entfernung, Zeiten, Anschlag, Kalibern und Ablauf.";
                case "Startnummer": return "Optionale Startnummer des Schützen für Listen und Ausdrucke.";
                case "Vorname": return "Vorname des teilnehmenden Schützen.";
                case "Nachname": return "Nachname des teilnehmenden Schützen.";
                case "Verein": return "Verein des Schützen. Bereits verwendete Vereine werden zur Auswahl gespeichert.";
                case "Ringe je Serie": return "Für jede Serie die erreichte Ringsumme eintragen. Die Gesamtwertung wird automatisch berechnet.";
                case "Trefferlage zur Mitte (mm)": return "Nur bei Ringgleichstand nötig. Der kleinere Abstand zur Scheibenmitte erhält die bessere Platzierung.";
                case "Bemerkung": return "Optionale Notiz zum Schützen oder Ergebnis, zum Beispiel Besonderheiten oder Entscheidungen.";
                case "Serien": return "Anzahl der zu wertenden Serien.";
                case "Schuss": return "Anzahl der Schüsse pro Serie.";
                case "Max": return "Maximal möglicher Ringwert pro Schuss.";
                default: return "";
            }
        }
        /// <summary>
        /// Leaves the control untouched when it is null or when the field name has no help, so no
        /// tooltip with empty text is ever set here.
        /// </summary>
        private void SetFieldHelp(Control control, string fieldName)
        {
            if (control == null) return;
            string help = GetFieldHelp(fieldName);
            if (string.IsNullOrWhiteSpace(help)) return;
            W500Localization.SetToolTip(fieldToolTip, control, help);
        }
        /// <summary>
        /// Without a support ID nothing happens, not even AccessibleName. With one, the accessible
        /// name is "ID field", and the tooltip is "ID - field" with the help text on a second line
        /// when help exists. This tooltip is set even when the field has no help.
        /// </summary>
        private void SetSupportId(Control control, string supportId, string fieldName)
        {
            if (control == null || string.IsNullOrWhiteSpace(supportId)) return;
            control.AccessibleName = supportId + " " + fieldName;
            string help = GetFieldHelp(fieldName);
            W500Localization.SetToolTip(fieldToolTip, control, supportId + " - " + fieldName + (string.IsNullOrWhiteSpace(help) ? "" : "\r\n" + help));
        }
        private Label NewInlineHelpLabel(string text) { return NewInlineHelpLabel(string.Empty, text); }
        /// <summary>
        /// Unlike NewRightLabel, a support ID goes on its own line above the caption, and " [?]" is
        /// always appended even when no help exists. AutoEllipsis is off so that both lines can
        /// show in full.
        /// </summary>
        private Label NewInlineHelpLabel(string supportId, string text) { string display = string.IsNullOrWhiteSpace(supportId) ? text + " [?]" : supportId + Environment.NewLine + text + " [?]"; Label label = new Label { Text = display, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.FromArgb(15, 23, 42), Cursor = Cursors.Help, AutoEllipsis = false, Padding = new Padding(3, 0, 3, 0), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) }; string help = GetFieldHelp(text); if (!string.IsNullOrWhiteSpace(help)) { W500Localization.SetToolTip(fieldToolTip, label, help); label.Click += (sender, e) => W500Localization.ShowMessage(help, text, MessageBoxButtons.OK, MessageBoxIcon.Information); } return label; }
        /// <summary>
        /// Each entry holds an ID and a German name separated by the first '|'. For every entry it
        /// prints the ID and the translated name, and under it the translated help when the name
        /// has any. It then shows the collected text in a read-only monospace dialog.
        /// </summary>
        private void ShowFieldHelpOverview()
        {
            string[] keys = new string[]
            {
                "W-00-00-00|Kopfbereich und Hauptmenü", "W-00-00-10|Vereinslogo links", "W-00-00-20|Programmtitel und Versionsangabe", "W-00-00-30|Hauptmenüs 2.0 bis 11.0", "W-00-00-40|Schnellaktionen: Startseite, Neuer Wettkampf und Wettkampfdaten speichern", "W-00-00-50|Eigenes rechtes Logo", "W-00-00-81|Farbe", "W-00-00-82|Sprache",
                "W-01-01-10|Austragungsart", "W-01-01-20|Gespeicherter Wettkampf", "W-01-01-30|Bezeichnung", "W-01-01-40|Datum", "W-01-01-50|Gastgeber", "W-01-01-60|Gastvereine", "W-01-01-70|Schießstand / Ort", "W-01-01-80|Wettkampfleitung",
                "W-01-02-10|Verband", "W-01-02-20|Veranstaltungsart", "W-01-02-30|Meisterschaft", "W-01-02-40|Waffenart", "W-01-02-50|Disziplin", "W-01-02-60|Entfernung", "W-01-02-70|Wertung", "W-01-02-71|Serien", "W-01-02-72|Schüsse je Serie", "W-01-02-73|Max. Ringwert je Schuss", "W-01-02-80|Disziplinprofil", "W-01-02-81|Disziplinprofil vollständig anzeigen",
                "W-01-03-10|Startnummer", "W-01-03-20|Vorname", "W-01-03-30|Nachname", "W-01-03-40|Verein", "W-01-03-50|Ringe je Serie", "W-01-03-55|Gesamtringzahl", "W-01-03-56|Berechnete Gesamtringzahl", "W-01-03-57|Korrigierte Gesamtringzahl", "W-01-03-58|Korrekturgrund", "W-01-03-60|Trefferlage / Entscheidung", "W-01-03-61|Trefferlage erfasst", "W-01-03-62|Manuelle Priorität", "W-01-03-70|Bemerkung",
                "W-01-04-10|Teilnehmerliste: Startnummer", "W-01-04-20|Teilnehmerliste: Schütze", "W-01-04-30|Teilnehmerliste: Verein", "W-01-04-40|Teilnehmerliste: Wertungsklasse", "W-01-04-50|Teilnehmerliste: Ringe je Serie", "W-01-04-60|Teilnehmerliste: Gesamt", "W-01-04-70|Teilnehmerliste: Trefferlage",
                "W-01-05-10|Rangliste: Platz", "W-01-05-20|Rangliste: Schütze", "W-01-05-30|Rangliste: Verein", "W-01-05-40|Rangliste: Wertungsklasse", "W-01-05-50|Rangliste: Ringe", "W-01-05-60|Rangliste: Gleichstand / Entscheidung"
            };
            StringBuilder text = new StringBuilder();
            text.AppendLine(W500Localization.ProgramText("Feldkennungen und Feldhilfe") + " - " + VersionText);
            text.AppendLine(); text.AppendLine(W500Localization.ProgramText("Die Kennungen bleiben versionsübergreifend stabil. Neue Felder erhalten freie Zwischennummern; bestehende Kennungen werden nicht umnummeriert."));
            text.AppendLine();
            foreach (string item in keys)
            {
                // The limit of 2 keeps any later '|' in the name. An entry without '|' gets an
                // empty name and so no help.
                string[] parts = item.Split(new[] { '|' }, 2);
                string number = parts[0];
                string name = parts.Length > 1 ? parts[1] : "";
                string translatedName = name;
                // The list prefix and the remainder are translated separately, so "Rangliste:
                // Platz" becomes the translated "Rangliste" plus ": " plus the translated "Platz".
                if (translatedName.StartsWith("Teilnehmerliste: ", StringComparison.Ordinal)) translatedName = W500Localization.ProgramText("Teilnehmerliste") + ": " + W500Localization.ProgramText(translatedName.Substring("Teilnehmerliste: ".Length));
                else if (translatedName.StartsWith("Rangliste: ", StringComparison.Ordinal)) translatedName = W500Localization.ProgramText("Rangliste") + ": " + W500Localization.ProgramText(translatedName.Substring("Rangliste: ".Length));
                else translatedName = W500Localization.ProgramText(translatedName);
                text.AppendLine(number + "  " + translatedName);
                // The help lookup uses the untranslated name with its list prefix removed, so
                // "Teilnehmerliste: Startnummer" finds the help for "Startnummer".
                string help = GetFieldHelp(name.Replace("Teilnehmerliste: ", "").Replace("Rangliste: ", ""));
                if (!string.IsNullOrWhiteSpace(help)) text.AppendLine(W500Localization.ProgramText(help));
                text.AppendLine();
            }
            // The using block disposes the dialog and its text box once the modal call returns.
            using (Form form = new Form())
            {
                form.Text = W500Localization.ProgramText("Feldkennungen / Feldhilfe - ") + VersionText;
                form.StartPosition = FormStartPosition.CenterParent; form.Size = new Size(820, 720); form.MinimumSize = new Size(680, 520);
                TextBox box = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = Color.White, ForeColor = Color.FromArgb(15, 23, 42), Font = new Font("Consolas", 10f), Text = text.ToString() };
                form.Controls.Add(box); W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// A DropDownList combo accepts only values from its item list. NewComboEditable differs
        /// only in allowing free text, for example a custom discipline.
        /// </summary>
        private ComboBox NewCombo()
        {
            ComboBox combo = new ComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.White,
                ForeColor = Color.Black,
                FlatStyle = FlatStyle.Standard,
                Font = new Font("Segoe UI", 9.5f)
            };
            ApplyInputFocusStyle(combo);
            return combo;
        }

        private ComboBox NewComboEditable()
        {
            ComboBox combo = new ComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDown,
                BackColor = Color.White,
                ForeColor = Color.Black,
                FlatStyle = FlatStyle.Standard,
                Font = new Font("Segoe UI", 9.5f)
            };
            ApplyInputFocusStyle(combo);
            return combo;
        }

        private TextBox NewText()
        {
            TextBox box = new TextBox
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                ForeColor = Color.Black,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Segoe UI", 9.5f)
            };
            ApplyInputFocusStyle(box);
            return box;
        }

        /// <summary>
        /// The object initializer sets Minimum and Maximum before Value, so value must lie within
        /// [min, max]; otherwise the Value setter throws ArgumentOutOfRangeException.
        /// </summary>
        private NumericUpDown NewNumber(decimal min, decimal max, decimal value)
        {
            NumericUpDown number = new W3DataTools.NumberBox
            {
                Dock = DockStyle.Fill,
                Minimum = min,
                Maximum = max,
                Value = value,
                TextAlign = HorizontalAlignment.Right,
                BackColor = Color.White,
                ForeColor = Color.Black,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Segoe UI", 9.5f)
            };
            // Mono docks the number's text box over the whole box, under the spin buttons, so the
            // right-aligned value is hidden behind them; in front it is docked last and keeps
            // beside the buttons. Windows places the two itself, side by side.
            number.Controls.OfType<TextBox>().First().BringToFront();
            ApplyInputFocusStyle(number);
            return number;
        }

        /// <summary>
        /// This is for number boxes that sit in rows which grow in height. With the anchor set to
        /// Left|Right, the box stretches across its cell but keeps its own height, and the 2-pixel
        /// vertical margin centres it a little.
        /// </summary>
        private static void PrepareInlineNumber(NumericUpDown number)
        {
            if (number == null) return;
            // In expandable rows the number box must keep its natural height.
            // Docking a NumericUpDown to Fill makes WinForms produce an undersized render
            // box, which clips the digits / cursor vertically even though it remains functional.
            number.Dock = DockStyle.None;
            number.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            number.Margin = new Padding(3, 2, 3, 2);
        }

        /// <summary>
        /// The handlers capture the control. On Enter it turns pale yellow only when it is enabled
        /// and the form is not in read-only mode. On Leave it always goes back to white on black,
        /// which replaces any other colours set on the control in the meantime.
        /// </summary>
        private void ApplyInputFocusStyle(Control control)
        {
            control.Enter += (sender, e) => { if (control.Enabled && !readOnlyMode) { control.BackColor = Color.FromArgb(255, 251, 220); control.ForeColor = Color.Black; } };
            control.Leave += (sender, e) => { control.BackColor = Color.White; control.ForeColor = Color.Black; };
        }

        /// <summary>
        /// The handler may be null, and then the Click subscription adds nothing. Primary buttons
        /// are blue with white text, all others grey-blue with dark text.
        /// </summary>
        private Button MakeButton(string text, EventHandler handler = null, bool primary = false)
        {
            Button b = new Button
            {
                Text = text,
                AutoSize = true,
                Height = 30,
                FlatStyle = FlatStyle.Flat,
                Padding = new Padding(8, 2, 8, 2)
            };
            b.FlatAppearance.BorderSize = 1;
            b.BackColor = primary ? Color.FromArgb(29, 78, 216) : Color.FromArgb(203, 213, 225);
            b.ForeColor = primary ? Color.White : Color.FromArgb(15, 23, 42);
            b.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            b.Click += handler;
            return b;
        }

        /// <summary>
        /// This differs from MakeButton in its smaller font, fixed minimum height of 32,
        /// left-aligned text with ellipsis and the "NO_NUMBER" marker in Tag. The marker is a plain
        /// string, so any code that checks it must compare that exact text.
        /// </summary>
        private Button MakeHeaderButton(string text, EventHandler handler, bool primary)
        {
            Button b = new Button
            {
                Text = text,
                AutoSize = true,
                MinimumSize = new Size(0, 32),
                Height = 32,
                FlatStyle = FlatStyle.Flat,
                Padding = new Padding(8, 2, 8, 2),
                Margin = new Padding(3, 2, 3, 4),
                AutoEllipsis = true,
                TextAlign = ContentAlignment.MiddleLeft,
                Tag = "NO_NUMBER"
            };
            b.FlatAppearance.BorderSize = 1;
            b.BackColor = primary ? Color.FromArgb(29, 78, 216) : Color.FromArgb(203, 213, 225);
            b.ForeColor = primary ? Color.White : Color.FromArgb(15, 23, 42);
            b.Font = new Font("Segoe UI", 8.5f, FontStyle.Bold);
            if (handler != null) b.Click += handler;
            return b;
        }

        /// <summary>
        /// The header button gets a "▼" suffix and no handler of its own. Its click opens the
        /// context menu in button coordinates at (0, Height), which is just below the button's left
        /// edge.
        /// </summary>
        private Button MakeHeaderMenuButton(string text, ContextMenuStrip menu)
        {
            Button button = MakeHeaderButton(text + " ▼", null, false);
            button.Click += (sender, e) => menu.Show(button, new Point(0, button.Height));
            return button;
        }

        /// <summary>
        /// The grid is read-only and display-only: one whole row is selected at a time, users
        /// cannot add, delete or resize rows, and columns share the width.
        /// EnableHeadersVisualStyles is false because WinForms ignores the header colours below
        /// when visual styles are on.
        /// </summary>
        private DataGridView NewGrid()
        {
            DataGridView g = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false, ReadOnly = true, MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RowHeadersVisible = false, BackgroundColor = Color.White, GridColor = Color.FromArgb(148, 163, 184), BorderStyle = BorderStyle.FixedSingle, EnableHeadersVisualStyles = false };
            g.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            g.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(30, 41, 59);
            g.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            g.DefaultCellStyle.BackColor = Color.White;
            g.DefaultCellStyle.ForeColor = Color.FromArgb(15, 23, 42);
            g.DefaultCellStyle.SelectionBackColor = Color.FromArgb(37, 99, 235);
            g.DefaultCellStyle.SelectionForeColor = Color.White;
            g.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(241, 245, 249);
            return g;
        }

        /// <summary>
        /// The header height is fixed at 54 pixels so that the painter can fit an ID line and a
        /// caption line. For example, a header "W-01-05-10 Rangliste: Platz" is stored in Tag as
        /// ("W-01-05-10", "Rangliste: Platz"). Each call adds one more CellPainting subscription,
        /// so a grid should be configured only once.
        /// </summary>
        private void ConfigureNumberedHeaderGrid(DataGridView grid)
        {
            if (grid == null) return;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            grid.ColumnHeadersHeight = 54;
            grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            grid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            grid.ColumnHeadersDefaultCellStyle.Padding = new Padding(6, 2, 6, 2);
            foreach (DataGridViewColumn column in grid.Columns)
            {
                // The ID is either the four-part form W-nn-nn-nn or W-nn with any number of
                // ".digits" groups, such as "W-02.1". It must be followed by whitespace and a
                // non-empty caption.
                Match m = Regex.Match(column.HeaderText ?? string.Empty, @"^((?:W-\d{2}-\d{2}-\d{2}|W-\d{2}(?:\.\d+)*))\s+(.+)$");
                if (m.Success) column.Tag = Tuple.Create(m.Groups[1].Value, m.Groups[2].Value.Trim());
            }
            grid.CellPainting += NumberedGridHeaderCellPainting;
        }

        /// <summary>DPI-aware fill weights for the ranking grid.</summary>
        private static void ConfigureRankingColumnWidths(DataGridView grid)
        {
            // The method returns early for a null grid, fewer than six columns or a width of zero
            // or less, such as before layout. Columns missing by name are skipped, so a partial
            // set still works.
            if (grid == null || grid.Columns.Count < 6) return;
            int width = grid.ClientSize.Width - 2; // fixed DataGridView borders
            if (width <= 0) return;
            int dpi = W2309DeviceDpi(grid);
            float px = (float)(8.0 * dpi / 25.4); // 8 mm
            float sixth = width / 6f;
            float column = System.Math.Max(48f, sixth - px);
            float remainder = System.Math.Max(1f, width - 4f * column);
            float valueClass = remainder * 0.36f;
            float decision = remainder - valueClass;
            foreach (string name in new[] { "Place", "Name", "Club", "Total" })
                if (grid.Columns.Contains(name)) grid.Columns[name].FillWeight = column;
            if (grid.Columns.Contains("ValueClass")) grid.Columns["ValueClass"].FillWeight = valueClass;
            if (grid.Columns.Contains("Decision")) grid.Columns["Decision"].FillWeight = decision;
        }

        /// <summary>
        /// Only header cells (row -1) of columns whose header parses are painted here; all other
        /// cells keep the default painting.
        /// </summary>
        private void NumberedGridHeaderCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex != -1 || e.ColumnIndex < 0) return;
            DataGridView grid = sender as DataGridView;
            if (grid == null || e.ColumnIndex >= grid.Columns.Count) return;
            DataGridViewColumn column = grid.Columns[e.ColumnIndex];
            Tuple<string, string> parsed = null;
            // The current header text is tried first, so a header renamed after
            // ConfigureNumberedHeaderGrid still splits correctly. The Tag from configuration is
            // only the fallback, for when the text no longer carries an ID.
            Match parsedText = Regex.Match(column.HeaderText ?? string.Empty, @"^((?:W-\d{2}-\d{2}-\d{2}|W-\d{2}(?:\.\d+)*))\s+(.+)$");
            if (parsedText.Success) parsed = Tuple.Create(parsedText.Groups[1].Value, parsedText.Groups[2].Value.Trim());
            if (parsed == null) parsed = column.Tag as Tuple<string, string>;
            if (parsed == null) return;
            // Only background and border are drawn by the grid, because the handler draws the text
            // itself. This also means sort glyphs and the default content are not drawn for these
            // headers.
            e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border);
            Color textColor = e.CellStyle.ForeColor.IsEmpty ? grid.ColumnHeadersDefaultCellStyle.ForeColor : e.CellStyle.ForeColor;
            Rectangle bounds = e.CellBounds;
            using (Font numberFont = new Font("Segoe UI", 7.5f, FontStyle.Regular), captionFont = new Font("Segoe UI", 9.25f, FontStyle.Bold))
            {
                if (W5210ControlNumbering.Enabled)
                {
                    // With a 54-pixel header, the ID gets a 15-pixel band starting 4 pixels from
                    // the top. The caption starts at 19 pixels with a height of 32, or 18 at the
                    // least. Both keep 7 pixels from each side, with a width of at least 8.
                    Rectangle numberBounds = new Rectangle(bounds.Left + 7, bounds.Top + 4, Math.Max(8, bounds.Width - 14), 15);
                    Rectangle captionBounds = new Rectangle(bounds.Left + 7, bounds.Top + 19, Math.Max(8, bounds.Width - 14), Math.Max(18, bounds.Height - 22));
                    TextRenderer.DrawText(e.Graphics, parsed.Item1, numberFont, numberBounds, textColor, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    TextRenderer.DrawText(e.Graphics, parsed.Item2, captionFont, captionBounds, textColor, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                }
                else
                {
                    // With numbering off, the ID is left out and the caption uses the whole cell
                    // minus 4 pixels top and bottom; for a 54-pixel header that is 46 pixels.
                    Rectangle captionBounds = new Rectangle(bounds.Left + 7, bounds.Top + 4, Math.Max(8, bounds.Width - 14), Math.Max(18, bounds.Height - 8));
                    TextRenderer.DrawText(e.Graphics, parsed.Item2, captionFont, captionBounds, textColor, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                }
            }
            // Handled is set so that the grid does not paint the default header text over the
            // custom one.
            e.Handled = true;
        }

        /// <summary>
        /// NormalizeLoadedData runs only after a verified load has succeeded. On failure, loaded
        /// and error are returned exactly as the backup reader set them, and no normalization takes
        /// place.
        /// </summary>
        private bool TryLoadAppData(string path, out AppData loaded, out string error) { if (!W6100DataSafety.TryLoadVerifiedFullBackup(path, out loaded, out error)) return false; NormalizeLoadedData(loaded); return true; }

    }
}
