using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static class W500Framework
    {
        /// <summary>
        /// The federation as its usual abbreviation ("Deutsche Schießsport Union" gives "DSU");
        /// a name already short or unknown is returned trimmed, null as "".
        /// </summary>
        internal static string ShortFederationLabel(string federation)
        {
            string value = (federation ?? "").Trim();
            string[][] known =
            {
                new[] { "DSU", "Deutsche Schießsport Union", "Deutsche Schiesssport Union" },
                new[] { "DSB", "Deutscher Schützenbund", "Deutscher Schuetzenbund" },
                new[] { "BSSB", "Bayerischer Sportschützenbund", "Bayerischer Sportschuetzenbund" },
                new[] { "BDMP", "Bund Deutscher Militär- und Polizeischützen", "Bund Deutscher Militaer- und Polizeischuetzen" }
            };
            foreach (string[] names in known)
                foreach (string name in names)
                    if (value.StartsWith(name, StringComparison.OrdinalIgnoreCase)) return names[0];
            return value;
        }
    }

    internal static class W500SafeUtility
    {
        /// <summary>
        /// Text received from outside (the M app) shown in a single grid cell: control
        /// characters and line breaks become blanks, runs of blanks one blank, null "".
        /// </summary>
        internal static string OverrideText(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var builder = new StringBuilder(text.Length);
            foreach (char c in text) builder.Append(char.IsControl(c) ? ' ' : c);
            return Regex.Replace(builder.ToString(), @"\s{2,}", " ").Trim();
        }
    }

    internal static class W343DeletionSafety
    {
        /// <summary>
        /// Asks before anything is deleted for good: what is deleted and what depends on it.
        /// Only an explicit Yes confirms; the default button is No.
        /// </summary>
        internal static bool Confirm(Form owner, string title, string subject, string dependents)
        {
            string text = subject + "\r\n" + dependents + "\r\n\r\n" +
                W500Localization.ProgramText("Dieser Schritt kann nicht rückgängig gemacht werden. Wirklich löschen?");
            return MessageBox.Show(owner, text, W500Localization.ProgramText(title), MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }
    }

    /// <summary>
    /// The field codes ("W-09-02-11 ...") that stay stable across versions and are listed in the
    /// field help overview.
    /// </summary>
    internal static class W5210ControlNumbering
    {
        private static readonly Regex Code = new Regex(@"^(W-\d{2}(?:[-.]\d{2}){1,2})\s+(.+)$", RegexOptions.Singleline | RegexOptions.CultureInvariant);

        /// <summary>The codes are shown in this edition.</summary>
        internal static bool Enabled { get { return true; } }

        /// <summary>
        /// Gives every coded control of the form (and those added later) its code and caption as
        /// accessible name, so screen readers and the quality audit find the code. Controls tagged
        /// NO_NUMBER are skipped.
        /// </summary>
        internal static void Attach(Form form)
        {
            if (form == null) return;
            Number(form);
            form.ControlAdded += delegate(object sender, ControlEventArgs e) { Number(e.Control); };
        }

        private static void Number(Control control)
        {
            if (control == null) return;
            if (Convert.ToString(control.Tag).IndexOf("NO_NUMBER", StringComparison.OrdinalIgnoreCase) < 0)
            {
                Match match = Code.Match(control.Text ?? "");
                if (match.Success && string.IsNullOrEmpty(control.AccessibleName)) control.AccessibleName = match.Groups[1].Value + " " + match.Groups[2].Value;
            }
            foreach (Control child in control.Controls) Number(child);
        }
    }

    internal static class WDevelopmentPeriods
    {
        /// <summary>The period choices after "previous month": 3, 6 and 12 months.</summary>
        internal static int MonthsForSelection(int selection) { return selection <= 1 ? 3 : selection == 2 ? 6 : 12; }

        /// <summary>
        /// Selection 0 is the previous calendar month, 1 to 3 the last 3, 6 or 12 months up to
        /// today, anything else the free period from/to as given. Returns
        /// { from, to, compareFrom, compareTo }: the comparison period is as long as the chosen
        /// one (the same number of months, or of days for a free period) and ends the day before it.
        /// </summary>
        internal static DateTime[] Resolve(int selection, DateTime today, DateTime from, DateTime to)
        {
            today = today.Date; int months = 0;
            if (selection == 0) { from = new DateTime(today.Year, today.Month, 1).AddMonths(-1); to = from.AddMonths(1).AddDays(-1); months = 1; }
            else if (selection >= 1 && selection <= 3) { months = MonthsForSelection(selection); from = today.AddMonths(-months).AddDays(1); to = today; }
            else { from = from.Date; to = to.Date; }
            return new[] { from, to, months > 0 ? from.AddMonths(-months) : from.AddDays(-((to - from).Days + 1)), from.AddDays(-1) };
        }
    }
}
