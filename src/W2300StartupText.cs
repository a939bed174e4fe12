/*
 * Holds the built-in splash screen texts and theme colour names in eight languages. Each lookup
 * returns one entry by row key and language index. Both lookups clamp the language to 0..7, so any
 * index picks a column, but a row key outside the table throws. The columns run German, Russian,
 * English, Dutch, French, Spanish, Portuguese, Greek, the same order as the option labels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>Nur fest eingebaute Startbild-Texte; die Sprachumschaltung bleibt unverändert.</summary>
    internal static class W2300StartupText
    {
        internal static string Caption(int key, int language)
        {
            return Captions[key][Math.Max(0, Math.Min(7, language))];
        }

        internal static string ColorName(int key, int language)
        {
            return Colors[key][Math.Max(0, Math.Min(7, language))];
        }

        /// <summary>
        /// Row keys used by the options code: 3 colour title, 4 "same as program", 5 duration
        /// title, 6 seconds unit, 7 colour button label, 8 Apply, 9 Cancel. The other rows hold the
        /// startup screen captions.
        /// </summary>
        static readonly string[][] Captions = new string[][]
        {
            new[] { "Wettkampfsoftware", "Программа соревнований", "Competition software", "Wedstrijdsoftware", "Logiciel de compétition", "Software de competición", "Software de competição", "Λογισμικό αγώνων" },
            new[] { "für Sportschützenvereine", "для стрелковых клубов", "for shooting sports clubs", "voor schietsportverenigingen", "pour les clubs de tir sportif", "para clubes de tiro deportivo", "para clubes de tiro desportivo", "για συλλόγους αθλητικής σκοποβολής" },
            new[] { "Version:", "Версия:", "Version:", "Versie:", "Version :", "Versión:", "Versão:", "Έκδοση:" },
            new[] { "Startseitenfarbe", "Цвет заставки", "Startup screen colour", "Kleur van het startscherm",
                    "Couleur de l’écran de démarrage", "Color de la pantalla inicial", "Cor do ecrã inicial", "Χρώμα οθόνης εκκίνησης" },
            new[] { "Wie Programm", "Как в программе", "Same as program", "Zoals het programma", "Comme le logiciel", "Como el programa", "Igual ao programa", "Όπως το πρόγραμμα" },
            new[] { "Anzeigedauer", "Длительность показа", "Display duration", "Weergaveduur",
                    "Durée d’affichage", "Duración de visualización", "Duração da apresentação", "Διάρκεια προβολής" },
            new[] { "Sekunden", "секунд", "seconds", "seconden", "secondes", "segundos", "segundos", "δευτερόλεπτα" },
            new[] { "Farbe", "Цвет", "Colour", "Kleur", "Couleur", "Color", "Cor", "Χρώμα" },
            new[] { "Übernehmen", "Применить", "Apply", "Toepassen", "Appliquer", "Aplicar", "Aplicar", "Εφαρμογή" },
            new[] { "Abbrechen", "Отмена", "Cancel", "Annuleren", "Annuler", "Cancelar", "Cancelar", "Ακύρωση" },
            new[] { "Entwickelt von einem Sportschützen, für Sportschützen.", "Разработано стрелком для стрелков.",
                    "Developed by a sport shooter, for sport shooters.", "Ontwikkeld door een sportschutter, voor sportschutters.",
                    "Développé par un tireur sportif, pour les tireurs sportifs.", "Desarrollado por un tirador deportivo, para tiradores deportivos.",
                    "Desenvolvido por um atirador desportivo, para atiradores desportivos.", "Αναπτύχθηκε από έναν αθλητή σκοποβολής, για αθλητές σκοποβολής." }
        };

        /// <summary>
        /// One row per theme, indexed by the theme number that CreateColorChoices loops over and
        /// that the settings file stores under SplashTheme. The row order therefore has to follow
        /// the theme manager's theme order.
        /// </summary>
        static readonly string[][] Colors = new string[][]
        {
            new[] { "Grün", "Зелёный", "Green", "Groen", "Vert", "Verde", "Verde", "Πράσινο" },
            new[] { "Blau", "Синий", "Blue", "Blauw", "Bleu", "Azul", "Azul", "Μπλε" },
            new[] { "Rot", "Красный", "Red", "Rood", "Rouge", "Rojo", "Vermelho", "Κόκκινο" },
            new[] { "Anthrazit", "Антрацит", "Anthracite", "Antraciet", "Anthracite", "Antracita", "Antracite", "Ανθρακί" },
            new[] { "Blendfrei Weiß", "Мягкий белый", "Glare-free white", "Mat wit",
                    "Blanc anti-éblouissement", "Blanco sin reflejos", "Branco sem encandeamento", "Λευκό χωρίς θάμβωση" },
            new[] { "Schwarz", "Чёрный", "Black", "Zwart", "Noir", "Negro", "Preto", "Μαύρο" },
            new[] { "Weiß", "Белый", "White", "Wit", "Blanc", "Blanco", "Branco", "Λευκό" }
        };
    }
}
