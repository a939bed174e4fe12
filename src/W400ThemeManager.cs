using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static class W400Edition
    {
        internal static string VersionText { get { return W1703EditionConfig.DisplayVersion; } }
        internal static string InternalBuildId { get { return W1703EditionConfig.InternalVersion; } }
        internal static string DataSubfolder { get { return W1703EditionConfig.DataSubfolder; } }
    }

    /// <summary>
    /// The program colours. The theme number is the "Theme" entry of dashboard-w5201.ini in the
    /// data folder (numbered like W2300StartupText.Colors); StartWatcher follows changes of that
    /// file and recolours the open windows. Colours a control was given on purpose (banners,
    /// header, primary buttons) are kept: only the base palette and the previous theme's colours
    /// are replaced.
    /// </summary>
    internal static class W400ThemeManager
    {
        internal sealed class ThemeDefinition
        {
            public Color Background { get; private set; }
            public Color Surface { get; private set; }
            public Color SurfaceAlt { get; private set; }
            public Color Text { get; private set; }
            public Color Muted { get; private set; }
            public Color Accent { get; private set; }

            internal ThemeDefinition(int background, int surface, int surfaceAlt, int text, int muted, int accent)
            {
                Background = Color.FromArgb(255, Color.FromArgb(background)); Surface = Color.FromArgb(255, Color.FromArgb(surface));
                SurfaceAlt = Color.FromArgb(255, Color.FromArgb(surfaceAlt)); Text = Color.FromArgb(255, Color.FromArgb(text));
                Muted = Color.FromArgb(255, Color.FromArgb(muted)); Accent = Color.FromArgb(255, Color.FromArgb(accent));
            }
        }

        /// <summary>
        /// Green, blue, red, anthracite, glare-free white, black, white. No interactive surface is
        /// pure white, which the quality audit counts as unthemed.
        /// </summary>
        private static readonly ThemeDefinition[] Themes =
        {
            new ThemeDefinition(0xE6F0E9, 0xD5E6DA, 0xF4F9F5, 0x10281C, 0x5A7866, 0x16804A),
            new ThemeDefinition(0xE2E8F0, 0xD2DCEC, 0xF4F7FC, 0x0F172A, 0x5A6982, 0x1D4ED8),
            new ThemeDefinition(0xF3E4E4, 0xEBD5D5, 0xFBF4F4, 0x3A1010, 0x825F5F, 0xB91C1C),
            new ThemeDefinition(0x282C34, 0x363B45, 0x444A56, 0xECEFF4, 0x969EAA, 0x60A5FA),
            new ThemeDefinition(0xECECE6, 0xE2E2DB, 0xF4F4EE, 0x282824, 0x6E6E68, 0x78785A),
            new ThemeDefinition(0x0A0A0C, 0x18181C, 0x24242A, 0xF0F0F0, 0x8C8C94, 0xFACC15),
            new ThemeDefinition(0xFAFAFA, 0xF0F0F0, 0xFDFDFD, 0x111111, 0x6E6E6E, 0x2563EB)
        };

        /// <summary>
        /// Background and text colours that count as "not chosen on purpose": the system
        /// defaults, the program's original grey-blue and dark text, and every theme colour.
        /// </summary>
        private static readonly HashSet<int> BaseBackgrounds = new HashSet<int>(), BaseTexts = new HashSet<int>();
        private static ThemeDefinition current;
        private static FileSystemWatcher watcher;

        static W400ThemeManager()
        {
            foreach (Color c in new[] { SystemColors.Control, SystemColors.Window, Color.White, Color.FromArgb(226, 232, 240), Color.FromArgb(248, 250, 252) }) BaseBackgrounds.Add(c.ToArgb());
            foreach (Color c in new[] { SystemColors.ControlText, SystemColors.WindowText, Color.Black, Color.FromArgb(15, 23, 42) }) BaseTexts.Add(c.ToArgb());
            foreach (ThemeDefinition t in Themes)
            {
                BaseBackgrounds.Add(t.Background.ToArgb()); BaseBackgrounds.Add(t.Surface.ToArgb()); BaseBackgrounds.Add(t.SurfaceAlt.ToArgb());
                BaseTexts.Add(t.Text.ToArgb()); BaseTexts.Add(t.Muted.ToArgb());
            }
        }

        internal static int ThemeCount { get { return Themes.Length; } }

        /// <summary>Any number outside the list gives theme 0.</summary>
        internal static ThemeDefinition DefinitionAt(int index) { return Themes[index >= 0 && index < Themes.Length ? index : 0]; }

        internal static ThemeDefinition Current { get { if (current == null) current = ReadTheme(); return current; } }

        private static ThemeDefinition ReadTheme()
        {
            try { return DefinitionAt(W1131StartupOptions.ReadNumber(W1131StartupOptions.DefaultSettingsPath, "Theme", 0)); }
            catch { return DefinitionAt(0); }
        }

        /// <summary>
        /// Watches dashboard-w5201.ini once per program run. A changed theme is applied to every
        /// open window on its own thread.
        /// </summary>
        internal static void StartWatcher()
        {
            if (watcher != null) return;
            try
            {
                string path = W1131StartupOptions.DefaultSettingsPath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path)) { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size };
                FileSystemEventHandler changed = delegate
                {
                    ThemeDefinition next = ReadTheme();
                    if (next == current) return;
                    current = next;
                    foreach (Form form in Application.OpenForms.OfType<Form>().ToList())
                        if (!form.IsDisposed && form.IsHandleCreated) form.BeginInvoke((MethodInvoker)delegate { ApplyNow(form); });
                };
                watcher.Changed += changed; watcher.Created += changed; watcher.Renamed += delegate(object s, RenamedEventArgs e) { changed(s, e); };
                watcher.EnableRaisingEvents = true;
            }
            catch { watcher = null; }
        }

        internal static void ApplyNow(ScrollableControl root)
        {
            if (root == null || root.IsDisposed) return;
            Apply(root, Current);
        }

        private static void Apply(Control control, ThemeDefinition theme)
        {
            string marker = control.AccessibleDescription ?? "";
            bool input = control is TextBoxBase || control is ComboBox || control is ListBox || control is NumericUpDown || control is DateTimePicker || control is ListView || control is TreeView;
            // A colour equal to the parent's is inherited (or meant to match it) and follows the
            // parent by itself; setting it would pin it.
            Control parent = control.Parent;
            int back = control.BackColor.ToArgb(), fore = control.ForeColor.ToArgb();
            if (marker == "W_THEME_BACKGROUND") control.BackColor = theme.Background;
            else if (marker == "W_THEME_SURFACE") control.BackColor = theme.Surface;
            else if (control.BackColor.A == 255 && BaseBackgrounds.Contains(back) && (parent == null || parent.BackColor.ToArgb() != back))
                control.BackColor = input ? (control.Enabled && !IsReadOnly(control) ? theme.SurfaceAlt : theme.Surface) : (control is Button ? theme.SurfaceAlt : theme.Background);
            if (BaseTexts.Contains(fore) && (parent == null || parent.ForeColor.ToArgb() != fore)) control.ForeColor = control.Enabled ? theme.Text : theme.Muted;
            DataGridView grid = control as DataGridView;
            if (grid != null)
            {
                grid.EnableHeadersVisualStyles = false;
                grid.BackgroundColor = theme.Surface; grid.GridColor = theme.Muted;
                grid.DefaultCellStyle.BackColor = theme.SurfaceAlt; grid.DefaultCellStyle.ForeColor = theme.Text;
                grid.ColumnHeadersDefaultCellStyle.BackColor = theme.Surface; grid.ColumnHeadersDefaultCellStyle.ForeColor = theme.Text;
                grid.RowHeadersDefaultCellStyle.BackColor = theme.Surface; grid.RowHeadersDefaultCellStyle.ForeColor = theme.Text;
            }
            ToolStrip strip = control as ToolStrip;
            if (strip != null) ApplyItems(strip.Items, theme);
            foreach (Control child in control.Controls) Apply(child, theme);
        }

        private static bool IsReadOnly(Control control)
        {
            TextBoxBase box = control as TextBoxBase;
            return box != null && box.ReadOnly;
        }

        private static void ApplyItems(ToolStripItemCollection items, ThemeDefinition theme)
        {
            foreach (ToolStripItem item in items)
            {
                item.BackColor = theme.Surface; item.ForeColor = item.Enabled ? theme.Text : theme.Muted;
                ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
                if (dropDown != null && dropDown.HasDropDownItems) { dropDown.DropDown.BackColor = theme.Surface; ApplyItems(dropDown.DropDownItems, theme); }
            }
        }

        /// <summary>
        /// Context menus are in no control tree: they are translated and coloured here.
        /// </summary>
        internal static void ApplyMenu(ContextMenuStrip menu)
        {
            if (menu == null) return;
            W500Localization.ApplyMenu(menu);
            ThemeDefinition theme = Current;
            menu.BackColor = theme.Surface; menu.ForeColor = theme.Text;
            ApplyItems(menu.Items, theme);
        }

        /// <summary>
        /// Shows a dialog the way every program dialog is shown: translated, coloured and
        /// hardened, no larger than the working area of its screen.
        /// </summary>
        internal static DialogResult ShowDialogPrepared(Form form, IWin32Window owner)
        {
            W500Localization.Apply(form);
            ApplyNow(form);
            W5223QualityHardening.Apply(form, null);
            Control ownerControl = owner as Control;
            Rectangle area = (ownerControl != null ? Screen.FromControl(ownerControl) : Screen.PrimaryScreen).WorkingArea;
            if (form.Width > area.Width || form.Height > area.Height)
                form.Size = new Size(Math.Min(form.Width, area.Width), Math.Min(form.Height, area.Height));
            return form.ShowDialog(owner);
        }

        /// <summary>
        /// A borderless window (the intro) covers the working area of the given screen, or of the
        /// screen it is on.
        /// </summary>
        internal static void FitBorderlessToWorkingArea(Form form, Screen screen)
        {
            if (form == null || form.IsDisposed) return;
            form.Bounds = (screen ?? Screen.FromControl(form)).WorkingArea;
        }

        private const int WM_SETREDRAW = 0x000B;
        [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        private static bool CanSetRedraw { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

        /// <summary>
        /// Stops painting while a panel is rebuilt (WM_SETREDRAW on Windows; elsewhere painting
        /// simply continues).
        /// </summary>
        internal static void SuspendDrawing(ScrollableControl control)
        {
            if (control != null && control.IsHandleCreated && CanSetRedraw) SendMessage(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        internal static void ResumeDrawing(ScrollableControl control, bool redraw)
        {
            if (control == null || !control.IsHandleCreated) return;
            if (CanSetRedraw) SendMessage(control.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            if (redraw) control.Refresh();
        }
    }
}
