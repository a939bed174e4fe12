/*
 * Supplies the localized captions, step labels and help texts for the browser-access screen, which
 * tells the user how a second computer or tablet on the same local network reaches W1 through a
 * browser. Every property passes eight translations to W1101LicenseWords.L in one fixed order:
 * German, Russian, English, Dutch, French, Spanish, Portuguese, Greek. The getters keep no fields,
 * so each read makes the call again instead of returning a stored string. The three numbered
 * labels and the two long paragraphs together walk through the setup: address, workstation code
 * and certificate check.
 */
namespace SchiesssportManagerW
{
    /// <summary>
    /// Holds only read-only properties. A new text must list its eight translations in the same
    /// language order as the others, because the arguments are positional and a shifted entry puts
    /// one language's text in another's slot.
    /// </summary>
    internal static class W1130BrowserWords
    {
        /// <summary>
        /// Heading text; the other members are its numbered steps, explanations, button captions
        /// and status messages.
        /// </summary>
        internal static string Title { get { return W1101LicenseWords.L("Browserzugang","Доступ через браузер","Browser access","Browsertoegang","Accès par navigateur","Acceso por navegador","Acesso pelo navegador","Πρόσβαση μέσω προγράμματος περιήγησης"); } }
        /// <summary>
        /// First of three numbered step labels. The digit is written into each translation, so
        /// reordering the steps on screen means editing the number in all eight strings of Address,
        /// Pairing and Certificate.
        /// </summary>
        internal static string Address { get { return W1101LicenseWords.L("1. Adresse für den Browser-Arbeitsplatz","1. Адрес для браузерного рабочего места","1. Address for the browser workstation","1. Adres voor de browserwerkplek","1. Adresse du poste navigateur","1. Dirección del puesto del navegador","1. Endereço do posto no navegador","1. Διεύθυνση σταθμού περιήγησης"); } }
        /// <summary>
        /// Label for the workstation code used at sign-in, the second step after the browser user
        /// has the address.
        /// </summary>
        internal static string Pairing { get { return W1101LicenseWords.L("2. Arbeitsplatz-Code für die Anmeldung","2. Код рабочего места для входа","2. Workstation code for sign-in","2. Werkplekcode voor aanmelden","2. Code du poste pour la connexion","2. Código del puesto para iniciar sesión","2. Código do posto para iniciar sessão","2. Κωδικός σταθμού για σύνδεση"); } }
        /// <summary>
        /// Third step label; Trust explains the fingerprint check it refers to.
        /// </summary>
        internal static string Certificate { get { return W1101LicenseWords.L("3. Serverzertifikat beim ersten Zugriff prüfen","3. Проверить сертификат сервера при первом доступе","3. Verify the server certificate on first access","3. Servercertificaat bij eerste toegang controleren","3. Vérifier le certificat du serveur au premier accès","3. Verificar el certificado del servidor al primer acceso","3. Verificar o certificado do servidor no primeiro acesso","3. Ελέγξτε το πιστοποιητικό στην πρώτη πρόσβαση"); } }
        /// <summary>
        /// Lists the preconditions: this computer running, the client on the same LAN or Wi-Fi, a
        /// supported browser and no Internet. It also says that browser and installed clients share
        /// one client limit. The demo figure of 2 is written into every translation, so a change to
        /// that limit has to be repeated in all eight texts.
        /// </summary>
        internal static string Intro { get { return W1101LicenseWords.L(
            "Dieser W1-Rechner muss laufen. Der andere Rechner oder das Tablet muss im selben LAN/WLAN sein. Dort genügt ein unterstützter Browser; Internet ist nicht erforderlich. Browser und installierte Clients teilen sich die gekaufte Clientzahl (Demo: 2 Clients).",
            "Компьютер W1 должен работать. Другой компьютер или планшет должен быть в той же локальной сети. Достаточно поддерживаемого браузера; Интернет не требуется. Браузерные и установленные клиенты используют общую лицензию (демо: 2 клиента).",
            "This W1 computer must be running. Connect the other computer or tablet to the same LAN/Wi-Fi. A supported browser is sufficient; no Internet is required. Browser and installed clients share the licensed client limit (demo: 2 clients).",
            "Deze W1-computer moet aanstaan. Verbind de andere computer of tablet met hetzelfde LAN/wifi. Een ondersteunde browser volstaat; internet is niet nodig. Browser- en geïnstalleerde clients delen de licentielimiet (demo: 2 clients).",
            "Cet ordinateur W1 doit rester allumé. Reliez l’autre ordinateur ou tablette au même réseau local. Un navigateur pris en charge suffit ; Internet n’est pas nécessaire. Tous les clients partagent la limite de licence (démo : 2 clients).",
            "Este equipo W1 debe estar encendido. Conecte el otro equipo o tableta a la misma red local. Basta un navegador compatible; no se requiere Internet. Todos los clientes comparten el límite de licencia (demo: 2 clientes).",
            "Este computador W1 deve estar ligado. Ligue o outro computador ou tablet à mesma rede local. Basta um navegador compatível; não é necessária Internet. Todos os clientes partilham o limite da licença (demo: 2 clientes).",
            "Ο υπολογιστής W1 πρέπει να λειτουργεί. Συνδέστε τον άλλο υπολογιστή ή tablet στο ίδιο τοπικό δίκτυο. Αρκεί υποστηριζόμενο πρόγραμμα περιήγησης, χωρίς Internet. Όλοι οι πελάτες μοιράζονται το όριο άδειας (δοκιμή: 2 πελάτες)."); } }
        /// <summary>
        /// Explains how to check the self-issued local HTTPS certificate: compare the SHA-256
        /// fingerprint in the browser with this window, confirm only on a match and cancel
        /// otherwise, or export the public certificate and trust it on the client. The text says
        /// "this window", so it reads correctly only beside a display of that fingerprint. Every
        /// translation ends by saying Internet Explorer is not supported.
        /// </summary>
        internal static string Trust { get { return W1101LicenseWords.L(
            "W1 verwendet ein eigenes lokales HTTPS-Zertifikat. Vergleichen Sie vor dem ersten Vertrauen den SHA-256-Fingerabdruck im Browser mit diesem Fenster. Nur bei Übereinstimmung bestätigen. Alternativ das öffentliche Zertifikat exportieren und auf dem Client als vertrauenswürdig einrichten. Bei abweichendem Fingerabdruck abbrechen. Internet Explorer wird nicht unterstützt.",
            "W1 использует локальный сертификат HTTPS. Перед доверием сравните отпечаток SHA-256 в браузере с этим окном. Подтверждайте только при совпадении. Можно экспортировать открытый сертификат и настроить доверие на клиенте. При несовпадении отмените. Internet Explorer не поддерживается.",
            "W1 uses its own local HTTPS certificate. Before trusting it, compare the SHA-256 fingerprint in the browser with this window. Confirm only if they match. Alternatively export the public certificate and configure trust on the client. Cancel if the fingerprint differs. Internet Explorer is not supported.",
            "W1 gebruikt een eigen lokaal HTTPS-certificaat. Vergelijk vóór vertrouwen de SHA-256-vingerafdruk in de browser met dit venster. Bevestig alleen bij overeenkomst. U kunt ook het openbare certificaat exporteren en op de client vertrouwen instellen. Annuleer bij verschil. Internet Explorer wordt niet ondersteund.",
            "W1 utilise son propre certificat HTTPS local. Avant de lui faire confiance, comparez son empreinte SHA-256 dans le navigateur à cette fenêtre. Confirmez uniquement si elles correspondent. Vous pouvez exporter le certificat public et configurer la confiance sur le client. Sinon, annulez. Internet Explorer n’est pas pris en charge.",
            "W1 utiliza su propio certificado HTTPS local. Antes de confiar, compare la huella SHA-256 del navegador con esta ventana. Confirme solo si coinciden. También puede exportar el certificado público y configurar la confianza en el cliente. Si difiere, cancele. Internet Explorer no es compatible.",
            "O W1 usa um certificado HTTPS local próprio. Antes de confiar, compare a impressão digital SHA-256 no navegador com esta janela. Confirme apenas se coincidir. Pode exportar o certificado público e configurar a confiança no cliente. Se for diferente, cancele. O Internet Explorer não é suportado.",
            "Το W1 χρησιμοποιεί δικό του τοπικό πιστοποιητικό HTTPS. Πριν το εμπιστευτείτε, συγκρίνετε το SHA-256 στο πρόγραμμα περιήγησης με αυτό το παράθυρο. Επιβεβαιώστε μόνο αν ταιριάζει. Εναλλακτικά εξάγετε το δημόσιο πιστοποιητικό και ρυθμίστε την εμπιστοσύνη στον πελάτη. Διαφορετικά ακυρώστε. Δεν υποστηρίζεται Internet Explorer."); } }
        /// <summary>
        /// Caption for exporting the public certificate, the alternative to comparing fingerprints
        /// that Trust offers.
        /// </summary>
        internal static string Export { get { return W1101LicenseWords.L("Zertifikat exportieren","Экспорт сертификата","Export certificate","Certificaat exporteren","Exporter le certificat","Exportar certificado","Exportar certificado","Εξαγωγή πιστοποιητικού"); } }
        /// <summary>
        /// Caption for saving a browser shortcut.
        /// </summary>
        internal static string Shortcut { get { return W1101LicenseWords.L("Browser-Verknüpfung speichern","Сохранить ярлык браузера","Save browser shortcut","Browsersnelkoppeling opslaan","Enregistrer le raccourci","Guardar acceso directo","Guardar atalho","Αποθήκευση συντόμευσης"); } }
        /// <summary>
        /// Caption for opening the browser; like Export and Shortcut it is a short imperative label
        /// in every language.
        /// </summary>
        internal static string Open { get { return W1101LicenseWords.L("Browser öffnen","Открыть браузер","Open browser","Browser openen","Ouvrir le navigateur","Abrir navegador","Abrir navegador","Άνοιγμα προγράμματος περιήγησης"); } }
        /// <summary>
        /// Caption for setting up network access; NetworkDone and NetworkError are the two outcome
        /// messages that match it.
        /// </summary>
        internal static string Network { get { return W1101LicenseWords.L("Netzwerkfreigabe einrichten","Настроить доступ к сети","Configure network access","Netwerktoegang instellen","Configurer l’accès réseau","Configurar acceso de red","Configurar acesso à rede","Ρύθμιση πρόσβασης δικτύου"); } }
        /// <summary>
        /// Success message naming the private local network, the same private profile that
        /// NetworkError asks the user to check.
        /// </summary>
        internal static string NetworkDone { get { return W1101LicenseWords.L("Netzwerkfreigabe für das private lokale Netz eingerichtet.","Доступ в частной локальной сети настроен.","Access configured for the private local network.","Toegang voor het particuliere lokale netwerk ingesteld.","Accès configuré pour le réseau local privé.","Acceso configurado para la red local privada.","Acesso configurado para a rede local privada.","Ρυθμίστηκε πρόσβαση στο ιδιωτικό τοπικό δίκτυο."); } }
        /// <summary>
        /// Failure message naming the two things to check: Windows administrator approval and a
        /// private network profile.
        /// </summary>
        internal static string NetworkError { get { return W1101LicenseWords.L("Netzwerkfreigabe nicht eingerichtet. Windows-Administratorbestätigung und privates Netzwerkprofil prüfen.","Доступ не настроен. Проверьте подтверждение администратора Windows и частный профиль сети.","Access not configured. Check Windows administrator approval and the private network profile.","Toegang niet ingesteld. Controleer Windows-beheerdersbevestiging en het particuliere netwerkprofiel.","Accès non configuré. Vérifiez l’autorisation administrateur Windows et le profil réseau privé.","Acceso no configurado. Compruebe la autorización de administrador de Windows y el perfil de red privada.","Acesso não configurado. Verifique a autorização de administrador Windows e o perfil de rede privada.","Η πρόσβαση δεν ρυθμίστηκε. Ελέγξτε την έγκριση διαχειριστή Windows και το ιδιωτικό προφίλ δικτύου."); } }
        /// <summary>
        /// Message for when access is unavailable; every translation names the same three things to
        /// check: the W1 server, the network and the licence.
        /// </summary>
        internal static string Missing { get { return W1101LicenseWords.L("Browserzugang noch nicht verfügbar. W1-Server, Netzwerk und Lizenzfreigabe prüfen.","Доступ пока недоступен. Проверьте сервер W1, сеть и лицензию.","Browser access is unavailable. Check the W1 server, network and licence.","Browsertoegang niet beschikbaar. Controleer W1-server, netwerk en licentie.","Accès indisponible. Vérifiez le serveur W1, le réseau et la licence.","Acceso no disponible. Compruebe el servidor W1, la red y la licencia.","Acesso indisponível. Verifique o servidor W1, a rede e a licença.","Η πρόσβαση δεν είναι διαθέσιμη. Ελέγξτε διακομιστή W1, δίκτυο και άδεια."); } }
    }
}
