/*
 * Tests the exchange files. Free disciplines are exported and imported with conflict checks and
 * ownership rules, the shared catalog carries a payload hash, and document update packages are
 * installed and checked. Wdu builds a zip of PDF entries plus a W-DOKUMENTE.xml list that gives
 * each file's language, role, path, size, page count and SHA-256, which the importer checks
 * against the entries. The document test points the static InstallRoot at the test folder and
 * resets it to null in finally, so the setting does not carry over into other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class ExchangeTests : DataTestFolder
    {
        [Fact]
        public void FreeDisciplineExchangeImportsIntoEmptyListAndReportsConflicts()
        {
            List<CustomDisciplineRecord> own = new List<CustomDisciplineRecord>();
            bool foreign;
            // A null existing record makes SaveEditedRecord add the new one. The foreign flag does
            // not matter here.
            W6400FreeDisciplineService.SaveEditedRecord(own, null, new CustomDisciplineRecord { Code = "F.1", Name = "Freie Pistole", SeriesCount = 4, ShotsPerSeries = 5, MaxPerShot = 10 }, out foreign);
            W6400FreeDisciplineService.SaveEditedRecord(own, null, new CustomDisciplineRecord { Code = "F.2", Name = "Freies Gewehr", SeriesCount = 3, ShotsPerSeries = 10, MaxPerShot = 10.9m }, out foreign);
            string file = Path.Combine(folder, "export.wfd");
            // Export returns the SHA-256 of the file it wrote.
            string exportHash = W6400FreeDisciplineService.Export(file, own);
            Assert.Equal(Sha(File.ReadAllBytes(file)), exportHash);

            List<CustomDisciplineRecord> other = new List<CustomDisciplineRecord>();
            W6400DisciplineImportReport first = W6400FreeDisciplineService.Import(file, other, false);
            Assert.Equal(0, first.Conflicts);
            // Both the content hash and DisciplineId match, so the import keeps each record's
            // identity, not just its values.
            Assert.Equal(own.Select(W6400FreeDisciplineService.SemanticHash), other.Select(W6400FreeDisciplineService.SemanticHash));
            Assert.Equal(own.Select(x => x.DisciplineId), other.Select(x => x.DisciplineId));

            // The local copy is changed after the import; the old file must not overwrite it.
            CustomDisciplineRecord edited = W6400FreeDisciplineService.CloneRecords(other)[0];
            edited.MaxPerShot = 10.9m;
            W6400FreeDisciplineService.SaveEditedRecord(other, other[0], edited, out foreign);
            W6400DisciplineImportReport second = W6400FreeDisciplineService.Import(file, other, false);
            // Importing the old file again finds the same DisciplineId with different content. It
            // counts one conflict and keeps the local 10.9.
            Assert.Equal(1, second.Conflicts);
            Assert.Equal(10.9m, other[0].MaxPerShot);
            Assert.Contains("Konflikt", second.ToDisplayText());

            // Changing a name directly in the file makes the whole file fail with
            // InvalidDataException, even when importing into an empty list.
            File.WriteAllText(file, File.ReadAllText(file).Replace("Freies Gewehr", "Freies Gewehx"));
            Assert.Throws<InvalidDataException>(() => W6400FreeDisciplineService.Import(file, new List<CustomDisciplineRecord>(), false));

            // Another customer's record: a note edit stays in place, a changed rule becomes this
            // customer's variant and leaves the original as it was.
            other[1].OwnerCustomerId = "FREMDER-VEREIN";
            string originalHash = W6400FreeDisciplineService.SemanticHash(other[1]);
            CustomDisciplineRecord note = W6400FreeDisciplineService.CloneRecords(other)[1];
            note.Note = "nur Bemerkung";
            // A note-only edit on a record owned by another customer returns the same instance,
            // and foreign stays false.
            Assert.Same(other[1], W6400FreeDisciplineService.SaveEditedRecord(other, other[1], note, out foreign));
            Assert.False(foreign);
            CustomDisciplineRecord rule = W6400FreeDisciplineService.CloneRecords(other)[1];
            rule.SeriesCount = 6;
            // Changing a rule value creates a new record instead. It points back to the original
            // through OriginDisciplineId and belongs to the current customer, while the original
            // keeps its hash and the list grows to three.
            CustomDisciplineRecord variant = W6400FreeDisciplineService.SaveEditedRecord(other, other[1], rule, out foreign);
            Assert.True(foreign);
            Assert.Equal(other[1].DisciplineId, variant.OriginDisciplineId);
            Assert.True(W6400FreeDisciplineService.IsOwnedByCurrentCustomer(variant));
            Assert.Equal(originalHash, W6400FreeDisciplineService.SemanticHash(other[1]));
            Assert.Equal(3, other.Count);
            Assert.Equal(2, other.Count(W6400FreeDisciplineService.IsSubmittedByCurrentCustomer));
        }

        [Fact]
        public void SharedCatalogIsWrittenAndReadBackAndAChangedOneIsRefused()
        {
            // A payload with one discipline of 2 series of 5 shots. The envelope below stores the
            // SHA-256 of exactly these UTF-8 bytes.
            string payload = "{\"Stand\":\"2026-01\",\"Disciplines\":[{\"Federation\":\"DSU\",\"WeaponType\":\"Kurzwaffe\",\"Code\":\"K99\",\"Name\":\"Testserie\",\"SeriesCount\":2,\"ShotsPerSeries\":5,\"MaxPerShot\":10}]}";
            string source = Path.Combine(folder, "in.sdx");
            File.WriteAllText(source, "{\"Format\":\"M-W-SHARED-CATALOG-1\",\"PayloadSha256\":\"" + Sha(Encoding.UTF8.GetBytes(payload)) + "\",\"Payload\":" + payload + "}");
            W2103SignedCatalog read = W2103CatalogExchange.Read(source);
            string copy = Path.Combine(folder, "catalog", "official-shared-master.sdx");
            // The target's "catalog" subfolder does not exist yet, so WriteVerified has to create
            // it.
            W2103CatalogExchange.WriteVerified(copy, read);
            W2103SignedCatalog back = W2103CatalogExchange.Read(copy);
            Assert.Equal(read.PayloadHash, back.PayloadHash);
            // Map keys profiles as federation|weapon type|code and copies the catalog stand. Here
            // 2 × 5 gives 10 shots.
            DisciplineProfile profile = W2103CatalogExchange.Map(back, new Dictionary<string, DisciplineProfile>()).Single(x => x.Key == "DSU|Kurzwaffe|K99").Value;
            Assert.Equal(10, profile.SeriesCount * profile.ShotsPerSeries);
            Assert.Equal("2026-01", profile.CatalogStand);

            // A value in the payload changes but the stored hash does not, so Read must throw.
            File.WriteAllText(copy, File.ReadAllText(copy).Replace("\"MaxPerShot\":10", "\"MaxPerShot\":11"));
            Assert.Throws<InvalidDataException>(() => W2103CatalogExchange.Read(copy));
            // The catalog shipped next to the test binaries must read without error, yet maps to
            // no profiles when null is passed as the second argument.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KATALOGE", "official-shared-master.sdx");
            Assert.Empty(W2103CatalogExchange.Map(W2103CatalogExchange.Read(shipped), null));
        }

        /// <summary>
        /// Each document is stored as "LANG/W-ROLE-LANG.pdf", for example DE and KURZ give
        /// "DE/W-KURZ-DE.pdf". The list records its size and SHA-256, always 3 pages, and the
        /// revision as a root attribute.
        /// </summary>
        private string Wdu(string name, long revision, params Tuple<string, string, byte[]>[] documents)
        {
            string path = Path.Combine(folder, name);
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                StringBuilder list = new StringBuilder("<W-DOKUMENTE Revision=\"" + revision + "\">");
                foreach (Tuple<string, string, byte[]> document in documents)
                {
                    string file = document.Item1 + "/W-" + document.Item2 + "-" + document.Item1 + ".pdf";
                    using (Stream stream = zip.CreateEntry(file).Open()) stream.Write(document.Item3, 0, document.Item3.Length);
                    list.Append("<Dokument Sprache=\"" + document.Item1 + "\" Rolle=\"" + document.Item2 + "\" Datei=\"" + file + "\" Bytes=\"" + document.Item3.Length + "\" Seiten=\"3\" Sha256=\"" + Sha(document.Item3) + "\"/>");
                }
                // The list is written last, as its own entry holding the closed builder text.
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("W-DOKUMENTE.xml").Open())) writer.Write(list.Append("</W-DOKUMENTE>"));
            }
            return path;
        }

        [Fact]
        public void DocumentUpdateInstallsASetThatTheHelpCentreFinds()
        {
            W6328DocumentUpdater.InstallRoot = Path.Combine(folder, "DOKUMENTE");
            try
            {
                string path; int pages;
                // Nothing is installed yet, so no path is found.
                Assert.False(W6328DocumentUpdater.TryGetDocumentPath("DE", "KURZ", out path, out pages));
                byte[] manual = Encoding.UTF8.GetBytes("%PDF-1.4 Kurzhandbuch"), flyer = Encoding.UTF8.GetBytes("%PDF-1.4 Flyer");
                // The package holds a short manual in DE and a flyer in EN.
                W6328DocumentUpdateResult result = W6328DocumentUpdater.Import(Wdu("neu.wdu", 2027010501, Tuple.Create("DE", "KURZ", manual), Tuple.Create("EN", "FLYER", flyer)));
                Assert.True(result.Success, result.Message);
                Assert.Equal(2027010501, result.Revision);
                // The lookup also accepts "de-DE" and "Kurzanleitung" for what was installed as DE
                // and KURZ, and the page count comes from the list.
                Assert.True(W6328DocumentUpdater.TryGetDocumentPath("de-DE", "Kurzanleitung", out path, out pages));
                Assert.Equal(manual, File.ReadAllBytes(path));
                Assert.Equal(3, pages);
                Assert.True(W6328DocumentUpdater.TryGetDocumentPath("EN", "FLYER", out path, out pages));
                Assert.True(W6328DocumentUpdater.HasInstalledDocumentSet);
                Assert.Equal("D20270105-R1", W6328DocumentUpdater.DocumentRevisionText);

                // Older than installed, the bundled revision with other content, a file that does
                // not match its list: all refused, the installed set stays.
                Assert.False(W6328DocumentUpdater.Import(Wdu("alt.wdu", 2027010400, Tuple.Create("DE", "KURZ", manual))).Success);
                Assert.False(W6328DocumentUpdater.Import(Wdu("gleich.wdu", 2026111903, Tuple.Create("DE", "KURZ", manual))).Success);
                // A newer revision whose DE entry gets its first byte overwritten after the list
                // was written. The size stays the same and only the hash differs.
                string bad = Wdu("falsch.wdu", 2027020101, Tuple.Create("DE", "KURZ", manual));
                using (ZipArchive zip = new ZipArchive(File.Open(bad, FileMode.Open), ZipArchiveMode.Update))
                using (Stream stream = zip.GetEntry("DE/W-KURZ-DE.pdf").Open()) { stream.Position = 0; stream.WriteByte((byte)'#'); }
                Assert.False(W6328DocumentUpdater.Import(bad).Success);
                // Failed imports leave the installed revision as it was.
                Assert.Equal("D20270105-R1", W6328DocumentUpdater.DocumentRevisionText);
                // The path still points to the installed EN flyer. Changing that file makes its
                // lookup fail and the whole set count as not installed, so installed files are
                // checked again on each lookup.
                File.AppendAllText(path, "x");
                Assert.False(W6328DocumentUpdater.TryGetDocumentPath("EN", "FLYER", out path, out pages));
                Assert.False(W6328DocumentUpdater.HasInstalledDocumentSet);
            }
            finally { W6328DocumentUpdater.InstallRoot = null; }
        }
    }
}
