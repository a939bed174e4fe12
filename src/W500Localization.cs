/*
 * Translates the program's German source texts into the selected interface language and keeps that
 * choice saved and applied. T and ProgramTextForLanguageIndex pass each text through the same
 * cascade, stopping at the first step that changes it. The steps are: the navigation, diagnostic,
 * network and general translators; licence text; the reverse map in Canonical, which turns an
 * already translated text back into its German key; the exact and phrase tables; the Russian and
 * Greek translators; and finally structural splits such as dropdown suffixes, release markers,
 * colon prefixes, separate lines and composite keys. The shared state is languageIndex, changed
 * only by Initialize and SetLanguage. SetLanguage then re-applies all open forms and registered
 * tooltips and raises LanguageChanged. Weak tables hold per-object state such as original texts
 * and tooltip bindings without keeping UI objects alive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static partial class W500Localization
    {
        /// <summary>
        /// Language codes by index. At index 0, T returns the canonical German text. The last index
        /// is the one the array-length rules below route to the Greek translator.
        /// </summary>
        private static readonly string[] Codes;
        /// <summary>
        /// Display names parallel to Codes, read with the same index by CurrentLanguageName and by
        /// the 'Sprache: ' handling.
        /// </summary>
        private static readonly string[] Names;
        /// <summary>
        /// Maps German source text to per-language translations. An array may hold Codes.Length,
        /// Codes.Length - 1 or Codes.Length - 2 entries, and TryExactProgramText and
        /// ProgramTextForLanguageIndex pick the element differently for each length.
        /// </summary>
        private static readonly Dictionary<string, string[]> ExactProgramTexts;
        /// <summary>
        /// A ConditionalWeakTable keeps each value only while its key object is alive, so a
        /// remembered original text disappears with its control instead of pinning it in memory.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, OriginalTextState> OriginalControlText = new ConditionalWeakTable<Control, OriginalTextState>();
        /// <summary>
        /// The same weak bookkeeping for strip items; the next three tables do it for grid columns,
        /// list view columns and tree nodes.
        /// </summary>
        private static readonly ConditionalWeakTable<ToolStripItem, OriginalTextState> OriginalItemText = new ConditionalWeakTable<ToolStripItem, OriginalTextState>();
        private static readonly ConditionalWeakTable<DataGridViewColumn, OriginalTextState> OriginalColumnText = new ConditionalWeakTable<DataGridViewColumn, OriginalTextState>();
        private static readonly ConditionalWeakTable<ColumnHeader, OriginalTextState> OriginalListColumnText = new ConditionalWeakTable<ColumnHeader, OriginalTextState>();
        private static readonly ConditionalWeakTable<TreeNode, OriginalTextState> OriginalTreeNodeText = new ConditionalWeakTable<TreeNode, OriginalTextState>();
        private static readonly ConditionalWeakTable<ListControl, FormattingMarker> FormattedListControls = new ConditionalWeakTable<ListControl, FormattingMarker>();
        private static readonly ConditionalWeakTable<DataGridView, FormattingMarker> FormattedGrids = new ConditionalWeakTable<DataGridView, FormattingMarker>();
        /// <summary>
        /// Tooltip bindings per control. The entry is removed when the control raises Disposed,
        /// which drops the only strong reference to its bindings.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, ToolTipBindingCollection> ToolTipBindingsByControl = new ConditionalWeakTable<Control, ToolTipBindingCollection>();
        /// <summary>
        /// Weak references to every binding created by SetToolTip. Dead entries stay in the list
        /// until ApplyToolTips or CompactToolTipBindings removes them.
        /// </summary>
        private static readonly List<WeakReference> ToolTipBindings = new List<WeakReference>();

        /// <summary>
        /// Builds the reverse lookup used by Canonical, mapping each known translation back to its
        /// German key. ExactProgramTexts and Phrases must already be assigned, because iterating a
        /// null dictionary throws. Matching is case-insensitive. ExactProgramTexts is added first,
        /// so it wins when it and Phrases hold the same translation.
        /// </summary>
        private static Dictionary<string, string> BuildCanonicalProgramTexts()
        {
            Dictionary<string, string> canonical = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            AddCanonicalProgramTexts(canonical, ExactProgramTexts);
            AddCanonicalProgramTexts(canonical, Phrases);
            W6320LicenseText.AddCanonicalTranslations(canonical);
            W6320GreekText.AddCanonicalTranslations(canonical);
            return canonical;
        }


        /// <summary>
        /// Adds each non-null translation as a key pointing to its source text; null arrays are
        /// skipped. If a translation is already present, it keeps the source it was first added
        /// with, so for a value shared by two entries the one enumerated first wins. Only the
        /// translations become keys, never the source texts themselves.
        /// </summary>
        private static void AddCanonicalProgramTexts(
            Dictionary<string, string> canonical,
            Dictionary<string, string[]> source)
        {
            foreach (KeyValuePair<string, string[]> entry in source)
            {
                string[] translations = entry.Value;
                if (translations == null)
                {
                    continue;
                }

                for (int index = 0; index < translations.Length; index++)
                {
                    string value = translations[index];
                    if (value != null && !canonical.ContainsKey(value))
                    {
                        canonical.Add(value, entry.Key);
                    }
                }
            }

        }
        /// <summary>
        /// Returns the state already stored for key, or stores a new one holding text, with null
        /// turned into an empty string. An existing entry's Text is not updated here, so a caller
        /// that wants the newest text must assign it afterwards, as SetLocalizedText does. The
        /// TryGetValue check keeps Add from throwing on a key that is already present.
        /// </summary>
        private static OriginalTextState GetOrAddOriginalText<TKey>(
            ConditionalWeakTable<TKey, OriginalTextState> table,
            TKey key,
            string text)
            where TKey : class
        {
            OriginalTextState state;
            if (table.TryGetValue(key, out state))
            {
                return state;
            }

            state = new OriginalTextState { Text = text ?? String.Empty };
            table.Add(key, state);
            return state;
        }

        /// <summary>
        /// Collects the keys from both tables that contain a line break or end in ': ', without
        /// duplicates, for the last substitution step of T. Sorting by descending length replaces a
        /// longer key before any shorter key contained in it. For example, if both 'Neue Klasse: '
        /// and 'Klasse: ' existed, the longer key would be substituted first, so the shorter one
        /// could not split it.
        /// </summary>
        private static string[] BuildStructuredProgramCompositeKeys()
        {
            List<string> keys = new List<string>();
            foreach (string key in ExactProgramTexts.Keys)
            {
                if (IsStructuredProgramCompositeKey(key) && !keys.Contains(key))
                {
                    keys.Add(key);
                }
            }

            foreach (string key in Phrases.Keys)
            {
                if (IsStructuredProgramCompositeKey(key) && !keys.Contains(key))
                {
                    keys.Add(key);
                }
            }

            // List.Sort is not stable, so keys of equal length end up in no defined order.
            keys.Sort((left, right) => right.Length.CompareTo(left.Length));
            return keys.ToArray();
        }
        /// <summary>
        /// Phrase translations keyed by German text. Unlike the exact table, they have no slot for
        /// index 0, so PhraseValue reads element languageIndex - 1.
        /// </summary>
        private static readonly Dictionary<string, string[]> Phrases;
        /// <summary>
        /// Substrings that ProfileText replaces inside already translated profile text, in array
        /// order. Only keys also present in Phrases take effect.
        /// </summary>
        private static readonly string[] ProfileCompositeKeys;
        private static readonly Dictionary<string, string> CanonicalProgramTexts;
        /// <summary>
        /// Composite keys sorted longest first by BuildStructuredProgramCompositeKeys.
        /// </summary>
        private static readonly string[] StructuredProgramCompositeKeys;
        /// <summary>
        /// Index into Codes. It is clamped whenever it is assigned, and the language properties
        /// clamp it again when they read it.
        /// </summary>
        private static int languageIndex = 0;
        /// <summary>
        /// Set by Initialize. While it is null or blank, SetLanguage saves nothing.
        /// </summary>
        private static string settingsPath;
        /// <summary>
        /// Raised with a null sender, after forms and tooltips have already been re-translated.
        /// </summary>
        public static event EventHandler LanguageChanged;
        /// <summary>
        /// Clamps languageIndex into range, so even an out-of-range value yields a valid code.
        /// </summary>
        public static string CurrentLanguage { get { return Codes[Math.Max(0, Math.Min(languageIndex, Codes.Length - 1))]; } }
        public static string CurrentLanguageName { get { return Names[Math.Max(0, Math.Min(languageIndex, Names.Length - 1))]; } }
        /// <summary>
        /// Returns languageIndex as stored. T passes this value to the navigation translator.
        /// </summary>
        public static int CurrentIndex { get { return languageIndex; } }
        public static int LanguageCount { get { return Codes.Length; } }
        /// <summary>
        /// Captured when the type is initialized, on whichever thread triggers that. Every language
        /// except Greek restores these cultures.
        /// </summary>
        private static readonly CultureInfo InitialCulture = Thread.CurrentThread.CurrentCulture;
        private static readonly CultureInfo InitialUiCulture = Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// Language indices in the order NextDisplayLanguage steps through them.
        /// </summary>
        internal static readonly int[] DisplayLanguageOrder;

        /// <summary>
        /// Returns the index after current in DisplayLanguageOrder, wrapping from the last entry to
        /// the first. For an order {0, 3, 1} and current 1, the position is 2 and (2 + 1) % 3 = 0,
        /// giving 0. An index that is not in the order gives position -1, so the result is the
        /// first entry.
        /// </summary>
        internal static int NextDisplayLanguage(int current)
        {
            int position = Array.IndexOf(DisplayLanguageOrder, current);
            return DisplayLanguageOrder[(position + 1) % DisplayLanguageOrder.Length];
        }

        /// <summary>
        /// Sets both thread cultures to el-GR for the Greek code, and back to the captured initial
        /// cultures for every other code. Only the calling thread changes, and any exception from
        /// the culture lookup or assignment is swallowed.
        /// </summary>
        private static void ApplyLanguageCulture()
        {
            try
            {
                bool greek = String.Equals(CurrentLanguage, "el", StringComparison.OrdinalIgnoreCase);
                Thread.CurrentThread.CurrentCulture = greek
                    ? CultureInfo.GetCultureInfo("el-GR")
                    : InitialCulture;
                Thread.CurrentThread.CurrentUICulture = greek
                    ? CultureInfo.GetCultureInfo("el-GR")
                    : InitialUiCulture;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks text up in ExactProgramTexts and picks an element for languageIndex according to
        /// the array's length. A full array is indexed directly. A one-short array has no last
        /// slot, so the last language is derived from values[0] by the Greek translator. A
        /// two-short array also lacks index 1, which is derived from values[0] by the Russian
        /// translator, and later indices shift down by one. Null elements fall back to text.
        /// Returns false only for a missing or empty entry, and then translated equals text.
        /// </summary>
        private static bool TryExactProgramText(string text, out string translated)
        {
            translated = text;
            string[] values;
            if (!ExactProgramTexts.TryGetValue(text, out values) || values == null || values.Length == 0)
            {
                return false;
            }
            if (values.Length == Codes.Length)
            {
                translated = values[Math.Max(0, Math.Min(languageIndex, values.Length - 1))] ?? text;
                return true;
            }
            if (values.Length == Codes.Length - 1)
            {
                if (languageIndex == Codes.Length - 1)
                {
                    translated = W6320GreekText.TranslateExact(values[0] ?? text);
                }
                else
                {
                    translated = values[Math.Max(0, Math.Min(languageIndex, values.Length - 1))] ?? text;
                }
                return true;
            }
            if (values.Length == Codes.Length - 2)
            {
                if (languageIndex == 1)
                {
                    translated = W6100RussianText.TranslateExact(values[0] ?? text);
                }
                else if (languageIndex == Codes.Length - 1)
                {
                    translated = W6320GreekText.TranslateExact(values[0] ?? text);
                }
                else
                {
                    // Example: if Codes held seven entries, a five-element array would serve index
                    // 0 from values[0], index 4 from values[3] and index 5 from values[4].
                    int iterableLanguageIndex = languageIndex <= 0 ? 0 : languageIndex - 1;
                    translated = values[Math.Max(0, Math.Min(iterableLanguageIndex, values.Length - 1))] ?? text;
                }
                return true;
            }
            // Any other length is indexed directly, clamped to the array's last element.
            int index = Math.Max(0, Math.Min(languageIndex, values.Length - 1));
            translated = values[index] ?? text;
            return true;
        }

        /// <summary>
        /// Phrase arrays start at language index 1, so index n reads values[n - 1]; index 3, for
        /// example, reads values[2]. For the ru and el codes, the Russian or Greek translator is
        /// fed values[0] instead. A null or empty array yields an empty string, not the input.
        /// </summary>
        private static string PhraseValue(string[] values)
        {
            if (values == null || values.Length == 0)
            {
                return "";
            }
            if (String.Equals(CurrentLanguage, "ru", StringComparison.OrdinalIgnoreCase))
            {
                return W6100RussianText.TranslateExact(values[0]);
            }
            if (String.Equals(CurrentLanguage, "el", StringComparison.OrdinalIgnoreCase))
            {
                return W6320GreekText.TranslateExact(values[0]);
            }
            int index = languageIndex <= 0 ? 0 : languageIndex - 1;
            return values[Math.Max(0, Math.Min(index, values.Length - 1))];
        }

        /// <summary>
        /// Places the settings file under dataFolder, starts from the clamped preferredIndex, and
        /// overrides that from the file when the file can be read. A number is taken as an index: 1
        /// to 5 are shifted up by one (a stored 3 selects index 4, while 0 and 6 stay as they are)
        /// and the result is clamped. Any other text is lower-cased and matched against Codes, and
        /// an unknown code keeps preferredIndex. Read errors are swallowed. Unlike SetLanguage,
        /// this neither re-applies forms nor raises LanguageChanged.
        /// </summary>
        public static void Initialize(string dataFolder, int preferredIndex)
        {
            settingsPath = Path.Combine(dataFolder, "language-w500.ini");
            languageIndex = Math.Max(0, Math.Min(preferredIndex, Codes.Length - 1));
            try
            {
                if (File.Exists(settingsPath))
                {
                    string text = File.ReadAllText(settingsPath).Trim();
                    int saved;
                    if (Int32.TryParse(text, out saved))
                    {
                        if (saved >= 1 && saved <= 5)
                        {
                            saved = saved + 1;
                        }
                        languageIndex = Math.Max(0, Math.Min(saved, Codes.Length - 1));
                    }
                    else
                    {
                        // SetLanguage saves the code rather than a number, so a file it wrote is
                        // resolved here.
                        int index = Array.IndexOf(Codes, text.ToLowerInvariant());
                        if (index >= 0) languageIndex = index;
                    }
                }
            }
            catch { }
            ApplyLanguageCulture();
        }

        /// <summary>
        /// The index and thread culture change first, so everything re-translated afterwards (open
        /// forms, tooltips and LanguageChanged handlers) sees the new language. The code, not the
        /// index, is written to the settings file, and its folder is created if needed. Write
        /// errors are swallowed and do not stop the interface update.
        /// </summary>
        public static void SetLanguage(int index)
        {
            languageIndex = Math.Max(0, Math.Min(index, Codes.Length - 1));
            ApplyLanguageCulture();
            try
            {
                if (!String.IsNullOrWhiteSpace(settingsPath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
                    File.WriteAllText(settingsPath, CurrentLanguage);
                }
            }
            catch { }
            ApplyAllOpenForms();
            ApplyToolTips();
            if (LanguageChanged != null) LanguageChanged.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Translates text with T, then replaces each profile composite key still present in the
        /// result with its phrase translation. Returns at once for an empty result or at index 0.
        /// Replacements are ordinal and applied to the running result, so text inserted by one
        /// replacement can be matched by a later key.
        /// </summary>
        public static string ProfileText(string text)
        {
            string translated = ProgramText(text);
            if (String.IsNullOrEmpty(translated) || languageIndex == 0)
            {
                return translated;
            }

            foreach (string key in ProfileCompositeKeys)
            {
                string[] values;
                if (translated.IndexOf(key, StringComparison.Ordinal) < 0
                    || !Phrases.TryGetValue(key, out values))
                {
                    continue;
                }

                string translatedKey = PhraseValue(values);
                if (!String.Equals(key, translatedKey, StringComparison.Ordinal))
                {
                    translated = translated.Replace(key, translatedKey);
                }
            }

            return translated;
        }

        /// <summary>
        /// Falls back when German words survive translation. The leading part up to the first
        /// spaced dash is kept and the rest becomes the translated word 'Disziplin'. For example,
        /// 'A – B c' returns 'A – ' followed by T("Disziplin"). Without such a dash, the whole name
        /// becomes that word.
        /// </summary>
        public static string ProfileNameText(string text)
        {
            string translated = ProfileText(text);
            if (String.IsNullOrWhiteSpace(translated) || languageIndex == 0)
            {
                return translated;
            }

            if (!ContainsGermanProfileResidue(translated))
            {
                return translated;
            }

            Match prefixMatch = Regex.Match(translated, @"^(.+?\s+[–-]\s+).+$");
            if (!prefixMatch.Success)
            {
                return T("Disziplin");
            }

            return prefixMatch.Groups[1].Value + T("Disziplin");
        }

        /// <summary>
        /// When German residue remains, the whole description is replaced by one translated generic
        /// catalogue sentence instead of being shown half translated.
        /// </summary>
        public static string ProfileDescriptionText(string text)
        {
            string translated = ProfileText(text);
            if (String.IsNullOrWhiteSpace(translated) || languageIndex == 0)
            {
                return translated;
            }

            if (!ContainsGermanProfileResidue(translated))
            {
                return translated;
            }

            return T("Offizieller Katalogeintrag. Wertungsablauf, Klassen und Sonderregeln sind vor dem Wettkampf anhand der aktuellen Sportordnung und Ausschreibung zu prüfen.");
        }

        /// <summary>
        /// Same fallback as ProfileDescriptionText, using the same generic sentence.
        /// </summary>
        public static string ProfileSummaryText(string text)
        {
            string translated = ProfileText(text);
            if (String.IsNullOrWhiteSpace(translated) || languageIndex == 0)
            {
                return translated;
            }

            if (!ContainsGermanProfileResidue(translated))
            {
                return translated;
            }

            return T("Offizieller Katalogeintrag. Wertungsablauf, Klassen und Sonderregeln sind vor dem Wettkampf anhand der aktuellen Sportordnung und Ausschreibung zu prüfen.");
        }

        /// <summary>
        /// Leftover German values collapse into one translated generic phrase.
        /// </summary>
        public static string ProfileValueText(string text)
        {
            string translated = ProfileText(text);
            if (String.IsNullOrWhiteSpace(translated) || languageIndex == 0)
            {
                return translated;
            }

            if (!ContainsGermanProfileResidue(translated))
            {
                return translated;
            }

            return T("gemäß aktuellem Regelwerk und Ausschreibung");
        }

        /// <summary>
        /// With German residue, the status becomes the translated 'aktuelle Sportordnung'. If a
        /// date-like token is found, ' – ' and that token are appended. The token is searched for
        /// in the untranslated input and may be day, month and year separated by dots or slashes, a
        /// month with a four-digit year, or a four-digit number beginning with 20. The earliest
        /// match in the text is used.
        /// </summary>
        public static string RuleStatusText(string text)
        {
            string translated = ProfileText(text);
            if (String.IsNullOrWhiteSpace(translated) || languageIndex == 0)
            {
                return translated;
            }

            if (!ContainsGermanProfileResidue(translated))
            {
                return translated;
            }

            Match dateMatch = Regex.Match(text ?? String.Empty, @"\b\d{1,2}[./]\d{1,2}[./]\d{2,4}\b|\b\d{1,2}/\d{4}\b|\b20\d{2}\b");
            string generic = T("aktuelle Sportordnung");
            if (!dateMatch.Success)
            {
                return generic;
            }

            return generic + " – " + dateMatch.Value;
        }

        /// <summary>
        /// Reports whether text still looks German: any ä, ö, ü or ß, or one of the listed words as
        /// a whole word, ignoring case. The nl list leaves out lauf, klasse, klassen, serie,
        /// serien, positionen, dynamisch, intervall and duell, so under nl those words alone do not
        /// count. Blank text never counts as residue.
        /// </summary>
        private static bool ContainsGermanProfileResidue(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            string pattern = String.Equals(CurrentLanguage, "nl", StringComparison.OrdinalIgnoreCase)
                ? @"(?i)(?:[äöüß]|\b(?:schießen|schiessen|gewehr|büchse|pistole|flinte|kurzwaffe|langwaffe|visierung|mehrdistanz|zeitserie|präzision|auflage|scheibe|scheiben|sportordnung|sporthandbuch|regelheft|regelwerksstand|katalogeintrag|detailablauf|kennziffernliste|ergänzungen|ergänzungsblatt|wettkampf|ausschreibung|geprüft|offiziell|dienst|ordonnanz|perkussion|steinschloss|luntenschloss|selbstlader|repetier|vorderlader|hinterlader|schwarzpulver|mindestens|höchstens|unter|über|für|freier|freie|freies|klassische|klassisches|frühe|stationen|stellung|stehend|kniend|liegend|beidhändig|einhändig|freihändig|rahmen|patronen|verstellbare|zivil|auch|schuss|ringe|wertung|zeitvorgabe|sekunden|beginn|wechsel|entfernung|grundprofil|arbeitsprofil|prüfung|jugend|nachwuchs|magazinwechsel|sicherheitskontrolle|standortwechsel|kommando|gemäß)\b)"
                : @"(?i)(?:[äöüß]|\b(?:schießen|schiessen|gewehr|büchse|pistole|flinte|kurzwaffe|langwaffe|visierung|mehrdistanz|zeitserie|präzision|auflage|scheibe|scheiben|sportordnung|sporthandbuch|regelheft|regelwerksstand|katalogeintrag|detailablauf|kennziffernliste|ergänzungen|ergänzungsblatt|wettkampf|ausschreibung|geprüft|offiziell|dienst|ordonnanz|perkussion|steinschloss|luntenschloss|selbstlader|repetier|vorderlader|hinterlader|schwarzpulver|mindestens|höchstens|unter|über|für|freier|freie|freies|klassische|klassisches|frühe|stationen|stellung|stehend|kniend|liegend|beidhändig|einhändig|freihändig|lauf|rahmen|patronen|verstellbare|zivil|auch|klasse|klassen|serie|serien|schuss|ringe|wertung|zeitvorgabe|sekunden|beginn|wechsel|positionen|entfernung|grundprofil|arbeitsprofil|prüfung|jugend|nachwuchs|dynamisch|intervall|duell|magazinwechsel|sicherheitskontrolle|standortwechsel|kommando|gemäß)\b)";
            return Regex.IsMatch(text, pattern, RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Public entry point; it returns exactly what T returns.
        /// </summary>
        public static string ProgramText(string text)
        {
            return T(text);
        }

        /// <summary>
        /// Resolves languageCode to its index in Codes, after trimming and ignoring case. Null is
        /// treated as 'de', and any code not found falls back to index 0. The result does not
        /// depend on the current language.
        /// </summary>
        public static string ProgramTextForLanguage(string text, string languageCode)
        {
            int target = 0;
            string normalised = (languageCode ?? "de").Trim().ToLowerInvariant();
            for (int index = 0; index < Codes.Length; index++)
            {
                if (String.Equals(Codes[index], normalised, StringComparison.OrdinalIgnoreCase))
                {
                    target = index;
                    break;
                }
            }
            return ProgramTextForLanguageIndex(text, target);
        }

        /// <summary>
        /// Follows the same cascade as T for an explicit targetIndex, without reading or changing
        /// languageIndex. It lacks T's last steps: a text found in no table is returned in
        /// canonical form instead of going through composite-key substitution, and an untranslated
        /// release remainder gets no separate Russian retry. Null and empty input come back
        /// unchanged.
        /// </summary>
        private static string ProgramTextForLanguageIndex(string text, int targetIndex)
        {
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }
            // Clamping lets callers pass any integer; 99 becomes the last index.
            targetIndex = Math.Max(0, Math.Min(targetIndex, Codes.Length - 1));
            string directText;
            if (W2530Navigation.TryTranslate(W2530Navigation.Canonical(text), targetIndex, out directText))
            {
                return directText;
            }
            if (W1101DiagnosticText.TryTranslate(text, Codes[targetIndex], out directText))
            {
                return directText;
            }
            if (W1101NetworkText.TryTranslate(text, Codes[targetIndex], out directText))
            {
                return directText;
            }
            if (W1101Text.TryTranslateGerman(text, Codes[targetIndex], out directText))
            {
                return directText;
            }
            // Licence text is tried on the raw text first and then on its canonical form, so a
            // licence text already shown in another language still reaches the target.
            string licence = W6320LicenseText.ForLanguage(text, Codes[targetIndex]);
            if (!String.Equals(licence, text, StringComparison.Ordinal))
            {
                return licence;
            }
            string canonicalText = Canonical(text);
            licence = W6320LicenseText.ForLanguage(canonicalText, Codes[targetIndex]);
            if (!String.Equals(licence, canonicalText, StringComparison.Ordinal))
            {
                return licence;
            }

            // Index 0 is the source language, so the canonical German text is the answer.
            if (targetIndex == 0)
            {
                return canonicalText;
            }

            // A trailing ' ▼' is stripped, the rest is translated recursively, and the marker is
            // put back. So 'X ▼' becomes the translation of 'X' followed by ' ▼'.
            const string navigationSuffix = " ▼";
            if (canonicalText.EndsWith(navigationSuffix, StringComparison.Ordinal))
            {
                return ProgramTextForLanguageIndex(
                    canonicalText.Substring(0, canonicalText.Length - navigationSuffix.Length),
                    targetIndex) + navigationSuffix;
            }

            string[] values;
            // Applies the same array-length rules as TryExactProgramText, using targetIndex.
            if (ExactProgramTexts.TryGetValue(canonicalText, out values) && values != null && values.Length > 0)
            {
                if (values.Length == Codes.Length)
                {
                    return values[targetIndex] ?? canonicalText;
                }

                if (values.Length == Codes.Length - 1)
                {
                    if (targetIndex == Codes.Length - 1)
                    {
                        return W6320GreekText.TranslateExact(values[0] ?? canonicalText);
                    }
                    string legacy = values[Math.Max(0, Math.Min(targetIndex, values.Length - 1))];
                    return legacy ?? canonicalText;
                }

                if (values.Length == Codes.Length - 2)
                {
                    if (targetIndex == 1)
                    {
                        return W6100RussianText.TranslateExact(values[0] ?? canonicalText);
                    }
                    if (targetIndex == Codes.Length - 1)
                    {
                        return W6320GreekText.TranslateExact(values[0] ?? canonicalText);
                    }
                    int iterableLanguageIndex = targetIndex <= 0 ? 0 : targetIndex - 1;
                    string legacy = values[Math.Max(0, Math.Min(iterableLanguageIndex, values.Length - 1))];
                    return legacy ?? canonicalText;
                }

                string sixLanguageTarget = values[Math.Max(0, Math.Min(targetIndex, values.Length - 1))];
                return sixLanguageTarget ?? canonicalText;
            }

            // Phrase arrays have no slot for index 0, hence targetIndex - 1. Index 0 never gets
            // here because of the earlier return.
            if (Phrases.TryGetValue(canonicalText, out values) && values != null && values.Length > 0)
            {
                if (targetIndex == 1)
                {
                    return W6100RussianText.TranslateExact(values[0] ?? canonicalText);
                }
                if (targetIndex == Codes.Length - 1)
                {
                    return W6320GreekText.TranslateExact(values[0] ?? canonicalText);
                }
                int phraseIndex = targetIndex - 1;
                string phrase = values[Math.Max(0, Math.Min(phraseIndex, values.Length - 1))];
                return phrase ?? canonicalText;
            }

            // Fallback translators for texts found in neither table. A result equal to the input
            // counts as no translation.
            if (targetIndex == 1)
            {
                string russian = W6100RussianText.TranslateExact(canonicalText);
                if (!String.Equals(russian, canonicalText, StringComparison.Ordinal))
                {
                    return russian;
                }
            }
            if (targetIndex == Codes.Length - 1)
            {
                string greek = W6320GreekText.TranslateExact(canonicalText);
                if (!String.Equals(greek, canonicalText, StringComparison.Ordinal))
                {
                    return greek;
                }
            }

            // A trailing ' [?]' marker is split off and kept verbatim. It is put back only when
            // the base text actually translated; otherwise the later steps still receive the whole
            // text.
            Match releaseMarkerMatch = Regex.Match(
                canonicalText,
                @"^(.*?)(\s+\[\?\])$",
                RegexOptions.Singleline | RegexOptions.CultureInvariant);
            if (releaseMarkerMatch.Success)
            {
                string markerBase = ProgramTextForLanguageIndex(releaseMarkerMatch.Groups[1].Value, targetIndex);
                if (!String.Equals(markerBase, releaseMarkerMatch.Groups[1].Value, StringComparison.Ordinal))
                {
                    return markerBase + releaseMarkerMatch.Groups[2].Value;
                }
            }

            // Splits a leading identifier such as 'W-12-03', 'W-4.1' or '2.3.1', followed by ' - '
            // or whitespace, from the rest, and translates only the rest. For example, '2.3 -
            // Text' keeps '2.3 - ' and translates 'Text'. A bare number without a dot is not
            // treated as an identifier.
            Match releaseIdentifierMatch = Regex.Match(
                canonicalText,
                @"^((?:(?:W-\d{2}(?:-\d{2}){1,2})|(?:W-\d+(?:\.\d+)*)|(?:\d+(?:\.\d+)+))(?:\s+-\s+|\s+))(.+)$",
                RegexOptions.Singleline | RegexOptions.CultureInvariant);
            if (releaseIdentifierMatch.Success)
            {
                string remainder = releaseIdentifierMatch.Groups[2].Value;
                string translatedRemainder = ProgramTextForLanguageIndex(remainder, targetIndex);
                if (!String.Equals(translatedRemainder, remainder, StringComparison.Ordinal))
                {
                    return releaseIdentifierMatch.Groups[1].Value + translatedRemainder;
                }
            }

            // Substring(7) skips exactly 'Farbe: ', and the label and the value are translated
            // separately.
            if (canonicalText.StartsWith("Farbe: ", StringComparison.Ordinal))
            {
                return ProgramTextForLanguageIndex("Farbe", targetIndex) + ": "
                    + ProgramTextForLanguageIndex(canonicalText.Substring(7), targetIndex);
            }
            // Whatever follows 'Sprache: ' is discarded and replaced with the target language's
            // name.
            if (canonicalText.StartsWith("Sprache: ", StringComparison.Ordinal))
            {
                return ProgramTextForLanguageIndex("Sprache", targetIndex) + ": " + Names[targetIndex];
            }
            if (canonicalText.IndexOf('\n') >= 0)
            {
                // Splitting on a capturing group keeps each '\r\n' or '\n' as its own element, so
                // String.Concat rebuilds the original line endings; 'a\nb' becomes 'a', '\n', 'b'.
                // If no line changes, execution falls through and the canonical text is returned.
                string[] lines = Regex.Split(canonicalText, @"(\r?\n)");
                bool changed = false;
                for (int index = 0; index < lines.Length; index++)
                {
                    if (lines[index] == "\r\n" || lines[index] == "\n")
                    {
                        continue;
                    }
                    string translated = ProgramTextForLanguageIndex(lines[index], targetIndex);
                    if (!String.Equals(translated, lines[index], StringComparison.Ordinal))
                    {
                        lines[index] = translated;
                        changed = true;
                    }
                }
                if (changed)
                {
                    return String.Concat(lines);
                }
            }
            return canonicalText;
        }

        /// <summary>
        /// Maps text in any supported language back to its German key. The Greek, Russian and
        /// navigation canonicalisers run first, then the reverse map is consulted, ignoring case.
        /// Text with no known translation is returned as the canonicalisers left it, and null or
        /// empty text comes back unchanged.
        /// </summary>
        public static string Canonical(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }

            text = W6320GreekText.Canonical(text);
            text = W6100RussianText.Canonical(text);
            text = W2530Navigation.Canonical(text);
            string canonical;
            return CanonicalProgramTexts.TryGetValue(text, out canonical) ? canonical : text;
        }

        /// <summary>
        /// Records originalText as the control's source text, replacing any earlier one, and shows
        /// its translation. Text is only assigned when it differs, so re-applying an unchanged text
        /// leaves the control untouched.
        /// </summary>
        public static void SetLocalizedText(Control control, string originalText)
        {
            if (control == null || control.IsDisposed)
            {
                return;
            }

            OriginalTextState state = GetOrAddOriginalText(OriginalControlText, control, originalText);
            state.Text = originalText ?? String.Empty;
            string translated = ProgramText(originalText ?? String.Empty);
            if (!String.Equals(control.Text, translated, StringComparison.Ordinal))
            {
                control.Text = translated;
            }
        }

        /// <summary>
        /// Translates text into the current language through a fixed cascade, returning at the
        /// first step that produces a different string. The order is navigation, diagnostic,
        /// network and general translators, then licence text (raw, then canonical), the exact and
        /// phrase tables, the Russian or Greek translator, and finally structural splits. At index
        /// 0 it stops after the licence steps and returns the canonical German text. Every
        /// recursive call works on a strictly shorter string, so recursion ends.
        /// </summary>
        public static string T(string text)
        {
            if (String.IsNullOrEmpty(text)) return text;
            string directText;
            string navigationText = W2530Navigation.Canonical(text);
            if (W2530Navigation.TryTranslate(navigationText, CurrentIndex, out directText))
            {
                return directText;
            }
            if (W1101DiagnosticText.TryTranslate(text, CurrentLanguage, out directText))
            {
                return directText;
            }
            if (W1101NetworkText.TryTranslate(text, CurrentLanguage, out directText))
            {
                return directText;
            }
            if (W1101Text.TryTranslateGerman(text, CurrentLanguage, out directText))
            {
                return directText;
            }
            string licence = W6320LicenseText.T(text);
            if (!String.Equals(licence, text, StringComparison.Ordinal))
            {
                return licence;
            }
            // Canonical turns an already translated text back into its German key, so switching
            // language translates from the source text rather than from the previous translation.
            string canonicalLicence = Canonical(text);
            licence = W6320LicenseText.T(canonicalLicence);
            if (!String.Equals(licence, canonicalLicence, StringComparison.Ordinal))
            {
                return licence;
            }
            if (languageIndex == 0) return Canonical(text);
            const string navigationSuffix = " ▼";
            // Same dropdown-marker handling as in ProgramTextForLanguageIndex, using the current
            // language.
            if (canonicalLicence.EndsWith(navigationSuffix, StringComparison.Ordinal))
            {
                return T(canonicalLicence.Substring(0, canonicalLicence.Length - navigationSuffix.Length))
                    + navigationSuffix;
            }
            string exact;
            // The exact table is consulted before Phrases, so a text found in both gets its exact
            // translation.
            if (TryExactProgramText(Canonical(text), out exact))
            {
                return exact;
            }
            string[] values;
            if (Phrases.TryGetValue(Canonical(text), out values))
            {
                return PhraseValue(values);
            }
            if (String.Equals(CurrentLanguage, "ru", StringComparison.OrdinalIgnoreCase))
            {
                string russian = W6100RussianText.TranslateExact(Canonical(text));
                if (!String.Equals(russian, Canonical(text), StringComparison.Ordinal))
                {
                    return russian;
                }
            }
            if (String.Equals(CurrentLanguage, "el", StringComparison.OrdinalIgnoreCase))
            {
                string greek = W6320GreekText.TranslateExact(Canonical(text));
                if (!String.Equals(greek, Canonical(text), StringComparison.Ordinal))
                {
                    return greek;
                }
            }
            // From here on, text is the canonical form, and every structural step works on it.
            text = Canonical(text);
            Match releaseMarkerMatch = Regex.Match(
                text,
                @"^(.*?)(\s+\[\?\])$",
                RegexOptions.Singleline | RegexOptions.CultureInvariant);
            if (releaseMarkerMatch.Success)
            {
                string markerBase = T(releaseMarkerMatch.Groups[1].Value);
                if (!String.Equals(markerBase, releaseMarkerMatch.Groups[1].Value, StringComparison.Ordinal))
                {
                    return markerBase + releaseMarkerMatch.Groups[2].Value;
                }
            }
            Match releaseIdentifierMatch = Regex.Match(
                text,
                @"^((?:(?:W-\d{2}(?:-\d{2}){1,2})|(?:W-\d+(?:\.\d+)*)|(?:\d+(?:\.\d+)+))(?:\s+-\s+|\s+))(.+)$",
                RegexOptions.Singleline | RegexOptions.CultureInvariant);
            if (releaseIdentifierMatch.Success)
            {
                string remainder = releaseIdentifierMatch.Groups[2].Value;
                string translatedRemainder = T(remainder);
                if (!String.Equals(translatedRemainder, remainder, StringComparison.Ordinal))
                {
                    return releaseIdentifierMatch.Groups[1].Value + translatedRemainder;
                }
                // If T left the remainder unchanged, the Russian translator gets one more try on
                // the remainder.
                if (String.Equals(CurrentLanguage, "ru", StringComparison.OrdinalIgnoreCase))
                {
                    string russianRemainder = W6100RussianText.TranslateExact(remainder);
                    if (!String.Equals(russianRemainder, remainder, StringComparison.Ordinal))
                    {
                        return releaseIdentifierMatch.Groups[1].Value + russianRemainder;
                    }
                }
            }
            if (text.StartsWith("Farbe: ", StringComparison.Ordinal))
            {
                return T("Farbe") + ": " + T(text.Substring(7));
            }
            if (text.StartsWith("Sprache: ", StringComparison.Ordinal))
            {
                // Whatever followed the colon is replaced with the current language's display
                // name.
                return T("Sprache") + ": " + CurrentLanguageName;
            }
            // Mehrzeilige Statuswerte werden absatzweise übersetzt.
            if (text.IndexOf('\n') >= 0)
            {
                // The capturing group keeps the separators as separate elements, so String.Concat
                // restores the exact original line endings.
                string[] lines = Regex.Split(text, @"(\r?\n)");
                bool changed = false;
                for (int indexL = 0; indexL < lines.Length; indexL++)
                {
                    if (lines[indexL] == "\r\n" || lines[indexL] == "\n") continue;
                    string translated = T(lines[indexL]);
                    if (!String.Equals(translated, lines[indexL], StringComparison.Ordinal))
                    {
                        lines[indexL] = translated;
                        changed = true;
                    }
                }
                if (changed) return String.Concat(lines);
            }
            // Every composite key contains ': ' or a line break, so text without either cannot
            // hold one and is returned as is.
            if (text.IndexOf(": ", StringComparison.Ordinal) < 0
                && text.IndexOf('\n') < 0
                && text.IndexOf('\r') < 0)
            {
                return text;
            }

            // Replaces every composite key found in the text, longest first, with its exact
            // translation, or failing that its phrase translation; keys with neither are skipped.
            // For example, 'Status: offen', given a key 'Status: ', becomes the translated key
            // followed by the unchanged 'offen'.
            string composed = text;
            foreach (string key in StructuredProgramCompositeKeys)
            {
                if (composed.IndexOf(key, StringComparison.Ordinal) < 0)
                {
                    continue;
                }
                string translatedKey;
                if (!TryExactProgramText(key, out translatedKey))
                {
                    if (!Phrases.TryGetValue(key, out values))
                    {
                        continue;
                    }
                    translatedKey = PhraseValue(values);
                }
                if (!String.Equals(key, translatedKey, StringComparison.Ordinal))
                {
                    composed = composed.Replace(key, translatedKey);
                }
            }
            return composed;
        }

        private static bool IsStructuredProgramCompositeKey(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                return false;
            }

            // Sehr kurze Tokens dürfen innerhalb deutscher Wörter oder Datei- und Befehlsbausteine nicht ersetzt werden.
            // Saetze, Absaetze und semantische Felder wie „Erlaubte Sporthandbuch-Änderung: ...“ bleiben zulässig.
            return key.IndexOf('\n') >= 0
                || key.IndexOf('\r') >= 0
                || key.EndsWith(": ", StringComparison.Ordinal);
        }

        /// <summary>
        /// Every overload translates the text and the caption with ProgramText before calling the
        /// matching MessageBox.Show. Owner, buttons, icon and default button pass through
        /// untouched, and a null or empty text is passed on unchanged.
        /// </summary>
        public static DialogResult ShowMessage(string text)
        {
            return MessageBox.Show(ProgramText(text));
        }

        public static DialogResult ShowMessage(string text, string caption)
        {
            return MessageBox.Show(ProgramText(text), ProgramText(caption));
        }

        public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(ProgramText(text), ProgramText(caption), buttons, icon);
        }

        public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(ProgramText(text), ProgramText(caption), buttons, icon, defaultButton);
        }

        public static DialogResult ShowMessage(IWin32Window owner, string text)
        {
            return MessageBox.Show(owner, ProgramText(text));
        }

        public static DialogResult ShowMessage(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, ProgramText(text), ProgramText(caption), buttons, icon);
        }

        public static DialogResult ShowMessage(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(owner, ProgramText(text), ProgramText(caption), buttons, icon, defaultButton);
        }

        /// <summary>
        /// Registers or updates the pairing of toolTip and control, stores originalText as its
        /// source, and shows its translation at once; ApplyToolTips re-translates it on every
        /// language change. A control gets its bindings collection and Disposed handler only once,
        /// and each ToolTip has at most one binding per control, so repeated calls only replace the
        /// text.
        /// </summary>
        public static void SetToolTip(ToolTip toolTip, Control control, string originalText)
        {
            if (toolTip == null || control == null || control.IsDisposed)
            {
                return;
            }

            ToolTipBindingCollection controlBindings;
            if (!ToolTipBindingsByControl.TryGetValue(control, out controlBindings))
            {
                controlBindings = new ToolTipBindingCollection();
                ToolTipBindingsByControl.Add(control, controlBindings);
                control.Disposed += RemoveToolTipBindings;
            }

            ToolTipBinding binding = null;
            foreach (ToolTipBinding candidate in controlBindings.Bindings)
            {
                if (candidate != null && Object.ReferenceEquals(candidate.ToolTip, toolTip))
                {
                    binding = candidate;
                    break;
                }
            }

            if (binding == null)
            {
                binding = new ToolTipBinding
                {
                    ToolTip = toolTip,
                    Control = new WeakReference(control)
                };
                controlBindings.Bindings.Add(binding);
                // The global list refers to the binding weakly. The strong reference lives in the
                // control's collection, so the binding can be collected once that control's entry
                // is removed.
                ToolTipBindings.Add(new WeakReference(binding));
            }
            binding.OriginalText = originalText ?? String.Empty;
            toolTip.SetToolTip(control, ProgramText(binding.OriginalText));
            // Compaction runs when the count is a multiple of 64 greater than 64, that is at 128,
            // 192 and so on; at exactly 64 it does not run.
            if (ToolTipBindings.Count > 64 && (ToolTipBindings.Count & 63) == 0)
            {
                CompactToolTipBindings();
            }
        }

        /// <summary>
        /// Removing the control's table entry releases its bindings, so the matching weak
        /// references in ToolTipBindings go dead.
        /// </summary>
        private static void RemoveToolTipBindings(object sender, EventArgs e)
        {
            var control = sender as Control;
            if (control != null)
            {
                ToolTipBindingsByControl.Remove(control);
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries not yet visited. Removes entries
        /// whose binding, ToolTip or control is gone, or whose control is disposed.
        /// </summary>
        private static void CompactToolTipBindings()
        {
            for (int index = ToolTipBindings.Count - 1; index >= 0; index--)
            {
                WeakReference reference = ToolTipBindings[index];
                var binding = reference == null ? null : reference.Target as ToolTipBinding;
                var control = binding == null || binding.Control == null
                    ? null
                    : binding.Control.Target as Control;
                if (binding == null || binding.ToolTip == null || control == null || control.IsDisposed)
                {
                    ToolTipBindings.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Sets every live binding's tooltip again from its stored original text in the current
        /// language, and removes dead entries in the same backward pass.
        /// </summary>
        private static void ApplyToolTips()
        {
            for (int index = ToolTipBindings.Count - 1; index >= 0; index--)
            {
                WeakReference reference = ToolTipBindings[index];
                ToolTipBinding binding = reference == null ? null : reference.Target as ToolTipBinding;
                Control control = binding == null || binding.Control == null
                    ? null
                    : binding.Control.Target as Control;
                if (binding == null || binding.ToolTip == null || control == null || control.IsDisposed)
                {
                    ToolTipBindings.RemoveAt(index);
                    continue;
                }
                binding.ToolTip.SetToolTip(control, ProgramText(binding.OriginalText ?? String.Empty));
            }
        }

        /// <summary>
        /// The current code in upper case, with the same clamping as CurrentLanguage.
        /// </summary>
        public static string CurrentDocumentSuffix { get { return CurrentLanguage.ToUpperInvariant(); } }

        /// <summary>
        /// Passes each open form to Apply. Any exception is swallowed and skips the remaining
        /// forms, including the one raised when the OpenForms collection changes during the loop.
        /// </summary>
        public static void ApplyAllOpenForms()
        {
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    Apply(form);
                }
            }
            catch { }
        }
    }
}
