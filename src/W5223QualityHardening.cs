/*
 * Applies the current W400ThemeManager theme to a WinForms control tree, keeps styling controls
 * added later, and builds a text audit of the tree. Apply styles the tree once, then Attach
 * subscribes ControlAdded on every control so new subtrees are styled and subscribed in turn. The
 * static Observed set is shared across calls and stops a control from being subscribed twice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static class W5223QualityHardening
    {
        /// <summary>
        /// Controls already subscribed; the Disposed handler removes each entry, so closed controls
        /// do not stay referenced from this static set.
        /// </summary>
        private static readonly HashSet<Control> Observed = new HashSet<Control>();
        /// <summary>
        /// Ids the audit expects to find, case-insensitively as substrings, in the control texts,
        /// names, accessible texts or grid column names and headers.
        /// </summary>
        private static readonly string[] RequiredSupportIds = new[]
        {
            "W-00.10","W-00.20","W-00.30","W-00.40","W-00.50",
            "W-01.10","W-01.20","W-01.30","W-01.40","W-01.50","W-01.60","W-01.70","W-01.80",
            "W-02.10","W-02.20","W-02.30","W-02.40","W-02.50","W-02.60","W-02.70",
            "W-02.71","W-02.72","W-02.73","W-02.80","W-02.81",
            "W-03.10","W-03.20","W-03.30","W-03.40","W-03.50","W-03.55","W-03.60",
            "W-03.61","W-03.62","W-03.70","W-03.80","W-03.81","W-03.82","W-03.83","W-03.84",
            "W-04.10","W-04.20","W-04.30","W-04.40","W-04.50","W-04.60","W-04.70",
            "W-05.10","W-05.20","W-05.30","W-05.40","W-05.50","W-05.60"
        };

        /// <summary>
        /// Styling runs before subscribing, so existing controls are themed immediately and later
        /// additions are handled by the ControlAdded handler.
        /// </summary>
        public static void Apply(Control root, string dataDirectory)
        {
            if (root == null || root.IsDisposed) return;
            HardenTree(root);
            Attach(root);
        }

        private static void Attach(Control control)
        {
            if (control == null || control.IsDisposed || Observed.Contains(control)) return;
            Observed.Add(control);
            control.ControlAdded += delegate(object sender, ControlEventArgs e)
            {
                if (e == null || e.Control == null) return;
                HardenTree(e.Control);
                Attach(e.Control);
            };
            control.Disposed += delegate { Observed.Remove(control); };
            // Recursion subscribes every existing descendant, because ControlAdded is raised only
            // on the direct parent.
            foreach (Control child in control.Controls) Attach(child);
        }

        /// <summary>
        /// Colours depend on the theme and the Enabled and ReadOnly state at call time; a later
        /// state change does not restyle the control.
        /// </summary>
        private static void HardenTree(Control control)
        {
            if (control == null || control.IsDisposed) return;
            W400ThemeManager.ThemeDefinition theme = W400ThemeManager.Current;

            Button button = control as Button;
            if (button != null)
            {
                button.UseVisualStyleBackColor = false;
                // Flat style with UseVisualStyleBackColor off lets BackColor and the
                // FlatAppearance colours replace the system look.
                button.FlatStyle = FlatStyle.Flat;
                button.FlatAppearance.BorderColor = theme.Accent;
                if (button.Enabled)
                {
                    button.BackColor = theme.SurfaceAlt;
                    button.ForeColor = theme.Text;
                    // Hover and pressed colours move 12 and 28 percent of the way toward the
                    // accent, so pressing shows a stronger tint than hovering.
                    button.FlatAppearance.MouseOverBackColor = Blend(theme.SurfaceAlt, theme.Accent, 0.12f);
                    button.FlatAppearance.MouseDownBackColor = Blend(theme.SurfaceAlt, theme.Accent, 0.28f);
                }
                else
                {
                    button.BackColor = theme.Surface;
                    button.ForeColor = theme.Muted;
                    button.FlatAppearance.MouseOverBackColor = theme.Surface;
                    button.FlatAppearance.MouseDownBackColor = theme.Surface;
                }
            }

            TextBoxBase textBox = control as TextBoxBase;
            if (textBox != null)
            {
                // Lesende und deaktivierte Textfelder erhalten die gedämpfte Fläche,
                // schreibfähige die deutliche Feldfläche.
                textBox.BackColor = textBox.ReadOnly || !textBox.Enabled ? theme.Surface : theme.SurfaceAlt;
                textBox.ForeColor = textBox.Enabled ? theme.Text : theme.Muted;
                textBox.BorderStyle = BorderStyle.FixedSingle;
            }

            ComboBox combo = control as ComboBox;
            if (combo != null)
            {
                combo.BackColor = combo.Enabled ? theme.SurfaceAlt : theme.Surface;
                combo.ForeColor = combo.Enabled ? theme.Text : theme.Muted;
            }

            if (control is NumericUpDown || control is DateTimePicker)
            {
                control.BackColor = control.Enabled ? theme.SurfaceAlt : theme.Surface;
                control.ForeColor = control.Enabled ? theme.Text : theme.Muted;
            }

            // Recurses into every child whatever the parent's type, so containers keep their own
            // colours while their contents are styled.
            foreach (Control child in control.Controls) HardenTree(child);
        }

        /// <summary>
        /// Linear mix per channel with amount clamped to 0..1 and the alpha of from kept; e.g. R 40
        /// toward 200 at 0.12 gives 40 + 160 * 0.12 = 59.2, rounded to 59.
        /// </summary>
        private static Color Blend(Color from, Color to, float amount)
        {
            amount = Math.Max(0, Math.Min(1, amount));
            int r = (int)Math.Round(from.R + (to.R - from.R) * amount);
            int g = (int)Math.Round(from.G + (to.G - from.G) * amount);
            int b = (int)Math.Round(from.B + (to.B - from.B) * amount);
            return Color.FromArgb(from.A, r, g, b);
        }

        /// <summary>
        /// Adds amount to each channel with an upper clamp of 255 and keeps alpha; e.g. R 250 with
        /// amount 10 becomes 255.
        /// </summary>
        private static Color Lighten(Color color, int amount)
        {
            return Color.FromArgb(color.A, Math.Min(255, color.R + amount), Math.Min(255, color.G + amount), Math.Min(255, color.B + amount));
        }

        /// <summary>
        /// Walks the tree twice, once for the id check and once for white controls; each result
        /// line says OK only when its count is zero.
        /// </summary>
        public static string BuildAuditReport(Control root)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(W400Edition.VersionText + " - QUALITAETSPRUEFUNG");
            sb.AppendLine("Erstellt: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
            sb.AppendLine();

            List<string> searchable = new List<string>();
            CollectSearchText(root, searchable);

            // An id counts as present if any collected string contains it, so it may sit inside a
            // longer label.
            List<string> missing = RequiredSupportIds
                .Where(id => !searchable.Any(value => value.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();

            sb.AppendLine("Feldkennungen geprüft: " + RequiredSupportIds.Length);
            sb.AppendLine("Fehlende Feldkennungen: " + missing.Count);
            foreach (string id in missing) sb.AppendLine("FEHLT: " + id);
            sb.AppendLine();

            int whiteInteractive = CountWhiteInteractiveControls(root);
            sb.AppendLine("Interaktive weiße Felder/Schaltflächen nach Theme-Anwendung: " + whiteInteractive);
            sb.AppendLine(whiteInteractive == 0 ? "ERGEBNIS DARSTELLUNG: OK" : "ERGEBNIS DARSTELLUNG: PRÜFEN");
            sb.AppendLine(missing.Count == 0 ? "ERGEBNIS NUMMERIERUNG: OK" : "ERGEBNIS NUMMERIERUNG: PRÜFEN");
            sb.AppendLine();
            sb.AppendLine("Hinweis: Die Laufzeitprüfung unter Windows ergänzt diese statische Kontrolle. Drucker, DPI-Skalierung und echte Bedienabläufe müssen im W-Master-Prüfpaket praktisch geprüft werden.");
            return sb.ToString();
        }

        /// <summary>
        /// Writes the report as UTF-8 with a byte-order mark; a blank directory skips writing, and
        /// each run for the same version replaces the same file.
        /// </summary>
        private static void WriteAudit(Control root, string dataDirectory)
        {
            // Any exception from creating the directory or writing the file is swallowed, so the
            // caller is never interrupted.
            try
            {
                if (String.IsNullOrWhiteSpace(dataDirectory)) return;
                Directory.CreateDirectory(dataDirectory);
                string path = Path.Combine(dataDirectory, "QUALITAETSPRUEFUNG-" + W400Edition.VersionText + ".txt");
                File.WriteAllText(path, BuildAuditReport(root), new UTF8Encoding(true));
            }
            catch { }
        }

        private static void CollectSearchText(Control control, List<string> values)
        {
            if (control == null || control.IsDisposed) return;
            values.Add(control.Text ?? "");
            values.Add(control.Name ?? "");
            values.Add(control.AccessibleName ?? "");
            values.Add(control.AccessibleDescription ?? "");
            DataGridView grid = control as DataGridView;
            if (grid != null)
            {
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    values.Add(column.Name ?? "");
                    values.Add(column.HeaderText ?? "");
                }
            }
            foreach (Control child in control.Controls) CollectSearchText(child, values);
        }

        /// <summary>
        /// Compares ARGB values because Color equality also checks the name; hidden controls,
        /// including those in hidden parents, are skipped, while disabled ones still count.
        /// </summary>
        private static int CountWhiteInteractiveControls(Control control)
        {
            if (control == null || control.IsDisposed) return 0;
            int count = 0;
            if ((control is Button || control is TextBoxBase || control is ComboBox || control is NumericUpDown || control is DateTimePicker) && control.Visible)
            {
                if (control.BackColor.ToArgb() == Color.White.ToArgb()) count++;
            }
            foreach (Control child in control.Controls) count += CountWhiteInteractiveControls(child);
            return count;
        }
    }
}
