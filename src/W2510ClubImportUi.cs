/*
 * Shows a modal review of a club import plan and returns true only when the user confirms it. Each
 * grid row is tagged with its plan row. A combo column holds the decision, and every committed
 * edit is written straight back into that row's Decision; the count label is then refreshed from
 * Summary. Selecting a row lists the before and after values from the plan's PreviewDifferences.
 * Confirm re-reads all choices, calls BuildCandidate and asks a final yes/no question. The small
 * classes below only hold data.
 */
namespace SchiesssportManagerW
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;

    internal static class W2510ClubImportUi
    {
        /// <summary>
        /// Decisions are written into the plan's rows while the dialog is open, so cancelling
        /// leaves the edited decisions on the plan.
        /// </summary>
        internal static bool Review(IWin32Window owner, W2510ClubImportPlan plan)
        {
            using (Form form = new Form())
            {
                form.Text = W2510ClubText.T("Preview");
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(1060, 720);
                form.MinimumSize = new Size(760, 540);
                form.AutoScaleMode = AutoScaleMode.Dpi;
                // The five rows are the instruction (76 px), the grid (58 % of the remaining
                // height), the details box (42 %), the count label (36 px) and the buttons (52
                // px).
                TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(12), ColumnCount = 1, RowCount = 5 };
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 76));
                panel.RowStyles.Add(new RowStyle(SizeType.Percent, 58));
                panel.RowStyles.Add(new RowStyle(SizeType.Percent, 42));
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
                panel.Controls.Add(new Label { Text = W2510ClubText.T("Instruction"), Dock = DockStyle.Fill, Padding = new Padding(4) }, 0, 0);
                DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Row", HeaderText = W2510ClubText.T("Row"), ReadOnly = true, FillWeight = 12 });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Club", HeaderText = W2510ClubText.T("Club"), ReadOnly = true, FillWeight = 35 });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "State", HeaderText = W2510ClubText.T("Status"), ReadOnly = true, FillWeight = 25 });
                DataGridViewComboBoxColumn choice = new DataGridViewComboBoxColumn { Name = "Choice", HeaderText = W2510ClubText.T("Decision"), FillWeight = 28 };
                choice.Items.Add(W2510ClubText.T("Choose")); choice.Items.Add(W2510ClubText.T("Keep")); choice.Items.Add(W2510ClubText.T("Apply"));
                grid.Columns.Add(choice);
                foreach (W2510ClubImportRow row in plan.Rows)
                {
                    // The decision cell shows the same translated strings that readChoices
                    // compares against. Apply maps to T("Apply"), Keep to T("Keep"), and anything
                    // else to T("Choose").
                    int index = grid.Rows.Add(new object[] { row.Number, row.Name, W2510ClubText.T(row.Status), W2510ClubText.T(row.Decision == W2510ClubDecision.Apply ? "Apply" : (row.Decision == W2510ClubDecision.Keep ? "Keep" : "Choose")) });
                    grid.Rows[index].Tag = row;
                    // Locked rows and rows whose status is "Identical" cannot change their
                    // decision in the grid.
                    if (row.Locked || row.Status == "Identical") grid.Rows[index].Cells["Choice"].ReadOnly = true;
                }
                panel.Controls.Add(grid, 0, 1);
                TextBox details = new TextBox { Dock = DockStyle.Fill, ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font("Segoe UI", 9F) };
                panel.Controls.Add(details, 0, 2);
                Label count = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
                panel.Controls.Add(count, 0, 3);
                Action readChoices = delegate
                {
                    // EndEdit pushes a pending edit into the cell's Value before the values are
                    // read.
                    grid.EndEdit();
                    foreach (DataGridViewRow selected in grid.Rows)
                    {
                        W2510ClubImportRow row = (W2510ClubImportRow)selected.Tag; string value = Convert.ToString(selected.Cells["Choice"].Value, CultureInfo.InvariantCulture);
                        // Locked rows keep their decision. Any text other than the translated
                        // Apply or Keep, including Choose, becomes Unresolved.
                        if (!row.Locked) row.Decision = value == W2510ClubText.T("Apply") ? W2510ClubDecision.Apply : (value == W2510ClubText.T("Keep") ? W2510ClubDecision.Keep : W2510ClubDecision.Unresolved);
                    }
                    count.Text = Summary(plan);
                };
                Action showDetails = delegate
                {
                    // With no row selected, the details box is cleared.
                    if (grid.SelectedRows.Count == 0) { details.Text = ""; return; }
                    W2510ClubImportRow row = (W2510ClubImportRow)grid.SelectedRows[0].Tag; StringBuilder text = new StringBuilder();
                    text.AppendLine(W2510ClubText.T("Row") + " " + row.Number + ": " + row.Name); text.AppendLine(W2510ClubText.T(row.Status)); text.AppendLine(W2510ClubText.T("BeforeAfter"));
                    // If PreviewDifferences throws, its message is shown in the details box
                    // instead of escaping the selection handler.
                    try { foreach (W2510ClubDifference diff in plan.PreviewDifferences(row)) { text.AppendLine(W2510ClubText.Field(diff.Field)); text.AppendLine("  " + W2510ClubText.T("Before") + ": " + diff.Before); text.AppendLine("  " + W2510ClubText.T("After") + ": " + diff.After); } }
                    catch (Exception ex) { text.AppendLine(ex.Message); }
                    details.Text = text.ToString();
                };
                grid.SelectionChanged += delegate { showDetails(); };
                // A combo cell otherwise commits only when the cell is left. Committing as soon as
                // it is dirty raises CellValueChanged at once, so decisions and counts update on
                // every pick.
                grid.CurrentCellDirtyStateChanged += delegate { if (grid.IsCurrentCellDirty) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };
                grid.CellValueChanged += delegate { readChoices(); };
                // Silencing DataError keeps the grid from showing its default error dialog, for
                // example for a value missing from the combo's items.
                grid.DataError += delegate(object sender, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };
                // With right-to-left flow, Cancel (added first) sits at the right edge and Confirm
                // to its left.
                FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 6, 0, 0) };
                Button cancel = new Button { Text = W2510ClubText.T("Cancel"), AutoSize = true, Height = 34, DialogResult = DialogResult.Cancel };
                Button confirm = new Button { Text = W2510ClubText.T("Confirm"), AutoSize = true, Height = 34 };
                confirm.Click += delegate
                {
                    // The dialog closes with OK only after BuildCandidate succeeds and the user
                    // answers Yes. No is the default button. Any exception from these steps is
                    // shown as a warning and the dialog stays open.
                    try { readChoices(); plan.BuildCandidate(); if (MessageBox.Show(form, Summary(plan) + Environment.NewLine + Environment.NewLine + W2510ClubText.T("Final"), W2510ClubText.T("Preview"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) { form.DialogResult = DialogResult.OK; form.Close(); } }
                    catch (Exception ex) { MessageBox.Show(form, ex.Message, W2510ClubText.T("Failed"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                };
                actions.Controls.Add(cancel); actions.Controls.Add(confirm); panel.Controls.Add(actions, 0, 4);
                // Calling readChoices once here fills the count label before the dialog is shown.
                form.Controls.Add(panel); form.CancelButton = cancel; readChoices();
                // The first row is selected explicitly and its details are shown, so the details
                // box is not empty on opening.
                if (grid.Rows.Count > 0) { grid.Rows[0].Selected = true; showDetails(); }
                return W400ThemeManager.ShowDialogPrepared(form, owner) == DialogResult.OK;
            }
        }

        /// <summary>
        /// Five values are passed to the "Counts" format in this order: total rows, new rows to
        /// apply, existing rows to apply, kept rows (locked rows count as kept whatever their
        /// decision), and unresolved rows. For example, five rows with one locked, two new Apply,
        /// one existing Apply and one Unresolved give 5, 2, 1, 1, 1.
        /// </summary>
        internal static string Summary(W2510ClubImportPlan plan)
        {
            return String.Format(CultureInfo.CurrentCulture, W2510ClubText.T("Counts"), plan.Rows.Count,
                plan.Rows.Count(x => !x.Locked && x.Decision == W2510ClubDecision.Apply && x.IsNew),
                plan.Rows.Count(x => !x.Locked && x.Decision == W2510ClubDecision.Apply && !x.IsNew),
                plan.Rows.Count(x => x.Locked || x.Decision == W2510ClubDecision.Keep),
                plan.Rows.Count(x => !x.Locked && x.Decision == W2510ClubDecision.Unresolved));
        }
    }

    /// <summary>
    /// A named table holds a header list and rows, each row a list of strings.
    /// </summary>
    internal sealed class W2510Table
    {
        internal String Name;
        internal List<String> Headers = new List<String>();
        internal List<List<String>> Rows = new List<List<String>>();
    }

    internal sealed class W2510ImportRow
    {
        internal int Number;
        /// <summary>
        /// Field names are looked up with ordinal comparison, so keys differing only in case are
        /// distinct.
        /// </summary>
        internal Dictionary<String, String> Fields = new Dictionary<String, String>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Pairs an input row with an existing id and two flags, Same and Apply.
    /// </summary>
    internal sealed class W2510MemberChange
    {
        internal W2510ImportRow Input;
        internal String ExistingId;
        internal Boolean Same;
        internal Boolean Apply;
    }

    /// <summary>
    /// Groups member changes with a fingerprint string and a list of error messages.
    /// </summary>
    internal sealed class W2510MemberPlan
    {
        internal String Fingerprint;
        internal List<W2510MemberChange> Changes = new List<W2510MemberChange>();
        internal List<String> Errors = new List<String>();
    }

    /// <summary>
    /// A named sheet holds header texts, column widths as doubles and rows of untyped cell values.
    /// </summary>
    internal sealed class W2510Sheet
    {
        internal String Name;
        internal String[] Headers;
        internal Double[] Widths;
        internal List<Object[]> Rows = new List<Object[]>();
    }
}
