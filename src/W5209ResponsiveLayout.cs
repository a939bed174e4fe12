/*
 * Keeps WinForms screens readable across DPI and window sizes. Attach marks a form once, switches
 * it to Dpi autoscaling, and hooks Resize and ControlAdded so that Apply re-runs. Apply walks the
 * control tree under a static reentrancy flag. Each control's explicit font, margins, padding and
 * minimum size are shrunk once by 5%, with weak tables recording what was done, and then each
 * control is adjusted by type: ellipsis on labels and buttons, fill docking on editors, wrapping
 * on action bars, fill columns on grids, and column widths and scrolling on tables. Subtrees
 * registered through PreserveReadableLayout are skipped; BindReadableScoringFields and
 * BindWrappedFlowHeight instead recompute heights from measured content on layout events, each
 * behind its own updating flag.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static class W5209ResponsiveLayout
    {
        /// <summary>
        /// Empty value used only as a presence flag in the weak tables, so a lookup answers
        /// "already handled" without keeping the control alive.
        /// </summary>
        private sealed class CacheMarker { }

        /// <summary>
        /// Per-panel record created on the first BindWrappedFlowHeight call. The original panel
        /// height and the parent table row's original height act as floors that the computed height
        /// never goes below. RowIndex stays -1 when the parent is not a table.
        /// </summary>
        private sealed class WrappedFlowState
        {
            public int MinimumHeight;
            public int OriginalPanelHeight;
            public TableLayoutPanel Table;
            public float OriginalRowHeight;
            public bool Updating;
            public int RowIndex = -1;
        }

        /// <summary>
        /// Forms whose Resize and ControlAdded handlers are already hooked, so repeated Attach
        /// calls don't stack duplicate handlers.
        /// </summary>
        private static readonly ConditionalWeakTable<Form, CacheMarker> AttachedForms = new ConditionalWeakTable<Form, CacheMarker>();
        /// <summary>
        /// Forms opted out of outer scrolling; Attach reads this when it decides the form's
        /// AutoScroll value.
        /// </summary>
        private static readonly ConditionalWeakTable<Form, CacheMarker> OuterFormScrollSuppressed = new ConditionalWeakTable<Form, CacheMarker>();
        /// <summary>
        /// Controls already shrunk by CompactOnce. Without this, every Apply, which runs on each
        /// resize, would shrink the same control by another 5%.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, CacheMarker> Compacted = new ConditionalWeakTable<Control, CacheMarker>();
        private static readonly ConditionalWeakTable<TableLayoutPanel, CacheMarker> CompactedTables = new ConditionalWeakTable<TableLayoutPanel, CacheMarker>();
        /// <summary>
        /// Panels bound by BindWrappedFlowHeight, mapped to their state; ConfigureControl uses it
        /// to recompute bound panels.
        /// </summary>
        private static readonly ConditionalWeakTable<FlowLayoutPanel, WrappedFlowState> WrappedFlows = new ConditionalWeakTable<FlowLayoutPanel, WrappedFlowState>();
        /// <summary>
        /// Roots whose whole subtree ConfigureTree skips, including compaction.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, CacheMarker> ReadableLayouts = new ConditionalWeakTable<Control, CacheMarker>();
        /// <summary>
        /// A single flag shared by all forms: an Apply that starts while another is running returns
        /// at once, for example when resizing inside ConfigureTree raises form.Resize.
        /// </summary>
        private static bool applying;

        /// <summary>
        /// Registration is idempotent; the TryGetValue check is needed because
        /// ConditionalWeakTable.Add throws on a duplicate key.
        /// </summary>
        public static void PreserveReadableLayout(Control root)
        {
            if (root == null || root.IsDisposed) return;
            CacheMarker marker;
            if (!ReadableLayouts.TryGetValue(root, out marker))
                ReadableLayouts.Add(root, new CacheMarker());
        }

        /// <summary>
        /// Walks up the parent chain, so registering one panel excludes it and all of its
        /// descendants from Apply.
        /// </summary>
        private static bool OwnsReadableLayout(Control control)
        {
            for (Control current = control; current != null; current = current.Parent)
            {
                CacheMarker marker;
                if (ReadableLayouts.TryGetValue(current, out marker))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Takes this layout out of Apply and keeps it sized by measure. Row 0 of fields holds the
        /// captions and row 1 holds the inputs. Row formRow of form receives their combined height,
        /// and the group and its table row grow to fit everything.
        /// </summary>
        public static void BindReadableScoringFields(TableLayoutPanel fields, TableLayoutPanel form, int formRow, TableLayoutPanel root, GroupBox group)
        {
            PreserveReadableLayout(fields);
            // Captured by the closure, so each binding has its own flag; setting row heights
            // raises Layout on these same panels, which would otherwise re-enter measure.
            var updating = false;
            Action measure = delegate
            {
                if (updating || fields.IsDisposed || form.IsDisposed || group.IsDisposed ||
                    group.Parent == null || fields.ColumnCount < 1 || fields.RowStyles.Count < 2 ||
                    formRow >= form.RowStyles.Count) return;
                updating = true;
                try
                {
                    // Below 240 logical pixels of width the previous heights are kept. Returning
                    // inside try still runs finally, so the flag is reset.
                    if (fields.ClientSize.Width < Scale(fields, 240)) return;
                    // Equal share per column. For example, a client width of 600 with 12 of
                    // padding over 3 columns gives 196.
                    var columnWidth = Math.Max(1, (fields.ClientSize.Width - fields.Padding.Horizontal) / fields.ColumnCount);
                    const int fixedChromeSafetyHeight = 4;
                    // Both heights start at scaled floors and only grow as the children are
                    // measured.
                    var captionHeight = Scale(fields, 60);
                    var inputHeight = Scale(fields, 30);

                    foreach (Control child in fields.Controls)
                    {
                        var childWidth = Math.Max(1, columnWidth - child.Margin.Horizontal - child.Padding.Horizontal);
                        if (fields.GetRow(child) == 0)
                        {
                            using (var graphics = child.CreateGraphics())
                            {
                                // Captions are wrapped controls, not button labels.
                                var captionLayout = TextRenderer.MeasureText(
                                    graphics,
                                    child.Text ?? string.Empty,
                                    child.Font,
                                    new Size(childWidth, int.MaxValue),
                                    TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl
                                    | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                                // Caption height is the wrapped text height plus padding, margin
                                // and 4 pixels scaled by the vertical DPI. At 144 DPI a 40-pixel
                                // text with a 6-pixel margin needs 52, below the scaled floor of
                                // 90, so 90 stays.
                                captionHeight = Math.Max(captionHeight, captionLayout.Height + child.Padding.Vertical + child.Margin.Vertical
                                    + (int)Math.Ceiling(4f * graphics.DpiY / 96f));
                            }
                        }
                        else
                        {
                            // Bind to the unmodified persisted value. Re-running the
                            // inherited compact DPI pass here would shrink this layout's
                            // own allocation on every measurement.
                            var desired = child.GetPreferredSize(new Size(childWidth, 0));
                            var editor = child as UpDownBase;
                            // For up-down editors the larger of the preferred size and
                            // PreferredHeight is used.
                            var editorHeight = editor == null ? desired.Height : Math.Max(desired.Height, editor.PreferredHeight);
                            // The 4-pixel allowance here is not DPI-scaled, unlike the caption's.
                            inputHeight = Math.Max(inputHeight, editorHeight + child.Margin.Vertical + fixedChromeSafetyHeight);
                        }
                    }

                    // The half-pixel tolerance writes a height only on a real change, which avoids
                    // raising further layout events for an identical value.
                    if (Math.Abs(fields.RowStyles[0].Height - captionHeight) > .5f)
                        fields.RowStyles[0].Height = captionHeight;
                    if (Math.Abs(fields.RowStyles[1].Height - inputHeight) > .5f)
                        fields.RowStyles[1].Height = inputHeight;
                    var measuredGroupContentHeight = captionHeight + inputHeight + fields.Padding.Vertical + fields.Margin.Vertical;
                    if (Math.Abs(form.RowStyles[formRow].Height - measuredGroupContentHeight) > .5f)
                        form.RowStyles[formRow].Height = measuredGroupContentHeight;
                    // Adds every form row's Height as pixels, whatever its SizeType.
                    var fixedFormHeight = (float)(form.Padding.Vertical + form.Margin.Vertical);
                    foreach (RowStyle row in form.RowStyles) fixedFormHeight += row.Height;
                    // The root's third row height, when present, counts toward the group's
                    // requirement; otherwise it adds 0.
                    var weighted = root.RowStyles.Count > 2 ? root.RowStyles[2].Height : 0;
                    int titleHeight;
                    using (var graphics = group.CreateGraphics())
                        titleHeight = (int)Math.Ceiling(group.Font.GetHeight(graphics)) + 8;
                    // For example, form rows 90 and 40 with 10 of padding and margin give 140, a
                    // weighted row of 20 gives 160, and root padding 6, group padding 6 and a
                    // title of 23 give 195.
                    var groupRequired = (int)Math.Ceiling(fixedFormHeight + weighted)
                        + root.Padding.Vertical + root.Margin.Vertical + group.Padding.Vertical + titleHeight;
                    if (group.MinimumSize.Height != groupRequired)
                        group.MinimumSize = new Size(group.MinimumSize.Width, groupRequired);
                    // An Absolute row holding the group is only ever raised here, to the group's
                    // requirement plus its margin, never lowered.
                    if (group.Parent is TableLayoutPanel startsIn)
                    {
                        var startRow = startsIn.GetRow(group);
                        if (startRow >= 0 && startRow < startsIn.RowStyles.Count
                            && startsIn.RowStyles[startRow].SizeType == SizeType.Absolute
                            && startsIn.RowStyles[startRow].Height < groupRequired + group.Margin.Vertical)
                            startsIn.RowStyles[startRow].Height = groupRequired + group.Margin.Vertical;
                        // For this named grid the panel's own height becomes the sum of its rows,
                        // each rounded up, plus padding. The scrollable parent gets the same
                        // minimum scroll height, so the workspace scrolls instead of clipping.
                        if (string.Equals(startsIn.Name, "WMainWorkspaceGrid", StringComparison.Ordinal))
                        {
                            var ownerHeight = startsIn.Padding.Vertical;
                            foreach (RowStyle row in startsIn.RowStyles)
                                ownerHeight += (int)Math.Ceiling(row.Height);
                            if (startsIn.Height != ownerHeight) startsIn.Height = ownerHeight;
                            if (startsIn.Parent is ScrollableControl scroller)
                                scroller.AutoScrollMinSize = new Size(0, ownerHeight);
                        }
                    }
                }
                finally { updating = false; }
            };
            // Every hook calls the same closure; re-entrant calls raised while measure changes row
            // heights are absorbed by the updating flag.
            fields.Layout += delegate { measure(); };
            form.Layout += delegate { measure(); };
            root.Layout += delegate { measure(); };
            group.SizeChanged += delegate { measure(); };
            group.ParentChanged += delegate { measure(); };
            foreach (Control child in fields.Controls)
            {
                child.TextChanged += delegate { measure(); };
                child.FontChanged += delegate { measure(); };
            }
            // The first run sets the heights before any layout event arrives.
            measure();
        }

        /// <summary>
        /// Records the form so that a later Attach keeps AutoScroll off. It also turns AutoScroll
        /// off at once, because Attach sets it only on a form's first attach.
        /// </summary>
        public static void SuppressOuterFormScroll(Form form)
        {
            if (form == null || form.IsDisposed) return;
            CacheMarker marker;
            if (!OuterFormScrollSuppressed.TryGetValue(form, out marker))
                OuterFormScrollSuppressed.Add(form, new CacheMarker());
            form.AutoScroll = false;
        }

        /// <summary>
        /// The first call captures the baselines and hooks the events. Later calls only raise the
        /// minimum: calls with 40 and then 30 keep 40, and zero or negative values count as 1.
        /// </summary>
        public static void BindWrappedFlowHeight(FlowLayoutPanel flow, int minimumHeight)
        {
            if (flow == null || flow.IsDisposed) return;
            WrappedFlowState state;
            if (!WrappedFlows.TryGetValue(flow, out state))
            {
                state = new WrappedFlowState();
                state.OriginalPanelHeight = Math.Max(1, flow.Height);
                state.Table = flow.Parent as TableLayoutPanel;
                if (state.Table != null)
                {
                    state.RowIndex = state.Table.GetRow(flow);
                    if (state.RowIndex >= 0 && state.RowIndex < state.Table.RowStyles.Count)
                        state.OriginalRowHeight = state.Table.RowStyles[state.RowIndex].Height;
                }
                WrappedFlows.Add(flow, state);
                // The handlers capture this panel and state; the parent's SizeChanged re-wraps the
                // panel when the container's width changes.
                flow.SizeChanged += delegate { UpdateWrappedFlowHeight(flow, state); };
                flow.ControlAdded += delegate { UpdateWrappedFlowHeight(flow, state); };
                flow.Layout += delegate { UpdateWrappedFlowHeight(flow, state); };
                if (flow.Parent != null)
                    flow.Parent.SizeChanged += delegate { UpdateWrappedFlowHeight(flow, state); };
            }
            state.MinimumHeight = Math.Max(state.MinimumHeight, Math.Max(1, minimumHeight));
            // Wrapping is forced so the actual layout matches the line model used by
            // UpdateWrappedFlowHeight.
            flow.WrapContents = true;
            UpdateWrappedFlowHeight(flow, state);
        }

        /// <summary>
        /// Replays the panel's line wrapping to find the height it needs, then applies that height
        /// to an Absolute parent table row or to a panel docked at the top or bottom. Panels that
        /// are neither are left unchanged.
        /// </summary>
        private static void UpdateWrappedFlowHeight(FlowLayoutPanel flow, WrappedFlowState state)
        {
            if (flow == null || flow.IsDisposed || state == null || state.Updating) return;
            state.Updating = true;
            try
            {
                // Before the panel has been laid out it may have no width, so the parent's width
                // minus this panel's margin and padding is used.
                var availableWidth = flow.ClientSize.Width - flow.Padding.Horizontal;
                if (availableWidth <= 1 && flow.Parent != null)
                    availableWidth = flow.Parent.ClientSize.Width - flow.Margin.Horizontal - flow.Padding.Horizontal;
                availableWidth = Math.Max(1, availableWidth);
                var x = 0;
                var lineHeight = 0;
                var requiredHeight = flow.Padding.Vertical;
                foreach (Control child in flow.Controls)
                {
                    if (child == null || !child.Visible) continue;
                    // AutoSize children use their preferred size but never shrink below their
                    // current size; fixed children use their Size.
                    var preferred = child.AutoSize ? child.GetPreferredSize(Size.Empty) : child.Size;
                    var width = child.AutoSize ? Math.Max(child.Width, preferred.Width) : child.Width;
                    var height = child.AutoSize ? Math.Max(child.Height, preferred.Height) : child.Height;
                    var occupiedWidth = Math.Max(1, width) + child.Margin.Horizontal;
                    var occupiedHeight = Math.Max(1, height) + child.Margin.Vertical;
                    // The clamp gives an oversized child a line of its own instead of an endless
                    // overflow.
                    occupiedWidth = Math.Min(occupiedWidth, availableWidth);
                    // For example, with 300 available and three children each occupying 120, the
                    // first two share a line (240). The third would reach 360, so it wraps, and
                    // the height becomes the padding plus both line heights.
                    if (x > 0 && x + occupiedWidth > availableWidth)
                    {
                        requiredHeight += lineHeight;
                        x = 0;
                        lineHeight = 0;
                    }
                    x += occupiedWidth;
                    lineHeight = Math.Max(lineHeight, occupiedHeight);
                    // An explicit flow break closes the line after this child.
                    if (flow.GetFlowBreak(child))
                    {
                        requiredHeight += lineHeight;
                        x = 0;
                        lineHeight = 0;
                    }
                }
                // Adds the last open line; if a break just closed it, this adds 0.
                requiredHeight += lineHeight;
                if (state.Table != null && state.RowIndex >= 0 && state.RowIndex < state.Table.RowStyles.Count)
                {
                    var style = state.Table.RowStyles[state.RowIndex];
                    if (style.SizeType == SizeType.Absolute)
                    {
                        // The original designer height is the baseline; the row only
                        // grows beyond it.
                        var desired = Math.Max(
                            Math.Max((float)state.MinimumHeight, state.OriginalRowHeight),
                            requiredHeight + flow.Margin.Vertical);
                        if (Math.Abs(style.Height - desired) > .5f) style.Height = desired;
                    }
                }
                else if (flow.Dock == DockStyle.Bottom || flow.Dock == DockStyle.Top)
                {
                    // Docked height is the largest of the minimum, the original panel height and
                    // the computed need.
                    var desired = Math.Max(Math.Max(state.MinimumHeight, state.OriginalPanelHeight), requiredHeight);
                    if (flow.Height != desired) flow.Height = desired;
                }
            }
            catch { }
            finally { state.Updating = false; }
        }

        public static void Attach(Control root)
        {
            if (root == null || root.IsDisposed) return;

            // The form is root itself or the form containing it. If root is not yet on a form,
            // only Apply runs and no handlers are hooked.
            var form = root as Form ?? root.FindForm();
            CacheMarker attachedMarker;
            if (form != null && !form.IsDisposed && !AttachedForms.TryGetValue(form, out attachedMarker))
            {
                AttachedForms.Add(form, new CacheMarker());
                if (form.AutoScaleMode != AutoScaleMode.Dpi)
                    form.AutoScaleMode = AutoScaleMode.Dpi;
                CacheMarker ignored;
                // The form scrolls unless it was suppressed or has no border.
                var required = !OuterFormScrollSuppressed.TryGetValue(form, out ignored)
                               && form.FormBorderStyle != FormBorderStyle.None;
                if (form.AutoScroll != required) form.AutoScroll = required;
                // Resize re-applies the whole form; ControlAdded applies only the newly added
                // subtree.
                form.Resize += delegate { Apply(form); };
                form.ControlAdded += delegate(object sender, ControlEventArgs e) { Apply(e.Control); };
            }
            Apply(root);
        }

        public static void Apply(Control root)
        {
            if (applying || root == null || root.IsDisposed) return;
            applying = true;
            try { ConfigureTree(root); }
            catch { }
            finally { applying = false; }
        }

        /// <summary>
        /// Pre-order walk: compacts the node, configures it, then recurses into its children. A
        /// readable layout prunes the whole branch.
        /// </summary>
        private static void ConfigureTree(Control control)
        {
            if (control == null || control.IsDisposed || OwnsReadableLayout(control)) return;
            CompactOnce(control);
            // W0350 series controls are still compacted and their children still visited; only the
            // per-type settings are skipped.
            if (!PreservesW0350SeriesGeometry(control))
                ConfigureControl(control);
            foreach (Control child in control.Controls) ConfigureTree(child);
        }

        private static bool PreservesW0350SeriesGeometry(Control control)
        {
            var name = control == null ? string.Empty : control.Name ?? string.Empty;
            return string.Equals(name, "W0350SeriesGrid", StringComparison.Ordinal)
                   || name.StartsWith("W0350SeriesItem", StringComparison.Ordinal)
                   || name.StartsWith("W0350SeriesInput", StringComparison.Ordinal);
        }

        private static bool HasControlTag(Control control, string expected)
        {
            // Convert.ToString turns a null Tag into an empty string, which returns false below.
            var tag = control == null ? string.Empty : Convert.ToString(control.Tag);
            if (string.IsNullOrWhiteSpace(tag) || string.IsNullOrWhiteSpace(expected)) return false;
            // Tokens are split on ';', trimmed and compared case-insensitively, so the Tag
            // "NO_ELLIPSIS; wide" matches "no_ellipsis".
            foreach (var token in tag.Split(';'))
                if (string.Equals(token.Trim(), expected, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        private static void CompactOnce(Control control)
        {
            if (control == null || control.IsDisposed) return;
            CacheMarker ignored;
            if (Compacted.TryGetValue(control, out ignored)) return;
            // The mark is added before the work, so a compaction that throws is never retried.
            Compacted.Add(control, new CacheMarker());

            try
            {
                // ShouldSerialize..Value is true only when the control differs from its designer
                // default, which is exactly the one-time post-designer property needed here.
                var fontDescriptor = System.ComponentModel.TypeDescriptor.GetProperties(control)["Font"];
                // Inherited fonts don't serialize and are skipped; they shrink through the
                // ancestor that sets them. A 9-point font becomes 8.55 points, and 7.2 points
                // becomes 6.84, which is raised back to 7.
                if (fontDescriptor != null && fontDescriptor.ShouldSerializeValue(control)
                    && control.Font != null && control.Font.SizeInPoints > 7)
                    control.Font = new Font(control.Font.FontFamily, Math.Max(7, control.Font.SizeInPoints * .95f), control.Font.Style, GraphicsUnit.Point);
                // Inset panels keep their margins, padding and minimum size.
                if (!(control is W2309FixedInsetPanel))
                {
                    control.Margin = CompactPadding(control.Margin);
                    control.Padding = CompactPadding(control.Padding);
                    // Forms keep their minimum size; any other control at 100x40 becomes 95x38.
                    if (!(control is Form) && control.MinimumSize != Size.Empty)
                        control.MinimumSize = new Size((int)Math.Round(control.MinimumSize.Width * .95), (int)Math.Round(control.MinimumSize.Height * .95));
                }
            }
            catch { }
        }

        /// <summary>
        /// Each side is scaled by 0.95 and rounded, so small values such as 3 or 6 stay the same
        /// while 20 becomes 19.
        /// </summary>
        private static Padding CompactPadding(Padding p)
        {
            return new Padding((int)Math.Round(p.Left * .95), (int)Math.Round(p.Top * .95),
                               (int)Math.Round(p.Right * .95), (int)Math.Round(p.Bottom * .95));
        }

        /// <summary>
        /// The first matching type wins. This runs on every Apply, so settings are re-asserted
        /// after each resize, and comparing before assigning avoids change events when nothing
        /// differs.
        /// </summary>
        private static void ConfigureControl(Control control)
        {
            var label = control as Label;
            if (label != null)
            {
                // Labels whose text contains a line break don't ellipsize, whatever their tag.
                var multiLine = (label.Text ?? string.Empty).IndexOf(Environment.NewLine, StringComparison.Ordinal) >= 0;
                var autoEllipsis = !HasControlTag(label, "NO_ELLIPSIS") && !multiLine;
                if (label.AutoEllipsis != autoEllipsis) label.AutoEllipsis = autoEllipsis;
                return;
            }

            var button = control as Button;
            if (button != null)
            {
                var buttonAutoEllipsis = !HasControlTag(button, "NO_ELLIPSIS");
                if (button.AutoEllipsis != buttonAutoEllipsis) button.AutoEllipsis = buttonAutoEllipsis;
                // Buttons named W03 get exactly 24 scaled pixels of minimum height, even if theirs
                // was larger. Other fixed-size buttons are only raised to at least 32 scaled
                // pixels.
                if (!string.IsNullOrWhiteSpace(button.Name) && button.Name.StartsWith("W03", StringComparison.Ordinal))
                {
                    // Workspace commands keep an exact 24 pixel minimum height.
                    var exactWorkspaceFloor = new Size(button.MinimumSize.Width, Scale(button, 24));
                    if (button.MinimumSize != exactWorkspaceFloor) button.MinimumSize = exactWorkspaceFloor;
                }
                else if (!button.AutoSize && button.MinimumSize.Height < Scale(button, 32))
                    button.MinimumSize = new Size(button.MinimumSize.Width, Scale(button, 32));
                return;
            }

            var textBox = control as TextBoxBase;
            var combo = control as ComboBox;
            var numeric = control as NumericUpDown;
            var date = control as DateTimePicker;
            if (textBox != null || combo != null || numeric != null || date != null)
            {
                // Editors fill their table cell, and their margin is reset to 3,2,3,2 on every
                // pass, replacing the compacted margin.
                if (control.Parent is TableLayoutPanel && control.Dock != DockStyle.Fill) control.Dock = DockStyle.Fill;
                var margin = new Padding(3, 2, 3, 2);
                if (!control.Margin.Equals(margin)) control.Margin = margin;
                return;
            }

            var flow = control as FlowLayoutPanel;
            if (flow != null)
            {
                // Action bars get a wrapping binding with a minimum of 1 on first sight; after
                // that, any bound panel is recomputed.
                if (IsActionBar(flow))
                {
                    // Command bars don't scroll; they wrap and grow to fit their commands.
                    flow.AutoScroll = false;
                    WrappedFlowState dummy;
                    if (!WrappedFlows.TryGetValue(flow, out dummy)) BindWrappedFlowHeight(flow, 1);
                }
                WrappedFlowState wrappedFlow;
                if (WrappedFlows.TryGetValue(flow, out wrappedFlow)) UpdateWrappedFlowHeight(flow, wrappedFlow);
                return;
            }

            var grid = control as DataGridView;
            if (grid != null)
            {
                // Here the whole Tag must equal the marker, compared case-insensitively; unlike
                // HasControlTag, no token splitting is done.
                if (!string.Equals(Convert.ToString(grid.Tag), "W5209-PreserveGridLayout", StringComparison.OrdinalIgnoreCase))
                {
                    if (grid.AutoSizeColumnsMode != DataGridViewAutoSizeColumnsMode.Fill) grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                    if (grid.AutoSizeRowsMode != DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders) grid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
                }
                return;
            }

            var table = control as TableLayoutPanel;
            if (table != null) ConfigureTable(table);
        }

        /// <summary>
        /// True for a horizontal panel that holds at least one button and nothing but buttons and
        /// combo boxes. Two buttons and a combo box pass; a button with a label fails, and combo
        /// boxes alone fail.
        /// </summary>
        private static bool IsActionBar(FlowLayoutPanel flow)
        {
            if (flow.FlowDirection != FlowDirection.RightToLeft && flow.FlowDirection != FlowDirection.LeftToRight) return false;
            if (flow.Controls.Count == 0) return false;
            var hasButton = false;
            foreach (Control child in flow.Controls)
            {
                if (child is Button) hasButton = true;
                else if (!(child is ComboBox)) return false;
            }
            return hasButton;
        }

        private static void ConfigureTable(TableLayoutPanel table)
        {
            CacheMarker compactedTable;
            // Runs once per table. Absolute rows shrink by 5% but not below 24, so 30 becomes 28.5
            // and 20 rises to 24. Positive absolute columns shrink likewise, with a floor of 60.
            if (!CompactedTables.TryGetValue(table, out compactedTable))
            {
                CompactedTables.Add(table, new CacheMarker());
                foreach (RowStyle r in table.RowStyles)
                    if (r.SizeType == SizeType.Absolute) r.Height = Math.Max(24, r.Height * .95f);
                foreach (ColumnStyle c in table.ColumnStyles)
                    if (c.SizeType == SizeType.Absolute && c.Width > 0) c.Width = Math.Max(60, c.Width * .95f);
            }

            // Two-column field tables keep a fixed caption column; only the input
            // column stretches.
            if (IsTwoColumnFieldTable(table))
            {
                var tableClientWidth = table.ClientSize.Width;
                // A table that is not yet sized borrows its parent's width.
                if (tableClientWidth <= 0 && table.Parent != null) tableClientWidth = table.Parent.ClientSize.Width;
                // Reserves room for a vertical scrollbar and 12 scaled pixels, and never plans for
                // less than 420 scaled pixels.
                var availableWidth = Math.Max(Scale(table, 420), tableClientWidth - SystemInformation.VerticalScrollBarWidth - Scale(table, 12));
                var minLabel = Scale(table, 150);
                var maxLabel = Scale(table, 285);
                // At 96 DPI with an 800-pixel client and a 17-pixel scrollbar, 771 available gives
                // 239. At 1200 the 31% share exceeds 285, so 285 is used.
                var labelWidth = Math.Max(minLabel, Math.Min(maxLabel, (int)(availableWidth * .31)));
                EnsureColumnStyles(table, labelWidth);
                foreach (Control child in table.Controls)
                {
                    var cell = table.GetPositionFromControl(child);
                    var label = child as Label;
                    // Only labels in the caption column are restyled; other cells keep their
                    // settings.
                    if (label != null && cell.Column == 0)
                    {
                        if (label.TextAlign != ContentAlignment.MiddleLeft) label.TextAlign = ContentAlignment.MiddleLeft;
                        var desiredPadding = new Padding(Scale(label, 6), 0, Scale(label, 6), 0);
                        if (!label.Padding.Equals(desiredPadding)) label.Padding = desiredPadding;
                        var labelAutoEllipsis = !HasControlTag(label, "NO_ELLIPSIS") && (label.Text ?? string.Empty).IndexOf(Environment.NewLine, StringComparison.Ordinal) < 0;
                        if (label.AutoEllipsis != labelAutoEllipsis) label.AutoEllipsis = labelAutoEllipsis;
                    }
                }
            }

            // Set the vertical AutoScrollMinSize to the measured natural content height (sum of
            // absolute row heights + padding), so a wrapping label still spills beyond the
            // viewport and reveals the vertical scrollbar instead of being clipped silently.
            var allRowsHeight = table.Padding.Vertical;
            var hasAbsoluteRow = false;
            foreach (RowStyle r in table.RowStyles)
                if (r.SizeType == SizeType.Absolute) { hasAbsoluteRow = true; allRowsHeight += (int)Math.Ceiling(r.Height); }

            // The full-page entry table, or any table tagged for no scrolling, has scrolling and
            // its minimum scroll size cleared on every pass.
            var fullPageLayout = string.Equals(table.Name, "W03EntryTable", StringComparison.Ordinal);
            var explicitNoScroll = string.Equals(Convert.ToString(table.Tag), "W5209-NoAutoScroll", StringComparison.OrdinalIgnoreCase);
            if (fullPageLayout || explicitNoScroll)
            {
                if (table.AutoScroll) table.AutoScroll = false;
                if (table.AutoScrollMinSize != Size.Empty) table.AutoScrollMinSize = Size.Empty;
            }
            else if (hasAbsoluteRow && table.RowCount >= 6)
            {
                // Only tables with at least six rows and an Absolute row get scrolling. Tables
                // with fewer rows keep whatever AutoScroll they already had.
                if (!table.AutoScroll) table.AutoScroll = true;
                if (allRowsHeight > 0)
                {
                    var minimumSize = new Size(0, allRowsHeight + Scale(table, 8));
                    if (table.AutoScrollMinSize != minimumSize) table.AutoScrollMinSize = minimumSize;
                }
            }
        }

        /// <summary>
        /// Requires exactly two columns and at least two rows, with at least two labels in column 0
        /// and two non-label controls in column 1.
        /// </summary>
        private static bool IsTwoColumnFieldTable(TableLayoutPanel table)
        {
            if (table.ColumnCount != 2 || table.RowCount < 2) return false;
            var labels = 0;
            var inputs = 0;
            foreach (Control child in table.Controls)
            {
                var cell = table.GetPositionFromControl(child);
                if (cell.Column == 0 && child is Label) labels++;
                if (cell.Column == 1 && !(child is Label)) inputs++;
            }
            return labels >= 2 && inputs >= 2;
        }

        /// <summary>
        /// Pads ColumnStyles to two entries, then fixes the label column at labelWidth and lets the
        /// input column take 100% of the rest.
        /// </summary>
        private static void EnsureColumnStyles(TableLayoutPanel table, int labelWidth)
        {
            while (table.ColumnStyles.Count < 2) table.ColumnStyles.Add(new ColumnStyle());
            if (table.ColumnStyles[0].SizeType != SizeType.Absolute) table.ColumnStyles[0].SizeType = SizeType.Absolute;
            if (Math.Abs(table.ColumnStyles[0].Width - labelWidth) > .01f) table.ColumnStyles[0].Width = labelWidth;
            if (table.ColumnStyles[1].SizeType != SizeType.Percent) table.ColumnStyles[1].SizeType = SizeType.Percent;
            if (Math.Abs(table.ColumnStyles[1].Width - 100f) > .01f) table.ColumnStyles[1].Width = 100f;
        }

        /// <summary>
        /// Converts logical 96-DPI pixels using the DPI from MainForm.W2309DeviceDpi for the
        /// containing form, or 96 if there is none, with a minimum of 1. For example, 24 at 144 DPI
        /// gives 36.
        /// </summary>
        private static int Scale(Control control, int logical)
        {
            var form = control as Form ?? control.FindForm();
            var dpi = form == null ? 96 : MainForm.W2309DeviceDpi(form);
            return Math.Max(1, (int)Math.Round(logical * dpi / 96d));
        }
    }
}
