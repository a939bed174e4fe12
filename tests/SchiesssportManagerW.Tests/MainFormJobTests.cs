/*
 * Drives MainForm through its private handlers by reflection, the way a user would through the
 * window, and checks the competition data, grids, files and dialog texts that result. Ui.Run
 * starts a 100 ms Windows Forms timer before calling the action; while a modal dialog of the
 * action runs, each tick answers the topmost visible modal form with the next queued answer, or
 * with Cancel once the queue is empty. Message boxes are recognised by a private msgbox_text field
 * and file dialogs by their file name combo box and Save or Open button. Each test builds its
 * competition with CompetitionWith and disposes the form at the end; all share the data folder of
 * TestProductRoot, whose stored competitions the static constructor deletes first.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    /// <summary>
    /// Answers the modal dialogs a MainForm handler opens, the way a user would: a message box gets
    /// the next answer ("OK", "Yes", "No"), a file dialog gets the next path typed into its file
    /// name box and its Save/Open button pressed. The texts of the message boxes are collected.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Answers are used in the order dialogs appear, one per dialog: (path, "OK") first types
        /// the path into the file dialog, then confirms the message box that follows. The result
        /// holds the texts of all message boxes met, so an empty list means none was shown.
        /// </summary>
        internal static List<string> Run(Action action, params string[] answers)
        {
            var messages = new List<string>();
            var queue = new Queue<string>(answers);
            // A timer, because its ticks run on the UI thread inside the modal loop of the dialog,
            // where its controls can be touched.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // The last open form that is modal and visible; ticks with no dialog up return
                // early and use no answer.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
                if (dialog == null) return;
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                // Once the answers run out every further dialog is cancelled, so an unexpected
                // dialog cannot block the test.
                string answer = queue.Count > 0 ? queue.Dequeue() : "Cancel";
                if (text != null)
                {
                    messages.Add((string)text.GetValue(dialog));
                    // The answer must be a DialogResult name; Enum.Parse throws for any other
                    // text, such as a file path queued in the wrong order.
                    dialog.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), answer);
                    return;
                }
                // Only controls whose type is exactly ComboBox; derived combo boxes are skipped,
                // and the last one found is taken as the file name box.
                ComboBox name = All<ComboBox>(dialog).LastOrDefault(x => x.GetType() == typeof(ComboBox));
                Button confirm = All<Button>(dialog).FirstOrDefault(x => x.Text == "Save" || x.Text == "Open");
                // A Cancel answer, or a dialog without these controls, is closed with Cancel.
                if (name != null && confirm != null && answer != "Cancel") { name.Text = answer; confirm.PerformClick(); }
                else dialog.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            // The timer is stopped and disposed even when the action throws, so no tick answers
            // dialogs of the next test.
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return messages;
        }

        /// <summary>
        /// Depth-first over the whole control tree, each control before its children.
        /// </summary>
        static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (T inner in All<T>(child)) yield return inner;
            }
        }
    }

    /// <summary>
    /// The competition jobs through MainForm as the program builds it, in a temporary data folder.
    /// </summary>
    public class MainFormJobTests
    {
        /// <summary>
        /// The program starts as on a fresh installation: the stores that other test classes saved
        /// in the shared data folder are removed.
        /// </summary>
        static MainFormJobTests()
        {
            // Reading Path first puts the temporary product root in place; only then do the file
            // names below point into its data folder, where the stores saved by earlier tests are
            // deleted.
            Assert.NotNull(TestProductRoot.Path);
            foreach (string file in new[] { W1703DataSeparation.WCompetitionFile(W1703EditionConfig.DataSubfolder), W1703DataSeparation.SharedFile(W1703EditionConfig.DataSubfolder) })
                if (File.Exists(file)) File.Delete(file);
        }

        /// <summary>
        /// Private fields by name; a renamed field makes GetField return null and the call throw
        /// NullReferenceException.
        /// </summary>
        static T Get<T>(MainForm form, string field) { return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); }

        static object Call(MainForm form, string method, params object[] args)
        {
            // The first private instance method with this name and parameter count; overloads with
            // the same count are not told apart.
            MethodInfo info = typeof(MainForm).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(x => x.Name == method && x.GetParameters().Length == args.Length);
            return info.Invoke(form, args);
        }

        /// <summary>The workspace as the program opens it; a message at the start is answered, not left hanging.</summary>
        static MainForm Open()
        {
            MainForm form = null;
            // The constructor runs inside Ui.Run so its dialogs are answered; the two OKs cover up
            // to two message boxes at start-up.
            Ui.Run(() => form = new MainForm(), "OK", "OK");
            return form;
        }

        static CompetitionRecord Current(MainForm form) { return Get<CompetitionRecord>(form, "current"); }

        /// <summary>A new competition (own discipline, 2 series x 10 shots x 10.9) with the named participants.</summary>
        static MainForm CompetitionWith(string name, params object[] participants)
        {
            MainForm form = Open();
            // No answers queued, so any dialog NewCompetition opens is cancelled.
            Ui.Run(() => Call(form, "NewCompetition", false));
            Get<TextBox>(form, "txtCompetitionName").Text = name;
            // The user picks "own discipline" in the list: the pick commits the selection.
            ComboBox discipline = Get<ComboBox>(form, "cmbDiscipline");
            // Setting SelectedIndex in code does not raise SelectionChangeCommitted, so the
            // protected OnSelectionChangeCommitted is invoked to run the form's handler for a user
            // pick.
            discipline.SelectedIndex = discipline.Items.Count - 1;
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(discipline, new object[] { EventArgs.Empty });
            Get<NumericUpDown>(form, "numSeriesCount").Value = 2;
            Get<NumericUpDown>(form, "numShotsPerSeries").Value = 10;
            Get<NumericUpDown>(form, "numMaxPerShot").Value = 10.9m;
            // The input boxes follow the series count set above; after this call seriesValueInputs
            // has two boxes.
            Call(form, "RebuildSeriesValueInputs");
            // Participants come as triples of first name, last name and a decimal array with one
            // value per series; a count not divisible by three ends in an index error.
            for (int i = 0; i < participants.Length; i += 3)
            {
                Get<TextBox>(form, "txtFirstName").Text = (string)participants[i];
                Get<TextBox>(form, "txtLastName").Text = (string)participants[i + 1];
                var inputs = Get<List<TextBox>>(form, "seriesValueInputs");
                decimal[] series = (decimal[])participants[i + 2];
                // The invariant culture writes a dot as decimal separator, e.g. 95.5; the test
                // expects the form to accept that.
                for (int s = 0; s < inputs.Count; s++) inputs[s].Text = series[s].ToString(System.Globalization.CultureInfo.InvariantCulture);
                // No message box may appear: a refusal would add its text and fail the assertion.
                Assert.Empty(Ui.Run(() => Call(form, "AddParticipant")));
            }
            return form;
        }

        [Fact]
        public void NewCompetitionWithTwoParticipantsGivesTheRanking()
        {
            using (MainForm form = CompetitionWith("Rangliste", "Anna", "Adler", new[] { 95.5m, 97.1m }, "Bernd", "Bär", new[] { 99.0m, 98.0m }))
            {
                Assert.Equal(2, Current(form).Participants.Count);
                // Totals 99.0 + 98.0 = 197.0 and 95.5 + 97.1 = 192.6 put Bernd first and Anna
                // second.
                List<RankedRow> ranking = (List<RankedRow>)Call(form, "BuildRanking");
                Assert.Equal(new[] { "Bernd Bär", "Anna Adler" }, ranking.Select(x => x.Name).ToArray());
                Assert.Equal(new[] { 1, 2 }, ranking.Select(x => x.Place).ToArray());
                // Rows other than the new-row placeholder, so the grid shows exactly the two
                // ranked participants.
                Assert.Equal(2, Get<DataGridView>(form, "gridRanking").Rows.Cast<DataGridViewRow>().Count(x => !x.IsNewRow));
            }
        }

        [Fact]
        public void ParticipantWithoutNameIsRefused()
        {
            using (MainForm form = CompetitionWith("Ohne Namen"))
            {
                // Valid series values, so the missing names are the only reason for the refusal.
                foreach (TextBox input in Get<List<TextBox>>(form, "seriesValueInputs")) input.Text = "90";
                List<string> messages = Ui.Run(() => Call(form, "AddParticipant"), "OK");
                Assert.Contains(messages, x => x.Contains("Vor- oder Nachname"));
                Assert.Empty(Current(form).Participants);
            }
        }

        [Fact]
        public void AddingAParticipantReleasesTheLockOfTheSelectedOne()
        {
            using (MainForm form = CompetitionWith("Sperre", "Anna", "Adler", new[] { 90m, 91m }))
            {
                // Lock table of W6100MultiUser, read by reflection; its keys are competition id,
                // slash, participant id.
                var locks = (Dictionary<string, string>)typeof(W6100MultiUser).GetField("locks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                string key = Current(form).Id + "/" + Current(form).Participants[0].Id;
                // Selecting the row is expected to take the lock for that participant, which the
                // next assertion checks before the add.
                Get<DataGridView>(form, "gridParticipants").Rows[0].Selected = true;
                Assert.Contains(key, locks.Keys);
                // Last name and series values stay from the first participant, so only the first
                // name changes; adding must free the lock of the selected row.
                Get<TextBox>(form, "txtFirstName").Text = "Bernd";
                Assert.Empty(Ui.Run(() => Call(form, "AddParticipant")));
                Assert.Equal(2, Current(form).Participants.Count);
                Assert.DoesNotContain(key, locks.Keys);
            }
        }

        [Fact]
        public void SavedCompetitionIsInTheHistoryAfterReload()
        {
            string id;
            using (MainForm form = CompetitionWith("Vereinsmeisterschaft Historie", "Clara", "Cordes", new[] { 88m, 91m }))
            {
                // OK answers the message box shown after saving.
                Ui.Run(() => Call(form, "SaveCurrentCompetition"), "OK");
                id = Current(form).Id;
            }
            // A new form starts from what is on disk, so the history entry must come from the
            // saved store.
            using (MainForm reloaded = Open())
            {
                ComboBox history = Get<ComboBox>(reloaded, "cmbHistory");
                object entry = history.Items.Cast<object>().FirstOrDefault(x => x is CompetitionRecord && ((CompetitionRecord)x).Id == id);
                Assert.NotNull(entry);
                // Selecting the entry loads the competition; OK answers a message if one appears.
                Ui.Run(() => history.SelectedItem = entry, "OK");
                Assert.Equal(id, Current(reloaded).Id);
                Assert.Equal("Cordes", Current(reloaded).Participants.Single().LastName);
                // 88 + 91 = 179.
                Assert.Equal(179m, Current(reloaded).Participants.Single().Total);
            }
        }

        [Fact]
        public void BackupAndRestoreBringTheDataBack()
        {
            string backup = Path.Combine(TestProductRoot.NewFolder(), "sicherung.xml");
            using (MainForm form = CompetitionWith("Vor der Sicherung", "Dora", "Dach", new[] { 80m, 81m }))
            {
                string id = Current(form).Id;
                // The path answers the save dialog, OK the confirmation; the backup and a
                // .sha256.txt file beside it are expected.
                Ui.Run(() => Call(form, "BackupData"), backup, "OK");
                Assert.True(File.Exists(backup) && File.Exists(backup + ".sha256.txt"));
                // Yes confirms the deletion, the two OKs answer the messages that follow.
                Ui.Run(() => Call(form, "DeleteSelectedCompetition"), "Yes", "OK", "OK");
                // The path for the open dialog, Yes to replace the data, OK for the result
                // message.
                Ui.Run(() => Call(form, "RestoreData"), backup, "Yes", "OK");
                // The deleted competition must be back, with its one participant.
                Assert.Contains(Get<AppData>(form, "data").Competitions, x => x.Id == id && x.Participants.Count == 1);
            }
        }

        [Fact]
        public void CsvExportListsTheRankingInOrder()
        {
            string file = Path.Combine(TestProductRoot.NewFolder(), "ergebnisse.csv");
            using (MainForm form = CompetitionWith("CSV", "Emil", "Eck", new[] { 70m, 70m }, "Frida", "Fink", new[] { 90m, 90m }))
            {
                Ui.Run(() => Call(form, "ExportCsv"), file, "OK");
                string[] lines = File.ReadAllLines(file);
                // A header plus two participants; Fink with 180 above Eck with 140.
                Assert.Equal(3, lines.Length);
                Assert.Contains("Fink", lines[1]);
                Assert.Contains("Eck", lines[2]);
            }
        }

        [Fact]
        public void RankingIsPrintedPageByPage()
        {
            // Mono prints only to an installed printer; the page renderer behind PrintRanking is
            // driven here the way PrintDocument drives it, onto bitmap pages.
            using (MainForm form = CompetitionWith("Druck", "Gerd", "Gans", new[] { 60m, 61m }))
            {
                // 80 more participants make the ranking longer than one page; the series values i
                // and 1 give the totals 1 to 80.
                for (int i = 0; i < 80; i++)
                    Current(form).Participants.Add(new ParticipantResult { FirstName = "Teilnehmer", LastName = i.ToString(), SeriesValues = new List<decimal> { i, 1m } });
                // printRows is set to the current ranking before the first page, as the page
                // handler is expected to read from it.
                typeof(MainForm).GetField("printRows", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, Call(form, "BuildRanking"));
                int pages = 0;
                bool more = true;
                // The cap of 10 stops the loop if HasMorePages never turns false.
                while (more && pages < 10)
                {
                    // A landscape A4 page at 100 units per inch, 1169 x 827, with a 50-unit margin
                    // on each side leaving a 1069 x 727 area.
                    using (var page = new System.Drawing.Bitmap(1169, 827))
                    using (var g = System.Drawing.Graphics.FromImage(page))
                    {
                        var args = new PrintPageEventArgs(g, new System.Drawing.Rectangle(50, 50, 1069, 727), new System.Drawing.Rectangle(0, 0, 1169, 827), new PageSettings());
                        Call(form, "PrintDocument_PrintPage", form, args);
                        more = args.HasMorePages;
                        pages++;
                    }
                }
                // 81 rows must need more than one page and fewer than ten.
                Assert.InRange(pages, 2, 9);
            }
        }

        [Fact]
        public void TrialBannerShowsTheDaysLeftAndExpiryMakesItReadOnly()
        {
            // Reading this file after the first Open relies on the form having created or found it
            // in the shared data folder.
            string licence = Path.Combine(TestProductRoot.DataRoot, "lizenz-w1703.dat");
            using (MainForm form = Open())
            {
                Label banner = Get<Label>(form, "lblDemoBanner");
                // A fresh trial shows the full BaseDays in the banner.
                Assert.Contains("noch " + W1703EditionConfig.BaseDays, banner.Text);
            }
            string saved = File.ReadAllText(licence);
            // The saved text is written back in every case, so later tests start from the trial as
            // it was.
            try
            {
                string first = DateTime.UtcNow.AddDays(-60).ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                // Moves the first start 60 days back and keeps the rest of the file, so the next
                // start sees an expired trial.
                File.WriteAllText(licence, System.Text.RegularExpressions.Regex.Replace(saved, "FIRST_START_UTC=.*", "FIRST_START_UTC=" + first));
                using (MainForm form = Open())
                {
                    Assert.Contains("TESTZEIT ABGELAUFEN", Get<Label>(form, "lblDemoBanner").Text);
                    // An expired trial must answer adding with a non-empty message.
                    Assert.Contains(Ui.Run(() => Call(form, "AddParticipant"), "OK"), x => x.Length > 0);
                }
            }
            finally { File.WriteAllText(licence, saved); }
        }
    }
}
