/*
 * Holds the localized texts of the program download dialog and of the activation guide's hints.
 * Each class keeps its own table from a text key to an array of eight translations. T passes that
 * table and the key to W500Localization.Pick, which chooses the entry to show.
 */
using System;
using System.Collections.Generic;

namespace SchiesssportManagerW
{
    /// <summary>Texts of the program download dialog. Eight translations per key, German first.</summary>
    internal static class W2300UpdateText
    {
        /// <summary>
        /// Keys use an ordinal comparer, so a caller's key must match in exact case and spelling.
        /// Each array keeps the same language order: German, Russian, English, Dutch, French,
        /// Spanish, Portuguese, Greek. A new key needs all eight entries in this order, because a
        /// missing or shifted entry would put text in the wrong language. "Instructions" and
        /// "Download" name the package ww.zip, so a change to that file name must be made in every
        /// translation of both keys.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Title", new[] { "Programmdownload und Update", "Загрузка программы и обновление", "Program download and update", "Programmadownload en update", "Téléchargement et mise à jour", "Descarga del programa y actualización", "Transferência do programa e atualização", "Λήψη προγράμματος και ενημέρωση" } },
            { "Installed", new[] { "Installierte Version:", "Установленная версия:", "Installed version:", "Geïnstalleerde versie:", "Version installée :", "Versión instalada:", "Versão instalada:", "Εγκατεστημένη έκδοση:" } },
            { "Instructions", new[] { "Manuelles Update: ww.zip herunterladen, W normal beenden und das Paket installieren. Lizenz und Daten bleiben erhalten.", "Ручное обновление: загрузите ww.zip, закройте W и установите пакет. Лицензия и данные сохраняются.", "Manual update: download ww.zip, close W normally and install the package. Licence and data are kept.", "Handmatige update: ww.zip downloaden, W normaal afsluiten en het pakket installeren. Licentie en gegevens blijven behouden.", "Mise à jour manuelle : télécharger ww.zip, fermer W normalement et installer le paquet. Licence et données sont conservées.", "Actualización manual: descargue ww.zip, cierre W normalmente e instale el paquete. Licencia y datos se conservan.", "Atualização manual: transfira ww.zip, feche W normalmente e instale o pacote. Licença e dados mantêm-se.", "Χειροκίνητη ενημέρωση: λήψη ww.zip, κανονικό κλείσιμο του W και εγκατάσταση. Άδεια και δεδομένα διατηρούνται." } },
            { "Download", new[] { "ww.zip herunterladen", "Загрузить ww.zip", "Download ww.zip", "ww.zip downloaden", "Télécharger ww.zip", "Descargar ww.zip", "Transferir ww.zip", "Λήψη ww.zip" } },
            { "DownloadFailed", new[] { "Die Downloadseite konnte nicht geöffnet werden.", "Не удалось открыть страницу загрузки.", "The download page could not be opened.", "De downloadpagina kon niet worden geopend.", "La page de téléchargement n’a pas pu être ouverte.", "No se pudo abrir la página de descarga.", "Não foi possível abrir a página de transferência.", "Η σελίδα λήψης δεν άνοιξε." } },
            { "Local", new[] { "Lokales Updatepaket wählen", "Выбрать локальный пакет обновления", "Choose local update package", "Lokaal updatepakket kiezen", "Choisir un paquet de mise à jour local", "Elegir paquete de actualización local", "Escolher pacote de atualização local", "Επιλογή τοπικού πακέτου ενημέρωσης" } },
            { "Close", new[] { "Schließen", "Закрыть", "Close", "Sluiten", "Fermer", "Cerrar", "Fechar", "Κλείσιμο" } }
        };

        /// <summary>
        /// This is the only way the dialog reaches its table. For example, T("Close") looks up the
        /// "Close" array, and Pick chooses one of its eight entries, from "Schließen" to
        /// "Κλείσιμο".
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }
    }

    /// <summary>Hints of the activation guide for the cases where activation is not possible here.</summary>
    internal static class W1130GuideWords
    {
        /// <summary>
        /// Has the same layout as the download dialog's table: ordinal keys and eight translations
        /// in the same language order. "ClientHelp" covers a workstation that takes its licence
        /// from the W1 server. "MoveHelp" covers a computer whose licence was deactivated for a
        /// move, so the new request belongs on the new computer together with the deactivation
        /// proof.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "ClientHelp", new[] { "Freischaltung und Kundendaten werden am W1-Server-Arbeitsplatz verwaltet. Dieser Arbeitsplatz übernimmt die Lizenz vom Server.", "Активация и данные клиента управляются на сервере W1. Это рабочее место получает лицензию от сервера.", "Activation and customer details are managed on the W1 server workstation. This workstation takes its licence from the server.", "Activering en klantgegevens worden op de W1-serverwerkplek beheerd. Deze werkplek neemt de licentie van de server over.", "L’activation et les coordonnées sont gérées sur le poste serveur W1. Ce poste reprend la licence du serveur.", "La activación y los datos del cliente se gestionan en el puesto servidor W1. Este puesto toma la licencia del servidor.", "A ativação e os dados do cliente são geridos no posto servidor W1. Este posto recebe a licença do servidor.", "Η ενεργοποίηση και τα στοιχεία πελάτη διαχειρίζονται στον διακομιστή W1. Ο σταθμός λαμβάνει την άδεια από τον διακομιστή." } },
            { "MoveHelp", new[] { "Die Lizenz dieses Rechners ist für einen Umzug deaktiviert. Die neue Anfrage wird auf dem neuen Rechner mit dem Deaktivierungsnachweis erstellt.", "Лицензия этого компьютера деактивирована для переноса. Новый запрос создаётся на новом компьютере с подтверждением деактивации.", "The licence of this computer is deactivated for a move. The new request is created on the new computer with the deactivation proof.", "De licentie van deze computer is voor een verhuizing gedeactiveerd. De nieuwe aanvraag wordt op de nieuwe computer met het deactiveringsbewijs gemaakt.", "La licence de cet ordinateur est désactivée pour un transfert. La nouvelle demande se crée sur le nouvel ordinateur avec la preuve de désactivation.", "La licencia de este equipo está desactivada por un traslado. La nueva solicitud se crea en el nuevo equipo con el comprobante de desactivación.", "A licença deste computador está desativada para transferência. O novo pedido é criado no novo computador com o comprovativo de desativação.", "Η άδεια αυτού του υπολογιστή απενεργοποιήθηκε για μεταφορά. Το νέο αίτημα δημιουργείται στον νέο υπολογιστή με το αποδεικτικό απενεργοποίησης." } }
        };

        /// <summary>
        /// Looks up the hint for a key in the same way as the download dialog, so a key such as
        /// "MoveHelp" must match its table entry exactly.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }
    }
}
