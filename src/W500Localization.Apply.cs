/*
 * Walks a WinForms control tree and rewrites its visible texts into the current language. Each
 * element's first-seen text is stored, so later passes translate from that text and not from an
 * already translated one. Apply recurses through child controls and branches by type. Tool strip
 * items, grid headers, list view columns and tree nodes are always recorded and translated. Plain
 * controls change only when they are static display controls whose text is recognized as
 * translatable. Grids and list controls also get a one-time formatting handler that translates
 * values as they are displayed.
 */
using System;
using System.Windows.Forms;
using System.IO.Compression;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Runtime.CompilerServices;

namespace SchiesssportManagerW
{
    internal static partial class W500Localization
    {
        #region code

        public static void Apply(Control root)
        {
            // A null or disposed root ends the walk; leaves end it naturally because their
            // Controls collection is empty.
            if (root == null || root.IsDisposed)
                return;

            ApplyControl(root);
            // Tool strip items are not in Controls, so the recursion below would never reach them.
            if (root is ToolStrip) ApplyItems(((ToolStrip)root).Items);
            if (root is DataGridView)
            {
                ApplyGridColumns((DataGridView)root);
                // Repeated Apply calls on the same grid do not stack handlers, because
                // AttachGridFormatting checks FormattedGrids first.
                AttachGridFormatting((DataGridView)root);
            }
            if (root is ListView) ApplyListViewColumns((ListView)root);
            if (root is TreeView) ApplyTreeNodes(((TreeView)root).Nodes);
            if (root is ListControl) AttachListFormatting((ListControl)root);

            // A parent is handled before its children, and each child goes through the same type
            // checks.
            foreach (Control child in root.Controls)
                Apply(child);
        }

        /// <summary>
        /// Handles a context menu's items, including nested drop-downs, through ApplyItems.
        /// </summary>
        public static void ApplyMenu(ContextMenuStrip menu)
        {
            if (menu == null)
                return;

            ApplyItems(menu.Items);
        }

        /// <summary>
        /// An editable text box is excluded, so its content is never rewritten. The
        /// LOCALIZE_CONTENT tag flag opts in any other kind of control.
        /// </summary>
        private static bool IsStaticDisplayControl(Control control)
        {
            return control is Form
                || control is Label
                || control is ButtonBase
                || control is GroupBox
                || control is TabPage
                || (control is TextBoxBase && ((TextBoxBase)control).ReadOnly)
                || HasTagFlag(control.Tag, "LOCALIZE_CONTENT");
        }

