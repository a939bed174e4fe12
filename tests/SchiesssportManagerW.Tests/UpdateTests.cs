/*
 * Starts the Python stub update server as a child process, serving a one-file package, and points
 * W2300AutoUpdate at it through the feed environment variable. It checks that an equal version
 * finds no update and that an older one finds the package. It also checks that download and
 * verification unpack the installer next to the archive, and that a changed expected hash is
 * refused without leaving files behind. The finally block restores the variable and kills the
 * server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class UpdateTests : DataTestFolder
    {
        [Fact]
        public void UpdateIsFoundOnTheStubServerAndAPackageWithAnotherHashIsRefused()
        {
            // Walks up from the test output directory until a parent holds stubs/update-server.py;
            // root becomes null if none does.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (root != null && !File.Exists(Path.Combine(root, "stubs", "update-server.py"))) root = Path.GetDirectoryName(root);
            Assert.NotNull(root);
            string input = Path.Combine(folder, "paket");
            Directory.CreateDirectory(input);
            // The package contains one script, whose text is compared after it has been unpacked.
            File.WriteAllText(Path.Combine(input, "W-Update.ps1"), "# Testpaket");
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "update-server.py") + "\" \"" + input + "\" --version 9.1.0.0 --display 9.1-TEST --port 0")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // The previous feed value is kept so that the finally block can put it back.
            string previous = Environment.GetEnvironmentVariable(W2300AutoUpdate.FeedSetting);
            using (Process server = Process.Start(start))
            {
                try
                {
                    // Standard error is drained asynchronously, so a full pipe cannot stall the
                    // server.
                    server.ErrorDataReceived += delegate { };
                    server.BeginErrorReadLine();
                    // The first line on standard output is "READY <url>", and reading it waits
                    // until the server is listening.
                    string ready = server.StandardOutput.ReadLine() ?? "";
                    Assert.StartsWith("READY http://127.0.0.1:", ready);
                    // Substring(6) drops "READY " and leaves only the feed URL.
                    Environment.SetEnvironmentVariable(W2300AutoUpdate.FeedSetting, ready.Substring(6));
                    // A running version equal to the offered one yields no update.
                    Assert.Null(W2300AutoUpdate.Check(new Version("9.1.0.0"), CancellationToken.None));
                    W2300UpdatePackage package = W2300AutoUpdate.Check(new Version("7.10.2533.0"), CancellationToken.None);
                    Assert.Equal("9.1-TEST", package.DisplayVersion);
                    W2300VerifiedUpdate update = W2300AutoUpdate.DownloadAndVerify(package, Path.Combine(folder, "W-Updates"), CancellationToken.None, null);
                    Assert.Equal("# Testpaket", File.ReadAllText(update.InstallerPath));
                    // The installer is unpacked into a "Paket" folder beside the downloaded
                    // archive.
                    Assert.Equal(Path.GetDirectoryName(update.InstallerPath), Path.Combine(Path.GetDirectoryName(update.ArchivePath), "Paket"));

                    package.Sha256 = new string('0', 64);
                    // The expected hash no longer matches the download, so verification throws.
                    Assert.Throws<InvalidDataException>(() => W2300AutoUpdate.DownloadAndVerify(package, Path.Combine(folder, "W-Updates-2"), CancellationToken.None, null));
                    // After the refusal the target folder exists but holds no files, not even the
                    // archive.
                    Assert.Empty(Directory.GetFiles(Path.Combine(folder, "W-Updates-2"), "*", SearchOption.AllDirectories));
                }
                finally
                {
                    Environment.SetEnvironmentVariable(W2300AutoUpdate.FeedSetting, previous);
                    if (!server.HasExited) server.Kill();
                }
            }
        }
    }
}
