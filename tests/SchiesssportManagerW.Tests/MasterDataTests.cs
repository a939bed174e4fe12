/*
 * Drives 4.1 master data and 9.4 dual view through MainForm's private handlers, reflection and
 * simulated grid edits. InDialog starts a WinForms timer and then invokes the handler that opens
 * the dialog. While the dialog is open, the timer finds it, runs the test's steps, closes it, and
 * keeps any exception until the handler returns. Enter performs one cell edit as a user would. One
 * test checks that organizations and a membership survive a restart with their ids. The other runs
 * under en-US and checks that the dual view still reads a decimal comma and refuses a series above
 * its maximum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    /// <summary>
    /// 4.1 Stammdaten and 9.4 Zweifachansicht as MainForm opens them, driven through their grids.
    /// </summary>
    public class MasterDataTests
    {
        /// <summary>
        /// Fails the whole class at once if TestProductRoot.Path is null.
        /// </summary>
        static MasterDataTests() { Assert.NotNull(TestProductRoot.Path); }

        /// <summary>
        /// Reads a private instance field; GetField returns null for an unknown name, so a wrong
        /// name ends in a NullReferenceException.
        /// </summary>
        static T Field<T>(object owner, string name) { return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner); }

        static MainForm Open()
        {
            MainForm form = null;
            Ui.Run(() => form = new MainForm(), "OK", "OK");
            return form;
        }

        /// <summary>Runs the MainForm handler that shows the dialog T and works in it while it is open.</summary>
        static void InDialog<T>(MainForm form, string handler, Action<T> steps) where T : Form
        {
            Exception failure = null;
            // A WinForms timer ticks on the UI thread, so it still fires while the handler blocks
            // in the dialog's own message loop.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                // Ticks before the dialog is visible do nothing.
                if (dialog == null) return;
                // The timer is stopped first, so the steps run only once.
                timer.Stop();
                // An exception thrown in a Tick handler would not reach the test, so it is kept,
                // and the dialog is closed anyway so the handler can return.
                try { steps(dialog); } catch (Exception ex) { failure = ex; }
                Ui.Run(dialog.Close, "No");
            };
            timer.Start();
            try { typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null); }
            finally { timer.Dispose(); }
            // Rethrows with the dialog's type name and the original exception as the inner
            // exception.
            if (failure != null) throw new Exception("In " + typeof(T).Name + ": " + failure.Message, failure);
        }

        /// <summary>The user goes to the cell (into the new row with the down key from the row above), types or picks the text there and ends the edit.</summary>
        static List<string> Enter(DataGridView grid, int row, int column, string text)
        {
            return Ui.Run(() =>
            {
                // A user reaches the new row with the Down key from the row above, so a new row
                // needs at least one row above it. The protected OnKeyDown is invoked by
                // reflection to simulate that key.
                bool newRow = row == grid.NewRowIndex;
                grid.CurrentCell = grid.Rows[newRow ? row - 1 : row].Cells[column];
                if (newRow) typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new KeyEventArgs(Keys.Down) });
                grid.BeginEdit(true);
                ComboBox combo = grid.EditingControl as ComboBox;
                // FindStringExact returns -1 for an unknown text, which leaves nothing selected.
                if (combo != null) combo.SelectedIndex = combo.FindStringExact(text);
                else grid.EditingControl.Text = text;
                // Ending the edit commits the value and runs its validation; the messages shown
                // then are in the list returned by Ui.Run, which the dual-view test checks.
                grid.EndEdit();
            }, "OK");
        }

        static void Save(Form dialog)
        {
            // The button is found by its German caption, so the dialog must be in German; it must
            // be the only "Speichern" in the only top-level FlowLayoutPanel.
            Button save = dialog.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(x => x.Text == "Speichern");
            Ui.Run(save.PerformClick, "OK");
        }

        [Fact]
        public void OrganizationsAddedAroundASaveAndAMembershipAreStoredWithTheirIds()
        {
            // The member exists only in memory; the stored MemberId checked later shows that
            // saving the membership wrote it.
            var member = new MemberRecord { FirstName = "Mia", LastName = "Stammdaten" };
            using (MainForm form = Open())
            {
                Field<AppData>(form, "data").Members.Add(member);
                InDialog<W3MasterDataForm>(form, "ShowW3MasterData", dialog =>
                {
                    DataGridView organizations = Field<DataGridView>(dialog, "organizations"), memberships = Field<DataGridView>(dialog, "memberships");
                    Enter(organizations, organizations.NewRowIndex, 1, "Verein Eins");
                    // A save between the two organizations checks that the second one gets its own
                    // code after a save.
                    Save(dialog);
                    Enter(organizations, organizations.NewRowIndex, 1, "Verein Zwei");
                    Save(dialog);
                    ((TabControl)memberships.Parent.Parent).SelectedIndex = 1;
                    // The row index is taken once because NewRowIndex moves on after the first
                    // edit, and both cells must go into the same row.
                    int row = memberships.NewRowIndex;
                    Enter(memberships, row, 0, member.FullName);
                    Enter(memberships, row, 1, "Verein Zwei");
                    Save(dialog);
                });
            }
            // A new MainForm loads from disk, so the checks see only what was saved.
            using (MainForm restarted = Open())
            {
                AppData data = Field<AppData>(restarted, "data");
                OrganizationRecord one = data.Organizations.Single(x => x.Name == "Verein Eins"), two = data.Organizations.Single(x => x.Name == "Verein Zwei");
                Assert.All(new[] { one, two }, x => Assert.Matches("^ORG-\\d{4}$", x.OrganizationCode));
                Assert.NotEqual(one.OrganizationCode, two.OrganizationCode);
                Assert.Contains(data.Memberships, x => x.MemberId == member.Id && x.OrganizationId == two.Id && x.OrganizationName == "Verein Zwei");
                // The raw shared file must contain the ids as XML elements, not only the reloaded
                // objects.
                string stored = File.ReadAllText(W1703DataSeparation.SharedFile(W1703EditionConfig.DataSubfolder));
                Assert.All(new[] { "<Id>" + one.Id, "<Id>" + two.Id, "<MemberId>" + member.Id, "<OrganizationId>" + two.Id }, x => Assert.Contains(x, stored));
            }
        }

        [Fact]
        public void DualViewTakesADecimalCommaAsTheWorkspaceAndRefusesTooMuch()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under en-US the decimal separator is ".", yet "105,5" below must still be read as
            // 105.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            var shooter = new ParticipantResult { FirstName = "Zoe", LastName = "Zweifach", SeriesValues = new List<decimal> { 90m, 91m } };
            // 10 shots of at most 10.9 allow 0 to 109 per series, so 105,5 is taken and 109,5 is
            // refused with that range.
            var competition = new CompetitionRecord { Name = "Zweifachansicht", Date = DateTime.Today.AddYears(1), SeriesCount = 2, ShotsPerSeries = 10, MaxPerShot = 10.9m, Participants = { shooter } };
            try
            {
                using (MainForm form = Open())
                {
                    AppData data = Field<AppData>(form, "data");
                    data.Settings.EnableDualStandView = true;
                    data.Competitions.Add(competition);
                    InDialog<W3DualStandForm>(form, "ShowDualStandView", dialog =>
                    {
                        // The top-level TableLayoutPanel holds one grid per child control, and the
                        // grid whose Tag is this competition is chosen.
                        DataGridView grid = dialog.Controls.OfType<TableLayoutPanel>().Single().Controls.Cast<Control>().Select(x => x.Controls.OfType<DataGridView>().Single()).First(x => x.Tag == competition);
                        Assert.Empty(Enter(grid, 0, grid.Columns["Serie0"].Index, "105,5"));
                        Assert.Contains(Enter(grid, 0, grid.Columns["Serie1"].Index, "109,5"), x => x.Contains("0 bis 109"));
                        // The refused value is discarded so it is not committed again; the series
                        // keep 105.5 and the old 91.
                        grid.CancelEdit();
                        Assert.Equal(new[] { 105.5m, 91m }, shooter.SeriesValues);
                    });
                }
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
