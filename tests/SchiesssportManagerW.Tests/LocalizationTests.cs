/*
 * Tests W500Localization and the program's text classes. Some tests switch the process-wide
 * language and check T, ProgramText and Apply on live controls, plus the reverse mapping back to
 * German. One test checks that a second switch re-labels the MainForm header. Others check
 * distance and weapon-type comparison, and that translations keep their {n} placeholders. The last
 * test scans src/ with regular expressions for every literal key passed to a text class's T or F,
 * directly or through a wrapper, and looks it up in that class's static Texts table, found by
 * reflection. Every test that switches the language resets it to 0 in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

// The UI language is process-wide state (W500Localization.SetLanguage); tests that switch it must
// not run beside tests that read texts.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SchiesssportManagerW.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void SwitchingTheLanguageChangesTAndProgramTextAndApply()
        {
            // The form, label, button and combo box start with German texts; Apply must translate
            // them in place and, after the reset to 0, turn them back.
            using (var form = new Form { Text = "Einstellungen" })
            {
                var label = new Label { Text = "Datum" };
                // The numbered prefix "1.1.1 " must survive Apply, and only the text after it is
                // translated.
                var button = new Button { Text = "1.1.1 Neuer Wettkampf" };
                // With DisplayMember "Value", GetItemText reads the Value of a KeyValuePair, so
                // the combo box shows whether list entries are translated.
                var list = new ComboBox { DisplayMember = "Value" };
                form.Controls.Add(label); form.Controls.Add(button); form.Controls.Add(list);
                try
                {
                    // Index 2 is English, as the next assertion proves; index 1 gives the Russian
                    // texts checked below.
                    W500Localization.SetLanguage(2);
                    Assert.Equal("en", W500Localization.CurrentLanguage);
                    Assert.Equal("New competition", W500Localization.T("Neuer Wettkampf"));
                    Assert.Equal("Check input", W500Localization.ProgramText("Eingabe prüfen"));
                    // A text ending in a number is translated with the number kept: "Vereine: 3"
                    // gives "Clubs: 3".
                    Assert.Equal("Clubs: 3", W500Localization.T("Vereine: 3"));
                    Assert.Equal("Last 3 months", W1101Text.F("Months", 3));
                    W500Localization.Apply(form);
                    Assert.Equal("Date", label.Text);
                    Assert.Equal("1.1.1 New competition", button.Text);
                    Assert.Equal("Settings", form.Text);
                    // A list entry is translated from its display member.
                    Assert.Equal("Date", list.GetItemText(new KeyValuePair<string, string>("k", "Datum")));
                    // A translated text maps back to its German key; an unknown text stays German.
                    Assert.Equal("Neuer Wettkampf", W500Localization.Canonical("New competition"));
                    Assert.Equal("Völlig unbekannter Text", W500Localization.T("Völlig unbekannter Text"));
                    W500Localization.SetLanguage(1);
                    Assert.Equal("Новое соревнование", W500Localization.T("Neuer Wettkampf"));
                    Assert.Equal("Пистолет", W6100RussianText.TranslateExact("Pistole"));
                }
                finally { W500Localization.SetLanguage(0); }
                // Apply after the reset must restore German, so Apply has to translate from the
                // German text of each control and not only forwards from whatever it shows.
                W500Localization.Apply(form);
                Assert.Equal("Datum", label.Text);
                // In German, T maps an English text back to its German key.
                Assert.Equal("Neuer Wettkampf", W500Localization.T("New competition"));
                // "Name" is also the English text of "Bezeichnung"; a German key stays itself.
                Assert.Equal("Name", W500Localization.T("Name"));
                // An unknown language code leaves the text German.
                Assert.Equal("Neuer Wettkampf", W500Localization.ProgramTextForLanguage("Neuer Wettkampf", "xx"));
            }
        }

        /// <summary>
        /// The workspace header follows every switch, not only the first one from German: its
        /// drop-down menus and group labels speak the language chosen last.
        /// </summary>
        [Fact]
        public void WorkspaceHeaderFollowsASecondLanguageSwitch()
        {
            // The language is set to 0 before MainForm is built, so the header starts in German.
            W500Localization.Initialize(TestProductRoot.DataRoot, 0);
            MainForm form = null;
            Ui.Run(() => form = new MainForm(true), "OK", "OK");
            using (form)
                try
                {
                    // The header is built here, before the switches, so the switches must re-label
                    // existing controls.
                    form.PrepareForFirstDisplay();
                    W500Localization.SetLanguage(2);
                    // Two switches in a row, English then French; the labels below must be French,
                    // from the last switch.
                    W500Localization.SetLanguage(4);
                    // The recursive Find must return exactly one control named WMainHeaderMenu, or
                    // Single throws; the header is its parent.
                    Control header = form.Controls.Find("WMainHeaderMenu", true).Single().Parent;
                    Assert.Contains(header.Controls.OfType<Label>(), x => x.Text == "1 Travail");
                    Assert.Equal("3.1 Saisie des résultats - W-03", MenuOf(header, "1.2 ").Items[0].Text);
                    Assert.Equal("5.6 " + W2520LanText.T("Title"), MenuOf(header, "1.4 ").Items[0].Text);
                }
                finally { W500Localization.SetLanguage(0); }
        }

        /// <summary>The drop-down menu that the header button with this number opens on a click.</summary>
        static ContextMenuStrip MenuOf(Control header, string number)
        {
            // Only the direct children of WMainHeaderMenu are searched, and exactly one button may
            // start with the number.
            Button button = header.Controls.Find("WMainHeaderMenu", false).Single().Controls.OfType<Button>().Single(x => x.Text.StartsWith(number));
            // WinForms offers no public way to read a control's handlers, so the non-public
            // Component.Events list is read through reflection.
            var events = (System.ComponentModel.EventHandlerList)typeof(System.ComponentModel.Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button);
            // The static key object Control.ClickEvent indexes that list and yields the combined
            // Click delegate.
            Delegate click = events[typeof(Control).GetField("ClickEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)];
            // For each handler that has a target object, the target's public fields are read and
            // the one ContextMenuStrip among them is taken; Single fails if none or several are
            // found.
            return click.GetInvocationList().Where(x => x.Target != null).SelectMany(x => x.Target.GetType().GetFields().Select(f => f.GetValue(x.Target))).OfType<ContextMenuStrip>().Single();
        }

        [Fact]
        public void DistancesAndWeaponTypesCompareInOneSpelling()
        {
            // Normalizing trims the text and writes the unit with one space: " 25Meter " becomes
            // "25 m".
            Assert.Equal("25 m", W500Localization.NormalizeDistanceText(" 25Meter "));
            Assert.True(W500Localization.DistancesEquivalent("25m", "25 m"));
            // Text after the distance makes two distances differ, and "10 mm" is not "10 m", so
            // the unit must match as a whole.
            Assert.False(W500Localization.DistancesEquivalent("50 m – Gewehrstand", "50 m"));
            Assert.False(W500Localization.DistancesEquivalent("10 mm", "10 m"));
            // Equivalent treats the English and the German name of a weapon type as equal and
            // ignores a leading space.
            Assert.True(W500Localization.Equivalent("Handgun", " Kurzwaffe"));
            Assert.False(W500Localization.Equivalent("Kurzwaffe", "Langwaffe"));
        }

        /// <summary>Every translation keeps the placeholders of its German text, so String.Format never throws.</summary>
        [Fact]
        public void TranslationsKeepTheirPlaceholders()
        {
            // Each row maps a key to its texts per language, with the German text at index 0.
            foreach (var table in TextTables())
                foreach (var row in table.Value)
                {
                    // Placeholders are compared as a sorted set, so their order may change in a
                    // translation: "{1} von {0}" and "of {0} {1}" both give "{0},{1}".
                    string german = Placeholders(row.Value[0]);
                    // Empty or null translations are skipped, so a row that is not yet translated
                    // passes.
                    foreach (string value in row.Value.Where(v => !string.IsNullOrEmpty(v)))
                        Assert.True(german == Placeholders(value), table.Key + "[" + row.Key + "]: " + value);
                }
        }

        /// <summary>
        /// Reads src/ and checks that every key passed to a text class (directly or through a helper
        /// method that hands its string parameter on) is in that class's table.
        /// </summary>
        [Fact]
        public void EveryKeyUsedInTheSourcesIsInItsTextClass()
        {
            // GetFiles searches only the top level of src/, not its subfolders.
            var sources = Directory.GetFiles(Path.Combine(RepositoryRoot(), "src"), "*.cs").Select(File.ReadAllText).ToList();
            var missing = new List<string>();
            foreach (var table in TextTables())
            {
                string name = table.Key;
                foreach (string key in UsedKeys(sources, name))
                    if (key.Length > 0 && !table.Value.ContainsKey(key)) missing.Add(name + ": " + key);
            }
            Assert.True(missing.Count == 0, "Missing keys:\n" + string.Join("\n", missing.Distinct()));
        }

        /// <summary>
        /// Matches a verbatim literal (@"…" with doubled quotes) or a regular literal, in which a
        /// backslash escapes any one character and no raw quote or newline may occur.
        /// </summary>
        const string Literal = "@\"(?:[^\"]|\"\")*\"|\"(?:[^\"\\\\\\n]|\\\\.)*\"";
        /// <summary>
        /// \G anchors the match at the start index given to Match, so Arguments can test whether a
        /// literal begins exactly at position i.
        /// </summary>
        static readonly Regex LiteralAt = new Regex(@"\G(?:" + Literal + ")");

        /// <summary>
        /// Runs two passes. The first takes literals from direct Class.T( and Class.F( calls and
        /// records wrapper methods with the position of their key parameter. The second takes
        /// literals from that argument position at each call of those wrappers.
        /// </summary>
        static IEnumerable<string> UsedKeys(List<string> sources, string textClass)
        {
            var keys = new HashSet<string>();
            var wrappers = new Dictionary<string, int>();
            foreach (string source in sources)
                foreach (Match call in Regex.Matches(source, @"\b" + textClass + @"\.(T|F)\s*\("))
                {
                    // call.Index + call.Length - 1 is the position of the "(", and only the first
                    // argument holds the key.
                    string argument = Arguments(source, call.Index + call.Length - 1).FirstOrDefault() ?? "";
                    // Every literal in the argument counts, so a conditional such as a ? "X" : "Y"
                    // adds both keys.
                    foreach (Match literal in Regex.Matches(argument, Literal)) keys.Add(Unescape(literal.Value));
                    // A bare parameter name: the enclosing method is a wrapper, and its callers
                    // pass the keys.
                    if (!Regex.IsMatch(argument.Trim(), @"^\w+$")) continue;
                    // The enclosing method is taken as the last "name(parameters) {" before the
                    // call whose parameter list has no nested parentheses.
                    Match method = Regex.Matches(source.Substring(0, call.Index), @"(\w+)\s*\(([^()]*)\)\s*\{").Cast<Match>().LastOrDefault();
                    // T and F of a lookup class hand any text on; only named helpers count as wrappers.
                    if (method == null || method.Groups[1].Value == "T" || method.Groups[1].Value == "F") continue;
                    string[] parameters = method.Groups[2].Value.Split(',');
                    for (int i = 0; i < parameters.Length; i++)
                        if (Regex.IsMatch(parameters[i], @"\b[Ss]tring\s+" + argument.Trim() + @"\s*$")) wrappers[method.Groups[1].Value + "#" + i] = i;
                }
            foreach (var wrapper in wrappers)
            {
                // Strips the "#i" suffix to get the bare method name.
                string method = wrapper.Key.Substring(0, wrapper.Key.IndexOf('#'));
                foreach (string source in sources)
                    foreach (Match call in Regex.Matches(source, @"(?<![\w.])" + method + @"\s*\("))
                    {
                        var arguments = Arguments(source, call.Index + call.Length - 1);
                        // Calls with too few arguments are skipped.
                        if (wrapper.Value < arguments.Count)
                            foreach (Match literal in Regex.Matches(arguments[wrapper.Value], Literal)) keys.Add(Unescape(literal.Value));
                    }
            }
            return keys;
        }

        /// <summary>The top-level arguments of the call whose "(" is at open.</summary>
        static List<string> Arguments(string source, int open)
        {
            var result = new List<string>();
            // Depth counts from 0, so the "(" at open brings it to 1: top-level commas lie at
            // depth 1, and the first argument starts just after the "(".
            int depth = 0, start = open + 1;
            for (int i = open; i < source.Length; i++)
            {
                Match literal = LiteralAt.Match(source, i);
                // The whole literal is skipped so that brackets and commas inside it don't count;
                // the -1 makes up for the loop's i++.
                if (literal.Success) { i += literal.Length - 1; continue; }
                char c = source[i];
                if (c == '(' || c == '[' || c == '{') depth++;
                else if (c == ')' || c == ']' || c == '}') { if (--depth == 0) { result.Add(source.Substring(start, i - start)); return result; } }
                else if (c == ',' && depth == 1) { result.Add(source.Substring(start, i - start)); start = i + 1; }
            }
            // If the closing bracket is never found, the arguments read so far are returned.
            return result;
        }

        static string Unescape(string literal)
        {
            // A verbatim literal loses its @" and closing quote, and each doubled quote becomes a
            // single one.
            if (literal.StartsWith("@")) return literal.Substring(2, literal.Length - 3).Replace("\"\"", "\"");
            // A regular literal loses its quotes; \r, \n and \t become control characters, and any
            // other escaped character stands for itself, so \" becomes " and \\ becomes \.
            return Regex.Replace(literal.Substring(1, literal.Length - 2), @"\\(.)", m => m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        static string Placeholders(string text)
        {
            // Null counts as text without placeholders.
            return string.Join(",", Regex.Matches(text ?? "", @"\{\d+\}").Cast<Match>().Select(m => m.Value).OrderBy(v => v));
        }

        /// <summary>Every text class of the program: a static "Texts" table of translations.</summary>
        static Dictionary<string, Dictionary<string, string[]>> TextTables()
        {
            // Every type in the program's assembly that has a non-public static Texts field of
            // exactly Dictionary<string, string[]> counts as a text class. Types are keyed by
            // their simple name, so ToDictionary throws if two such types share a name.
            return typeof(W500Localization).Assembly.GetTypes()
                .Select(type => new { type.Name, Field = type.GetField("Texts", BindingFlags.Static | BindingFlags.NonPublic) })
                .Where(x => x.Field != null && x.Field.FieldType == typeof(Dictionary<string, string[]>))
                .ToDictionary(x => x.Name, x => (Dictionary<string, string[]>)x.Field.GetValue(null));
        }

        static string RepositoryRoot()
        {
            // Walks up from the test's output folder to the first folder whose src/ holds
            // SchiesssportManagerW.csproj, and throws if none does.
            for (var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); directory != null; directory = directory.Parent)
                if (File.Exists(Path.Combine(directory.FullName, "src", "SchiesssportManagerW.csproj"))) return directory.FullName;
            throw new DirectoryNotFoundException("src/SchiesssportManagerW.csproj");
        }
    }
}
