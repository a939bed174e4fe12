/*
 * Tests full backups, demo data, the maintenance report and the move from plain club names to
 * organizations. DataTestFolder gives each test instance its own temporary folder, created in the
 * constructor and deleted in Dispose; xUnit builds a new instance per test and disposes it
 * afterwards. Sha turns bytes into a lowercase hex SHA-256 to compare with the hashes the code
 * under test returns. Sample builds a small graph, and Xml serializes a whole graph to text, so
 * two graphs compare equal only if every serialized field matches.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    /// <summary>
    /// A fresh temporary folder per test, removed afterwards.
    /// </summary>
    public abstract class DataTestFolder : IDisposable
    {
        /// <summary>
        /// A field initializer runs once per instance, so each test gets a folder with a fresh
        /// GUID.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "w-data-tests-" + Guid.NewGuid().ToString("N"));

        protected DataTestFolder() { Directory.CreateDirectory(folder); }

        /// <summary>
        /// Delete errors are ignored, so a locked or already removed file does not turn a passed
        /// test into a failure.
        /// </summary>
        public void Dispose() { try { Directory.Delete(folder, true); } catch { } }

        protected static string Sha(byte[] bytes)
        {
            // "x2" gives two lowercase hex digits per byte, which is 64 characters for a SHA-256
            // hash.
            using (SHA256 sha = SHA256.Create()) return string.Concat(sha.ComputeHash(bytes).Select(b => b.ToString("x2")));
        }
    }

    public class DataSafetyTests : DataTestFolder
    {
        private static string Xml(AppData data)
        {
            using (StringWriter writer = new StringWriter()) { new XmlSerializer(typeof(AppData)).Serialize(writer, data); return writer.ToString(); }
        }

        private static AppData Sample()
        {
            AppData data = new AppData();
            data.Members.Add(new MemberRecord { FirstName = "Erika", LastName = "Echt", Club = "SV Echt" });
            // One member in a club, and one competition with one participant whose two series are
            // 48 and 49.5.
            data.Competitions.Add(new CompetitionRecord { Name = "Echter Wettkampf", Participants = { new ParticipantResult { FirstName = "Erika", SeriesValues = { 48m, 49.5m } } } });
            return data;
        }

        [Fact]
        public void FullBackupLoadsBackEqualAndRefusesChangedOrForeignFiles()
        {
            AppData data = Sample();
            string path = Path.Combine(folder, "backup.xml");
            // The returned hash must equal the hash of the bytes actually on disk.
            string hash = W6100DataSafety.SaveVerifiedFullBackup(data, path);
            Assert.Equal(Sha(File.ReadAllBytes(path)), hash);
            AppData loaded; string error;
            Assert.True(W6100DataSafety.TryLoadVerifiedFullBackup(path, out loaded, out error), error);
            Assert.Equal(Xml(data), Xml(loaded));

            // One changed character inside the Base64 payload still decodes but no longer matches.
            string text = File.ReadAllText(path);
            // The opening tag is 15 characters long, so an offset of 40 lands 25 characters into
            // the Base64 payload.
            int at = text.IndexOf("<PayloadBase64>", StringComparison.Ordinal) + 40;
            // Swapping between A and B keeps the character inside the Base64 alphabet, so decoding
            // still works and only the hash check can reject the file.
            File.WriteAllText(path, text.Substring(0, at) + (text[at] == 'A' ? 'B' : 'A') + text.Substring(at + 1));
            Assert.False(W6100DataSafety.TryLoadVerifiedFullBackup(path, out loaded, out error));
            // On refusal the out value is null and the error names the failed hash check.
            Assert.Null(loaded);
            Assert.Contains("SHA-256", error);

            // A file with a different root element is refused, and so is a backup cut off at half
            // its length.
            File.WriteAllText(path, "<Fremd><Daten/></Fremd>");
            Assert.False(W6100DataSafety.TryLoadVerifiedFullBackup(path, out loaded, out error));
            File.WriteAllText(path, text.Substring(0, text.Length / 2));
            Assert.False(W6100DataSafety.TryLoadVerifiedFullBackup(path, out loaded, out error));

            // The snapshot is written into the given folder under a name that starts with the
            // prefix and a hyphen, and it must load like any verified full backup.
            string snapshot = W6100DataSafety.CreateVerifiedMergedSnapshot(data, Path.Combine(folder, "Datenrettung"), "NOTFALL-TEST");
            Assert.StartsWith(Path.Combine(folder, "Datenrettung", "NOTFALL-TEST-"), snapshot);
            Assert.True(W6100DataSafety.TryLoadVerifiedFullBackup(snapshot, out loaded, out error), error);
            // For an empty AppData, an empty string comes back instead of a path.
            Assert.Equal("", W6100DataSafety.CreateVerifiedMergedSnapshot(new AppData(), Path.Combine(folder, "Datenrettung"), "LEER"));
        }

        [Fact]
        public void DemoDataIsCreatedDetectedAndRemovedWithoutTouchingRealData()
        {
            AppData data = Sample();
            data.Clubs.Add("SV Echt");
            // The program fills the club directory from the club names whenever it loads the data.
            W31ClubDirectoryTools.EnsureDefaults(data);
            // The serialized state before the demo data is kept to prove that removal restores it
            // exactly.
            string before = Xml(data);
            Assert.False(W1713DemoData.Exists(data));
            W1713DemoDataResult created = W1713DemoData.CreateOrReplace(data);
            W31ClubDirectoryTools.EnsureDefaults(data);
            // The counts are 4 clubs, 24 members, 1 competition and 24 starts.
            Assert.Equal(new[] { 4, 24, 1, 24 }, new[] { created.Clubs, created.Members, created.Competitions, created.Starts });
            Assert.True(W1713DemoData.Exists(data));
            Assert.False(W1713DemoData.NeedsSharedCompetitionMigration(data));
            Assert.True(data.Settings.K2DemoDataProvisioned);
            CompetitionRecord demo = data.Competitions.Single(x => x.IsDemo);
            Assert.Equal("W-DEMO-K2-4X6-V1", demo.DemoGroupId);
            // Every demo start is flagged as demo, totals exactly its series sum and stays at or
            // below 200.
            Assert.All(demo.Participants, x => Assert.True(x.IsDemo && x.Total == x.SeriesValues.Sum() && x.Total <= 200m));

            // A second run replaces the set instead of doubling it; a lost demo shooter asks for it.
            W1713DemoData.CreateOrReplace(data);
            W31ClubDirectoryTools.EnsureDefaults(data);
            // After the second run there are still 24 demo members and 4 directory entries named
            // "DEMO ...".
            Assert.Equal(24, data.Members.Count(x => x.IsDemo));
            Assert.Equal(4, data.ClubDirectory.Count(x => x.Name.StartsWith("DEMO ")));
            data.Members.Remove(data.Members.First(x => x.IsDemo));
            Assert.True(W1713DemoData.NeedsSharedCompetitionMigration(data));

            W1713DemoDataResult removed = W1713DemoData.Remove(data);
            // Only 23 members are removed because one demo member was deleted by hand before,
            // while the competition still held 24 starts.
            Assert.Equal(new[] { 4, 23, 1, 24 }, new[] { removed.Clubs, removed.Members, removed.Competitions, removed.Starts });
            Assert.False(W1713DemoData.Exists(data));
            // Only the provisioning flag is reset by hand. With that, the data must serialize
            // exactly as before the demo set was created.
            data.Settings.K2DemoDataProvisioned = false;
            Assert.Equal(before, Xml(data));
        }

        [Fact]
        public void MaintenanceCentreRecordsBackupsAndWritesVerifiedReports()
        {
            string backup = Path.Combine(folder, "b.xml");
            W6100DataSafety.SaveVerifiedFullBackup(Sample(), backup);
            string error;
            // RecordBackup reports failure through its return value and the error text.
            Assert.True(W6400OperationStore.RecordBackup(folder, true, backup, out error), error);
            // The summary gets an existing verified backup and a path to a file that does not
            // exist. It must list the checked path and the record counts of the sample.
            string summary = W6400ReportBuilder.BuildMaintenanceSummary(folder, backup, Path.Combine(folder, "fehlt.xml"), Sample());
            Assert.Contains("geprüft: " + backup, summary);
            Assert.Contains("1 Wettkämpfe · 1 Teilnehmer", summary);
            W6400StatusReport report = W6400ReportBuilder.BuildInstalledStatus(folder, Sample());
            // The markup characters added here must come out escaped in the printable HTML.
            report.CompleteText += "<script>&";
            string html = Path.Combine(folder, "status.html");
            // As with backups, the returned hash must match the hash of the file on disk.
            string hash = W6400ReportBuilder.WriteVerifiedTextFile(html, W6400ReportBuilder.ToPrintableHtml(report), false);
            Assert.Equal(Sha(File.ReadAllBytes(html)), hash);
            Assert.Contains("&lt;script&gt;&amp;", File.ReadAllText(html));
        }

        [Fact]
        public void OlderClubNamesBecomeOrganizationsAndMembershipsOnce()
        {
            AppData data = Sample();
            data.Clubs.Add("SV Alt");
            W3DataTools.EnsureW3Data(data);
            // A second call must not add organizations or memberships again.
            W3DataTools.EnsureW3Data(data);
            // Codes are numbered with four digits in the order the organizations are created.
            Assert.Equal(new[] { "ORG-0001", "ORG-0002" }, data.Organizations.Select(x => x.OrganizationCode));
            // FindByName ignores surrounding spaces and letter case.
            Assert.Same(data.Organizations[1], W3DataTools.FindByName(data, " sv echt "));
            MembershipRecord membership = data.Memberships.Single();
            // The member gets exactly one primary membership, linked to the organization its club
            // name resolves to.
            Assert.True(membership.IsPrimary && membership.MemberId == data.Members[0].Id && membership.OrganizationId == data.Organizations[1].Id);
            Assert.Equal("ORG-0003", W3DataTools.NextOrganizationCode(data));
            data.Members[0].UserCode = "W-DEMO-0007";
            // After the existing user code ending in 0007 under this prefix, the next code ends in
            // 0008 and keeps four digits.
            Assert.Equal("W-DEMO-0008", W3DataTools.NextUserCode(data, "W-DEMO"));
        }
    }
}
