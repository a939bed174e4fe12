/*
 * Translates navigation texts that carry their own number, plus a few licence texts, by exact
 * lookup in one table, and builds hub titles led by their parent. Each key is a German text, and
 * its array holds eight translations with the German one first. TryTranslate and Path read the
 * table directly, while T and Canonical pass it to W500Localization. Path finds a title's parent
 * by matching the first two levels of its number against the table keys.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Navigation texts whose number is part of the text ("1 Arbeiten"), the header groups and
    /// the licence navigation. W500Localization asks this table first, for every language.
    /// </summary>
    internal static class W2530Navigation
    {
        /// <summary>
        /// Ordinal comparison makes lookups exact and case-sensitive, so "1 arbeiten" or a text
        /// with an extra space is not found. Index 0 of each array repeats its key.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "1 Arbeiten", new[] { "1 Arbeiten", "1 Работа", "1 Work", "1 Werken", "1 Travail", "1 Trabajo", "1 Trabalho", "1 Εργασία" } },
            { "2 Grunddaten, Einstellungen und Verwaltung", new[] { "2 Grunddaten, Einstellungen und Verwaltung", "2 Основные данные, настройки и управление", "2 Master data, settings and administration", "2 Basisgegevens, instellingen en beheer", "2 Données de base, paramètres et administration", "2 Datos básicos, ajustes y administración", "2 Dados básicos, definições e administração", "2 Βασικά δεδομένα, ρυθμίσεις και διαχείριση" } },
            { "2.2 Einstellungen und Verwaltung", new[] { "2.2 Einstellungen und Verwaltung", "2.2 Настройки и управление", "2.2 Settings and administration", "2.2 Instellingen en beheer", "2.2 Paramètres et administration", "2.2 Ajustes y administración", "2.2 Definições e administração", "2.2 Ρυθμίσεις και διαχείριση" } },
            { "Kundendaten und Lizenzverwaltung", new[] { "Kundendaten und Lizenzverwaltung", "Данные клиента и управление лицензией", "Customer details and licence management", "Klantgegevens en licentiebeheer", "Coordonnées et gestion de la licence", "Datos del cliente y gestión de licencia", "Dados do cliente e gestão da licença", "Στοιχεία πελάτη και διαχείριση άδειας" } },
            { "Vorhandene Lizenzdatei verwalten", new[] { "Vorhandene Lizenzdatei verwalten", "Управление имеющимся файлом лицензии", "Manage existing licence file", "Bestaand licentiebestand beheren", "Gérer le fichier de licence existant", "Gestionar el archivo de licencia existente", "Gerir o ficheiro de licença existente", "Διαχείριση υπάρχοντος αρχείου άδειας" } },
            { "Die Vollversion ist bereits freigeschaltet. Hier verwaltest du deine Kundendaten. Eine erneute Freischaltung ist nicht erforderlich.", new[] { "Die Vollversion ist bereits freigeschaltet. Hier verwaltest du deine Kundendaten. Eine erneute Freischaltung ist nicht erforderlich.", "Полная версия уже активирована. Здесь вы управляете данными клиента. Повторная активация не нужна.", "The full version is already activated. Manage your customer details here. No new activation is needed.", "De volledige versie is al geactiveerd. Hier beheert u uw klantgegevens. Opnieuw activeren is niet nodig.", "La version complète est déjà activée. Gérez ici vos coordonnées. Aucune nouvelle activation n’est nécessaire.", "La versión completa ya está activada. Aquí gestiona sus datos de cliente. No es necesaria una nueva activación.", "A versão completa já está ativada. Aqui gere os seus dados de cliente. Não é necessária nova ativação.", "Η πλήρης έκδοση είναι ήδη ενεργοποιημένη. Εδώ διαχειρίζεστε τα στοιχεία πελάτη. Δεν χρειάζεται νέα ενεργοποίηση." } }
        };

        /// <summary>
        /// Passes the table and the key to W500Localization.Pick and returns its result unchanged.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }

        /// <summary>
        /// Returns false for null or unknown text and leaves translated equal to the input. On a
        /// hit, an index outside the array falls back to German. Example: "1 Arbeiten" with index 2
        /// gives "1 Work", and with index 9 gives "1 Arbeiten".
        /// </summary>
        internal static bool TryTranslate(string text, int languageIndex, out string translated)
        {
            string[] values;
            translated = text;
            if (text == null || !Texts.TryGetValue(text, out values)) return false;
            translated = languageIndex >= 0 && languageIndex < values.Length ? values[languageIndex] : values[0];
            return true;
        }

        /// <summary>The German text of a navigation text shown in any language.</summary>
        internal static string Canonical(string text) { return W500Localization.ReverseLookup(Texts, text, -1); }

        /// <summary>
        /// The title of a hub in the current language, led by its parent for a three-level number:
        /// "2.2.1 Darstellung ..." becomes "2.2 Einstellungen und Verwaltung › 2.2.1 Darstellung ...".
        /// </summary>
        internal static string Path(string title)
        {
            // A null title is treated as "". The translation comes from W500Localization.T, not
            // from this table.
            string translated = W500Localization.T(title ?? "");
            // The regex runs on the untranslated title and captures the first two levels of a
            // three-level number followed by white space. "2.2.1 Darstellung" captures "2.2", but
            // "2.2 Einstellungen" and "2.2.1Darstellung" do not match.
            Match number = Regex.Match(title ?? "", @"^(\d+\.\d+)\.\d+\s");
            // Titles with one or two levels, or without a number, come back without a parent.
            if (!number.Success) return translated;
            // The trailing space in the prefix keeps "2.2" from matching a key such as "2.20 …".
            // If no key has the prefix (for example "3.1.2 …"), the loop ends and the title stands
            // alone.
            foreach (string key in Texts.Keys)
                if (key.StartsWith(number.Groups[1].Value + " ", StringComparison.Ordinal)) return T(key) + " › " + translated;
            return translated;
        }
    }
}
