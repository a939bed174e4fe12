/*
 * Turns the licence situation of this workstation into one guide state and then into one line of
 * status text for the licence centre. ReadState collects the flags and leaves the decision to
 * W1130GuidePolicy.Resolve. LicenseCenterStatusText maps each state it knows to a text in eight
 * languages through W1101LicenseWords.L. Any other state falls through to the trial in
 * lizenz-w1703.dat.
 */
using System;
using System.IO;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Reads the licence situation of this installation into the guide states of
    /// W1130GuidePolicy and words it for the licence centre.
    /// </summary>
    internal static class W1130ActivationGuide
    {
        internal static W1130GuideState ReadState()
        {
            // The flag appears twice in the Resolve call. It is passed on its own, and it also
            // gates the connection flag, so the connection flag is always false on a W1
            // workstation.
            bool client = W1703InstalledRole.IsW2;
            // The length test below treats any non-empty failure text as a licence problem.
            string failure = W6320Activation.LoadFailure;
            // A W2 client learns of a revoked server licence only through the server, which
            // reports no such state, and it holds no licence file of its own.
            return W1130GuidePolicy.Resolve(true, client, W1101LicenseMove.IsDeactivated, false,
                failure.Length > 0, false, W6320Activation.IsFullVersion, client && W6100MultiUser.ClientConnectionHealthy);
        }

        internal static string LicenseCenterStatusText()
        {
            // ReadState is called once, but the LicenseProblem case reads LoadFailure again to
            // quote the reason after the caption.
            switch (ReadState())
            {
                // The licence id follows the caption after a middle dot, for example "Full version
                // activated · " plus the id.
                case W1130GuideState.Full:
                    return W1101LicenseWords.L("Vollversion freigeschaltet", "Полная версия активирована", "Full version activated", "Volledige versie geactiveerd", "Version complète activée", "Versión completa activada", "Versão completa ativada", "Η πλήρης έκδοση ενεργοποιήθηκε") + " · " + W6320Activation.Current.LicenseId;
                // Both deactivation states share one read-only text, whether this workstation was
                // deactivated or the server was.
                case W1130GuideState.Deactivated:
                case W1130GuideState.ServerDeactivated:
                    return W1101LicenseWords.L("Für den Lizenzumzug deaktiviert – Nur-Lesen", "Деактивировано для переноса лицензии – только чтение", "Deactivated for the licence move – read-only", "Gedeactiveerd voor licentieverhuizing – alleen lezen", "Désactivé pour le transfert de licence – lecture seule", "Desactivado para el traslado de licencia – solo lectura", "Desativado para a transferência da licença – só leitura", "Απενεργοποιήθηκε για μεταφορά άδειας – μόνο ανάγνωση");
                case W1130GuideState.LicenseProblem:
                    return W1101LicenseWords.L("Die gespeicherte Lizenzdatei wurde nicht anerkannt:", "Сохранённый файл лицензии не принят:", "The stored licence file was not accepted:", "Het opgeslagen licentiebestand is niet geaccepteerd:", "Le fichier de licence enregistré n’a pas été accepté :", "El archivo de licencia guardado no fue aceptado:", "O ficheiro de licença guardado não foi aceite:", "Το αποθηκευμένο αρχείο άδειας δεν έγινε δεκτό:") + " " + W6320Activation.LoadFailure;
                case W1130GuideState.ClientDemo:
                    return W1101LicenseWords.L("W2-Arbeitsplatz · Lizenz über den W1-Hauptarbeitsplatz", "Рабочее место W2 · лицензия через главное место W1", "W2 workstation · licensed through the W1 main workstation", "W2-werkplek · licentie via de W1-hoofdwerkplek", "Poste W2 · licence via le poste principal W1", "Puesto W2 · licencia a través del puesto principal W1", "Posto W2 · licença através do posto principal W1", "Σταθμός W2 · άδεια μέσω του κύριου σταθμού W1");
                case W1130GuideState.ClientWaiting:
                    return W1101LicenseWords.L("W2-Arbeitsplatz · wartet auf die Verbindung zum W1-Hauptarbeitsplatz", "Рабочее место W2 · ожидание связи с главным местом W1", "W2 workstation · waiting for the connection to the W1 main workstation", "W2-werkplek · wacht op verbinding met de W1-hoofdwerkplek", "Poste W2 · en attente de connexion au poste principal W1", "Puesto W2 · esperando la conexión con el puesto principal W1", "Posto W2 · a aguardar ligação ao posto principal W1", "Σταθμός W2 · αναμονή σύνδεσης με τον κύριο σταθμό W1");
                case W1130GuideState.Checking:
                    return W1101LicenseWords.L("Lizenz wird geprüft …", "Проверка лицензии …", "Checking the licence …", "Licentie wordt gecontroleerd …", "Vérification de la licence …", "Comprobando la licencia …", "A verificar a licença …", "Έλεγχος άδειας …");
            }
            // W1703LicenseManager.Evaluate creates the trial file with the current time as first
            // start if it is missing. It also moves the latest start forward, so this status call
            // can start or advance the trial record.
            W1703LicenseStatus trial = W1703LicenseManager.Evaluate(Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), "lizenz-w1703.dat"));
            // IsExpired is also set by a clock rollback or by a state file that cannot be read or
            // written, and in those cases the text still says the trial has expired.
            if (trial.IsExpired)
                return W1703EditionConfig.EditionText + " · " + W1101LicenseWords.L("Testzeit abgelaufen – Nur-Lesen", "Пробный период истёк – только чтение", "Trial expired – read-only", "Proefperiode verlopen – alleen lezen", "Période d’essai expirée – lecture seule", "Periodo de prueba vencido – solo lectura", "Período de teste expirado – só leitura", "Η δοκιμαστική περίοδος έληξε – μόνο ανάγνωση");
            // DaysRemaining is rounded up. For example, 2.3 days left gives "3 day(s) left".
            return W1703EditionConfig.EditionText + " · " + string.Format(W1101LicenseWords.L("noch {0} Tag(e)", "осталось дней: {0}", "{0} day(s) left", "nog {0} dag(en)", "encore {0} jour(s)", "quedan {0} día(s)", "faltam {0} dia(s)", "απομένουν {0} ημέρες"), trial.DaysRemaining);
        }
    }
}
