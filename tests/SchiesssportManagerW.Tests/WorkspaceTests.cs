/*
 * Builds MainForm through Ui.Run and reaches its private fields and methods by reflection. It
 * checks three things: that rebuilding the series boxes leaves no participant draft, that a number
 * box returns the value just typed, and that the stored language labels the workspace on first
 * display.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    /// <summary>Workspace faults found by running the program from its start, through MainForm as the program builds it.</summary>
    public class WorkspaceTests
    {
        /// <summary>
        /// Get reads a private instance field by name; a renamed field makes GetField return null,
        /// and the call then fails.
        /// </summary>
        static T Get<T>(MainForm form, string field) { return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); }

        static object Call(MainForm form, string method, params object[] args)
        {
            // Call takes the first private instance method with this name and number of arguments,
            // so overloads with the same count are not told apart.
            return typeof(MainForm).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(x => x.Name == method && x.GetParameters().Length == args.Length).Invoke(form, args);
        }

        static MainForm Open(bool dashboardHost)
        {
            MainForm form = null;
            Ui.Run(() => form = new MainForm(dashboardHost), "OK", "OK");
            return form;
        }

        [Fact]
        public void DisciplineWithOtherSeriesCountLeavesTheEmptyEntryUnchanged()
        {
            using (MainForm form = Open(false))
            {
                Ui.Run(() => Call(form, "NewCompetition", false));
                // Another discipline rebuilds the W-03 series boxes with its own count; nothing was typed.
                NumericUpDown count = Get<NumericUpDown>(form, "numSeriesCount");
                // Switching between 6 and 4 guarantees that the series count really changes.
                count.Value = count.Value == 6 ? 4 : 6;
                Call(form, "RebuildSeriesValueInputs");
                // The freshly rebuilt empty boxes are not a draft; typing 95 into the first box
                // makes one.
                Assert.False((bool)Call(form, "W1805HasParticipantDraft"));
                Get<List<TextBox>>(form, "seriesValueInputs")[0].Text = "95";
                Assert.True((bool)Call(form, "W1805HasParticipantDraft"));
            }
        }

        [Fact]
        public void OneKeyChangeInANumberBoxIsTheValueRead()
        {
            using (MainForm form = Open(false))
            {
                // Mono kept the value read before when the box rewrote its unchanged text after that read.
                NumericUpDown priority = Get<NumericUpDown>(form, "numManualPriority");
                // The NumericUpDown's own inner TextBox is edited, just as a key press would
                // change it.
                TextBox edit = priority.Controls.OfType<TextBox>().First();
                edit.Text = "3";
                // Each value is read straight after its text change; the second change shows that
                // the earlier read is not kept.
                Assert.Equal(3m, priority.Value);
                edit.Text = "4";
                Assert.Equal(4m, priority.Value);
            }
        }

        [Fact]
        public void WorkspaceOpensInTheStoredLanguage()
        {
            // Language 2 is stored before the form is built, and the assertion expects the English
            // label for btnNew.
            W500Localization.Initialize(TestProductRoot.DataRoot, 0);
            W500Localization.SetLanguage(2);
            try
            {
                using (MainForm form = Open(true))
                {
                    // The button texts are checked only after PrepareForFirstDisplay.
                    form.PrepareForFirstDisplay();
                    Assert.Equal("1.1.1 New competition", Get<Button>(form, "btnNew").Text);
                }
            }
            finally { W500Localization.SetLanguage(0); }
        }
    }
}
