using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The UI settings of this workstation: the program language, the optional areas that menus,
    /// hubs and the dashboard show, and the automatic daily update check. The preferences are kept
    /// in ui-w1101.xml in the data folder; language and areas go to dashboard-w5201.ini beside it,
    /// where the intro reads the language before the program has loaded anything.
    /// </summary>
    internal static class W1101UiSettings
    {
        /// <summary>
        /// The areas a user may leave out of the navigation, with the German captions the program
        /// shows for them. A missing entry in the ini file means the area is shown.
        /// </summary>
        static readonly string[][] Areas =
        {
            new[] { "mobile", "1.4 M-Daten, Import und Export" },
            new[] { "invitations", "1.8 Einladungen und Vereinskommunikation" },
            new[] { "certificates", "10.0 Urkunden erstellen" },
            new[] { "catalog", "2.1 Katalogzentrum" },
            new[] { "free-disciplines", "4.3 Freie Disziplinen" },
            new[] { "club-directory", "9.1 Vereinsverzeichnis und Logos" },
            new[] { "external", "Wettkämpfe außerhalb" },
            new[] { "development", "Leistungsentwicklung" }
        };
        static readonly List<KeyValuePair<Component, string>> registered = new List<KeyValuePair<Component, string>>();

        static string PreferencesPath { get { return Path.Combine(W1703DataSeparation.DataRoot(W400Edition.DataSubfolder), "ui-w1101.xml"); } }

        internal static W1101UiPreferenceData Load()
        {
            // A missing or unreadable file gives the defaults.
            try
            {
                string path = PreferencesPath;
                if (File.Exists(path))
                    using (FileStream stream = File.OpenRead(path))
                    {
                        W1101UiPreferenceData loaded = new XmlSerializer(typeof(W1101UiPreferenceData)).Deserialize(stream) as W1101UiPreferenceData;
                        if (loaded != null) return loaded;
                    }
            }
            catch { }
            return new W1101UiPreferenceData();
        }

        /// <summary>
        /// Written to a temporary file beside the target first, so a failed write throws and
        /// leaves the previous file as it was.
        /// </summary>
        internal static void Save(W1101UiPreferenceData preferences)
        {
            string path = PreferencesPath, temporary = path + ".tmp";
            using (FileStream stream = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None))
                new XmlSerializer(typeof(W1101UiPreferenceData)).Serialize(stream, preferences ?? new W1101UiPreferenceData());
            if (File.Exists(path)) File.Replace(temporary, path, null, true); else File.Move(temporary, path);
        }

        /// <summary>The German captions of the W1101 dialog buttons by key.</summary>
        static readonly Dictionary<string, string> Captions = new Dictionary<string, string>
        {
            { "Close", "Schließen" }, { "ReturnToM", "An M zurückgeben" }, { "EditEvent", "Veranstaltung bearbeiten" },
            { "PrintPdf", "Drucken / PDF" }, { "ExportCsv", "CSV exportieren" }
        };

        /// <summary>
        /// A button of the W1101 dialogs by key, e.g. "Close" or "PrintPdf". The caption is German
        /// and is translated with the dialog, like the program's other captions.
        /// </summary>
        internal static Button NewButton(string key)
        {
            string caption;
            return new Button { Text = Captions.TryGetValue(key, out caption) ? caption : key, AutoSize = true, MinimumSize = new Size(130, 40), Margin = new Padding(6) };
        }

        /// <summary>
        /// Ties a button or menu item to an optional area. It is shown or hidden at once and again
        /// whenever the setting changes, until it is disposed.
        /// </summary>
        internal static void RegisterNavigation(Component component, string key)
        {
            if (component == null || string.IsNullOrEmpty(key)) return;
            registered.Add(new KeyValuePair<Component, string>(component, key));
            component.Disposed += delegate { registered.RemoveAll(x => ReferenceEquals(x.Key, component)); };
            SetVisible(component, IsShown(key));
        }

        internal static bool IsShown(string key)
        {
            return W1131StartupOptions.ReadNumber(W1131StartupOptions.DefaultSettingsPath, "Navigation." + key, 1) != 0;
        }

        static void SetVisible(Component component, bool visible)
        {
            Control control = component as Control; if (control != null) control.Visible = visible;
            ToolStripItem item = component as ToolStripItem; if (item != null) item.Visible = visible;
        }

        internal static void Show(MainForm owner)
        {
            using (Form form = new Form())
            {
                form.Text = "Menü und Online-Updates"; form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(640, 620); form.MinimumSize = new Size(560, 560);
                form.AutoScaleMode = AutoScaleMode.Dpi; form.MinimizeBox = false; form.MaximizeBox = false;
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(16) };
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170)); root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 44)); root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 120)); root.RowStyles.Add(new RowStyle(SizeType.Absolute, 56));
                string settingsFile = W1131StartupOptions.DefaultSettingsPath;

                // The list follows the program's display order; each entry keeps its language index.
                ComboBox language = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, Tag = "NO_LOCALIZE" };
                int[] order = W500Localization.DisplayLanguageOrder.Where(i => i >= 0 && i < W500Localization.LanguageCount).ToArray();
                foreach (int index in order) language.Items.Add(W500Localization.LanguageName(index));
                language.SelectedIndex = Math.Max(0, Array.IndexOf(order, W500Localization.CurrentIndex));
                language.SelectedIndexChanged += delegate
                {
                    int index = order[language.SelectedIndex];
                    if (index == W500Localization.CurrentIndex) return;
                    W500Localization.SetLanguage(index);
                    // Schema 2 marks the index as one of today's eight-language order, so the
                    // intro reads it without the shift it applies to older files.
                    try { W1131StartupOptions.WriteNumber(settingsFile, "LanguageSchema", 2); W1131StartupOptions.WriteNumber(settingsFile, "Language", index); }
                    catch { MessageBox.Show(form, W1131StartupOptions.Text(4), form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
                };
                root.Controls.Add(new Label { Text = "Sprache", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
                root.Controls.Add(language, 1, 0);

                GroupBox areas = new GroupBox { Text = "Bereiche im Menü", Dock = DockStyle.Fill, Padding = new Padding(10) };
                FlowLayoutPanel areaList = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
                foreach (string[] area in Areas)
                {
                    string key = area[0];
                    CheckBox box = new CheckBox { Text = area[1], AutoSize = true, Checked = IsShown(key), Margin = new Padding(4) };
                    box.CheckedChanged += delegate
                    {
                        try { W1131StartupOptions.WriteNumber(settingsFile, "Navigation." + key, box.Checked ? 1 : 0); }
                        catch { MessageBox.Show(form, W1131StartupOptions.Text(4), form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
                        foreach (KeyValuePair<Component, string> entry in registered.Where(x => x.Value == key).ToList()) SetVisible(entry.Key, box.Checked);
                    };
                    areaList.Controls.Add(box);
                }
                areas.Controls.Add(areaList); root.Controls.Add(areas, 0, 1); root.SetColumnSpan(areas, 2);

                // The automatic check runs at most once a day when the dashboard is idle
                // (W2300AutoUpdateUi); the button runs a check now and reports every outcome.
                W1101UiPreferenceData preferences = Load();
                GroupBox updates = new GroupBox { Text = "Online-Updates", Dock = DockStyle.Fill, Padding = new Padding(10) };
                FlowLayoutPanel updateRow = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };
                CheckBox automatic = new CheckBox { Text = "Beim Start einmal täglich automatisch nach Updates suchen", AutoSize = true, Checked = preferences.AutomaticUpdatesEnabled, Margin = new Padding(4) };
                automatic.CheckedChanged += delegate
                {
                    bool previous = preferences.AutomaticUpdatesEnabled; preferences.AutomaticUpdatesEnabled = automatic.Checked;
                    try { Save(preferences); }
                    catch (Exception ex)
                    {
                        preferences.AutomaticUpdatesEnabled = previous;
                        MessageBox.Show(form, W1131StartupOptions.Text(4) + "\r\n\r\n" + ex.Message, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };
                Button checkNow = new Button { Text = "11.8 Nach Updates suchen", AutoSize = true, MinimumSize = new Size(200, 36), Margin = new Padding(4) };
                checkNow.Click += delegate { W2300AutoUpdateUi.Check(form, true); };
                updateRow.Controls.Add(automatic); updateRow.Controls.Add(checkNow);
                updates.Controls.Add(updateRow); root.Controls.Add(updates, 0, 2); root.SetColumnSpan(updates, 2);

                Button close = new Button { Text = "Schließen", AutoSize = true, MinimumSize = new Size(135, 40), DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
                root.Controls.Add(close, 1, 3);
                form.Controls.Add(root); form.AcceptButton = close; form.CancelButton = close;
                W400ThemeManager.ShowDialogPrepared(form, owner);
            }
        }
    }

    internal static partial class W500Localization
    {
        /// <summary>The name of the language at an index, in that language (the UI settings list).</summary>
        internal static string LanguageName(int index) { return Names[Math.Max(0, Math.Min(index, Names.Length - 1))]; }
    }
}