        /// <summary>
        /// Returns true when any translation source knows the text exactly, or when a known text
        /// remains after stripping a trailing " ▼", a trailing " [?]" or a leading number prefix.
        /// Texts starting with "Farbe: " or "Sprache: " are accepted whatever follows.
        /// </summary>
        private static bool IsKnownTranslatableText(string text)
        {
            if (String.IsNullOrEmpty(text))
                return false;

            string value;
            if (W2530Navigation.TryTranslate(W2530Navigation.Canonical(text), CurrentIndex, out value))
                return true;
            if (ExactProgramTexts.ContainsKey(text)) return true;
            if (W6320LicenseText.CanTranslateExact(text)) return true;
            if (W6100RussianText.CanTranslateExact(text)) return true;
            if (W6320GreekText.CanTranslateExact(text)) return true;
            if (Phrases.ContainsKey(text)) return true;
            // Substring drops two characters, the space and the arrow, and then recurses on the
            // rest.
            if (text.EndsWith(" ▼", StringComparison.Ordinal) && IsKnownTranslatableText(text.Substring(0, text.Length - 2)))
                return true;
            Match queued = Regex.Match(text, @"^(.*?)(\s+\[\?\])$",
                RegexOptions.Singleline | RegexOptions.CultureInvariant);
            if (queued.Success && IsKnownTranslatableText(queued.Groups[1].Value))
                return true;
            // The prefix can be W-dd-dd or W-dd-dd-dd, W- followed by a dotted number such as
            // W-5.2, or a bare dotted number with at least one dot such as 3.1, followed by " - "
            // or whitespace. For "3.1 Text", group 2 is "Text". A bare "12 Text" does not match
            // the third form.
            Match numbered = Regex.Match(text,
                @"^((?:(?:W-\d{2}(?:-\d{2}){1,2})|(?:W-\d+(?:\.\d+)*)|(?:\d+(?:\.\d+)+))(?:\s+-\s+|\s+))(.+)$",
                RegexOptions.Singleline | RegexOptions.CultureInvariant);
            if (numbered.Success && IsKnownTranslatableText(numbered.Groups[2].Value))
                return true;
            if (text.StartsWith("Farbe: ", StringComparison.Ordinal)) return true;
            if (text.StartsWith("Sprache: ", StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// On the first visit the text is stored only if it is recognized. After that the stored
        /// state is reused without that check, and translation always starts from state.Text, so
        /// switching languages never translates a translation.
        /// </summary>
        private static void ApplyControl(Control control)
        {
            if (!IsStaticDisplayControl(control))
                return;
            if (HasTagFlag(control.Tag, "NO_LOCALIZE"))
                return;

            OriginalTextState state;
            if (!OriginalControlText.TryGetValue(control, out state))
            {
                string current = control.Text ?? String.Empty;
                if (!IsKnownTranslatableText(current))
                    return;
                state = GetOrAddOriginalText(OriginalControlText, control, current);
            }
            string translated = ProgramText(state.Text ?? String.Empty);
            // Assigning only on a difference avoids setting Text, and raising TextChanged, when
            // nothing changed.
            if (control.Text != translated)
                control.Text = translated;
        }

        /// <summary>
        /// The tag is turned into a string, split on ';', ',' or '|', and each part is compared
        /// trimmed and case-insensitively. For example, "NO_LOCALIZE; x" contains NO_LOCALIZE. A
        /// null tag gives an empty string and so false.
        /// </summary>
        private static bool HasTagFlag(object tag, string flag)
        {
            foreach (string value in (Convert.ToString(tag) ?? String.Empty).Split(new char[] { ';', ',', '|' },
                StringSplitOptions.RemoveEmptyEntries))
            {
                if (String.Equals(value.Trim(), flag, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike ApplyControl, every header is recorded and translated without the recognition
        /// check.
        /// </summary>
        private static void ApplyGridColumns(DataGridView grid)
        {
            foreach (DataGridViewColumn column in grid.Columns)
            {
                OriginalTextState state = GetOrAddOriginalText(OriginalColumnText, column, column.HeaderText ?? String.Empty);
                string translated = ProgramText(state.Text ?? String.Empty);
                if (!String.Equals(column.HeaderText, translated, StringComparison.Ordinal))
                    column.HeaderText = translated;
            }
        }

        /// <summary>
        /// Always sets translated and returns true only when it differs from original. The order
        /// is: canonical form, then exact program texts, then phrases, then Russian texts at index
        /// 1, then Greek texts at the last index, and finally T() for texts that look composite.
        /// </summary>
        private static bool TryTranslateFormattedText(string original, out string translated)
        {
            translated = original;
            if (String.IsNullOrEmpty(original))
                return false;

            string canonical = Canonical(original);
            translated = canonical;
            // At index 0 the canonical form is the result, so this is true only if canonicalizing
            // changed the text.
            if (languageIndex == 0)
                return !String.Equals(original, translated, StringComparison.Ordinal);

            string exactProgramText;
            if (TryExactProgramText(canonical, out exactProgramText))
            {
                translated = exactProgramText;
                return !String.Equals(original, translated, StringComparison.Ordinal);
            }

            if (Phrases.ContainsKey(canonical))
            {
                translated = PhraseValue(Phrases[canonical]);
                return !String.Equals(original, translated, StringComparison.Ordinal);
            }

            if (languageIndex == 1)
            {
                string russiantranslated = W6100RussianText.TranslateExact(canonical);
                if (!String.Equals(russiantranslated, canonical, StringComparison.Ordinal))
                {
                    translated = russiantranslated;
                    return !String.Equals(original, translated, StringComparison.Ordinal);
                }
            }

            if (languageIndex == Codes.Length - 1)
            {
                string greektranslated = W6320GreekText.TranslateExact(canonical);
                if (!String.Equals(greektranslated, canonical, StringComparison.Ordinal))
                {
                    translated = greektranslated;
                    return !String.Equals(original, translated, StringComparison.Ordinal);
                }
            }

            // A text counts as composite if it has ": ", a line break or tab, a trailing " ▼" or
            // "[?]", or starts with 'W' or a digit and contains a space after the first character.
            bool prefixed = canonical.IndexOf(": ", StringComparison.Ordinal) >= 0
                || canonical.IndexOf('\n') >= 0
                || canonical.IndexOf('\r') >= 0
                || canonical.IndexOf('\t') >= 0
                || canonical.EndsWith(" ▼", StringComparison.Ordinal)
                || canonical.EndsWith("[?]", StringComparison.Ordinal)
                || ((canonical[0] == 'W' || Char.IsDigit(canonical[0])) && canonical.IndexOf(' ') > 0);
            // A plain text with no match so far comes back as its canonical form.
            if (!prefixed)
                return !String.Equals(original, translated, StringComparison.Ordinal);

            translated = T(canonical);
            return !String.Equals(original, translated, StringComparison.Ordinal);
        }

        /// <summary>
        /// The marker is added after subscribing, so each grid gets exactly one CellFormatting
        /// handler.
        /// </summary>
        private static void AttachGridFormatting(DataGridView grid)
        {
            FormattingMarker marker;
            if (grid == null || grid.IsDisposed || FormattedGrids.TryGetValue(grid, out marker))
                return;
            grid.CellFormatting += delegate(object sender, DataGridViewCellFormattingEventArgs e)
            {
                // Null cell values are left to the grid's default formatting.
                if (e.Value == null) return;
                string original = Convert.ToString(e.Value) ?? String.Empty;
                string translated;
                TryTranslateFormattedText(original, out translated);
                // If the text is untranslated and looks like "ABC 1 – name", it goes to
                // ProfileNameText. That means up to 40 uppercase letters, digits or listed
                // symbols, then an en dash with spaces, then any text.
                if (String.Equals(original, translated, StringComparison.Ordinal) && original.IndexOf('–') >= 0
                    && Regex.IsMatch(original, @"^[A-ZÄÖÜ0-9./_ ()-]{1,40}\s+–\s+.+$"))
                    translated = ProfileNameText(original);
                if (!String.Equals(original, translated, StringComparison.Ordinal))
                {
                    e.Value = translated;
                    // FormattingApplied tells the grid the value is final and needs no further
                    // conversion.
                    e.FormattingApplied = true;
                }
            };
            FormattedGrids.Add(grid, new FormattingMarker());
        }

        /// <summary>
        /// Every column is recorded and translated from its stored original, as with grid headers.
        /// </summary>
        private static void ApplyListViewColumns(ListView listView)
        {
            foreach (ColumnHeader column in listView.Columns)
            {
                OriginalTextState state = GetOrAddOriginalText(OriginalListColumnText, column, column.Text ?? String.Empty);
                string translated = ProgramText(state.Text ?? String.Empty);
                if (!String.Equals(column.Text, translated, StringComparison.Ordinal))
                    column.Text = translated;
            }
        }

        /// <summary>
        /// Recurses into child nodes, so every level of the tree is recorded and translated.
        /// </summary>
        private static void ApplyTreeNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                OriginalTextState state = GetOrAddOriginalText(OriginalTreeNodeText, node, node.Text ?? String.Empty);
                string translated = ProgramText(state.Text ?? String.Empty);
                if (!String.Equals(node.Text, translated, StringComparison.Ordinal))
                    node.Text = translated;
                if (node.Nodes.Count > 0)
                    ApplyTreeNodes(node.Nodes);
            }
        }

        private static void AttachListFormatting(ListControl list)
        {
            FormattingMarker marker;
            if (list == null || list.IsDisposed || FormattedListControls.TryGetValue(list, out marker))
                return;
            // The Format event fires only when FormattingEnabled is true.
            list.FormattingEnabled = true;
            list.Format += delegate(object sender, ListControlConvertEventArgs e)
            {
                string original = Convert.ToString(e.Value) ?? String.Empty;
                string translated;
                TryTranslateFormattedText(original, out translated);
                if (!String.Equals(translated, original, StringComparison.Ordinal))
                    e.Value = translated;
                else if (original.IndexOf('–') >= 0 && Regex.IsMatch(original, @"^[A-ZÄÖÜ0-9./_ ()-]{1,40}\s+–\s+.+$"))
                    e.Value = ProfileNameText(original);
                else
                    e.Value = original;
            };
            FormattedListControls.Add(list, new FormattingMarker());
            // Refresh repaints the items already shown, using the new handler.
            list.Refresh();
        }

        private static void ApplyItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                // Each item, at any depth of its drop-downs, keeps its first-seen text as the
                // translation source.
                OriginalTextState state = GetOrAddOriginalText(OriginalItemText, item, item.Text ?? String.Empty);
                string translated = ProgramText(state.Text ?? String.Empty);
                if (!String.Equals(item.Text, translated, StringComparison.Ordinal))
                    item.Text = translated;
                // Only drop-down items have nested items, and they are handled recursively.
                ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
                if (dropDown != null)
                    ApplyItems(dropDown.DropDownItems);
            }
        }
        #endregion

    }
}
