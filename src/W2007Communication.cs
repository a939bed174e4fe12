/*
 * Stores the invitation e-mail and output settings as XML, renders invitations, reminders and an
 * internal dispatch report as PDF files, and gives text boxes a grey hint. Load starts from the
 * XML file, or from defaults when there is none, and puts the two program-defined templates at the
 * front. Save writes the settings through W2510FormatsCore.Atomic. For output, Details builds the
 * label lines shared by all three documents. Write paginates them with W1101ReportWriter, draws
 * each page to a bitmap, stamps the logo and JPEG-encodes the page. WritePdf then wraps those
 * JPEGs in a minimal hand-built PDF.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    public class W2007InvitationTemplateRecord
    {
        /// <summary>
        /// A new template gets a fresh GUID as 32 hex digits without hyphens. The two built-ins
        /// instead use the fixed Ids "builtin-standard" and "builtin-kurz", so they can be found
        /// again after every Load.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "";
        public string Subject { get; set; } = "";
        public string InvitationText { get; set; } = "";
        public string MailBody { get; set; } = "";
        /// <summary>
        /// Load drops every stored record with this flag set and inserts fresh built-ins, so
        /// changes saved to a built-in are lost on the next Load.
        /// </summary>
        public bool BuiltIn { get; set; }
        /// <summary>The template combo box shows the name.</summary>
        public override string ToString() { return Name ?? ""; }
    }

    /// <summary>E-mail and output settings (9.7); stored as W2007-Kommunikation.xml in the data folder.</summary>
    public class W2007CommunicationSettings
    {
        public bool Enabled { get; set; } = true;
        /// <summary>"E-Mail-Programm" or "PDF".</summary>
        public string DefaultOutputMode { get; set; } = "E-Mail-Programm";
        public string InternalRecipients { get; set; } = "";
        /// <summary>Days an invitation run is kept; 0 keeps it forever.</summary>
        public int RetentionDays { get; set; } = 365;
        /// <summary>
        /// After Load, indexes 0 and 1 always hold the built-ins, followed by the user's own
        /// templates in their stored order.
        /// </summary>
        public List<W2007InvitationTemplateRecord> Templates { get; set; } = new List<W2007InvitationTemplateRecord>();
    }

    internal static class W2007CommunicationStorage
    {
        const string FileName = "W2007-Kommunikation.xml";

        /// <summary>The built-in templates always come from the program and stand first; stored copies of them are dropped.</summary>
        internal static W2007CommunicationSettings Load(string dataDirectory)
        {
            string path = Path.Combine(dataDirectory, FileName);
            W2007CommunicationSettings settings;
            // If the file is absent, the property defaults apply, for example RetentionDays 365
            // and output to the e-mail program. A malformed file makes Deserialize throw, and Load
            // does not catch that.
            if (!File.Exists(path)) settings = new W2007CommunicationSettings();
            else using (var stream = File.OpenRead(path)) settings = (W2007CommunicationSettings)new XmlSerializer(typeof(W2007CommunicationSettings)).Deserialize(stream);
            // Removes nulls and stored built-ins before the program's own copies are added, so the
            // list never holds a built-in twice.
            settings.Templates.RemoveAll(x => x == null || x.BuiltIn);
            // These texts are German and contain the {Wettkampf}, {Veranstalter} and
            // {Meldeschluss} tokens that Personalize replaces. W2007Text.LocalizeBuiltIn uses each
            // string, taken whole, as a lookup key, so editing a text here changes which key it
            // looks up.
            settings.Templates.InsertRange(0, new[]
            {
                new W2007InvitationTemplateRecord { Id = "builtin-standard", Name = "Standardeinladung", BuiltIn = true, Subject = "Einladung: {Wettkampf}",
                    InvitationText = "Liebe Sportfreundinnen und Sportfreunde,\r\n\r\n{Veranstalter} lädt Ihren Verein herzlich zum Wettkampf „{Wettkampf}“ ein. Alle Einzelheiten finden Sie in dieser Einladung.\r\n\r\nWir freuen uns auf Ihre Meldung und einen fairen Wettkampf.\r\n\r\nMit sportlichen Grüßen\r\n{Veranstalter}",
                    MailBody = "Guten Tag,\r\n\r\nim Anhang finden Sie unsere Einladung zum Wettkampf „{Wettkampf}“. Bitte melden Sie Ihre Starter bis zum {Meldeschluss}.\r\n\r\nMit sportlichen Grüßen\r\n{Veranstalter}" },
                new W2007InvitationTemplateRecord { Id = "builtin-kurz", Name = "Kurzeinladung", BuiltIn = true, Subject = "{Wettkampf} – Einladung",
                    InvitationText = "{Veranstalter} lädt zum Wettkampf „{Wettkampf}“ ein. Meldungen bitte bis zum {Meldeschluss}.",
                    MailBody = "Guten Tag,\r\n\r\nanbei die Einladung zu „{Wettkampf}“.\r\n\r\n{Veranstalter}" }
            });
            return settings;
        }

        internal static void Save(string dataDirectory, W2007CommunicationSettings settings)
        {
            // Creating the directory first means a missing data folder does not make the first
            // save fail. The call does nothing if the folder already exists.
            Directory.CreateDirectory(dataDirectory);
            W2510FormatsCore.Atomic(Path.Combine(dataDirectory, FileName), delegate(string temp)
            {
                // CreateNew throws if the path handed to the delegate already exists, so the
                // delegate relies on getting a path that is not yet taken.
                using (var stream = new FileStream(temp, FileMode.CreateNew)) new XmlSerializer(typeof(W2007CommunicationSettings)).Serialize(stream, settings);
            }, delegate { });
        }
    }

    /// <summary>
    /// Invitation, reminder and internal report as PDF. Pages are laid out by W1101ReportWriter
    /// (one 150 dpi JPEG per A4 page); the host club's logo, when given, sits at the top right.
    /// </summary>
    internal static class W2007PdfWriter
    {
        static string T(string key) { return W2007Text.T(key); }
        /// <summary>
        /// DateTime.MinValue stands for "no date" and yields an empty string. Any other date
        /// becomes two-digit day, two-digit month and four-digit year, separated by dots,
        /// independent of the machine's culture.
        /// </summary>
        static string Day(DateTime date) { return date == DateTime.MinValue ? "" : date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture); }

        static string Personalize(string text, InvitationCampaignRecord c, InvitationRecipientRecord r)
        {
            // The replacements run one after another in this order, so text inserted by an earlier
            // one can still be matched by a later one. With a null recipient, {Verein} and
            // {E-Mail} become empty, which is how the report calls it.
            return (text ?? "").Replace("{Verein}", r == null ? "" : r.ClubName ?? "").Replace("{E-Mail}", r == null ? "" : r.Email ?? "").Replace("{Wettkampf}", c.CompetitionName ?? "")
                .Replace("{Meldeschluss}", Day(c.Deadline)).Replace("{Veranstalter}", c.HostClub ?? "").Replace("{Ort}", c.Venue ?? "");
        }

        /// <summary>"Label: value" lines for the competition; empty values are left out.</summary>
        static List<string> Details(InvitationCampaignRecord c, InvitationRecipientRecord r)
        {
            var pairs = new[]
            {
                new[] { "An", r == null ? "" : r.ClubName }, new[] { "Veranstalter", c.HostClub }, new[] { "Wettkampf", c.CompetitionName },
                new[] { "Termin", (Day(c.CompetitionDate) + " " + c.StartTime).Trim() }, new[] { "Ort", ((c.Venue ?? "") + " " + (c.VenueAddress ?? "")).Trim() },
                new[] { "Meldeschluss", Day(c.Deadline) }, new[] { "Disziplinen", c.DisciplinesText }, new[] { "Startgeld", c.EntryFee },
                new[] { "Zahlung", c.PaymentDetails }, new[] { "Kontakt", ((c.ContactName ?? "") + " " + (c.ReplyToEmail ?? "")).Trim() }
            };
            // Whitespace-only values count as empty, so a field of spaces produces no line at all
            // rather than a bare label.
            return pairs.Where(p => !string.IsNullOrWhiteSpace(p[1])).Select(p => T(p[0]) + ": " + p[1]).ToList();
        }

        internal static void WriteInvitation(string path, InvitationCampaignRecord campaign, InvitationRecipientRecord recipient, Image logo)
        {
            var lines = Details(campaign, recipient);
            // A blank line separates the detail block from the personalized invitation text.
            // Additional notes get their own blank line and are printed unchanged, without
            // placeholder replacement.
            lines.Add(""); lines.Add(Personalize(campaign.InvitationText, campaign, recipient));
            if (!string.IsNullOrWhiteSpace(campaign.AdditionalNotes)) { lines.Add(""); lines.Add(campaign.AdditionalNotes); }
            Write(path, T("Einladung") + " – " + campaign.CompetitionName, lines, logo);
        }

        internal static void WriteReminder(string path, InvitationCampaignRecord campaign, InvitationRecipientRecord recipient, Image logo)
        {
            // The reminder text comes first, with the deadline appended. A blank line then
            // precedes the same detail lines the invitation uses.
            var lines = new List<string> { T("Zu unserer Einladung liegt uns noch keine Rückmeldung vor. Bitte beachten Sie den Meldeschluss.") + " " + Day(campaign.Deadline), "" };
            lines.AddRange(Details(campaign, recipient));
            Write(path, T("Erinnerung") + " – " + campaign.CompetitionName, lines, logo);
        }

        /// <summary>One line per invited club with address, dispatch, response and error.</summary>
        internal static void WriteReport(string path, InvitationCampaignRecord campaign)
        {
            var lines = Details(campaign, null);
            // The count uses Recipients.Count directly, while the loop below skips null entries
            // when writing lines.
            lines.Add(T("Versandart") + ": " + campaign.OutputMode); lines.Add(T("Vereine") + ": " + campaign.Recipients.Count); lines.Add("");
            foreach (InvitationRecipientRecord r in campaign.Recipients.Where(x => x != null))
                lines.Add(string.Join(" | ", new[] { r.ClubName, r.Email, r.DispatchStatus, r.ResponseStatus, r.Error }.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray()));
            Write(path, T("Interne Versandübersicht") + " – " + campaign.CompetitionName, lines, null);
        }

        static void Write(string path, string title, List<string> lines, Image logo)
        {
            // Page numbers passed to Render are 1-based, with the total page count, so the
            // renderer can print "page i of n".
            var pages = W1101ReportWriter.Paginate(lines); var images = new List<byte[]>();
            for (int i = 0; i < pages.Count; i++)
                using (Bitmap page = W1101ReportWriter.Render(title, pages[i], i + 1, pages.Count))
                {
                    // The zero-size check prevents division by zero in the scale. The logo is
                    // fitted into a box 180 wide and 100 high, keeping its aspect ratio, with its
                    // right edge at x 1160 and its top at y 28. For example, a 400×200 logo gives
                    // scale min(0.45, 0.5) = 0.45, which draws it 180×90 starting at x 980.
                    if (logo != null && logo.Width > 0 && logo.Height > 0)
                        using (Graphics g = Graphics.FromImage(page)) { float scale = Math.Min(180f / logo.Width, 100f / logo.Height), w = logo.Width * scale, h = logo.Height * scale; g.DrawImage(logo, 1160 - w, 28, w, h); }
                    // The page bitmap is disposed right after encoding, so only the JPEG bytes
                    // stay in memory.
                    using (var jpeg = new MemoryStream()) { page.Save(jpeg, ImageFormat.Jpeg); images.Add(jpeg.ToArray()); }
                }
            // The report passes a null logo, so its pages are never stamped.
            W2510FormatsCore.Atomic(path, temp => WritePdf(temp, images), delegate { });
        }

        /// <summary>Same PDF layout as W1101ReportWriter.WritePdf: page 3+3x, its content 4+3x and its image 5+3x.</summary>
        static void WritePdf(string path, List<byte[]> images)
        {
            using (var file = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
            {
                var offsets = new List<long>();
                // Every header and keyword is written as ASCII bytes, so the positions in the xref
                // table are exact byte offsets.
                Action<string> put = text => { byte[] b = Encoding.ASCII.GetBytes(text); file.Write(b, 0, b.Length); };
                // The file position is recorded before each object is written. The xref table
                // assumes the nth recorded offset belongs to object n, so objects must be emitted
                // in increasing id order with no gaps, as the loop below does.
                Action<int, string, byte[]> obj = (id, head, data) => { offsets.Add(file.Position); put(id + " 0 obj\n" + head); if (data != null) { put("\nstream\n"); file.Write(data, 0, data.Length); put("\nendstream"); } put("\nendobj\n"); };
                put("%PDF-1.4\n");
                obj(1, "<< /Type /Catalog /Pages 2 0 R >>", null);
                // Page objects are 3, 6, 9 and so on. For two pages the Kids list is "3 0 R 6 0
                // R".
                obj(2, "<< /Type /Pages /Count " + images.Count + " /Kids [" + string.Join(" ", images.Select((x, i) => (3 + 3 * i) + " 0 R").ToArray()) + "] >>", null);
                for (int i = 0; i < images.Count; i++)
                {
                    // Scales the image's unit square to the full A4 media box in points, so each
                    // JPEG fills its page regardless of its pixel size.
                    byte[] content = Encoding.ASCII.GetBytes("q 595.28 0 0 841.89 0 0 cm /PageImage Do Q\n");
                    obj(3 + 3 * i, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Resources << /XObject << /PageImage " + (5 + 3 * i) + " 0 R >> >> /Contents " + (4 + 3 * i) + " 0 R >>", null);
                    obj(4 + 3 * i, "<< /Length " + content.Length + " >>", content);
                    // DCTDecode lets the JPEG bytes be embedded unchanged. Width and Height must
                    // match the size of the bitmaps Render produces.
                    obj(5 + 3 * i, "<< /Type /XObject /Subtype /Image /Width " + W1101ReportWriter.Width + " /Height " + W1101ReportWriter.Height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + images[i].Length + " >>", images[i]);
                }
                long xref = file.Position;
                // Entry 0 is the required free entry. Each entry is exactly 20 bytes: a ten-digit
                // offset, a space, five digits, a space, n, a space and a newline. One page gives
                // five objects and a count of 6.
                put("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(x => x.ToString("0000000000", CultureInfo.InvariantCulture) + " 00000 n \n")));
                put("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref.ToString(CultureInfo.InvariantCulture) + "\n%%EOF\n");
            }
        }
    }

    internal static class W2007ControlExtensions
    {
        /// <summary>
        /// The string lParam is marshalled as UTF-16, which the cue-banner message expects.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, string lParam);

        /// <summary>
        /// A grey hint in an empty text box where the framework offers one: the PlaceholderText
        /// property on newer frameworks, the Windows cue banner (EM_SETCUEBANNER) on .NET Framework,
        /// and a tooltip elsewhere (Mono).
        /// </summary>
        internal static void PlaceholderTextCompat(this TextBox box, string text)
        {
            // The hint is always stored as the accessible description, so screen readers get it
            // whichever display path below is taken.
            box.AccessibleDescription = text;
            var property = typeof(TextBox).GetProperty("PlaceholderText");
            // Reflection finds PlaceholderText only on frameworks whose TextBox has it. There the
            // property does all the work and the native call is skipped.
            if (property != null && property.CanWrite) { property.SetValue(box, text, null); return; }
            // Outside Windows, or on Mono, the Win32 message cannot be used, so the hint appears
            // as a tooltip instead.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || Type.GetType("Mono.Runtime") != null) { new ToolTip().SetToolTip(box, text); return; }
            // wParam 1 asks the control to keep showing the cue banner while it has focus. Any
            // failure of the native call is swallowed, leaving the box without a hint.
            EventHandler apply = delegate { try { SendMessage(box.Handle, 0x1501, (IntPtr)1, text); } catch { } };
            // The message needs a window handle. If none exists yet, it is sent on HandleCreated,
            // which stays subscribed and so runs again whenever the handle is recreated.
            if (box.IsHandleCreated) apply(box, EventArgs.Empty); else box.HandleCreated += apply;
        }
    }
}
