/*
 * Writes reports as CSV or as image-based PDF. Paginate wraps text to a 1080-pixel column and
 * groups it 46 lines per page. Render draws one page onto a 1240×1754 bitmap. WritePdf embeds each
 * rendered page as a JPEG in a hand-built PDF 1.4 file. Both writers fill a uniquely named temp
 * file beside the target and only then replace or move it into place, deleting the temp file if a
 * step throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Linq;

namespace SchiesssportManagerW
{
    internal static class W1101ReportWriter
    {
        internal const int Width = 1240, Height = 1754;
        /// <summary>
        /// Values starting with =, +, -, @, tab or carriage return get a leading apostrophe.
        /// Embedded quotes are doubled and the cell is quoted. For example, =SUM(A1) becomes
        /// "'=SUM(A1)", a"b becomes "a""b", and null gives "".
        /// </summary>
        internal static string CsvCell(string value)
        {
            string text = value ?? "";
            if (text.Length > 0 && "=+-@\t\r".IndexOf(text[0]) >= 0) text = "'" + text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
        internal static void WriteCsv(string path, string content)
        {
            string tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            // The text is written as UTF-8 with a byte order mark. An existing target is swapped
            // with File.Replace, otherwise the temp file is moved.
            try { File.WriteAllText(tmp, content, new UTF8Encoding(true)); if (File.Exists(path)) File.Replace(tmp, path, null); else File.Move(tmp, path); }
            finally { if (File.Exists(tmp)) File.Delete(tmp); }
        }
        /// <summary>
        /// Measures with the same 22-pixel font that Render uses for body text. Each input is split
        /// on newlines after carriage returns are dropped. An empty line still yields one empty
        /// page line. An empty source yields one empty page, so the result is never empty.
        /// </summary>
        internal static List<List<string>> Paginate(IEnumerable<string> source)
        {
            var pages = new List<List<string>>(); var page = new List<string>();
            using (var image = new Bitmap(Width, Height)) using (var g = Graphics.FromImage(image))
            using (var font = new Font("Segoe UI", 22, GraphicsUnit.Pixel))
            {
                foreach (var raw in source)
                foreach (var line in (raw ?? "").Replace("\r", "").Split('\n'))
                {
                    string remainder = line;
                    do
                    {
                        int take = remainder.Length;
                        if (take > 0 && g.MeasureString(remainder, font).Width > 1080)
                        {
                            // Binary search for the longest prefix that is at most 1080 wide; low
                            // starts at 1, so one character is taken even if it alone is wider.
                            // The break then moves back to the last space if that space lies past
                            // the middle. Example: with a 40-character fit, a space at 30 gives
                            // 30, but a space at 15 is ignored and the word is cut.
                            int low = 1, high = take;
                            while (low < high) { int middle = (low + high + 1) / 2; if (g.MeasureString(remainder.Substring(0, middle), font).Width <= 1080) low = middle; else high = middle - 1; }
                            take = low; int space = remainder.LastIndexOf(' ', Math.Max(0, take - 1), Math.Max(1, take)); if (space > take / 2) take = space;
                        }
                        // 46 lines fit because body text starts at y 195 with 31-pixel spacing, so
                        // the last line starts at 1590, above the footer rule at 1648.
                        if (page.Count == 46) { pages.Add(page); page = new List<string>(); }
                        page.Add(remainder.Substring(0, take));
                        // TrimStart drops the space left at the break, so the next line does not
                        // start with it.
                        remainder = remainder.Substring(take).TrimStart();
                    } while (remainder.Length > 0);
                }
            }
            if (page.Count > 0 || pages.Count == 0) pages.Add(page);
            return pages;
        }
        /// <summary>
        /// Returns a new bitmap that the caller must dispose. The title is drawn on one line, cut
        /// with an ellipsis past 1080 pixels. The footer shows the current local time and "number /
        /// count" right-aligned to x 1160.
        /// </summary>
        internal static Bitmap Render(string title, IList<string> lines, int number, int count)
        {
            var image = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(image)) using (var font = new Font("Segoe UI", 22, GraphicsUnit.Pixel)) using (var title_font = new Font("Segoe UI", 32, FontStyle.Bold, GraphicsUnit.Pixel)) using (var small = new Font("Segoe UI", 18, GraphicsUnit.Pixel))
            using (Brush band = new SolidBrush(Color.FromArgb(30, 67, 100)))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit; g.Clear(Color.White); g.FillRectangle(band, 0, 0, Width, 24);
                using (var format = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap }) g.DrawString(title ?? "", title_font, band, new RectangleF(80, 70, 1080, 52), format);
                g.DrawString("Sample Software | software.example", small, Brushes.DimGray, 80, 133);
                float y = 195; foreach (var line in lines) { g.DrawString(line, font, Brushes.Black, 80, y); y += 31; }
                g.DrawLine(Pens.LightGray, 80, 1648, 1160, 1648);
                g.DrawString(DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), small, Brushes.DimGray, 80, 1671);
                string page_text = number.ToString(CultureInfo.InvariantCulture) + " / " + count.ToString(CultureInfo.InvariantCulture);
                g.DrawString(page_text, small, Brushes.DimGray, 1160 - g.MeasureString(page_text, small).Width, 1671);
            }
            return image;
        }
        /// <summary>
        /// Only PDF syntax passes through here; page text reaches the PDF only as JPEG pixels.
        /// </summary>
        private static byte[] Bytes(string text) { return Encoding.ASCII.GetBytes(text); }
        private static void Write(Stream file, string text) { byte[] bytes = Bytes(text); file.Write(bytes, 0, bytes.Length); }
        /// <summary>
        /// Object numbers: 1 is the catalog and 2 the page tree, then three per page: page 3+3x,
        /// content 4+3x, image 5+3x. So the second page uses 6, 7 and 8. Objects are written in
        /// rising number order, so an object's index in offsets equals its number; index 0 stands
        /// for the free xref entry. Throws when there are no pages.
        /// </summary>
        internal static void WritePdf(string path, string title, IList<List<string>> pages)
        {
            if (pages == null || pages.Count == 0) throw new InvalidDataException("Keine Daten zur Ausgabe vorhanden.");
            string tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (var file = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    Write(file, "%PDF-1.4\n");
                    var offsets = new List<long> { 0 };
                    Action<int, string> obj = (id, body) => { offsets.Add(file.Position); Write(file, id + " 0 obj\n" + body + "\nendobj\n"); };
                    obj(1, "<< /Type /Catalog /Pages 2 0 R >>");
                    obj(2, "<< /Type /Pages /Count " + pages.Count + " /Kids [" + string.Join(" ", Enumerable.Range(0, pages.Count).Select(x => (3 + x * 3) + " 0 R").ToArray()) + "] >>");
                    for (int x = 0; x < pages.Count; x++)
                    {
                        int page = 3 + x * 3, content = page + 1, image = page + 2;
                        // The MediaBox is A4 in points, and the cm matrix stretches the unit image
                        // square over the whole page.
                        obj(page, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Resources << /XObject << /PageImage " + image + " 0 R >> >> /Contents " + content + " 0 R >>");
                        string stream = "q 595.28 0 0 841.89 0 0 cm /PageImage Do Q\n";
                        // PDF stream lengths are byte lengths, not .NET character counts.
                        byte[] streamBytes = Bytes(stream);
                        obj(content, "<< /Length " + streamBytes.Length + " >>\nstream\n" + stream + "endstream");
                        using (var bitmap = Render(title, pages[x], x + 1, pages.Count)) using (var jpeg = new MemoryStream())
                        {
                            bitmap.Save(jpeg, ImageFormat.Jpeg); byte[] data = jpeg.ToArray(); offsets.Add(file.Position);
                            Write(file, image + " 0 obj\n<< /Type /XObject /Subtype /Image /Width " + Width + " /Height " + Height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + data.Length + " >>\nstream\n");
                            file.Write(data, 0, data.Length); Write(file, "\nendstream\nendobj\n");
                        }
                    }
                    // Each xref line is exactly 20 bytes, and the count is 3 + 3 × pages, covering
                    // object 0 through the last image.
                    long xref = file.Position; Write(file, "xref\n0 " + offsets.Count + "\n0000000000 65535 f \n"); foreach (var offset in offsets.Skip(1)) Write(file, offset.ToString("0000000000", CultureInfo.InvariantCulture) + " 00000 n \n");
                    // Flush(true) pushes the bytes to disk before the temp file is swapped in.
                    Write(file, "trailer\n<< /Size " + offsets.Count + " /Root 1 0 R >>\nstartxref\n" + xref.ToString(CultureInfo.InvariantCulture) + "\n%%EOF\n"); file.Flush(true);
                }
                if (File.Exists(path)) File.Replace(tmp, path, null); else File.Move(tmp, path);
            }
            finally { if (File.Exists(tmp)) File.Delete(tmp); }
        }
    }
}
