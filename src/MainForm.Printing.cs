using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        private static readonly string[] RankingPrintHeaders = { "Platz", "Startnr.", "Schütze", "Verein", "Wertungsklasse", "Ringe je Serie", "Gesamt", "Gleichstand / Entscheidung" };
        // Relative column widths of the ranking list; they add up to 100. Each one-word header fits
        // its column; longer headers and cell texts wrap.
        private static readonly float[] RankingPrintWidths = { 6f, 8f, 15f, 14f, 16f, 14f, 8f, 19f };

        /// <summary>
        /// 7.1 page renderer behind PrintRanking. printRows holds the ranking captured when printing
        /// started; printRowIndex and printPageNumber are reset by BeginPrint, so a preview and a
        /// later print both start at row 0 on page 1. Every page repeats the heading and the column
        /// header; a class heading is drawn whenever the value class changes and at the top of each
        /// page. At least one row goes on every page, so a tiny page cannot loop forever.
        /// </summary>
        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            W6320DemoOutput.DrawWatermark(g, e.MarginBounds);
            // The page is laid out in points: with the default unit (1/100 inch) Mono places the
            // text of a print page 100/72 too far out and clips it away; points are right on both.
            g.PageUnit = GraphicsUnit.Point;
            Rectangle area = Rectangle.Round(new RectangleF(e.MarginBounds.X * 0.72f, e.MarginBounds.Y * 0.72f, e.MarginBounds.Width * 0.72f, e.MarginBounds.Height * 0.72f));
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            if (printRows == null) printRows = new System.Collections.Generic.List<RankedRow>();
            using (Font titleFont = new Font("Segoe UI", 14f, FontStyle.Bold), infoFont = new Font("Segoe UI", 9f), headFont = new Font("Segoe UI", 8.5f, FontStyle.Bold), bodyFont = new Font("Segoe UI", 8.5f), smallFont = new Font("Segoe UI", 7f))
            using (StringFormat cell = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter, LineAlignment = StringAlignment.Center }, wrap = new StringFormat { LineAlignment = StringAlignment.Center })
            using (SolidBrush text = new SolidBrush(Color.Black), shade = new SolidBrush(Color.FromArgb(226, 232, 240)), band = new SolidBrush(Color.FromArgb(241, 245, 249)))
            using (Pen line = new Pen(Color.FromArgb(148, 163, 184), 0.5f))
            {
                float y = area.Top;
                string status = current == null ? "" : current.Status;
                string title = string.Equals(status, "Abgeschlossen", StringComparison.OrdinalIgnoreCase) ? "Abgeschlossene Rangliste"
                    : (string.Equals(status, "Geprüft", StringComparison.OrdinalIgnoreCase) ? "Geprüfte Rangliste" : "Vorläufige Rangliste");
                g.DrawString(W500Localization.ProgramText(title) + (current == null || string.IsNullOrWhiteSpace(current.Name) ? "" : " – " + current.Name), titleFont, text, new RectangleF(area.Left, y, area.Width, titleFont.GetHeight(g) + 2), cell);
                y += titleFont.GetHeight(g) + 4;
                if (current != null)
                {
                    string discipline = GetCurrentCertificateDisciplineText();
                    string info = current.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)
                        + (discipline.Length == 0 ? "" : " · " + discipline)
                        + (string.IsNullOrWhiteSpace(current.Distance) ? "" : " · " + current.Distance)
                        + (HasCompleteScoringConfiguration(current) ? " · " + current.SeriesCount + " × " + current.ShotsPerSeries + " " + W500Localization.ProgramText("Schuss") : "");
                    string place = BuildClubDisplayText() + (string.IsNullOrWhiteSpace(current.Location) ? "" : " · " + current.Location);
                    foreach (string infoLine in new[] { info, place })
                    {
                        g.DrawString(infoLine, infoFont, text, new RectangleF(area.Left, y, area.Width, infoFont.GetHeight(g) + 2), cell);
                        y += infoFont.GetHeight(g) + 2;
                    }
                }
                y += 6;
                float rowHeight = bodyFont.GetHeight(g) + 6;
                float footerTop = area.Bottom - smallFont.GetHeight(g) - 4;
                float[] lefts = new float[RankingPrintWidths.Length];
                float x = area.Left;
                for (int i = 0; i < lefts.Length; i++) { lefts[i] = x; x += area.Width * RankingPrintWidths[i] / 100f; }
                // Cell texts wrap inside their column; a row grows by the lines the wrapping adds.
                Func<string[], Font, float> heightOf = (values, font) =>
                {
                    float height = rowHeight;
                    for (int i = 0; i < values.Length && i < lefts.Length; i++)
                    {
                        SizeF box = new SizeF(area.Width * RankingPrintWidths[i] / 100f - 4, 10000f);
                        height = Math.Max(height, rowHeight + g.MeasureString(values[i] ?? "", font, box, wrap).Height - g.MeasureString(values[i] ?? "", font, box, cell).Height);
                    }
                    return height;
                };
                Action<string[], Font, Brush, float> drawRow = (values, font, background, height) =>
                {
                    if (background != null) g.FillRectangle(background, area.Left, y, area.Width, height);
                    for (int i = 0; i < values.Length && i < lefts.Length; i++)
                        g.DrawString(values[i] ?? "", font, text, new RectangleF(lefts[i] + 2, y, area.Width * RankingPrintWidths[i] / 100f - 4, height), wrap);
                    g.DrawLine(line, area.Left, y + height, area.Right, y + height);
                    y += height;
                };
                string[] headers = RankingPrintHeaders.Select(W500Localization.ProgramText).ToArray();
                drawRow(headers, headFont, shade, heightOf(headers, headFont));
                bool firstOnPage = true;
                while (printRowIndex < printRows.Count)
                {
                    RankedRow row = printRows[printRowIndex];
                    bool classStarts = firstOnPage || printRowIndex == 0 || !string.Equals(printRows[printRowIndex - 1].ValueClass, row.ValueClass, StringComparison.OrdinalIgnoreCase);
                    string[] values = { row.Place.ToString(CultureInfo.CurrentCulture), row.StartNumber, row.Name, row.Club, W500Localization.T(row.ValueClass), row.Series, row.Total.ToString("0.##", CultureInfo.CurrentCulture), W500Localization.ProgramText(row.Decision ?? "") };
                    // A class heading is never left alone at the bottom of a page.
                    float height = heightOf(values, bodyFont), needed = height + (classStarts ? rowHeight : 0);
                    if (!firstOnPage && y + needed > footerTop) break;
                    if (classStarts)
                    {
                        bool continued = firstOnPage && printRowIndex > 0 && string.Equals(printRows[printRowIndex - 1].ValueClass, row.ValueClass, StringComparison.OrdinalIgnoreCase);
                        g.FillRectangle(band, area.Left, y, area.Width, rowHeight);
                        g.DrawString(W500Localization.T(row.ValueClass) + (continued ? " (" + W500Localization.ProgramText("Fortsetzung") + ")" : ""), headFont, text, new RectangleF(area.Left + 2, y, area.Width - 4, rowHeight), cell);
                        y += rowHeight;
                    }
                    drawRow(values, bodyFont, null, height);
                    printRowIndex++;
                    firstOnPage = false;
                }
                g.DrawString(VersionText + " · " + W500Localization.ProgramText("Gedruckt") + ": " + DateTime.Now.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture), smallFont, text, new RectangleF(area.Left, footerTop, area.Width * 0.75f, smallFont.GetHeight(g) + 2), cell);
                using (StringFormat right = new StringFormat(cell) { Alignment = StringAlignment.Far })
                    g.DrawString(W500Localization.ProgramText("Seite") + " " + printPageNumber.ToString(CultureInfo.InvariantCulture), smallFont, text, new RectangleF(area.Left, footerTop, area.Width, smallFont.GetHeight(g) + 2), right);
            }
            e.HasMorePages = printRowIndex < printRows.Count;
            if (e.HasMorePages) printPageNumber++;
        }

        /// <summary>
        /// Draws one certificate on a portrait page inside bounds: frame, logos left and right of
        /// the organiser, document title, competition and discipline, recipient with club and value
        /// class, placement (in the style chosen in the settings) and result, the body text, and at
        /// the bottom place and date beside the signature line. Empty values leave their line out.
        /// </summary>
        private void DrawCertificatePage(Graphics g, Rectangle bounds, string documentType, string recipient, string club, string clubLocation, string participantClub, string competition, string discipline, string result, string place, string location, string dateText, string leftPath, string rightPath, string signer, string body, string valueClass)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            using (Pen outer = new Pen(Color.FromArgb(30, 41, 59), 3f), inner = new Pen(Color.FromArgb(148, 163, 184), 1f))
            {
                g.DrawRectangle(outer, bounds);
                g.DrawRectangle(inner, Rectangle.Inflate(bounds, -8, -8));
            }
            Rectangle area = Rectangle.Inflate(bounds, -30, -30);
            int logo = Math.Max(20, Math.Min(area.Width / 4, area.Height / 7));
            DrawCertificateLogo(g, leftPath, true, new Rectangle(area.Left, area.Top, logo, logo));
            DrawCertificateLogo(g, rightPath, false, new Rectangle(area.Right - logo, area.Top, logo, logo));
            float y = area.Top;
            using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.Word })
            using (SolidBrush ink = new SolidBrush(Color.FromArgb(15, 23, 42)), accent = new SolidBrush(Color.FromArgb(30, 64, 175)))
            {
                // Writes one centred block and moves y below it; blank text takes no space.
                Func<string, float, FontStyle, Brush, float, RectangleF, float> block = (value, size, style, brush, gap, box) =>
                {
                    if (string.IsNullOrWhiteSpace(value)) return box.Top;
                    using (Font font = new Font("Segoe UI", size, style))
                    {
                        float height = g.MeasureString(value.Trim(), font, (int)box.Width, center).Height;
                        g.DrawString(value.Trim(), font, brush, new RectangleF(box.Left, box.Top, box.Width, height + 2), center);
                        return box.Top + height + gap;
                    }
                };
                RectangleF head = new RectangleF(area.Left + logo + 10, area.Top, area.Width - 2 * logo - 20, logo);
                float headY = block(club, 15f, FontStyle.Bold, ink, 2f, head);
                block(clubLocation, 11f, FontStyle.Regular, ink, 2f, new RectangleF(head.Left, headY, head.Width, logo));
                y = area.Top + logo + area.Height * 0.04f;
                Func<float, RectangleF> line = top => new RectangleF(area.Left, top, area.Width, area.Bottom - top);
                y = block(W500Localization.ProgramText(W500Localization.Canonical(documentType ?? "")), 30f, FontStyle.Bold, accent, area.Height * 0.03f, line(y));
                y = block(competition, 15f, FontStyle.Bold, ink, 4f, line(y));
                y = block(discipline, 12f, FontStyle.Regular, ink, area.Height * 0.04f, line(y));
                y = block(W500Localization.ProgramText(string.Equals(W500Localization.Canonical(documentType ?? ""), "Teilnahmebescheinigung", StringComparison.OrdinalIgnoreCase) ? "ausgestellt für" : "verliehen an"), 11f, FontStyle.Italic, ink, 6f, line(y));
                y = block(recipient, 26f, FontStyle.Bold, ink, 6f, line(y));
                y = block(participantClub, 13f, FontStyle.Regular, ink, 2f, line(y));
                y = block(string.IsNullOrWhiteSpace(valueClass) ? "" : W500Localization.ProgramText("Wertungsklasse") + ": " + W500Localization.T(valueClass), 11f, FontStyle.Regular, ink, area.Height * 0.03f, line(y));
                y = block(CertificatePlacementText(place), 22f, FontStyle.Bold, accent, 4f, line(y));
                y = block(result, 15f, FontStyle.Bold, ink, area.Height * 0.03f, line(y));
                float signatureTop = area.Bottom - area.Height * 0.12f;
                block(body, 12f, FontStyle.Regular, ink, 0f, new RectangleF(area.Left + area.Width * 0.08f, y, area.Width * 0.84f, Math.Max(10f, signatureTop - y)));
                using (Font small = new Font("Segoe UI", 10f))
                using (Pen pen = new Pen(Color.FromArgb(15, 23, 42), 1f))
                {
                    float width = area.Width * 0.38f, lineY = signatureTop + area.Height * 0.05f;
                    RectangleF left = new RectangleF(area.Left, signatureTop, width, lineY - signatureTop - 2);
                    RectangleF right = new RectangleF(area.Right - width, signatureTop, width, lineY - signatureTop - 2);
                    using (StringFormat bottom = new StringFormat(center) { LineAlignment = StringAlignment.Far })
                    {
                        string placeDate = string.Join(", ", new[] { location, dateText }.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()).ToArray());
                        g.DrawString(placeDate, small, ink, left, bottom);
                        g.DrawString((signer ?? "").Trim(), small, ink, right, bottom);
                    }
                    g.DrawLine(pen, left.Left, lineY, left.Right, lineY);
                    g.DrawLine(pen, right.Left, lineY, right.Right, lineY);
                    g.DrawString(W500Localization.ProgramText("Ort, Datum"), small, ink, new RectangleF(left.Left, lineY + 2, width, 40f), center);
                    g.DrawString(W500Localization.ProgramText("Wettkampfleitung"), small, ink, new RectangleF(right.Left, lineY + 2, width, 40f), center);
                }
            }
        }

        /// <summary>
        /// The placement in the style of the settings: "Platz: 1", "1. Platz" or "Erster Platz"
        /// (ordinal words up to ten, then "11. Platz"). Blank or non-numeric places are printed as
        /// given.
        /// </summary>
        private string CertificatePlacementText(string place)
        {
            int number;
            if (string.IsNullOrWhiteSpace(place) || !int.TryParse(place.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) || number <= 0) return place ?? "";
            string style = data == null || data.Settings == null ? "" : W500Localization.Canonical(data.Settings.CertificatePlacementStyle ?? "");
            string[] words = { "Erster", "Zweiter", "Dritter", "Vierter", "Fünfter", "Sechster", "Siebter", "Achter", "Neunter", "Zehnter" };
            if (style == "Platz: 1") return W500Localization.ProgramText("Platz") + ": " + number.ToString(CultureInfo.InvariantCulture);
            if (style == "Erster Platz" && number <= words.Length) return W500Localization.ProgramText(words[number - 1] + " Platz");
            return number.ToString(CultureInfo.InvariantCulture) + ". " + W500Localization.ProgramText("Platz");
        }

        /// <summary>
        /// Draws a logo scaled into box with its aspect ratio kept. "Fest hinterlegt" stands for the
        /// licensed or bundled logo, which is resolved here; an unreadable file is skipped.
        /// </summary>
        private void DrawCertificateLogo(Graphics g, string path, bool leftLogo, Rectangle box)
        {
            string value = (path ?? "").Trim();
            if (value.Length == 0) return;
            if (string.Equals(W500Localization.Canonical(value), "Fest hinterlegt", StringComparison.OrdinalIgnoreCase))
                value = ResolveCertificateLogoPath("", leftLogo ? LeftLogoFile : RightLogoFile, leftLogo);
            try
            {
                Image image;
                if (W1703LogoImages.IsLicensePath(value)) image = W1703LogoImages.LoadForSlot(leftLogo, value);
                else if (File.Exists(value)) { using (FileStream stream = File.OpenRead(value)) using (Image loaded = Image.FromStream(stream)) image = new Bitmap(loaded); }
                else return;
                if (image == null) return;
                using (image)
                {
                    float scale = Math.Min(box.Width / (float)image.Width, box.Height / (float)image.Height);
                    float width = image.Width * scale, height = image.Height * scale;
                    g.DrawImage(image, box.Left + (box.Width - width) / 2f, box.Top + (box.Height - height) / 2f, width, height);
                }
            }
            catch { }
        }

        /// <summary>
        /// The logo field of the certificate pages: path box, "choose" and "remove" buttons (the
        /// number goes on the choose button). Only editable logos outside read-only mode can be
        /// changed; a chosen file must open as an image.
        /// </summary>
        private Control BuildImagePicker(TextBox box, Form owner, bool editable, string number, bool leftLogo)
        {
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1, Margin = new Padding(0) };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            box.Dock = DockStyle.Fill;
            bool changeable = editable && !readOnlyMode;
            Button choose = MakeButton(leftLogo ? "Grafik links wählen ..." : "Grafik rechts wählen ...", delegate
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Title = W500Localization.ProgramText(leftLogo ? "Grafik links" : "Grafik rechts"), Filter = W500Localization.ProgramText("Bilder") + " (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif", CheckFileExists = true })
                {
                    if (File.Exists(box.Text.Trim())) dialog.InitialDirectory = Path.GetDirectoryName(box.Text.Trim());
                    if (dialog.ShowDialog(owner) != DialogResult.OK) return;
                    try { using (FileStream stream = File.OpenRead(dialog.FileName)) using (Image.FromStream(stream)) { } }
                    catch (Exception ex) { W500Localization.ShowMessage(owner, W500Localization.ProgramText("Die Datei kann nicht als Bild gelesen werden.") + "\r\n\r\n" + ex.Message, W500Localization.ProgramText("Grafik"), MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                    box.Text = dialog.FileName;
                }
            }, false);
            Button remove = MakeButton("Entfernen", delegate { box.Text = ""; }, false);
            SetCertificateNumber(choose, number);
            choose.Enabled = remove.Enabled = changeable;
            box.ReadOnly = box.ReadOnly || !changeable;
            panel.Controls.Add(box, 0, 0);
            panel.Controls.Add(choose, 1, 0);
            panel.Controls.Add(remove, 2, 0);
            return panel;
        }

        /// <summary>
        /// Stores an edited certificate logo path in the settings. The handler runs on every text
        /// change, so only a cleared field or an existing file is stored, and failures go to the
        /// status line instead of a message box. The fixed-logo label is never stored.
        /// </summary>
        private void PersistCertificateLogoSelection(TextBox box, bool leftLogo)
        {
            if (box == null || readOnlyMode || data == null) return;
            if (leftLogo ? !CertificateLeftLogoEditable : !CertificateRightLogoEditable) return;
            string value = (box.Text ?? "").Trim();
            if (string.Equals(W500Localization.Canonical(value), "Fest hinterlegt", StringComparison.OrdinalIgnoreCase)) return;
            if (value.Length > 0 && !File.Exists(value)) return;
            if (data.Settings == null) data.Settings = StandSettings.CreateDefaults();
            string stored = leftLogo ? data.Settings.CertificateLeftLogoPath : data.Settings.CertificateRightLogoPath;
            if (string.Equals(stored ?? "", value, StringComparison.OrdinalIgnoreCase)) return;
            if (leftLogo) data.Settings.CertificateLeftLogoPath = value; else data.Settings.CertificateRightLogoPath = value;
            try { SaveData(); }
            catch (Exception ex) { UpdateStatus(W500Localization.ProgramText("Urkundengrafik nicht gespeichert") + ": " + ex.Message); }
        }

        /// <summary>
        /// Opens the print preview. Its own print button would print straight to the default
        /// printer, so it is replaced by one that goes through PrintWithConfiguredPrinter and
        /// therefore honours the print mode of the settings (dialog or direct).
        /// </summary>
        private void ShowPrintPreviewWithConfiguredPrinter(PrintDocument document, Form owner, int width, int height)
        {
            if (document == null) return;
            using (PrintPreviewDialog preview = new PrintPreviewDialog { Document = document, StartPosition = FormStartPosition.CenterParent, Size = new Size(width, height), UseAntiAlias = true })
            {
                ToolStrip bar = preview.Controls.OfType<ToolStrip>().FirstOrDefault();
                ToolStripItem builtIn = bar == null ? null : bar.Items.Cast<ToolStripItem>().FirstOrDefault(x => x.Name == "printToolStripButton");
                if (builtIn != null)
                {
                    ToolStripButton print = new ToolStripButton(W500Localization.ProgramText("Drucken ..."), builtIn.Image) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
                    print.Click += delegate { if (PrintWithConfiguredPrinter(document, preview)) preview.Close(); };
                    bar.Items.Insert(bar.Items.IndexOf(builtIn), print);
                    builtIn.Visible = false;
                }
                // Mono's preview has a ToolBar instead, whose print button (Tag 0) does nothing;
                // there it prints through PrintWithConfiguredPrinter as well, after taking back the
                // preview controller that Mono leaves on the document.
                ToolBar monoBar = bar == null ? preview.Controls.OfType<ToolBar>().FirstOrDefault() : null;
                if (monoBar != null) monoBar.ButtonClick += (sender, e) => { if (!Equals(e.Button.Tag, 0)) return; document.PrintController = new StandardPrintController(); if (PrintWithConfiguredPrinter(document, preview)) preview.Close(); };
                preview.ShowDialog(owner);
            }
        }
    }
}
