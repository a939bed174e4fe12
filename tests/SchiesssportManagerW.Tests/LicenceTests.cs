/*
 * Tests the trial licence, the refusal of unlock codes and of licence files whose signature cannot
 * be verified, the saving and reloading of an activation request, and the atomic save of the
 * competition data. Each test works in its own subfolder of a temporary product root that
 * TestProductRoot sets up once per test run, so no test reads or writes the real data folder. The
 * static constructor of LicenceTests reads TestProductRoot.Path, which runs its initializer before
 * any test body calls into the licence or data code. Trial state files are written by hand as
 * key=value lines ending in \n.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    /// <summary>
    /// Puts the product root (and with it the data folder DATEN) of this test run into a fresh
    /// temporary folder, before anything validates and caches the real one.
    /// </summary>
    internal static class TestProductRoot
    {
        /// <summary>
        /// Initialised once, on first access to any member of the class; the test classes read it
        /// in their static constructors so that the override is in place before program code first
        /// asks for the product root.
        /// </summary>
        internal static readonly string Path = Create();

        private static string Create()
        {
            // A GUID in the name keeps separate test runs from sharing one root.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "w-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            W1101Installation.ProductRootOverride = root;
            // After the override is set, the private static field validatedProductRoot is set to
            // null, so a value stored there earlier is not used further; if the field is renamed,
            // GetField returns null, SetValue throws, and the type initializer fails for every
            // test that touches TestProductRoot.
            typeof(W1703DataSeparation).GetField("validatedProductRoot", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return root;
        }

        /// <summary>
        /// Computed again on each read; unlike the folders from NewFolder it is shared by all tests
        /// of the run.
        /// </summary>
        internal static string DataRoot { get { return W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder); } }

        internal static string NewFolder()
        {
            // Each call gives a new, empty folder under the root, so tests that write the same
            // file name, such as lizenz-w1703.dat or W.wliz, never see each other's files.
            string folder = System.IO.Path.Combine(Path, "t-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    public class LicenceTests
    {
        /// <summary>
        /// Reads Path only to run the TestProductRoot initializer before the first test; the
        /// assertion can fail only if Create returned null.
        /// </summary>
        static LicenceTests() { Assert.NotNull(TestProductRoot.Path); }

        /// <summary>
        /// Round-trip format "o" in the invariant culture, the same text the rollback test later
        /// looks for in the state file.
        /// </summary>
        private static string Utc(DateTime value) { return value.ToString("o", CultureInfo.InvariantCulture); }

        private static string TrialFile(DateTime first, DateTime last)
        {
            string file = System.IO.Path.Combine(TestProductRoot.NewFolder(), "lizenz-w1703.dat");
            // A state file with both times given and no unlock; the keys are those the expiry and
            // rollback tests change or read back.
            File.WriteAllText(file, "FORMAT=W1703-TESTZEIT-1\nFIRST_START_UTC=" + Utc(first) + "\nLAST_RUN_UTC=" + Utc(last) + "\nEXTENSIONS_USED=0\nFULL_VERSION=0\n");
            return file;
        }

        [Fact]
        public void FreshTrialHasTheEditionsDaysAndKeepsItsFirstStart()
        {
            // The file does not exist yet; the test expects Evaluate to create it and to start the
            // trial with the full BaseDays.
            string file = System.IO.Path.Combine(TestProductRoot.NewFolder(), "lizenz-w1703.dat");
            W1703LicenseStatus first = W1703LicenseManager.Evaluate(file);
            Assert.Equal(W1703EditionConfig.BaseDays, first.DaysRemaining);
            Assert.False(first.IsExpired);
            Assert.False(first.ClockRollbackDetected);
            Assert.True(File.Exists(file));
            // A second evaluation of the now existing file must read the stored first start back
            // instead of setting a new one, so the expiry stays the same.
            W1703LicenseStatus again = W1703LicenseManager.Evaluate(file);
            Assert.Equal(first.FirstStartUtc, again.FirstStartUtc);
            Assert.Equal(first.ExpiresUtc, again.ExpiresUtc);
        }

        [Fact]
        public void TrialPastItsEndClockSetBackOrBrokenStateIsExpired()
        {
            DateTime now = DateTime.UtcNow;
            // First start 46 days ago and last run yesterday: the test expects this to be past the
            // trial end, with 0 days left and no rollback, since the last run lies before the
            // current time.
            W1703LicenseStatus over = W1703LicenseManager.Evaluate(TrialFile(now.AddDays(-46), now.AddDays(-1)));
            Assert.True(over.IsExpired);
            Assert.Equal(0, over.DaysRemaining);
            Assert.False(over.ClockRollbackDetected);

            // A last run two days ahead means the clock now reads earlier than a start already
            // recorded; Evaluate is expected to flag that and treat the trial as expired.
            string rolledBack = TrialFile(now.AddDays(-5), now.AddDays(2));
            W1703LicenseStatus back = W1703LicenseManager.Evaluate(rolledBack);
            Assert.True(back.ClockRollbackDetected);
            Assert.True(back.IsExpired);
            // The latest start is not moved back to the wrong clock.
            Assert.Contains("LAST_RUN_UTC=" + Utc(now.AddDays(2)), File.ReadAllText(rolledBack));

            string broken = System.IO.Path.Combine(TestProductRoot.NewFolder(), "lizenz-w1703.dat");
            // An unparsable first start and missing keys: the state must count as expired.
            File.WriteAllText(broken, "FORMAT=W1703-TESTZEIT-1\nFIRST_START_UTC=irgendwann\n");
            Assert.True(W1703LicenseManager.Evaluate(broken).IsExpired);
            // The file must be left exactly as written, so Evaluate did not rewrite it, for
            // example into a new trial state.
            Assert.Equal("FORMAT=W1703-TESTZEIT-1\nFIRST_START_UTC=irgendwann\n", File.ReadAllText(broken));
        }

        [Fact]
        public void NoUnlockCodeUnlocksAnything()
        {
            string file = System.IO.Path.Combine(TestProductRoot.NewFolder(), "lizenz-w1703.dat");
            W1703LicenseManager.Evaluate(file);
            // Empty, blank, short words, a zero pattern, a random GUID and the FullVersionHash
            // value itself; each must give the result text INVALID.
            foreach (string code in new[] { "", "   ", "FULL", "EXT1", "0000-0000-0000", Guid.NewGuid().ToString(), W1703EditionConfig.FullVersionHash })
                Assert.Equal("INVALID", W1703LicenseManager.ApplyCode(file, code));
            // After all attempts the state must be unchanged: no full version, no extensions and
            // still the full BaseDays.
            W1703LicenseStatus status = W1703LicenseManager.Evaluate(file);
            Assert.False(status.FullVersion);
            Assert.Equal(0, status.ExtensionsUsed);
            Assert.Equal(W1703EditionConfig.BaseDays, status.DaysRemaining);

            // A state file that claims an unlock this edition has no code for unlocks nothing.
            string claimed = TrialFile(DateTime.UtcNow.AddDays(-50), DateTime.UtcNow.AddDays(-1));
            // Raises the counters in the text itself; with a first start 50 days back the trial is
            // over, so only a FULL_VERSION=1 taken at face value could give a status that is not
            // expired.
            File.WriteAllText(claimed, File.ReadAllText(claimed).Replace("EXTENSIONS_USED=0", "EXTENSIONS_USED=2").Replace("FULL_VERSION=0", "FULL_VERSION=1"));
            W1703LicenseStatus edited = W1703LicenseManager.Evaluate(claimed);
            Assert.True(edited.IsExpired && !edited.FullVersion);
        }

        /// <summary>
        /// UTF-8 bytes before Base64, so the ß in the street name is encoded as two bytes.
        /// </summary>
        private static string B64(string text) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)); }

        /// <summary>
        /// A licence in the exact format of the parsers, for this installation, with a
        /// well-formed RSA-3072-sized signature that no key of this program can verify.
        /// </summary>
        private static string Licence(bool v6)
        {
            // The same fixed time is used for VALID_FROM_UTC and ISSUED_UTC.
            string issued = "2025-01-02T03:04:05Z";
            // Version, build and installation id come from the running program, so these fields
            // match this installation and the refusal the test expects comes from the signature
            // check.
            var lines = new System.Collections.Generic.List<string> {
                "FORMAT=BS-LIZENZ-" + (v6 ? "6" : "5"), "PRODUCT=W", "VISIBLE_VERSION=" + W1703EditionConfig.UpdateTransportVersion, "BUILD=" + W1703EditionConfig.InternalVersion,
                "ROLE=MAIN", "INSTALLATION_ID=" + W6320ProLicense.InstallationId, "SHOOTER_ID=-", "LICENSE_ID=L-2025-1", "CUSTOMER_ID=K-1",
                "FIRST_NAME_B64=" + B64("Max"), "LAST_NAME_B64=" + B64("Muster"), "FULL_NAME_B64=" + B64("Max Muster"), "STREET_B64=" + B64("Hauptstraße 1"),
                "POSTAL_CODE_B64=" + B64("12345"), "CITY_B64=" + B64("Musterstadt"), "EMAIL_B64=", "PHONE_B64=", "ORGANIZATION_NAME_B64=" + B64("SV Muster"),
                "ORGANIZATION_POSTAL_CODE_B64=", "ORGANIZATION_CITY_B64=", "ORGANIZATION_EMAIL_B64=" };
            // Format 6 adds the policy and logo lines between the organisation lines and the
            // licence type; format 5 has none of them.
            if (v6) lines.AddRange(new[] { "NAME_POLICY=EDITABLE", "ADDRESS_POLICY=EDITABLE", "ORGANIZATION_POLICY=FIXED", "LOGO_POLICY=LICENSE_FIXED", "LOGO_LEFT_PNG_B64=", "LOGO_RIGHT_PNG_B64=" });
            // 384 bytes are the length of an RSA-3072 signature; the bytes follow a fixed
            // arithmetic pattern, giving well-formed Base64 of that size that no key produced.
            lines.AddRange(new[] { "LICENSE_TYPE=VOLLVERSION", "ADDITIONAL_WORKSTATIONS=2", "SERVER_PERMISSION=1", "VALID_FROM_UTC=" + issued, "VALID_UNTIL_UTC=-",
                "ISSUED_UTC=" + issued, "SIGNATURE_ALGORITHM=RSA-SHA256", "SIGNATURE=" + Convert.ToBase64String(Enumerable.Range(0, 384).Select(i => (byte)(i * 7 + 1)).ToArray()) });
            // Every line ends in \n, the last one included.
            return string.Join("\n", lines) + "\n";
        }

        [Fact]
        public void LicenceFilesWithAnUnverifiableSignatureAreRefused()
        {
            // Both formats, 5 and 6, must be recognised as licences and then refused with the
            // signature message.
            foreach (bool v6 in new[] { false, true })
            {
                string path = System.IO.Path.Combine(TestProductRoot.NewFolder(), "W.wliz");
                // UTF-8 without byte order mark, so the first line starts directly with FORMAT=.
                File.WriteAllText(path, Licence(v6), new UTF8Encoding(false));
                W6320ActivationImportResult result = W6320Activation.ImportFile(path);
                Assert.True(result.Recognized);
                Assert.False(result.Success);
                Assert.Equal("Die digitale Signatur der W-Lizenz ist ungueltig.", result.Message);
                // A refused import must leave the program unactivated and in demo output.
                Assert.False(W6320Activation.IsActivated);
                Assert.True(W6320DemoOutput.IsDemo);
            }
            // Text without licence lines must not even be recognised, which sets this case apart
            // from the refused signature above.
            string other = System.IO.Path.Combine(TestProductRoot.NewFolder(), "W.wliz");
            File.WriteAllText(other, "kein Lizenzinhalt\n");
            Assert.False(W6320Activation.ImportFile(other).Recognized);
        }

        [Fact]
        public void ActivationRequestIsSavedAsLzmreqAndReadBack()
        {
            // The store works in the shared DataRoot, so a second store on the same root can read
            // back what this one saved.
            var store = new W2000ActivationRequestStore(TestProductRoot.DataRoot);
            var profile = new W2000ActivationProfile { FirstName = "Max", LastName = "Muster", OrganizationName = "SV Muster", Email = "max@example.org" };
            string id = W6320ProLicense.InstallationId;
            // The version the licence centre passes ("Neue Anfrage erstellen").
            W2000PendingActivationRequest pending = store.PrepareRequest(profile, id, W1703EditionConfig.UpdateTransportVersion, "A02533", 2, "", true, null);
            string file = System.IO.Path.Combine(TestProductRoot.NewFolder(), "W-" + pending.RequestId + ".lzmreq");
            store.ExportPending(file, pending.RequestId, id, null);
            string text = File.ReadAllText(file, Encoding.UTF8);
            // The exported file must hold exactly the request text kept in the pending request.
            Assert.Equal(pending.RequestText, text);
            Assert.Contains("INSTALLATION_ID=" + id + "\n", text);
            Assert.Contains("KIND=ACTIVATION\n", text);
            // LoadPending runs on a new store instance, so it can only find the request through
            // what was written under DataRoot.
            W2000PendingActivationRequest again = new W2000ActivationRequestStore(TestProductRoot.DataRoot).LoadPending(id, null);
            Assert.Equal(pending.RequestId, again.RequestId);
            Assert.Equal(2, again.AdditionalClients);
            Assert.Equal("SV Muster", store.LoadProfile(null).OrganizationName);
        }

        [Fact]
        public void AppDataRoundTripsThroughTheAtomicSave()
        {
            // In a folder of its own: a single store file in the data folder would stop the next start of MainForm.
            string path = System.IO.Path.Combine(TestProductRoot.NewFolder(), System.IO.Path.GetFileName(W1703DataSeparation.WCompetitionFile(W1703EditionConfig.DataSubfolder)));
            AppData data = new AppData();
            data.Clubs.Add("SV Muster");
            // First save; the second save below must move this content to path.bak.
            W1703DataSeparation.SaveAtomic(data, path);
            data.Clubs.Add("SG Beispiel");
            W1703DataSeparation.SaveAtomic(data, path);
            // The main file holds both clubs, the backup only the first, and no path.tmp may be
            // left behind.
            Assert.Equal(new[] { "SV Muster", "SG Beispiel" }, W1703DataSeparation.TryLoad(path).Clubs);
            Assert.Equal(new[] { "SV Muster" }, W1703DataSeparation.TryLoad(path + ".bak").Clubs);
            Assert.False(File.Exists(path + ".tmp"));
        }
    }
}
