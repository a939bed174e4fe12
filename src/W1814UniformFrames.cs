/*
 * Gives buttons, group boxes, bordered panels and grids, and controls marked "W_UNIFORM_FRAME" a
 * custom-painted rounded frame in one shared colour in place of their native borders. Apply walks
 * a control tree, records per-control flags in a weak table keyed by the control, and attaches
 * each event handler once, so repeated calls only update the colour and invalidate what changed.
 * Buttons also get a rounded clipping region rebuilt on resize. Group boxes get a painted caption
 * and a top padding recomputed when size, font or text change. The panel class turns millimetre
 * paddings into device pixels on every layout and can keep a DPI-scaled margin.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static class W1814UniformFrames
    {
        /// <summary>
        /// Pen width shared by both frame painters. The pen is centred on a path inset 3.5, so the
        /// stroke reaches from 3.5 - 2.4 = 1.1 to 5.9 pixels from the client edge.
        /// </summary>
        internal const Single BorderWidth = 4.8F;
        /// <summary>
        /// Corner radius of the painted frames. It is also the left edge of the caption backdrop.
        /// The button clip region uses its own radius of 14.
        /// </summary>
        internal const Int32 Radius = 12;
        /// <summary>
        /// Compared case-insensitively with AccessibleDescription. A control carrying it loses its
        /// frame and native panel or grid border, but its children are still processed.
        /// </summary>
        internal const String SuppressFrameMarker = "W_NO_UNIFORM_FRAME";
        private sealed class FrameState
        {
            /// <summary>
            /// Set once a control is framed. NormalizeNativeBorder then sets panel and grid borders
            /// to None, so this flag alone keeps such controls framed on later passes.
            /// </summary>
            public Boolean ExistingFrame;
            public Boolean PaintAttached;
            public Boolean RegionAttached;
            public Boolean HasBorderColor;
            public Color BorderColor;
            public Size RoundedRegionSize;
            public Boolean CaptionLayoutAttached;
            /// <summary>
            /// Re-entry guard: it is set while UpdateGroupCaptionLayout runs, so any handler call
            /// triggered by its own Padding change returns at once.
            /// </summary>
            public Boolean UpdatingCaptionLayout;
            /// <summary>
            /// Group top padding as it was at attach time, converted to 96 DPI so later updates can
            /// rescale it to the current DPI.
            /// </summary>
            public Double BaseGroupPaddingTop96;
        }

        /// <summary>
        /// Entries live only as long as their control, so disposed controls need no explicit
        /// removal.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, FrameState> FrameStates =
            new ConditionalWeakTable<Control, FrameState>();
        /// <summary>
        /// Colour of the latest Apply. Paint falls back to it for controls without a stored colour.
        /// </summary>
        private static Color currentBorderColor = Color.FromArgb(120, 190, 225);

        public static void Apply(Control root, Color borderColor)
        {
            if (root == null || root.IsDisposed)
                return;
            // Stored statically, so the last Apply call decides the colour for every control its
            // walk reaches. Controls outside that tree keep their stored colour until they are
            // walked again.
            currentBorderColor = borderColor;
            ApplyRecursive(root);
        }

        private static void ApplyRecursive(Control control)
        {
            if (control == null || control.IsDisposed)
                return;
            if (String.Equals(control.AccessibleDescription, SuppressFrameMarker, StringComparison.OrdinalIgnoreCase))
            {
                RemoveFrame(control);
                foreach (Control child in control.Controls)
                    ApplyRecursive(child);
                // Returning here skips the framing block below, so a suppressed control never
                // re-enters the weak table as framed.
                return;
            }
            Boolean isButton = control is Button;
            Boolean isGroupBox = control is GroupBox;
            // These border checks only succeed before the first pass, because normalization
            // removes the border. Later passes rely on knownFrame instead.
            Boolean panelHasBorder = HasExistingPanelBorder(control);
            Boolean gridHasBorder = control is DataGridView && ((DataGridView)control).BorderStyle != BorderStyle.None;
            // Marked controls are framed even without a native border, such as the fixed-inset
            // panel below.
            Boolean markedFrame = String.Equals(control.AccessibleDescription, "W_UNIFORM_FRAME", StringComparison.OrdinalIgnoreCase);
            FrameState existingState;
            Boolean knownFrame = FrameStates.TryGetValue(control, out existingState) && existingState.ExistingFrame;
            if (isButton || isGroupBox || panelHasBorder || gridHasBorder || markedFrame || knownFrame)
            {
                FrameState state = FrameStates.GetValue(control, _ => new FrameState());
                // A control becoming framed for the first time always counts as a change.
                Boolean changed = !state.ExistingFrame;
                state.ExistingFrame = true;
                changed |= NormalizeNativeBorder(control);
                changed |= Attach(control, state);
                if (!state.HasBorderColor || state.BorderColor != currentBorderColor)
                {
                    state.HasBorderColor = true;
                    state.BorderColor = currentBorderColor;
                    changed = true;
                }
                // Invalidating only on change keeps repeated Apply calls from repainting the whole
                // tree.
                if (changed)
                    control.Invalidate();
            }
            foreach (Control child in control.Controls)
                ApplyRecursive(child);
        }

        /// <summary>
        /// Clears ExistingFrame so knownFrame no longer re-frames the control. It also sets panel
        /// and grid borders to None, so the control ends up with no border at all.
        /// </summary>
        private static void RemoveFrame(Control control)
        {
            Boolean changed = false;
            FrameState state;
            if (FrameStates.TryGetValue(control, out state))
            {
                if (state.PaintAttached)
                {
                    control.Paint -= PaintUniformFrame;
                    state.PaintAttached = false;
                    changed = true;
                }
                if (state.ExistingFrame)
                {
                    state.ExistingFrame = false;
                    changed = true;
                }
            }
            Panel panel = control as Panel;
            if (panel != null && panel.BorderStyle != BorderStyle.None)
            {
                panel.BorderStyle = BorderStyle.None;
                changed = true;
            }
            DataGridView grid = control as DataGridView;
            if (grid != null && grid.BorderStyle != BorderStyle.None)
            {
                grid.BorderStyle = BorderStyle.None;
                changed = true;
            }
            if (changed)
                control.Invalidate();
        }

        private static Boolean HasExistingPanelBorder(Control control)
        {
            Panel panel = control as Panel;
            return panel != null && panel.BorderStyle != BorderStyle.None;
        }

        /// <summary>
        /// Buttons become flat with a zero border, so only the painted frame shows. The early
        /// return skips the panel and grid checks. Group boxes are left unchanged here because
        /// their painter clears and redraws them entirely.
        /// </summary>
        private static Boolean NormalizeNativeBorder(Control control)
        {
            Boolean changed = false;
            Button button = control as Button;
            if (button != null)
            {
                if (button.FlatStyle != FlatStyle.Flat)
                {
                    button.FlatStyle = FlatStyle.Flat;
                    changed = true;
                }
                if (button.FlatAppearance.BorderSize != 0)
                {
                    button.FlatAppearance.BorderSize = 0;
                    changed = true;
                }
                return changed;
            }
            Panel panel = control as Panel;
            if (panel != null && panel.BorderStyle != BorderStyle.None)
            {
                panel.BorderStyle = BorderStyle.None;
                changed = true;
            }
            DataGridView grid = control as DataGridView;
            if (grid != null && grid.BorderStyle != BorderStyle.None)
            {
                grid.BorderStyle = BorderStyle.None;
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Returns true only on the first call for a control, which makes ApplyRecursive invalidate
        /// it. Later calls return false without touching any handlers.
        /// </summary>
        private static Boolean Attach(Control control, FrameState state)
        {
            if (state.PaintAttached)
                return false;
            state.PaintAttached = true;
            control.Paint += PaintUniformFrame;
            AttachRoundedRegion(control, state);
            GroupBox group = control as GroupBox;
            if (group != null)
                AttachGroupCaptionLayout(group, state);
            return true;
        }

        private static void AttachGroupCaptionLayout(GroupBox group, FrameState state)
        {
            if (state.CaptionLayoutAttached)
                return;
            state.CaptionLayoutAttached = true;
            // DPI values below 96 are treated as 96. Example: a top padding of 6 at 144 DPI is
            // stored as 6 * 96 / 144 = 4.
            Int32 deviceDpi = Math.Max(96, MainForm.W2309DeviceDpi(group));
            state.BaseGroupPaddingTop96 = group.Padding.Top * 96.0 / deviceDpi;
            // The lambda captures the group and its state, so these three handlers stay attached
            // for the group's lifetime.
            EventHandler update = (sender, eventArgs) => UpdateGroupCaptionLayout(group, state);
            group.SizeChanged += update;
            group.FontChanged += update;
            group.TextChanged += update;
            // Runs once immediately so the padding is correct before any size, font or text
            // change.
            UpdateGroupCaptionLayout(group, state);
        }

        /// <summary>
        /// Wraps the caption within the client width minus 32, matching the text rectangle drawn at
        /// x 16. The height is at least the font height plus 6. Example: font height 15 and a
        /// one-line text height of 15 give max(17, 21) = 21.
        /// </summary>
        private static Int32 MeasureCaptionHeight(GroupBox group, Graphics graphics, out Size textSize, out Int32 textWidth)
        {
            textWidth = Math.Max(1, group.ClientSize.Width - 32);
            textSize = TextRenderer.MeasureText(
                graphics,
                group.Text ?? String.Empty,
                group.Font,
                new Size(textWidth, Int32.MaxValue),
                TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
            return Math.Max(textSize.Height + 2, group.Font.Height + 6);
        }

        private static void UpdateGroupCaptionLayout(GroupBox group, FrameState state)
        {
            // Widths under 8 are skipped, so measuring waits until the group has a usable size.
            if (state.UpdatingCaptionLayout || group.IsDisposed || group.Disposing
                || group.ClientSize.Width < 8)
                return;
            state.UpdatingCaptionLayout = true;
            try
            {
                Int32 captionExtra = 0;
                Int32 captionDistance = 0;
                using (Graphics graphics = group.CreateGraphics())
                {
                    Size textSize;
                    Int32 textWidth;
                    Int32 captionHeight = MeasureCaptionHeight(group, graphics, out textSize, out textWidth);
                    // The single-line "Ag" height gives the slot for one caption line.
                    // captionExtra is how far a wrapped caption exceeds that slot. Example: a
                    // two-line height of 30 gives a caption of 32 against a slot of 21, so the
                    // extra is 11.
                    Size fontSize = TextRenderer.MeasureText(
                        graphics,
                        "Ag",
                        group.Font,
                        Size.Empty,
                        TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
                    Int32 captionSlotHeight = Math.Max(fontSize.Height + 2, group.Font.Height + 6);
                    if (!String.IsNullOrEmpty(group.Text))
                    {
                        captionExtra = Math.Max(0, captionHeight - captionSlotHeight);
                        // Minimum top padding that clears the caption slot. With a slot of 21 and
                        // a font height of 15 it is 3 + 21 - 15 + 2 = 11. An empty caption leaves
                        // both values at 0.
                        captionDistance = Math.Max(0, 3 + captionSlotHeight - group.Font.Height + 2);
                    }
                }
                Int32 deviceDpi = Math.Max(96, MainForm.W2309DeviceDpi(group));
                // Example: a base of 4 at 144 DPI scales to 6, so the padding is max(6, 11) + 11 =
                // 22.
                Int32 desiredPaddingTop = Math.Max(
                    (Int32)Math.Round(state.BaseGroupPaddingTop96 * deviceDpi / 96.0, MidpointRounding.AwayFromZero),
                    captionDistance) + captionExtra;
                // Assigning only on a difference avoids needless layout passes.
                if (group.Padding.Top != desiredPaddingTop)
                    group.Padding = new Padding(group.Padding.Left, desiredPaddingTop, group.Padding.Right, group.Padding.Bottom);
            }
            finally
            {
                state.UpdatingCaptionLayout = false;
            }
        }

        private static void AttachRoundedRegion(Control control, FrameState state)
        {
            // Only buttons are clipped. RegionAttached keeps the SizeChanged handler from being
            // added twice.
            if (!NeedsRoundedRegion(control) || state.RegionAttached)
                return;
            state.RegionAttached = true;
            control.SizeChanged += UpdateRoundedRegion;
            ApplyRoundedRegion(control, state);
        }

        private static Boolean NeedsRoundedRegion(Control control)
        {
            return control is Button;
        }

        private static void UpdateRoundedRegion(Object sender, EventArgs e)
        {
            Control control = sender as Control;
            if (control == null || control.IsDisposed)
                return;
            FrameState state;
            if (FrameStates.TryGetValue(control, out state))
                ApplyRoundedRegion(control, state);
        }

        private static void ApplyRoundedRegion(Control control, FrameState state)
        {
            if (control.ClientSize.Width < 8 || control.ClientSize.Height < 8)
                return;
            // Skips rebuilding while a region exists and the client size matches the one it was
            // built for.
            if (control.Region != null && state.RoundedRegionSize == control.ClientSize)
                return;
            // The path is inset by a quarter pixel on each side and uses radius 14, so the clip
            // corners sit just outside the painted frame's curve.
            using (GraphicsPath path = BuildPath(new RectangleF(
                0.25F,
                0.25F,
                Math.Max(1, control.ClientSize.Width - 0.5F),
                Math.Max(1, control.ClientSize.Height - 0.5F)), 14))
            {
                // The old region is disposed only after the new one is assigned, so the control
                // always holds a live region.
                Region oldRegion = control.Region;
                control.Region = new Region(path);
                if (oldRegion != null)
                    oldRegion.Dispose();
                state.RoundedRegionSize = control.ClientSize;
            }
        }

        private static void PaintUniformFrame(Object sender, PaintEventArgs e)
        {
            Control control = sender as Control;
            if (control == null || control.IsDisposed || control.ClientSize.Width < 8 || control.ClientSize.Height < 8)
                return;
            FrameState state;
            // The per-control colour wins. The static colour covers controls painted before a
            // colour was stored.
            Color color = FrameStates.TryGetValue(control, out state) && state.HasBorderColor ? state.BorderColor : currentBorderColor;
            GroupBox group = control as GroupBox;
            if (group != null)
            {
                PaintGroupBox(group, e, color);
                return;
            }
            DrawFrame(e.Graphics, control.ClientRectangle, color);
        }

        private static void PaintGroupBox(GroupBox group, PaintEventArgs e, Color borderColor)
        {
            // Clearing the whole client area paints over the native group box drawing before the
            // custom frame is drawn.
            e.Graphics.Clear(group.BackColor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            String caption = group.Text ?? String.Empty;
            Size textSize;
            Int32 textWidth;
            Int32 captionHeight = MeasureCaptionHeight(group, e.Graphics, out textSize, out textWidth);
            // The frame's top edge runs through the caption's vertical middle. Example: a caption
            // of 21 gives 3 + 10.5 = 13.5. Without a caption the top equals the 3.5 side inset.
            Single top = String.IsNullOrEmpty(caption) ? 3.5F : 3.0F + captionHeight / 2.0F;
            Single inset = 3.5F;
            using (GraphicsPath path = BuildPath(new RectangleF(
                inset,
                top,
                Math.Max(1, group.ClientSize.Width - inset * 2),
                Math.Max(1, group.ClientSize.Height - top - inset)), Radius))
            using (Pen pen = new Pen(borderColor, BorderWidth))
            {
                pen.Alignment = PenAlignment.Center;
                e.Graphics.DrawPath(pen, path);
            }
            if (String.IsNullOrEmpty(caption))
                return;
            // The backdrop starts at x 12 and spans the text width plus 12, capped at the client
            // width minus 24. Filling it with the back colour cuts the frame line behind the
            // caption.
            Rectangle captionRectangle = new Rectangle(
                Radius,
                3,
                Math.Min(Math.Max(1, group.ClientSize.Width - Radius * 2), textSize.Width + Radius),
                captionHeight);
            using (SolidBrush captionBackground = new SolidBrush(group.BackColor))
                e.Graphics.FillRectangle(captionBackground, captionRectangle);
            TextRenderer.DrawText(
                e.Graphics,
                caption,
                group.Font,
                new Rectangle(16, 3, textWidth, captionHeight),
                group.ForeColor,
                TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter
                | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
        }

        /// <summary>
        /// Insets 3.5 on each side and trims another 0.5. Example: a width of 100 gives 100 - 7 -
        /// 0.5 = 92.5, so the right edge of the path lies at 96.
        /// </summary>
        private static void DrawFrame(Graphics graphics, Rectangle clientRectangle, Color color)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Single inset = 3.5F;
            using (GraphicsPath path = BuildPath(new RectangleF(
                inset,
                inset,
                Math.Max(1, clientRectangle.Width - inset * 2 - 0.5F),
                Math.Max(1, clientRectangle.Height - inset * 2 - 0.5F)), Radius))
            using (Pen pen = new Pen(color, BorderWidth))
            {
                pen.Alignment = PenAlignment.Center;
                graphics.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Diameter is twice the radius, at least 2, then clamped to the rectangle's smaller side.
        /// Example: radius 12 on a rectangle 10 high gives a diameter of 10. Arcs run clockwise
        /// from the top-left, and CloseFigure joins them with straight edges.
        /// </summary>
        private static GraphicsPath BuildPath(RectangleF rectangle, Int32 radius)
        {
            GraphicsPath path = new GraphicsPath();
            Single diameter = Math.Max(2, radius * 2);
            diameter = Math.Min(diameter, Math.Min(rectangle.Width, rectangle.Height));
            RectangleF arc = new RectangleF(rectangle.X, rectangle.Y, diameter, diameter);
            path.AddArc(arc, 180, 90);
            arc.X = rectangle.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = rectangle.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = rectangle.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }
    }

    /// <summary>
    /// Panel whose padding is held in millimetres and converted to pixels by
    /// MainForm.W2309LogicalMillimetres on every layout, so the inset follows DPI changes.
    /// </summary>
    internal sealed class W2309FixedInsetPanel : Panel
    {
        private readonly Double paddingLeftMillimetres;
        private readonly Double paddingTopMillimetres;
        private readonly Double paddingRightMillimetres;
        private readonly Double paddingBottomMillimetres;
        private Padding fixedLogicalMargin;
        private Double fixedMarginBottomExtraMillimetres;
        private Boolean keepFixedMargin;
        private Boolean applyingDeviceMetrics;

        internal W2309FixedInsetPanel(
            Double leftMillimetres,
            Double topMillimetres,
            Double rightMillimetres,
            Double bottomMillimetres,
            Boolean drawUniformFrame)
        {
            // Negative millimetre values are clamped to zero.
            this.paddingLeftMillimetres = Math.Max(0, leftMillimetres);
            this.paddingTopMillimetres = Math.Max(0, topMillimetres);
            this.paddingRightMillimetres = Math.Max(0, rightMillimetres);
            this.paddingBottomMillimetres = Math.Max(0, bottomMillimetres);
            Dock = DockStyle.Fill;
            // Default margin, replaced once FixMargin is used.
            Margin = new Padding(3);
            ApplyDeviceMetrics();
            if (drawUniformFrame)
            {
                // The marker together with a FixedSingle border makes W1814UniformFrames frame
                // this panel. Its normalization then sets the border back to None.
                AccessibleDescription = "W_UNIFORM_FRAME";
                BorderStyle = BorderStyle.FixedSingle;
            }
        }

        /// <summary>
        /// Converts 96-DPI pixels to millimetres, where 96 pixels equal 25.4 mm. Example: 12 pixels
        /// become 3.175 mm.
        /// </summary>
        internal W2309FixedInsetPanel(Padding logical96Padding, Boolean drawUniformFrame)
            : this(
                Logical96PixelsToMillimetres(logical96Padding.Left),
                Logical96PixelsToMillimetres(logical96Padding.Top),
                Logical96PixelsToMillimetres(logical96Padding.Right),
                Logical96PixelsToMillimetres(logical96Padding.Bottom),
                drawUniformFrame)
        {
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Recomputed before the base layout, so children are arranged using padding for the
            // current DPI.
            ApplyDeviceMetrics();
            base.OnLayout(levent);
        }

        /// <summary>
        /// From now on the margin is kept at the given 96-DPI values scaled to device DPI, plus an
        /// extra bottom amount in millimetres.
        /// </summary>
        internal void FixMargin(Padding logicalMargin, Double bottomExtraMillimetres)
        {
            fixedLogicalMargin = logicalMargin;
            fixedMarginBottomExtraMillimetres = Math.Max(0, bottomExtraMillimetres);
            keepFixedMargin = true;
            ApplyDeviceMetrics();
        }

        internal void AddContent(Control content)
        {
            if (content == null)
                return;
            // The content fills the area inside the padding with no margin of its own.
            content.Dock = DockStyle.Fill;
            content.Margin = new Padding(0);
            Controls.Add(content);
        }

        private void ApplyDeviceMetrics()
        {
            // Setting Padding or Margin below can trigger layout, which calls OnLayout and this
            // method again. The flag makes that nested call return.
            if (applyingDeviceMetrics)
                return;
            applyingDeviceMetrics = true;
            try
            {
                Padding desired = new Padding(
                    MainForm.W2309LogicalMillimetres(this, paddingLeftMillimetres),
                    MainForm.W2309LogicalMillimetres(this, paddingTopMillimetres),
                    MainForm.W2309LogicalMillimetres(this, paddingRightMillimetres),
                    MainForm.W2309LogicalMillimetres(this, paddingBottomMillimetres));
                // Assigning only on a difference avoids starting another layout pass.
                if (!Padding.Equals(desired))
                    Padding = desired;
                if (keepFixedMargin)
                {
                    Int32 deviceDpi = MainForm.W2309DeviceDpi(this);
                    // Rounds away from zero. Example: a margin of 3 at 144 DPI gives 4.5, which
                    // becomes 5.
                    Func<Int32, Int32> dpiPixels = value => (Int32)Math.Round(value * deviceDpi / 96.0, MidpointRounding.AwayFromZero);
                    Padding desiredMargin = new Padding(
                        dpiPixels(fixedLogicalMargin.Left),
                        dpiPixels(fixedLogicalMargin.Top),
                        dpiPixels(fixedLogicalMargin.Right),
                        dpiPixels(fixedLogicalMargin.Bottom)
                        + MainForm.W2309LogicalMillimetres(this, fixedMarginBottomExtraMillimetres));
                    if (!Margin.Equals(desiredMargin))
                        Margin = desiredMargin;
                }
            }
            finally
            {
                applyingDeviceMetrics = false;
            }
        }

        private static Double Logical96PixelsToMillimetres(Int32 pixels)
        {
            // Negative pixel values are treated as zero.
            return Math.Max(0, pixels) * 25.4 / 96.0;
        }
    }
}
