/*
 * Holds the eight-language texts for the shared catalogue's import, export, confirm, result and
 * error messages. T looks a key up through W500Localization.Pick, and Detail builds a labelled
 * line holding an error's technical reason.
 */
using System;
using System.Collections.Generic;

namespace SchiesssportManagerW
{
    /// <summary>Texts of the signed shared catalogue (.sdx). Eight translations per key, German first.</summary>
    internal static class W2103CatalogText
    {
        /// <summary>
        /// Keys are matched with the Ordinal comparer, so they are case-sensitive. The languages
        /// run in the same order in every array: German, Russian, English, Dutch, French, Spanish,
        /// Portuguese and Greek. A new key needs all eight, in that order.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Import", new[] { "Gemeinsamen Katalog importieren (.sdx)", "Импорт общего каталога (.sdx)", "Import shared catalogue (.sdx)", "Gedeelde catalogus importeren (.sdx)", "Importer le catalogue partagé (.sdx)", "Importar catálogo compartido (.sdx)", "Importar catálogo partilhado (.sdx)", "Εισαγωγή κοινού καταλόγου (.sdx)" } },
            { "Export", new[] { "Gemeinsamen Katalog exportieren (.sdx)", "Экспорт общего каталога (.sdx)", "Export shared catalogue (.sdx)", "Gedeelde catalogus exporteren (.sdx)", "Exporter le catalogue partagé (.sdx)", "Exportar catálogo compartido (.sdx)", "Exportar catálogo partilhado (.sdx)", "Εξαγωγή κοινού καταλόγου (.sdx)" } },
            { "Confirm", new[] { "Der Katalog ist signiert und geprüft. Jetzt übernehmen? Der bisherige Katalog wird vorher gesichert.", "Каталог подписан и проверен. Применить сейчас? Прежний каталог будет сохранён.", "The catalogue is signed and verified. Apply it now? The previous catalogue is backed up first.", "De catalogus is ondertekend en gecontroleerd. Nu overnemen? De vorige catalogus wordt eerst bewaard.", "Le catalogue est signé et vérifié. L’appliquer maintenant ? L’ancien catalogue est sauvegardé d’abord.", "El catálogo está firmado y verificado. ¿Aplicarlo ahora? Antes se guarda el catálogo anterior.", "O catálogo está assinado e verificado. Aplicar agora? O catálogo anterior é guardado primeiro.", "Ο κατάλογος είναι υπογεγραμμένος και ελεγμένος. Εφαρμογή τώρα; Ο προηγούμενος φυλάσσεται πρώτα." } },
            { "Saved", new[] { "Der gemeinsame Katalog wurde übernommen.", "Общий каталог применён.", "The shared catalogue was applied.", "De gedeelde catalogus is overgenomen.", "Le catalogue partagé a été appliqué.", "Se ha aplicado el catálogo compartido.", "O catálogo partilhado foi aplicado.", "Ο κοινός κατάλογος εφαρμόστηκε." } },
            { "Exported", new[] { "Der gemeinsame Katalog wurde signiert und gespeichert.", "Общий каталог подписан и сохранён.", "The shared catalogue was signed and saved.", "De gedeelde catalogus is ondertekend en opgeslagen.", "Le catalogue partagé a été signé et enregistré.", "El catálogo compartido se ha firmado y guardado.", "O catálogo partilhado foi assinado e guardado.", "Ο κοινός κατάλογος υπογράφηκε και αποθηκεύτηκε." } },
            { "Error", new[] { "Der gemeinsame Katalog konnte nicht verarbeitet werden.", "Не удалось обработать общий каталог.", "The shared catalogue could not be processed.", "De gedeelde catalogus kon niet worden verwerkt.", "Le catalogue partagé n’a pas pu être traité.", "No se pudo procesar el catálogo compartido.", "Não foi possível processar o catálogo partilhado.", "Ο κοινός κατάλογος δεν μπόρεσε να επεξεργαστεί." } },
            { "Detail", new[] { "Einzelheiten", "Подробности", "Details", "Details", "Détails", "Detalles", "Detalhes", "Λεπτομέρειες" } }
        };

        /// <summary>
        /// The key must match exactly in case, because the dictionary uses the Ordinal comparer.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }

        /// <summary>The technical reason behind a catalogue error, led by its label; no reason gives "".</summary>
        internal static string Detail(string message)
        {
            // A null, empty or whitespace-only message gives "", so callers can append the result
            // without checking it first. Otherwise the message is trimmed and placed after the
            // localised label. For example, "  Datei fehlt " gives the label followed by ": Datei
            // fehlt".
            return String.IsNullOrWhiteSpace(message) ? "" : T("Detail") + ": " + message.Trim();
        }
    }
}
