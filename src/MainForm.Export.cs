/*
 * Exports the members list or the current ranking as XLSX, CSV, JSON or PDF, using the first sheet
 * from F2510Sheets as the data source. After the user picks a target in a save dialog, each format
 * builds its content in memory and hands W2510FormatsCore.Atomic two delegates. The first writes
 * to a temporary path, and the second reads that file back and throws if it does not match what
 * was built. Exceptions are not caught here, so they reach the caller. The success message appears
 * only after Atomic returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        private void ExportW2510Data(bool members, string format, IWin32Window owner)
        {
            List<W2510Sheet> sheets = F2510Sheets(members);
            // Assumes F2510Sheets returns at least one sheet; an empty first sheet throws before
            // any dialog opens, so nothing is written.
            W2510Sheet main = sheets[0]; if (main.Rows.Count == 0) throw new InvalidOperationException(F2510("NoRows"));
            using (SaveFileDialog save = new SaveFileDialog
            {
                Title = F2510("Export"),
                Filter = format + " (*." + format.ToLowerInvariant() + ")|*." + format.ToLowerInvariant(),
                FileName = "W-" + (members ? "Mitglieder" : "Rangliste") + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "." + format.ToLowerInvariant(),
                OverwritePrompt = true,
                AddExtension = true
            })
            {
                // Cancelling ends the export silently: no file is written and no message is shown.
                if (save.ShowDialog(owner) != DialogResult.OK) return;
                if (format == "XLSX")
                {
                    W2510FormatsCore.Atomic(save.FileName, delegate(string temp)
                    {
                        W2510FormatsCore.WriteXlsx(temp, sheets);
                    }, delegate(string temp)
                    {
                        // Reading every zip entry fully into Stream.Null forces each entry to
                        // decompress, so a damaged entry throws here before the content check.
                        using (FileStream file = File.OpenRead(temp))
                        using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(file, System.IO.Compression.ZipArchiveMode.Read))
                            foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
                                using (Stream hash = entry.Open()) hash.CopyTo(Stream.Null);
                        var check = W2510FormatsCore.ReadXlsx(temp, main.Name);
                        // Only row and column counts are compared against the in-memory sheet, not
                        // the cell values.
                        if (check.Rows.Count != main.Rows.Count || check.Headers.Count != main.Headers.Length) throw new InvalidDataException(F2510("XlsxInvalid"));
                    });
                }
                else if (format == "CSV")
                {
                    StringBuilder csv = new StringBuilder();
                    if (members)
                    {
                        // Member CSV headers come from W2510FormatsCore.Fields, except that the
                        // first column is replaced by the marker "WCSV1:Id", or "WCSV1:Id:DEMO" in
                        // demo mode.
                        csv.AppendLine(string.Join(";", W2510FormatsCore.Fields.Select(delegate(string x, int i) { return W2510FormatsCore.SafeCsv(i == 0 ? (W6320DemoOutput.IsDemo ? "WCSV1:Id:DEMO" : "WCSV1:Id") : x); }).ToArray()));
                    }
                    else
                    {
                        // In demo mode only the first ranking header is prefixed, for example
                        // "Platz" becomes "DEMO | Platz".
                        csv.AppendLine(string.Join(";", main.Headers.Select(delegate(string x, int i) { return W2510FormatsCore.SafeCsv(i == 0 && W6320DemoOutput.IsDemo ? "DEMO | " + x : x); }).ToArray()));
                    }
                    // Cells are formatted with the invariant culture, so decimals use '.', and
                    // null cells become empty strings. Every header and cell passes through
                    // SafeCsv.
                    foreach (object[] visibleRow in main.Rows)
                    csv.AppendLine(string.Join(";", visibleRow.Select(delegate(object x) { return W2510FormatsCore.SafeCsv(Convert.ToString(x, CultureInfo.InvariantCulture)); }).ToArray()));
                    // The CSV is written as UTF-8 with a byte-order mark. The check parses the
                    // file with ';' and compares only the row count with the sheet.
                    W2510FormatsCore.Atomic(save.FileName, delegate(string temp) { File.WriteAllText(temp, csv.ToString(), new UTF8Encoding(true)); }, delegate(string temp) { if (W2510FormatsCore.ReadCsv(temp, ';').Rows.Count != main.Rows.Count) throw new InvalidDataException(F2510("Columns")); });
                }
                else if (format == "JSON")
                {
                    string json;
                    if (members)
                    {
                        // Null members are skipped, and the rest are ordered by last name and then
                        // first name before serialization.
                        json = W2510FormatsCore.MembersJson(data.Members.Where(delegate(MemberRecord x) { return x != null; }).OrderBy(delegate(MemberRecord x) { return x.LastName; }).ThenBy(delegate(MemberRecord x) { return x.FirstName; }), "SSV-W-2.0.0-R1-ID2533", W6320DemoOutput.IsDemo);
                    }
                    else
                    {
                        // 16777216 characters is 16 × 1024 × 1024, a higher limit than the
                        // serializer's default.
                        JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = 16777216 };
                        // Null strings become "", so every row object carries all nine keys with
                        // string values where text is expected.
                        var rows = BuildRanking().Select(delegate(RankedRow x) { return new Dictionary<string, object> { { "id", x.ParticipantId ?? "" }, { "place", x.Place }, { "startNumber", x.StartNumber ?? "" }, { "name", x.Name ?? "" }, { "club", x.Club ?? "" }, { "valueClass", x.ValueClass ?? "" }, { "seriesDisplay", x.Series ?? "" }, { "total", x.Total }, { "decision", x.Decision ?? "" } }; }).ToList();
                        json = serializer.Serialize(new Dictionary<string, object> { { "schema", "W-RESULTS-1" }, { "product", "W" }, { "version", "SSV-W-2.0.0-R1-ID2533" }, { "createdUtc", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) }, { "demo", W6320DemoOutput.IsDemo }, { "competition", new Dictionary<string, object> { { "id", current.Id }, { "name", current.Name ?? "" }, { "date", current.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) }, { "disciplineCode", current.DisciplineCode ?? "" }, { "ruleVersion", current.RuleVersion ?? "" } } }, { "rows", rows } });
                    }
                    // Member JSON is checked by reading it back and comparing the member count
                    // with the sheet's rows. Ranking JSON is checked by exact text equality with
                    // the serialized string.
                    W2510FormatsCore.Atomic(save.FileName, delegate(string temp) { File.WriteAllText(temp, json, new UTF8Encoding(false)); }, delegate(string temp) { if (members) { if (W2510FormatsCore.ReadMembersJson(temp).Count != main.Rows.Count) throw new InvalidDataException(F2510("JsonSchema")); } else if (File.ReadAllText(temp, Encoding.UTF8) != json) throw new IOException(F2510("Changed")); });
                }
                else if (format == "PDF")
                {
                    List<string> lines = new List<string>();
                    if (W6320DemoOutput.IsDemo) lines.Add(F2510("Demo"));
                    // Ranking PDFs start with two header lines: the competition name and date,
                    // then the discipline code and rule version.
                    if (!members) { lines.Add(current.Name + " | " + current.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)); lines.Add(current.DisciplineCode + " | " + current.RuleVersion); }
                    foreach (object[] row in main.Rows)
                    {
                        // Each record becomes one "Header: value" line per column plus a blank
                        // separator line, so a row with three columns adds four lines. Each row
                        // needs at least Headers.Length cells.
                        for (int i = 0; i < main.Headers.Length; i++) lines.Add(main.Headers[i] + ": " + Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        lines.Add("");
                    }
                    List<List<string>> pages = W1101ReportWriter.Paginate(lines);
                    W2510FormatsCore.Atomic(save.FileName, delegate(string temp) { W1101ReportWriter.WritePdf(temp, (W6320DemoOutput.IsDemo ? "DEMO | " : "") + F2510(members ? "Members" : "Ranking"), pages); }, delegate(string temp)
                    {
                        // Accepts the file only if it is at least 16 bytes long, its first 8 bytes
                        // start with "%PDF-1.", and its last 6 bytes are exactly "%%EOF\n".
                        using (FileStream file = File.OpenRead(temp)) { byte[] head = new byte[8], tail = new byte[6]; if (file.Read(head, 0, head.Length) != head.Length || !Encoding.ASCII.GetString(head).StartsWith("%PDF-1.", StringComparison.Ordinal) || file.Length < 16) throw new InvalidDataException(F2510("XlsxInvalid")); file.Position = file.Length - tail.Length; if (file.Read(tail, 0, tail.Length) != tail.Length || Encoding.ASCII.GetString(tail) != "%%EOF\n") throw new InvalidDataException(F2510("XlsxInvalid")); }
                    });
                }
                else throw new InvalidOperationException(F2510("XlsxInvalid"));
                MessageBox.Show(owner, F2510("Saved") + Environment.NewLine + save.FileName, F2510("Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
