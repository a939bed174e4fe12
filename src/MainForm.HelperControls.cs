/*
 * Nested helper types of the main form: a flow panel that pushes chosen children down by a
 * millimetre-based offset, plain data and list-choice holders whose ToString supplies display
 * text, and two panels that stack help content vertically. Both help panels size text children
 * with MainForm.MeasureHelpText and nested flow panels with MainForm.ArrangeHelpActions, then
 * place children top to bottom including their margins. Every layout override uses a flag so that
 * it does not re-enter itself while it moves children.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Web.Script.Serialization;
using System.IO.Compression;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        // Compensates WinForms' logical DPI scaling for selected flow children
        // so that they stay at their original vertical position.
        private sealed partial class W10StationaryFlowLayoutPanel : FlowLayoutPanel
        {
            /// <summary>
            /// Registers each control only once, and the first registration stores its bottom
            /// margin as the base, so later calls never adopt a margin already enlarged by
            /// OnLayout; a null array or null entries are ignored.
            /// </summary>
            internal void KeepAtOriginalVerticalPosition(params Control[] controls)
            {
                if (controls == null) return;
                foreach (Control control in controls)
                    if (control != null && stationaryControls.Add(control))
                        stationaryBaseBottomMargins[control] = control.Margin.Bottom;
            }

            /// <summary>
            /// Two steps apply the same pixel offset: the bottom margin is enlarged before the base
            /// flow layout, and afterwards each child is moved down by that offset; for example,
            /// base margin 3 and offset 4 give margin 7, then Y + 4.
            /// </summary>
            protected override void OnLayout(LayoutEventArgs levent)
            {
                // FlowLayout.OnLayout resets every child to a computed Location.
                // Margins are part of that computation, so the authored
                // visual group must compensate its bottom margin
                // *before* calling the base layout.  Changing bounds
                // only afterwards leaves the children in the empty flow slot.
                var pixelOffset = MainForm.W2309LogicalMillimetres(this,
                    compensationMillimetres);
                foreach (var control in stationaryControls)
                {
                    // Registered controls stay in the set after disposal or reparenting, so those
                    // are skipped here and in the second pass.
                    if (control == null || control.IsDisposed ||
                        control.Parent != this)
                        continue;
                    int baseBottomMargin;
                    // A control without a recorded base falls back to its current bottom margin.
                    if (!stationaryBaseBottomMargins.TryGetValue(control, out baseBottomMargin))
                        baseBottomMargin = control.Margin.Bottom;
                    var currentMargin = control.Margin;
                    int desiredBottomMargin = baseBottomMargin + pixelOffset;
                    // Assigning only on change avoids a redundant Margin write on every layout
                    // pass.
                    if (currentMargin.Bottom != desiredBottomMargin)
                        control.Margin = new Padding(currentMargin.Left,
                            currentMargin.Top, currentMargin.Right,
                            desiredBottomMargin);
                }

                base.OnLayout(levent);
                // The flag makes the nested layout caused by the SetBounds calls below return
                // after the base layout.
                if (applyingStationaryBounds || stationaryControls.Count == 0) return;

                applyingStationaryBounds = true;
                // ResumeLayout(false) ends the batch without running another layout, and the
                // finally block clears the flag even if SetBounds throws.
                SuspendLayout();
                try
                {
                    foreach (var control in stationaryControls)
                    {
                        if (control == null || control.IsDisposed ||
                            control.Parent != this) continue;
                        var b = control.Bounds;
                        // BoundsSpecified.Y limits the change to the vertical position.
                        control.SetBounds(b.X, b.Y + pixelOffset,
                            b.Width, b.Height,
                            BoundsSpecified.Y);
                    }
                }
                finally
                {
                    ResumeLayout(false);
                    applyingStationaryBounds = false;
                }
            }
        }
        /// <summary>
        /// Holds one row of performance figures; nothing in this type computes them.
        /// </summary>
        private sealed class W1800PerformanceRow
        {
            public string Key, MemberId, Shooter, Discipline, Trend;
            public int SessionCount;
            public decimal CurrentAverage, PreviousAverage, Delta, DeltaPercent, Best;
        }
        private sealed class W1800PackageChoice
        {
            public W1800StarterPackage Package;
            public W1800PackageChoice(W1800StarterPackage package) { Package = package; }
            /// <summary>
            /// Shows the date as day.month.four-digit year, then competition, host club and
            /// revision with an R prefix; a null package yields an empty entry.
            /// </summary>
            public override string ToString()
            {
                return Package == null ? "" : Package.CompetitionDate.ToString("dd.MM.yyyy") + " - " + Package.CompetitionName + " - " + Package.HostClubName + " - R" + Package.Revision;
            }
        }
        private sealed class W2007CampaignChoice
        {
            public InvitationCampaignRecord Campaign;
            public W2007CampaignChoice(InvitationCampaignRecord campaign) { Campaign = campaign; }
            public override string ToString()
            {
                // Uses the campaign's own ToString, or an empty string for a null campaign.
                return Campaign == null ? "" : Campaign.ToString();
            }
        }
        private sealed class W2101HelpCard : Panel
        {
            private bool arranging;
            /// <summary>
            /// With a proposed width of 300 and padding 10 on every side, textWidth is 300 - 20 - 2
            /// = 278 and height starts at 22; each child then adds its vertical margin plus its
            /// measured height. Flow panels are measured with false here, while OnLayout passes
            /// true.
            /// </summary>
            public override Size GetPreferredSize(Size proposedSize)
            {
                int width = Math.Max(1, proposedSize.Width);
                int textWidth = Math.Max(1, width - Padding.Horizontal - 2);
                int height = Padding.Vertical + 2;
                foreach (Control child in Controls)
                {
                    var actions = child as FlowLayoutPanel;
                    height += child.Margin.Vertical + (actions == null
                        ? MainForm.MeasureHelpText(child, textWidth - child.Margin.Horizontal).Height
                        : MainForm.ArrangeHelpActions(actions,
                            textWidth - child.Margin.Horizontal, false));
                }
                return new Size(width, height);
            }
            protected override void OnLayout(LayoutEventArgs e)
            {
                base.OnLayout(e);
                if (arranging) return;
                arranging = true;
                try
                {
                    int y = Padding.Top;
                    foreach (Control child in Controls)
                    {
                        int width = Math.Max(1, ClientSize.Width - Padding.Horizontal - child.Margin.Horizontal);
                        var actions = child as FlowLayoutPanel;
                        int height = actions == null
                            ? MainForm.MeasureHelpText(child, width).Height
                            : MainForm.ArrangeHelpActions(actions, width, true);
                        y += child.Margin.Top;
                        // y runs through top margin, height and bottom margin, so children are
                        // stacked without overlap in Controls order.
                        child.SetBounds(Padding.Left + child.Margin.Left, y, width, height);
                        y += height + child.Margin.Bottom;
                    }
                }
                finally { arranging = false; }
            }
        }
        private sealed class W2101HelpStack : Panel
        {
            private bool arranging;
            /// <summary>
            /// AutoScroll makes the AutoScrollMinSize set at the end of OnLayout produce a scroll
            /// bar when content is taller than the panel.
            /// </summary>
            internal W2101HelpStack() { AutoScroll = true; }
            protected override void OnLayout(LayoutEventArgs e)
            {
                base.OnLayout(e);
                if (arranging) return;
                arranging = true;
                try
                {
                    // The scroll bar width is always reserved, so child widths do not change when
                    // the bar appears or disappears.
                    int width = Math.Max(1, ClientSize.Width - Padding.Horizontal
                        - SystemInformation.VerticalScrollBarWidth);
                    int y = Padding.Top;
                    // AutoScrollPosition is zero or negative when scrolled, so adding it maps
                    // content coordinates to client coordinates; scrolled down 120, a child at
                    // content y 200 lands at 80.
                    var scroll = AutoScrollPosition;
                    foreach (Control child in Controls)
                    {
                        int childWidth = Math.Max(1, width - child.Margin.Horizontal);
                        var actions = child as FlowLayoutPanel;
                        // Flow panels are arranged, labels are measured as help text, and any
                        // other child reports its own preferred height for the given width.
                        int height = actions != null
                            ? MainForm.ArrangeHelpActions(actions, childWidth, true)
                            : (child is Label
                                ? MainForm.MeasureHelpText(child, childWidth).Height
                                : child.GetPreferredSize(new Size(childWidth, 0)).Height);
                        y += child.Margin.Top;
                        child.SetBounds(Padding.Left + child.Margin.Left + scroll.X,
                            y + scroll.Y, childWidth, height);
                        y += height + child.Margin.Bottom;
                    }
                    // Total content height including bottom padding; it is assigned only when it
                    // differs, which avoids a needless property write.
                    Size minimum = new Size(0, y + Padding.Bottom);
                    if (AutoScrollMinSize != minimum) AutoScrollMinSize = minimum;
                }
                finally { arranging = false; }
            }
        }
    }
}
