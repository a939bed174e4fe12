/*
 * Tests storage and exchange features against the `folder` supplied by `DataTestFolder`. Starter
 * packages are checked as a zip archive that is refused once its content is edited. The tests also
 * check that settings and the exchange store round-trip, that invitation and report PDFs have a
 * valid header and trailer, and that communication templates keep their own entries while
 * built-ins are renewed. The last two tests build a club import plan from a table, require
 * decisions for differing rows, and commit it to the shared data with a backup and an adopted
 * editor copy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class ClubAndInvitationTests : DataTestFolder
    {
        [Fact]
        public void StarterPackageIsSavedLoadedAndRefusedWhenChanged()
        {
            string path = Path.Combine(folder, "meldung.wss");
            // Only a `Submission` package is saved here; the last assertion shows that an unknown
            // `PackageType` is refused on save.
            var package = new W1800StarterPackage { PackageType = "Submission", CompetitionId = "c1", Revision = 2, Deadline = new DateTime(2025, 6, 1), AllowedDisciplines = { "LG" } };
            package.Entries.Add(new W1800StarterEntry { RecordId = W1800Storage.StableId("starter", "m1", "c1", "LG", "Offen", "Start 1"), FirstName = "Anna", Discipline = "LG" });
            W1800Storage.SaveStarterPackage(path, package);
            var loaded = W1800Storage.LoadStarterPackage(path);
            Assert.Equal(new object[] { package.PackageId, 2, "LG", "Anna", new DateTime(2025, 6, 1) }, new object[] { loaded.PackageId, loaded.Revision, loaded.AllowedDisciplines.Single(), loaded.Entries.Single().FirstName, loaded.Deadline });
            // The ID does not depend on letter case or leading spaces in its parts: `STARTER`, `
            // m1`, `lg` give the same result as the values used when saving.
            Assert.Equal(package.Entries[0].RecordId, W1800Storage.StableId("STARTER", " m1", "c1", "lg", "offen", "start 1"));
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
            {
                string xml; using (var r = new StreamReader(zip.GetEntry("W-STARTER.xml").Open())) xml = r.ReadToEnd();
                // The entry is deleted and then recreated, so that afterwards it holds exactly the
                // edited text, with `Anna` replaced by `Anne`.
                zip.GetEntry("W-STARTER.xml").Delete();
                using (var w = new StreamWriter(zip.CreateEntry("W-STARTER.xml").Open())) w.Write(xml.Replace("Anna", "Anne"));
            }
            // Loading detects that the package content no longer matches what was saved and
            // throws.
            Assert.Throws<InvalidDataException>(() => W1800Storage.LoadStarterPackage(path));
            Assert.Throws<InvalidDataException>(() => W1800Storage.SaveStarterPackage(path, new W1800StarterPackage { PackageType = "Other" }));
        }

        [Fact]
        public void ExchangeStoreAndSettingsKeepTheirValues()
        {
            // With no saved settings, starter exchange counts as enabled.
            Assert.True(W1800Storage.LoadSettings(folder).StarterExchangeEnabled);
            W1800Storage.SaveSettings(folder, new W1800FeatureSettings { StarterExchangeImportEnabled = false, LocalClubId = "club-1" });
            var settings = W1800Storage.LoadSettings(folder);
            // Only import was switched off; export was not set and still loads as true.
            Assert.Equal(new object[] { false, true, "club-1" }, new object[] { settings.StarterExchangeImportEnabled, settings.StarterExchangeExportEnabled, settings.LocalClubId });
            var store = W1800Storage.LoadExchangeStore(folder);
            store.Invitations.Add(new W1800StarterPackage { PackageType = "Invitation", Revision = 3 });
            store.Audit.Add(new W1800ExchangeAuditRecord { Action = "Einladung eingelesen", NewRecords = 1 });
            W1800Storage.SaveExchangeStore(folder, store);
            var again = W1800Storage.LoadExchangeStore(folder);
            Assert.Equal(3, again.Invitations.Single().Revision);
            Assert.Equal("Einladung eingelesen", again.Audit.Single().Action);
        }

        [Fact]
        public void InvitationPdfStartsWithPdfAndEndsWithEof()
        {
            // The text holds the placeholders `{Verein}` and `{Veranstalter}` for the recipient
            // club and the host.
            var campaign = new InvitationCampaignRecord { CompetitionName = "Frühjahrspokal", HostClub = "SV Nord", CompetitionDate = new DateTime(2025, 5, 17), Deadline = new DateTime(2025, 5, 1), InvitationText = "Liebe {Verein}, {Veranstalter} lädt ein." };
            var recipient = new InvitationRecipientRecord { ClubName = "SV Süd", Email = "info@example.org" };
            campaign.Recipients.Add(recipient);
            string invitation = Path.Combine(folder, "einladung.pdf"), report = Path.Combine(folder, "bericht.pdf");
            // A blank 60×30 bitmap is enough as a logo; it is disposed of once writing ends.
            using (var logo = new Bitmap(60, 30)) W2007PdfWriter.WriteInvitation(invitation, campaign, recipient, logo);
            W2007PdfWriter.WriteReport(report, campaign);
            foreach (string path in new[] { invitation, report })
            {
                byte[] bytes = File.ReadAllBytes(path);
                Assert.StartsWith("%PDF-1.", Encoding.ASCII.GetString(bytes, 0, 8));
                // The last six bytes must be `%%EOF` followed by a newline, so the file has to end
                // with exactly one line break.
                Assert.EndsWith("%%EOF\n", Encoding.ASCII.GetString(bytes, bytes.Length - 6, 6));
            }
        }

        [Fact]
        public void CommunicationSettingsKeepOwnTemplatesAndRenewBuiltIns()
        {
            // A fresh folder yields at least one template, and all of them are built-in.
            var settings = W2007CommunicationStorage.Load(folder);
            Assert.True(settings.Templates.Count >= 1 && settings.Templates.All(x => x.BuiltIn));
            settings.Templates[0].Subject = "verändert";
            settings.Templates.Add(new W2007InvitationTemplateRecord { Name = "Eigene", Subject = "S" });
            settings.RetentionDays = 30;
            W2007CommunicationStorage.Save(folder, settings);
            var loaded = W2007CommunicationStorage.Load(folder);
            Assert.Equal(30, loaded.RetentionDays);
            // The edited subject of the built-in template is not kept after reload, while the own
            // template `Eigene` survives.
            Assert.NotEqual("verändert", loaded.Templates[0].Subject);
            Assert.Equal("Eigene", loaded.Templates.Single(x => !x.BuiltIn).Name);
        }

        [Fact]
        public void ClubListPlanShowsDifferencesAndNeedsDecisions()
        {
            var data = new AppData { Clubs = new List<string> { "Schützengilde Köln" }, ClubDirectory = new List<ClubDirectoryRecord> { new ClubDirectoryRecord { Name = "SV Nord", City = "Alt", Active = true } } };
            // A club that appears only in `Clubs` gets a directory entry, added after the existing
            // `SV Nord`.
            W31ClubDirectoryTools.EnsureDefaults(data);
            Assert.Equal(new[] { "SV Nord", "Schützengilde Köln" }, data.ClubDirectory.Select(x => x.Name));
            string fingerprint = W2510ClubImportPlan.Fingerprint(data);
            W31ClubDirectoryTools.EnsureDefaults(data);
            // A second `EnsureDefaults` call leaves the fingerprint unchanged, so it adds nothing
            // twice.
            Assert.Equal(fingerprint, W2510ClubImportPlan.Fingerprint(data));
            // Rows are matched by club name. `sv nord` matches `SV Nord` but differs in case and
            // city; the repeated `SV Ost` is a duplicate; the row without a name is invalid.
            var table = new W2510Table { Headers = { "Verein", "Ort", "E-Mail" }, Rows = { new List<string> { "sv nord", "Neu", "" }, new List<string> { "Schützengilde Köln", "", "" }, new List<string> { "SV Ost", "Ostdorf", "ost@example.org" }, new List<string> { "SV Ost", "", "" }, new List<string> { "", "x", "" } } };
            var plan = new W2510ClubImportPlan(data, table);
            Assert.Equal(new[] { "Different", "Identical", "New", "Duplicate", "Invalid" }, plan.Rows.Select(x => x.Status));
            var diff = plan.PreviewDifferences(plan.Rows[0]);
            // The blank e-mail cell produces no entry; only the name case and the city `Alt`→`Neu`
            // are listed.
            Assert.Equal(new[] { "Name:SV Nord:sv nord", "City:Alt:Neu" }, diff.Select(x => x.Field + ":" + x.Before + ":" + x.After));
            // A row marked `Different` without a decision blocks the candidate.
            Assert.Throws<InvalidOperationException>(() => plan.BuildCandidate());
            plan.Rows[0].Decision = W2510ClubDecision.Keep;
            plan.BuildCandidate();
            // With `Keep`, `SV Nord` keeps `Alt`. The candidate holds three clubs, because neither
            // the duplicate nor the invalid row is added.
            Assert.Equal(new[] { "Alt", "", "Ostdorf" }, plan.Candidate.Select(x => x.City));
            // Planning and building the candidate leave `data` untouched.
            Assert.Equal(fingerprint, W2510ClubImportPlan.Fingerprint(data));
        }
        [Fact]
        public void ClubListImportIsCommittedToTheStoredDataAndAdopted()
        {
            W6100MultiUser.Initialize(Path.Combine(folder, "w-wettkaempfe.xml"), Path.Combine(folder, "gemeinsame-stammdaten.xml"));
            // The generation read here must be passed back when saving.
            long generation; AppData stored = W6100MultiUser.LoadAuthoritativeData(out generation);
            stored.Clubs.Add("SV Nord"); W31ClubDirectoryTools.EnsureDefaults(stored);
            W6100MultiUser.SaveAuthoritativeData(stored, generation);
            AppData editor = W6100MultiUser.CloneForTransaction(stored); int verified = 0;
            var table = new W2510Table { Headers = { "Verein", "Ort" }, Rows = { new List<string> { "SV Nord", "Nordstadt" }, new List<string> { "SV Ost", "Ostdorf" } } };
            // The callback counts verifications: one while loading the snapshot here, one during
            // `Commit`, which gives the 2 checked below.
            var plan = new W2510ClubImportPlan(W2510ClubCommit.LoadSnapshot(editor, folder, x => verified++), table);
            plan.Rows[0].Decision = W2510ClubDecision.Apply;
            var result = W2510ClubCommit.Commit(plan, editor, folder, x => verified++);
            Assert.Equal(new object[] { 2, false, W6100MultiUser.KnownGeneration }, new object[] { verified, result.WriteBlocked, result.Generation });
            Assert.Equal(new[] { "Nordstadt", "Ostdorf" }, W6100MultiUser.LoadAuthoritativeData().ClubDirectory.Select(x => x.City));
            // The commit leaves exactly one XML backup in `Import-Sicherungen`.
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "Import-Sicherungen"), "*.xml"));
            // The committed club sections are copied into the editor data, so `SV Ost` becomes
            // visible there.
            W2510ClubCommit.AdoptPreparedClubSections(editor, result.EditorCopy);
            Assert.Contains("SV Ost", editor.Clubs);
            // The same plan again meets changed club data: refused, and nothing is written or blocked.
            Assert.False(Assert.Throws<W2510ClubCommitException>(() => W2510ClubCommit.Commit(plan, editor, folder, x => { })).WriteBlocked);
        }
    }
}
