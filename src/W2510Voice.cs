using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// One field that voice input may fill: a text box, a number box, or a series value that must
    /// lie between 0 and the series maximum. The edit check is asked on every fill, so a field
    /// the user may not change at that moment is never filled.
    /// </summary>
    internal sealed class W2510VoiceTarget
    {
        internal string Id { get; private set; }
        internal string Label { get; private set; }
        TextBox text; NumericUpDown number; decimal? seriesMaximum; Func<bool> canEdit;
        static readonly System.Reflection.FieldInfo MonoOwnEnabled = !W3DataTools.Mono ? null : typeof(Control).GetField("is_enabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        internal static W2510VoiceTarget Text(string id, string label, TextBox box, Func<bool> canEdit)
        { return new W2510VoiceTarget { Id = id, Label = label, text = box, canEdit = canEdit }; }

        internal static W2510VoiceTarget Number(string id, string label, NumericUpDown box, Func<bool> canEdit)
        { return new W2510VoiceTarget { Id = id, Label = label, number = box, canEdit = canEdit }; }

        internal static W2510VoiceTarget Series(string id, string label, TextBox box, decimal maximum, Func<bool> canEdit)
        { return new W2510VoiceTarget { Id = id, Label = label, text = box, seriesMaximum = maximum, canEdit = canEdit }; }

        /// <summary>
        /// Fills the field with a spoken value. Returns null when it was filled, otherwise the
        /// reason it was not. Numbers follow the program's rule: a comma is the decimal point.
        /// </summary>
        internal string Fill(string value)
        {
            Control control = (Control)text ?? number; bool enabled = control != null && control.Enabled;
            // Mono's ShowDialog sets Enabled to false on the other open forms (Windows leaves
            // Control.Enabled as it is), so there a field reads as disabled while a dialog such as
            // 2.2.1 is open. Under Mono only the field and its containers below the form count.
            if (!enabled && control != null && MonoOwnEnabled != null) { enabled = true; for (Control c = control; c != null && !(c is Form); c = c.Parent) enabled &= (bool)MonoOwnEnabled.GetValue(c); }
            if (control == null || control.IsDisposed || !enabled || (canEdit != null && !canEdit())) return W500Localization.ProgramText("Das Feld ist gerade gesperrt.");
            if (string.IsNullOrWhiteSpace(value)) return W500Localization.ProgramText("Kein Wert erkannt.");
            if (number == null && seriesMaximum == null) { text.Text = value.Trim(); return null; }
            decimal parsed;
            if (!decimal.TryParse(value.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out parsed)) return W500Localization.ProgramText("Keine Zahl erkannt:") + " " + value;
            decimal minimum = number != null ? number.Minimum : 0m, maximum = number != null ? number.Maximum : seriesMaximum.Value;
            // A series maximum of 0 (no numeric scoring) refuses every positive value, as the
            // participant check does.
            if (parsed < minimum || parsed > maximum)
                return W500Localization.ProgramText("Der Wert muss zwischen") + " " + minimum.ToString("0.##", CultureInfo.CurrentCulture) + " " + W500Localization.ProgramText("und") + " " + maximum.ToString("0.##", CultureInfo.CurrentCulture) + " " + W500Localization.ProgramText("liegen.");
            if (number != null) number.Value = parsed; else text.Text = parsed.ToString("0.##", CultureInfo.CurrentCulture);
            return null;
        }
    }

    /// <summary>
    /// Voice input (9.10): the recogniser hands on each recognised utterance as one line of text,
    /// and every line names a field and its value, e.g. "Vorname Anna" or "Serie 3 95,4". The
    /// recogniser is a device outside the program; it appends its lines to the recogniser file
    /// (setting VoiceInputFile in dashboard-w5201.ini, else spracheingabe.txt in the data folder),
    /// which the window reads while it listens.
    /// </summary>
    internal static class W2510Voice
    {
        internal static string MenuText { get { return "Spracheingabe"; } }
        static Form open;

        internal static string RecognizerFile
        {
            get
            {
                // The last "VoiceInputFile=" line wins, as for the other keys of the file.
                string settings = W1131StartupOptions.DefaultSettingsPath, configured = null;
                try
                {
                    foreach (string line in File.Exists(settings) ? File.ReadAllLines(settings) : new string[0])
                    {
                        int split = line.IndexOf('=');
                        if (split > 0 && line.Substring(0, split).Trim().Equals("VoiceInputFile", StringComparison.OrdinalIgnoreCase)) configured = line.Substring(split + 1).Trim();
                    }
                }
                catch { }
                return string.IsNullOrWhiteSpace(configured) ? Path.Combine(Path.GetDirectoryName(settings), "spracheingabe.txt") : configured;
            }
        }

        /// <summary>
        /// Applies one utterance. The longest field name or field id that starts it, as a whole
        /// word and ignoring case, picks the field ("Serie 10 ..." is never series 1); the rest,
        /// without a leading ':' or '=', is the value. Spoken "komma" / "punkt" between digits is
        /// the decimal point.
        /// </summary>
        internal static bool Apply(IList<W2510VoiceTarget> targets, string utterance, out string message)
        {
            string spoken = Regex.Replace(Regex.Replace((utterance ?? "").Trim(), @"\s+", " "), @"(\d) (komma|punkt) (\d)", "$1,$3", RegexOptions.IgnoreCase);
            W2510VoiceTarget target = null; int length = 0;
            foreach (W2510VoiceTarget candidate in targets)
                foreach (string name in new[] { candidate.Label, candidate.Id })
                    if (!string.IsNullOrEmpty(name) && name.Length > length && spoken.Length >= name.Length
                        && string.Compare(spoken, 0, name, 0, name.Length, StringComparison.CurrentCultureIgnoreCase) == 0
                        && (spoken.Length == name.Length || !char.IsLetterOrDigit(spoken[name.Length])))
                    { target = candidate; length = name.Length; }
            if (target == null) { message = "„" + spoken + "“: " + W500Localization.ProgramText("Kein Feld erkannt."); return false; }
            string value = spoken.Substring(length).Trim().TrimStart(':', '=').Trim();
            string refused = target.Fill(value);
            message = "„" + spoken + "“ → " + target.Id + " " + target.Label + (refused == null ? " = " + value : ": " + refused);
            return refused == null;
        }

        /// <summary>
        /// Opens the voice window beside the workspace. It is not modal: the targets' edit checks
        /// lock every field as soon as another competition or participant is selected. A window
        /// from an earlier call is closed first.
        /// </summary>
        internal static void Show(MainForm owner, List<W2510VoiceTarget> targets)
        {
            if (open != null && !open.IsDisposed) open.Close();
            string file = RecognizerFile;
            Form form = new Form { Text = "9.10 " + MenuText, StartPosition = FormStartPosition.CenterParent, Size = new Size(760, 620), MinimumSize = new Size(600, 480), AutoScaleMode = AutoScaleMode.Dpi, ShowInTaskbar = false };
            TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Padding = new Padding(12) };
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 70)); root.RowStyles.Add(new RowStyle(SizeType.Percent, 55));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 45)); root.RowStyles.Add(new RowStyle(SizeType.Absolute, 56));
            root.Controls.Add(new Label { Dock = DockStyle.Fill, Tag = "NO_LOCALIZE", Text = W500Localization.ProgramText("Sprechen Sie den Feldnamen und danach den Wert, zum Beispiel „Vorname Anna“ oder „Serie 3 95,4“.") + "\r\n" + W500Localization.ProgramText("Spracherkennung") + ": " + file }, 0, 0);
            ListView fields = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            fields.Columns.Add("Feld-ID", 150); fields.Columns.Add("Feld", 400);
            foreach (W2510VoiceTarget target in targets) fields.Items.Add(new ListViewItem(new[] { target.Id, target.Label }));
            ListBox log = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true, Tag = "NO_LOCALIZE" };
            root.Controls.Add(fields, 0, 1); root.Controls.Add(log, 0, 2);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            Button close = new Button { Text = "Schließen", AutoSize = true, MinimumSize = new Size(130, 40) };
            Button listen = new Button { Text = W500Localization.ProgramText("Zuhören starten"), AutoSize = true, MinimumSize = new Size(180, 40), Tag = "NO_LOCALIZE" };
            buttons.Controls.Add(close); buttons.Controls.Add(listen); root.Controls.Add(buttons, 0, 3);
            form.Controls.Add(root);

            // Only lines appended after listening starts count; a partial last line waits for its
            // line break. A file that got shorter was started anew and is read from its start.
            long position = 0; Timer poll = new Timer { Interval = 250 };
            poll.Tick += delegate
            {
                try
                {
                    if (!File.Exists(file)) return;
                    using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        if (stream.Length < position) position = 0;
                        if (stream.Length == position) return;
                        stream.Position = position; byte[] bytes = new byte[stream.Length - position]; int read = stream.Read(bytes, 0, bytes.Length);
                        int end = Array.LastIndexOf(bytes, (byte)'\n', Math.Max(0, read - 1)); if (read == 0 || end < 0) return;
                        position += end + 1;
                        foreach (string line in Encoding.UTF8.GetString(bytes, 0, end + 1).Split('\n').Select(x => x.Trim('\r', ' ', '\uFEFF')).Where(x => x.Length > 0))
                        { string message; Apply(targets, line, out message); log.Items.Insert(0, message); }
                    }
                }
                catch (IOException) { }
            };
            listen.Click += delegate
            {
                if (poll.Enabled) { poll.Stop(); listen.Text = W500Localization.ProgramText("Zuhören starten"); return; }
                try { position = File.Exists(file) ? new FileInfo(file).Length : 0; }
                catch (IOException) { position = 0; }
                poll.Start(); listen.Text = W500Localization.ProgramText("Zuhören beenden");
            };
            close.Click += delegate { form.Close(); };
            form.FormClosed += delegate { poll.Stop(); poll.Dispose(); if (open == form) open = null; };
            // Listening starts as the window opens; the button pauses and resumes it.
            form.Shown += delegate { listen.PerformClick(); };
            open = form;
            W500Localization.Apply(form);
            W400ThemeManager.ApplyNow(form);
            form.Show(owner);
        }
    }
}
