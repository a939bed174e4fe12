/*
 * Stores and edits the startup screen options (intro variant, colour theme and display seconds) as
 * key=value lines in a per-workstation ini file. Reads go through ReadNumber, which falls back to
 * a default on a missing file or bad lines, and are then clamped to the allowed range so callers
 * get a usable value. Writes go through WriteNumber, which rewrites the whole file through a
 * temporary copy and lets exceptions reach the caller. The settings panel saves each combo box
 * change at once and restores the previous selection if the write fails. ShowColorSelector instead
 * saves only the colour, and only after Apply.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static class W1131StartupOptions
    {
        internal const string SettingKey = "SplashVariant";
        internal const string ColorKey = "SplashTheme";
        internal const string DurationKey = "SplashSeconds";
        /// <summary>
        /// Used whenever the stored seconds are missing, not a number, or outside 5..10.
        /// </summary>
        internal const int DefaultDuration = 7;

        /// <summary>
        /// Scans each line for key=value, comparing the trimmed key case-insensitively. If the key
        /// occurs more than once, the last value that parses as an integer wins, and lines whose
        /// value is not an integer are skipped. Any exception while reading, such as a missing
        /// file, returns fallback instead.
        /// </summary>
        internal static int ReadNumber(string path, string key, int fallback)
        {
            try
            {
                int value = fallback;
                foreach (string line in File.ReadAllLines(path))
                {
                    int split = line.IndexOf('=');
                    int parsed;
                    if (split >= 0 &&
                        line.Substring(0, split).Trim().Equals(key, StringComparison.OrdinalIgnoreCase) &&
                        Int32.TryParse(line.Substring(split + 1).Trim(), out parsed))
                    {
                        value = parsed;
                    }
                }
                return value;
            }
            catch { return fallback; }
        }


        internal static int ReadDuration(string path)
        {
            // Accepts only 5 to 10 seconds: SplashSeconds=12 and an absent key both give 7, while
            // 5 stays 5. The duration combo box relies on this range when it turns the value into
            // an index.
            int value = ReadNumber(path, DurationKey, DefaultDuration);
            return value >= 5 && value <= 10 ? value : DefaultDuration;
        }

        internal static int ReadColor(string path)
        {
            // -1 means "same as program" and is also the result for any out-of-range value. The
            // result therefore lies in -1..ThemeCount-1, and adding one gives a valid index into
            // the colour combo box.
            int value = ReadNumber(path, ColorKey, -1);
            return value >= -1 && value < W400ThemeManager.ThemeCount
                ? value : -1;
        }

        internal static W400ThemeManager.ThemeDefinition ReadTheme(string path)
        {
            // A splash colour of 0 or higher wins. With -1 the theme comes from the number stored
            // under the Theme key of the same file, or 0 if that key is absent.
            int own = ReadColor(path);
            if (own >= 0) return W400ThemeManager.DefinitionAt(own);
            return W400ThemeManager.DefinitionAt(ReadNumber(path, "Theme", 0));
        }

        internal static string SerializedSettings(string path)
        {
            // Writes the three splash keys as normalized lines, so values that fail validation
            // show as their defaults. A file holding only SplashSeconds=3 yields SplashVariant=1,
            // SplashTheme=-1 and SplashSeconds=7.
            return SettingKey + "=" + ReadVariant(path) + Environment.NewLine
                + ColorKey + "=" + ReadColor(path) + Environment.NewLine
                + DurationKey + "=" + ReadDuration(path) + Environment.NewLine;
        }

        /// <summary>
        /// Drops every existing line with this key, keeps all other lines in their order, and
        /// appends one key=value line at the end. Exceptions are not caught here; the dialogs rely
        /// on them to detect a failed save and roll back.
        /// </summary>
        internal static void WriteNumber(string path, string key, int value)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            // Creating the directory first lets the first save on a new workstation succeed.
            Directory.CreateDirectory(directory);
            List<string> kept = new List<string>();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int split = line.IndexOf('=');
                    if (split < 0 || !line.Substring(0, split).Trim().Equals(key, StringComparison.OrdinalIgnoreCase)) kept.Add(line);
                }
            }
            kept.Add(key + "=" + value);
            // Keeps the temporary file in the target's directory, and so on the same volume, which
            // File.Replace needs. The GUID gives each write its own name.
            string temporary = Path.Combine(directory, ".w2300-" + Guid.NewGuid().ToString("N") + ".tmp");
            // Because the new content goes to the temporary file before the swap, a failing write
            // leaves the existing settings file untouched. The finally block deletes the temporary
            // file if writing, replacing or moving failed; after a successful swap it no longer
            // exists.
            try
            {
                File.WriteAllLines(temporary, kept.ToArray(), new System.Text.UTF8Encoding(false));
                if (File.Exists(path)) File.Replace(temporary, path, null);
                else File.Move(temporary, path);
            }
            finally { if (File.Exists(temporary)) File.Delete(temporary); }
        }
        /// <summary>
        /// ShowColorSelector and SplashLanguage always read this path. ShowSelector uses it only
        /// through its one-argument overload.
        /// </summary>
        internal static string DefaultSettingsPath
        {
            get
            {
                return Path.Combine(W1703DataSeparation.DataRoot(W400Edition.DataSubfolder),
                    "dashboard-w5201.ini");
            }
        }
        internal static int ReadVariant(string path)
        {
            // Anything other than a stored 0, including a missing key, maps to 1. The result is
            // therefore always a valid index into the two-entry variant combo box.
            return ReadNumber(path, SettingKey, 1) == 0 ? 0 : 1;
        }

        internal static void WriteVariant(string path, int variant)
        {
            // Rejects values other than 0 and 1 before the file is touched. The exception reaches
            // the caller the same way a write failure does.
            if (variant != 0 && variant != 1) throw new ArgumentOutOfRangeException("variant");
            WriteNumber(path, SettingKey, variant);
        }

        /// <summary>
        /// Rows are addressed by the key passed to Text: 0 is the title, 1 and 2 are the variant
        /// names in combo box order, 3 is the hint and 4 is the save error. The columns are the
        /// eight languages: German, Russian, English, Dutch, French, Spanish, Portuguese, Greek.
        /// </summary>
        static readonly string[][] Labels = new string[][]
        {
            new[] { "Vorspann", "Заставка", "Intro", "Intro", "Animation d’ouverture", "Animación de inicio", "Animação de abertura", "Εισαγωγική κίνηση" },
            new[] { "Klassischer Vorspann", "Классическая заставка", "Classic intro", "Klassieke intro", "Animation classique", "Animación clásica", "Animação clássica", "Κλασική εισαγωγή" },
            new[] { "Vorspann mit Zielscheibe", "Заставка с мишенью", "Intro with target", "Intro met schietschijf", "Animation avec cible", "Animación con diana", "Animação com alvo", "Εισαγωγή με στόχο" },
            new[] { "Gilt ab dem nächsten Start. Die Auswahl bleibt für diesen Arbeitsplatz gespeichert.",
                    "Применяется при следующем запуске. Выбор сохраняется для этого рабочего места.", "Applies from the next start. The selection is saved for this workstation.", "Geldt vanaf de volgende start. De keuze wordt voor deze werkplek opgeslagen.", "S’applique au prochain démarrage. Le choix est enregistré pour ce poste.", "Se aplica en el próximo inicio. La selección se guarda para este puesto.", "Aplica-se no próximo início. A seleção fica guardada para este posto.", "Ισχύει από την επόμενη εκκίνηση. Η επιλογή αποθηκεύεται για αυτή τη θέση εργασίας." },
            new[] { "Die Auswahl konnte nicht gespeichert werden. Die bisherige Einstellung bleibt gültig.",
                    "Не удалось сохранить выбор. Прежняя настройка остаётся в силе.", "The selection could not be saved. The previous setting remains in effect.", "De keuze kon niet worden opgeslagen. De vorige instelling blijft gelden.", "Le choix n’a pas pu être enregistré. Le réglage précédent reste actif.", "No se pudo guardar la selección. Se mantiene la configuración anterior.", "Não foi possível guardar a seleção. Mantém-se a definição anterior.", "Δεν ήταν δυνατή η αποθήκευση. Παραμένει η προηγούμενη ρύθμιση." }
        };
        /// <summary>
        /// Clamps the running program's language index to 0..7, so an out-of-range index picks the
        /// first or last column. A row key outside 0..4 throws.
        /// </summary>
        internal static string Text(int key) { return Labels[key][Math.Max(0, Math.Min(7, W500Localization.CurrentIndex))]; }

        /// <summary>
        /// Reads the splash language from the settings file rather than from the running
        /// localization.
        /// </summary>
        internal static int SplashLanguage
        {
            get
            {
                int values = ReadNumber(DefaultSettingsPath, "Language", 0), legacy =
                    ReadNumber(DefaultSettingsPath, "LanguageSchema", 1);
                // When LanguageSchema is not 2 (its default is 1), stored values 1 to 5 move up by
                // one. Language=3 gives 4, but with LanguageSchema=2 it stays 3. Values 0, 6 and 7
                // are unchanged, and the result is clamped to 0..7.
                if (legacy != 2 && values >= 1 && values <= 5) values ++;
                return Math.Max(0, Math.Min(7, values));
            }
        }
        /// <summary>
        /// Uses the file-based language, whereas Text follows the running program's language.
        /// </summary>
        internal static string SplashText(int key) { return W2300StartupText.Caption(key, SplashLanguage); }

        internal static void ShowSelector(IWin32Window owner)
        { ShowSelector(owner, DefaultSettingsPath); }

        /// <summary>
        /// Nothing is saved on closing, because the panel's combo boxes save as they change. The
        /// close button is both accept and cancel button, so Enter and Escape simply close the
        /// dialog.
        /// </summary>
        internal static void ShowSelector(IWin32Window owner, string settingsFile)
        {
            using (Form form = new Form())
            {
                form.Text = Text(0);
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(740, 440);
                form.MinimumSize = new Size(580, 400);
                form.AutoScaleMode = AutoScaleMode.Dpi;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                TableLayoutPanel root = new TableLayoutPanel();
                root.Dock = DockStyle.Fill;
                root.Padding = new Padding(12);
                root.ColumnCount = 1; root.RowCount = 2;
                root.Tag = "NO_LOCALIZE;NO_NUMBER";
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 55f));
                root.Controls.Add(CreateSelectionPanel(settingsFile), 0, 0);
                FlowLayoutPanel buttons = new FlowLayoutPanel(); buttons.Dock = DockStyle.Fill;
                buttons.FlowDirection = FlowDirection.RightToLeft;
                Button close = new Button(); close.Text = W500Localization.T("Schließen"); close.AutoSize = true;
                close.MinimumSize = new Size(135, 40);
                close.DialogResult = DialogResult.OK; close.Tag = "NO_LOCALIZE;NO_NUMBER";
                buttons.Controls.Add(close); root.Controls.Add(buttons, 0, 1);
                form.Controls.Add(root); form.AcceptButton = close; form.CancelButton = close;
                // The using block disposes the form and all its controls once the dialog returns.
                W400ThemeManager.ShowDialogPrepared(form, owner);
            }
        }

        /// <summary>
        /// Builds a seven-row panel: variant caption and combo, colour caption and combo, duration
        /// caption and combo, and a hint filling the remaining height. Each combo writes its own
        /// key to settingsFile as soon as its selection changes.
        /// </summary>
        internal static Control CreateSelectionPanel(string settingsFile)
        {
            TableLayoutPanel panel = new TableLayoutPanel();
            panel.Dock = DockStyle.Fill; panel.ColumnCount = 1; panel.RowCount = 7;
            panel.Padding = new Padding(10, 3, 10, 3);
            panel.Tag = "NO_LOCALIZE;NO_NUMBER";
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25f));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            Label caption = new Label(); caption.Text = Text(0); caption.Dock = DockStyle.Fill;
            caption.Tag = "NO_LOCALIZE;NO_NUMBER";
            caption.TextAlign = ContentAlignment.MiddleLeft;
            ComboBox choices = new ComboBox(); choices.Name = "W1131SplashVariant"; choices.Dock = DockStyle.Fill;
            choices.DropDownStyle = ComboBoxStyle.DropDownList; choices.Items.Add(Text(1));
            choices.Tag = "NO_LOCALIZE;NO_NUMBER";
            // The initial selection is set before the handler is attached, so building the panel
            // causes no write.
            choices.Items.Add(Text(2)); int saved = ReadVariant(settingsFile); choices.SelectedIndex = saved;
            Label hint = new Label(); hint.Text = Text(3); hint.Dock = DockStyle.Fill;
            hint.Tag = "NO_LOCALIZE;NO_NUMBER";
            hint.TextAlign = ContentAlignment.MiddleLeft;
            // Set while the selection is put back after a failed write, so the
            // SelectedIndexChanged event this raises does not try to save again.
            bool reverting = false;
            choices.SelectedIndexChanged += delegate
            {
                // Ignores the event raised by a rollback, and ignores a reselection of the already
                // saved entry. saved only moves forward after WriteVariant succeeds.
                if (reverting || choices.SelectedIndex == saved) return;
                try { WriteVariant(settingsFile, choices.SelectedIndex); saved = choices.SelectedIndex; }
                catch
                {
                    // Example: saved is 1, the user picks 0 and the write throws. The box returns
                    // to 1, and the message tells the user the previous setting remains.
                    reverting = true; choices.SelectedIndex = saved; reverting = false;
                    MessageBox.Show(panel.FindForm(), Text(4), Text(0), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            panel.Controls.Add(caption, 0, 0); panel.Controls.Add(choices, 0, 1);
            // The colour and duration captions follow the program's current language.
            // ShowColorSelector uses SplashLanguage instead.
            int startupLanguage = W500Localization.CurrentIndex;
            Label colorCaption = new Label(); colorCaption.Text = W2300StartupText.Caption(3, startupLanguage); colorCaption.Dock = DockStyle.Fill;
            colorCaption.Tag = "NO_LOCALIZE;NO_NUMBER";
            colorCaption.TextAlign = ContentAlignment.MiddleLeft;
            ComboBox color = CreateColorChoices(settingsFile, startupLanguage);
            // savedColor holds the combo index, not the stored value; index 0 stands for the
            // stored -1.
            int savedColor = color.SelectedIndex; bool restoringColor = false;
            color.SelectedIndexChanged += delegate
            {
                if (restoringColor) return;
                // Stores the index minus one, so the first entry stores -1 and entry k+1 stores
                // theme k. Unlike the variant box there is no check for an unchanged selection, so
                // each change that is not a rollback writes.
                try { WriteNumber(settingsFile, ColorKey, color.SelectedIndex - 1); savedColor = color.SelectedIndex; }
                catch
                {
                    restoringColor = true; color.SelectedIndex = savedColor; restoringColor = false;
                    MessageBox.Show(panel.FindForm(), Text(4), Text(0), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            Label durationCaption = new Label(); durationCaption.Text = W2300StartupText.Caption(5, startupLanguage);
            durationCaption.Dock = DockStyle.Fill;
            durationCaption.Tag = "NO_LOCALIZE;NO_NUMBER";
            durationCaption.TextAlign = ContentAlignment.MiddleLeft;
            ComboBox duration = new ComboBox(); duration.Name = "W2300SplashSeconds"; duration.Dock = DockStyle.Fill;
            duration.DropDownStyle = ComboBoxStyle.DropDownList;
            duration.Tag = "NO_LOCALIZE;NO_NUMBER";
            // Items for 5 to 10 seconds occupy indices 0 to 5, so index = seconds - 5.
            for (int value = 5; value <= 10; value ++) duration.Items.Add(value + " " + W2300StartupText.Caption(6, startupLanguage));
            // ReadDuration keeps the value within 5..10, so the index is always valid; 7 seconds,
            // for example, selects index 2.
            duration.SelectedIndex = ReadDuration(settingsFile) - 5;
            int savedDuration = duration.SelectedIndex; bool restoringDuration = false;
            duration.SelectedIndexChanged += delegate
            {
                if (restoringDuration) return;
                // Stores the index plus five, the inverse of the mapping above.
                try { WriteNumber(settingsFile, DurationKey, duration.SelectedIndex + 5); savedDuration = duration.SelectedIndex; }
                catch
                {
                    restoringDuration = true; duration.SelectedIndex = savedDuration; restoringDuration = false;
                    MessageBox.Show(panel.FindForm(), Text(4), Text(0), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            panel.Controls.Add(colorCaption, 0, 2); panel.Controls.Add(color, 0, 3);
            panel.Controls.Add(durationCaption, 0, 4); panel.Controls.Add(duration, 0, 5);
            panel.Controls.Add(hint, 0, 6);
            return panel;
        }

        /// <summary>
        /// The first entry is "same as program", followed by one entry per theme in theme index
        /// order, so combo index = stored colour + 1. ReadColor's -1..ThemeCount-1 range keeps the
        /// initial selection valid. The box comes without a change handler, so each caller decides
        /// when to save.
        /// </summary>
        private static ComboBox CreateColorChoices(string path, int language)
        {
            ComboBox color = new ComboBox(); color.Name = "W2300SplashTheme"; color.Dock = DockStyle.Fill;
            color.DropDownStyle = ComboBoxStyle.DropDownList;
            color.Tag = "NO_LOCALIZE;NO_NUMBER";
            color.Items.Add(W2300StartupText.Caption(4, language));
            for (int key = 0; key < W400ThemeManager.ThemeCount; key ++)
                color.Items.Add(W2300StartupText.ColorName(key, language));
            color.SelectedIndex = ReadColor(path) + 1;
            return color;
        }

        /// <summary>Vor dem Öffnen ausgewählt; beim Abbruch bleibt die gültige W400-Farbe erhalten.</summary>
        internal static bool ShowColorSelector(IWin32Window owner)
        {
            // Texts and the error message use the file-based splash language, so they match the
            // splash screen rather than the running program.
            int language = SplashLanguage;
            using (Form form = new Form())
            {
                form.Text = SplashText(3); form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(550, 200); form.MinimumSize = new Size(420, 220);
                form.AutoScaleMode = AutoScaleMode.Dpi; form.MinimizeBox = false; form.MaximizeBox = false;
                TableLayoutPanel root = new TableLayoutPanel(); root.Dock = DockStyle.Fill;
                root.Tag = "NO_LOCALIZE;NO_NUMBER";
                root.Padding = new Padding(18); root.ColumnCount = 1; root.RowCount = 3;
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 44f));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                Label caption = new Label(); caption.Text = SplashText(3); caption.Dock = DockStyle.Fill;
                caption.Tag = "NO_LOCALIZE;NO_NUMBER";
                caption.TextAlign = ContentAlignment.MiddleLeft; root.Controls.Add(caption, 0, 0);
                // Preselects the colour saved in the default file; nothing is written until Apply
                // is pressed.
                ComboBox color = CreateColorChoices(DefaultSettingsPath, language); root.Controls.Add(color, 0, 1);
                FlowLayoutPanel buttons = new FlowLayoutPanel(); buttons.Dock = DockStyle.Fill;
                buttons.FlowDirection = FlowDirection.RightToLeft; buttons.Padding = new Padding(0, 14, 0, 0);
                Button apply = new Button(); apply.Text = SplashText(8); apply.AutoSize = true;
                apply.Tag = "NO_LOCALIZE;NO_NUMBER";
                apply.Height = 36; apply.DialogResult = DialogResult.OK;
                Button cancel = new Button(); cancel.Text = SplashText(9); cancel.AutoSize = true;
                cancel.Tag = "NO_LOCALIZE;NO_NUMBER";
                cancel.Height = 36; cancel.DialogResult = DialogResult.Cancel;
                buttons.Controls.Add(apply); buttons.Controls.Add(cancel); root.Controls.Add(buttons, 0, 2);
                form.Controls.Add(root); form.AcceptButton = apply; form.CancelButton = cancel;
                // Cancel or closing the window returns false without writing, leaving the stored
                // colour as it was.
                if (form.ShowDialog(owner) != DialogResult.OK) return false;
                // Saves the index minus one, using the same mapping as the selection panel.
                // Returning true tells the caller the stored colour changed.
                try { WriteNumber(DefaultSettingsPath, ColorKey, color.SelectedIndex - 1); return true; }
                catch
                {
                    // Takes the error text directly from Labels in the splash language, because
                    // Text would use the program language. Nothing was written, so the method
                    // returns false.
                    MessageBox.Show(owner, Labels[4][language], SplashText(3), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
        }
    }
}
