using System;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Russian for the phrase table (Phrases keep six columns): the Russian column of
    /// W500Localization.PhraseRows, and back from Russian to German.
    /// </summary>
    internal static class W6100RussianText
    {
        private const int Column = 1;

        internal static string TranslateExact(string text)
        {
            string[] row;
            return text != null && W500Localization.PhraseRows.TryGetValue(text, out row) && !String.IsNullOrEmpty(row[Column]) ? row[Column] : text;
        }

        internal static bool CanTranslateExact(string text) { return !String.Equals(TranslateExact(text), text, StringComparison.Ordinal); }

        internal static string Canonical(string text) { return W500Localization.ReverseLookup(W500Localization.PhraseRows, text, Column); }
    }
}
