/*
 * Checks the stored data model and the CSV report writer against plain library behaviour. An
 * AppData graph is pushed through XmlSerializer twice and compared field by field,
 * StandSettings.Normalize is run on out-of-range and older settings, and W1101ReportWriter output
 * is read back as raw bytes. The tests share no state, and the CSV test works in its own temporary
 * folder that its finally block deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class DataModelTests
    {
        /// <summary>
        /// Serializes into a memory stream and deserializes from it, so the result is a new graph
        /// built only from what XmlSerializer writes. Position must go back to 0 first, or
        /// Deserialize would start reading at the end of the stream.
        /// </summary>
        static AppData RoundTrip(AppData data)
        {
            var serializer = new XmlSerializer(typeof(AppData));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, data);
                stream.Position = 0;
                return (AppData)serializer.Deserialize(stream);
            }
        }

        [Fact]
        public void AppDataSurvivesXmlSerializerWithCompetitionParticipantsAndSettings()
        {
            var data = new AppData();
            data.Settings.HomeHandgunDistances = new List<string> { "25 m" };
            data.Settings.CertificateTextRules.Add(new CertificateTextRule { FromPlace = 1, ToPlace = 3, Text = "Sieger" });
            var competition = new CompetitionRecord { Name = "Frühjahrspokal", Date = new DateTime(2026, 3, 14), DisciplineCode = "1.10", DisciplineName = "Luftgewehr", MaxPerShot = 10.9m, SeriesCount = 2, ShotsPerSeries = 10 };
            competition.GuestClubs.Add("SV Adler");
            competition.Participants.Add(new ParticipantResult { FirstName = "Anna", LastName = "Muster", SeriesValues = new List<decimal> { 98.5m, 97 } });
            // The series sum to 90 + 90 = 180, but a corrected total of 181 is stored, so the
            // displayed and the calculated totals must differ after loading.
            competition.Participants.Add(new ParticipantResult { FirstName = "Ben", LastName = "Beispiel", SeriesValues = new List<decimal> { 90, 90 }, HasTotalCorrection = true, CorrectedTotal = 181, TotalCorrectionReason = "Nachwertung" });
            data.Competitions.Add(competition);
            var session = new MobileSessionRecord { Date = "2026-03-01" };
            session.ShotSeries.Add(new MobileShotSeries { Number = 1, Values = new List<decimal> { 9, 10, 8.5m } });
            data.MobileSessions.Add(session);

            // Two passes, so anything that goes wrong only when loaded data is saved again also
            // fails the assertions below.
            AppData loaded = RoundTrip(RoundTrip(data));

            CompetitionRecord c = Assert.Single(loaded.Competitions);
            // The test never sets Id, so an equal value shows the assigned Id is written and read
            // back, not created anew on load.
            Assert.Equal(competition.Id, c.Id);
            Assert.Equal("14.03.2026 · Frühjahrspokal · 1.10 – Luftgewehr", c.ToString());
            Assert.Equal(10.9m, c.MaxPerShot);
            Assert.Equal(new[] { "SV Adler" }, c.GuestClubs);
            // Each participant becomes "name|display|calculated". Commas become dots because
            // TotalDisplay may use a decimal comma, while CalculatedTotal is formatted
            // invariantly. For example, 98.5 + 97 gives 195.5 in both places, and the second entry
            // shows 181 with the marker while still calculating 180.
            Assert.Equal(new[] { "Anna Muster|195.5|195.5", "Ben Beispiel|181 (korrigiert)|180" }, c.Participants.Select(p => p.FullName + "|" + p.TotalDisplay.Replace(',', '.') + "|" + p.CalculatedTotal.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray());
            // 9 + 10 + 8.5 = 27.5, so the series total is computed from the loaded values.
            Assert.Equal(27.5m, loaded.MobileSessions.Single().ShotSeries.Single().Total);
            // Lists a constructor fills would grow on every load, because XmlSerializer adds to them.
            Assert.Equal(new[] { "25 m" }, loaded.Settings.HomeHandgunDistances);
            // The test never sets AwayLonggunDistances, so whatever a new StandSettings holds must
            // come back unchanged.
            Assert.Equal(data.Settings.AwayLonggunDistances, loaded.Settings.AwayLonggunDistances);
            Assert.Equal("Sieger", loaded.Settings.CertificateTextRules.Single().Text);
        }

        [Fact]
        public void SettingsNormalizeKeepsTheDialogRules()
        {
            // Breaks several rules at once: a guest club count of 12, distances that differ only
            // in spaces and case plus an empty one, a null list, and a certificate rule without
            // text.
            var stored = new StandSettings { SchemaVersion = 9, AdditionalGuestClubCount = 12, HomeLonggunDistances = new List<string> { " 50 m", "50 M", "" }, HomeHandgunDistances = null };
            stored.CertificateTextRules.Add(new CertificateTextRule { FromPlace = 4, ToPlace = 10 });
            stored.Normalize();
            Assert.Equal(8, stored.AdditionalGuestClubCount);
            // The leading space, the upper-case duplicate and the empty entry collapse to a single
            // "50 m".
            Assert.Equal(new[] { "50 m" }, stored.HomeLonggunDistances);
            Assert.Empty(stored.HomeHandgunDistances);
            // A rule with places but no text does not survive Normalize.
            Assert.Empty(stored.CertificateTextRules);

            // Settings written before the stand distances existed get the dialog's distances once.
            var old = new StandSettings();
            // Normalize on a default-constructed object must fill the distance lists from
            // CreateDefaults and leave the guest club count at 1.
            old.Normalize();
            Assert.Equal(StandSettings.CreateDefaults().HomeHandgunDistances, old.HomeHandgunDistances);
            Assert.Contains("300 m", old.AwayLonggunDistances);
            Assert.Equal(1, old.AdditionalGuestClubCount);
        }

        [Fact]
        public void ReportWriterWritesASafeCsvAndReplacesTheOldFile()
        {
            // A GUID in the folder name keeps repeated or parallel runs from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "w-csv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string path = Path.Combine(folder, "Rangliste.csv");
                // A file with old content already exists, so WriteCsv has to replace it, not
                // append to it.
                File.WriteAllText(path, "alt");
                // CsvCell quotes every cell and doubles inner quotes. It puts an apostrophe before
                // a leading = or -, so a spreadsheet reads the cell as text rather than a formula,
                // and it turns null into an empty quoted cell, as the expected string below shows.
                string content = string.Join(";", new[] { "Platz", "=SUM(A1:A9)", "Verein \"Adler\"", "-5", null }.Select(W1101ReportWriter.CsvCell).ToArray()) + "\r\n";
                W1101ReportWriter.WriteCsv(path, content);

                byte[] bytes = File.ReadAllBytes(path);
                // The file must begin with the UTF-8 byte order mark.
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3).ToArray());
                Assert.Equal("\"Platz\";\"'=SUM(A1:A9)\";\"Verein \"\"Adler\"\"\";\"'-5\";\"\"\r\n", Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
                // No side file, such as a temporary or backup copy, may remain next to the target.
                Assert.Equal(new[] { path }, Directory.GetFiles(folder));
            }
            finally { Directory.Delete(folder, true); }
        }
    }
}
