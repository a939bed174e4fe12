/*
 * Tests member import and export through W2510FormatsCore: XLSX, CSV and JSON round trips, reading
 * an XLSX package assembled by hand, the import plan, and the registration workbook reader.
 * Members supplies two records, one with a note that starts like a formula and holds a semicolon,
 * quotes and a line break, so every format has to escape them. AssertMembers guesses a column
 * mapping from the headers, maps the rows and compares each row's fields with MemberFields of the
 * source members, in order. Plan works out errors and changes together with a fingerprint of the
 * data, and Apply writes them into the data.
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
    public class FormatsTests : DataTestFolder
    {
        static List<MemberRecord> Members()
        {
            return new List<MemberRecord>
            {
                new MemberRecord { Id = "m1", FirstName = "Anna", LastName = "Müller", BirthDate = "01.02.1990", Club = "SV Nord", Phone = "+49 170", Active = true, Note = "=SUMME(A1); \"zitiert\"\nzweite Zeile" },
                new MemberRecord { Id = "m2", FirstName = "Bernd", LastName = "Schulz", Club = "SV Süd", Active = false }
            };
        }

        /// <summary>The table must map every field to its own column and give back each member's values.</summary>
        static void AssertMembers(W2510Table table)
        {
            // The guessed mapping must contain a column for every entry of Fields.
            var map = W2510FormatsCore.GuessMapping(table);
            Assert.Equal(W2510FormatsCore.Fields.Length, map.Count);
            var rows = W2510FormatsCore.Map(table, map);
            Assert.Equal(Members().Select(W2510FormatsCore.MemberFields), rows.Select(r => r.Fields.ToDictionary(x => x.Key, x => x.Value)));
        }

        [Fact]
        public void MembersWrittenAsXlsxCsvAndJsonReadBackWithGuessedMapping()
        {
            // XLSX as F2510Sheets builds it (translated headers), plus a second sheet with a date.
            string xlsx = Path.Combine(folder, "m.xlsx");
            // Headers are translated through W2510FormatsText.T, so GuessMapping must recognise
            // the translated names.
            var sheet = new W2510Sheet { Name = W2510FormatsText.T("Members"), Headers = W2510FormatsCore.Fields.Select(W2510FormatsText.T).ToArray(), Widths = new double[] { 35, 19 } };
            foreach (var m in Members()) { var v = W2510FormatsCore.MemberFields(m); sheet.Rows.Add(W2510FormatsCore.Fields.Select(x => (object)v[x]).ToArray()); }
            var notes = new W2510Sheet { Name = "Notes", Headers = new[] { "Field", "After" } };
            // A second sheet holds a real DateTime value, to check how date cells are read.
            notes.Rows.Add(new object[] { "Datum", new DateTime(2025, 3, 4, 10, 30, 0) });
            W2510FormatsCore.WriteXlsx(xlsx, new List<W2510Sheet> { sheet, notes });
            // Sheet names come back in the order they were written.
            Assert.Equal(new[] { sheet.Name, "Notes" }, W2510FormatsCore.SheetNames(xlsx));
            AssertMembers(W2510FormatsCore.ReadXlsx(xlsx, sheet.Name));
            // The DateTime cell comes back as text in day.month.year hours:minutes form.
            Assert.Equal("04.03.2025 10:30", W2510FormatsCore.ReadXlsx(xlsx, "Notes").Rows[0][1]);

            // CSV as ExportW2510Data writes it: marker header, SafeCsv cells, UTF-8 with BOM.
            var csv = new StringBuilder(string.Join(";", W2510FormatsCore.Fields.Select((x, i) => W2510FormatsCore.SafeCsv(i == 0 ? "WCSV1:Id:DEMO" : x))) + "\r\n");
            foreach (var m in Members()) { var v = W2510FormatsCore.MemberFields(m); csv.Append(string.Join(";", W2510FormatsCore.Fields.Select(x => W2510FormatsCore.SafeCsv(v[x]))) + "\r\n"); }
            // UTF8Encoding(true) writes the byte order mark the reader has to skip.
            File.WriteAllText(Path.Combine(folder, "m.csv"), csv.ToString(), new UTF8Encoding(true));
            AssertMembers(W2510FormatsCore.ReadCsv(Path.Combine(folder, "m.csv"), ';'));

            File.WriteAllText(Path.Combine(folder, "m.json"), W2510FormatsCore.MembersJson(Members(), "v", false));
            Assert.Equal(Members().Select(W2510FormatsCore.MemberFields), W2510FormatsCore.ReadMembersJson(Path.Combine(folder, "m.json")).Select(r => r.Fields.ToDictionary(x => x.Key, x => x.Value)));
            // JSON with a different schema tag is refused even though it has a members array.
            File.WriteAllText(Path.Combine(folder, "x.json"), "{\"schema\":\"W-RESULTS-1\",\"members\":[]}");
            Assert.Throws<InvalidDataException>(() => W2510FormatsCore.ReadMembersJson(Path.Combine(folder, "x.json")));
        }

        [Fact]
        public void XlsxFromExcelWithSharedStringsGapsAndDateStyleIsRead()
        {
            // Excel writes shared and rich-text strings, skips empty cells and marks dates by style only.
            string path = Path.Combine(folder, "excel.xlsx"), ns = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"";
            // The workbook finds its sheet through relationship rId3, whose target is an absolute
            // path. Shared strings include a name split into two rich-text runs plus a phonetic
            // run, and style index 1 uses a custom date format. The sheet leaves out column C and
            // row 2 and stores a plain number styled as a date in D3.
            var parts = new Dictionary<string, string>
            {
                { "xl/workbook.xml", "<workbook " + ns + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Tabelle1\" r:id=\"rId3\"/></sheets></workbook>" },
                { "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId3\" Target=\"/xl/worksheets/s.xml\"/></Relationships>" },
                { "xl/sharedStrings.xml", "<sst " + ns + "><si><t>Vorname</t></si><si><r><t>Nach</t></r><r><t>name</t></r><rPh><t>x</t></rPh></si><si><t>Geburtsdatum</t></si><si><t>Anna</t></si></sst>" },
                { "xl/styles.xml", "<styleSheet " + ns + "><numFmts><numFmt numFmtId=\"165\" formatCode=\"dd/mm/yyyy;@\"/></numFmts><cellXfs><xf numFmtId=\"0\"/><xf numFmtId=\"165\"/></cellXfs></styleSheet>" },
                { "xl/worksheets/s.xml", "<worksheet " + ns + "><sheetData><row r=\"1\"><c r=\"A1\" t=\"s\"><v>0</v></c><c r=\"B1\" t=\"s\"><v>1</v></c><c r=\"D1\" t=\"s\"><v>2</v></c></row><row r=\"3\"><c r=\"A3\" t=\"s\"><v>3</v></c><c r=\"D3\" s=\"1\"><v>32874</v></c></row></sheetData></worksheet>" }
            };
            // Only these five parts are zipped, and the reader has to work with them alone.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create)) foreach (var part in parts) using (var w = new StreamWriter(zip.CreateEntry(part.Key).Open())) w.Write(part.Value);
            W2510Table table = W2510FormatsCore.ReadXlsx(path, "Tabelle1");
            // The rich-text runs are joined, the phonetic text is dropped, and the missing C1
            // becomes an empty header.
            Assert.Equal(new[] { "Vorname", "Nachname", "", "Geburtsdatum" }, table.Headers);
            // The missing row 2 produces no row, and the date-styled number in D3 is read as a
            // date string.
            Assert.Equal(new[] { "Anna", "", "", "01.01.1990" }, table.Rows.Single());
            // Only recognised headers get a mapping, and the empty column C gets none.
            Assert.Equal(new Dictionary<string, int> { { "FirstName", 0 }, { "LastName", 1 }, { "BirthDate", 3 } }, W2510FormatsCore.GuessMapping(table));
        }

        static W2510ImportRow Row(int number, params string[] pairs)
        {
            var row = new W2510ImportRow { Number = number };
            for (int i = 0; i < pairs.Length; i += 2) row.Fields[pairs[i]] = pairs[i + 1];
            return row;
        }

        [Fact]
        public void MemberImportPlanAddsOneMemberAndChangesAnother()
        {
            var data = new AppData { Members = Members(), Clubs = new List<string> { "SV Nord" } };
            // Row 2 matches the first member by name, row 3 is new, and row 4 repeats the second
            // member's club. Row 5 addresses m1 again by Id, and row 6 has no first name.
            var rows = new List<W2510ImportRow>
            {
                Row(2, "FirstName", "Anna", "LastName", "Müller", "Email", "anna@example.org", "Phone", ""),
                Row(3, "FirstName", "Carl", "LastName", "Neu", "Club", "SV Ost", "Active", "nein"),
                Row(4, "FirstName", "Bernd", "LastName", "Schulz", "Club", "SV Süd"),
                Row(5, "Id", "m1", "FirstName", "Anna", "LastName", "Müller"),
                Row(6, "FirstName", "", "LastName", "Ohne")
            };
            var plan = W2510FormatsCore.Plan(data, rows);
            // Rows 5 and 6 give the two errors, and rows 2 to 4 give the three changes in order.
            Assert.Equal(2, plan.Errors.Count);
            Assert.Equal(new[] { "m1", "", "m2" }, plan.Changes.Select(x => x.ExistingId));
            // Only row 4 carries nothing but values the member already has.
            Assert.Equal(new[] { false, false, true }, plan.Changes.Select(x => x.Same));
            string before = W2510FormatsCore.Fingerprint(data);
            // The plan keeps the fingerprint of the data it was built from.
            Assert.Equal(before, plan.Fingerprint);
            W2510FormatsCore.Apply(data, plan);
            Assert.NotEqual(before, W2510FormatsCore.Fingerprint(data));
            Assert.Equal(3, data.Members.Count);
            var anna = data.Members[0];
            // The empty Phone in row 2 leaves the stored number in place.
            Assert.Equal(new[] { "anna@example.org", "+49 170", "Anna" }, new[] { anna.Email, anna.Phone, anna.FirstName });
            // The changed member ends at revision 2, and the new one starts at 1.
            Assert.Equal(2, anna.Revision);
            var carl = data.Members[2];
            // "nein" is read as false for Active, and the new club is added to Clubs.
            Assert.Equal(new object[] { "Neu", "SV Ost", false, 1 }, new object[] { carl.LastName, carl.Club, carl.Active, carl.Revision });
            Assert.Contains("SV Ost", data.Clubs);
            // A mapping that holds only FirstName is refused.
            Assert.Throws<InvalidDataException>(() => W2510FormatsCore.Map(new W2510Table { Headers = { "Vorname" }, Rows = { new List<string> { "x" } } }, new Dictionary<string, int> { { "FirstName", 0 } }));
        }

        [Fact]
        public void RegistrationWorkbookIsReadByXlsxLite()
        {
            string path = Path.Combine(folder, "meldung.xlsx");
            var head = new W2510Sheet { Name = "Meldung", Headers = new[] { "Feld", "Wert" } };
            // The label "Wettkampf:" ends with a colon, and the date is a real DateTime cell.
            head.Rows.Add(new object[] { "Wettkampf:", "Frühjahrspokal" }); head.Rows.Add(new object[] { "Datum", new DateTime(2025, 5, 17) }); head.Rows.Add(new object[] { "Gastverein", "SV Gast" });
            var shooters = new W2510Sheet { Name = "Schützen", Headers = new[] { "Melde-ID", "Vorname *", "Nachname *", "Geburtsdatum" } };
            // The headers carry " *" marks, and the middle row is entirely empty.
            shooters.Rows.Add(new object[] { "1", "Anna", "Müller", "01.02.1990" }); shooters.Rows.Add(new object[] { null, null, null, null }); shooters.Rows.Add(new object[] { "2", "Bernd", "Schulz", "" });
            var starts = new W2510Sheet { Name = "Starts", Headers = new[] { "Melde-ID", "Disziplin", "Mannschaft" } };
            // The registration ID here is a number, not text.
            starts.Rows.Add(new object[] { 1, "KK 50", "A" });
            W2510FormatsCore.WriteXlsx(path, new List<W2510Sheet> { head, shooters, starts });
            RegistrationImportFile file = XlsxLite.ReadRegistrationTemplate(path);
            // The reader tolerates the colon on the label and returns the date as a DateTime.
            Assert.Equal(new object[] { "Frühjahrspokal", new DateTime(2025, 5, 17), "SV Gast" }, new object[] { file.CompetitionName, file.CompetitionDate, file.GuestClub });
            // Member rows are keyed by the lower-case header without the mark, and the empty row
            // is skipped.
            Assert.Equal(new[] { "Anna", "Bernd" }, file.MemberRows.Select(x => x["vorname"]));
            // Start rows keep the original header text as keys, and the numeric ID comes back as
            // "1".
            Assert.Equal(new[] { "1", "KK 50", "A" }, new[] { file.StartRows[0]["Melde-ID"], file.StartRows[0]["Disziplin"], file.StartRows[0]["Mannschaft"] });
            // A workbook without the Starts sheet is refused.
            W2510FormatsCore.WriteXlsx(path, new List<W2510Sheet> { head, shooters });
            Assert.Throws<InvalidDataException>(() => XlsxLite.ReadRegistrationTemplate(path));
        }
    }
}
