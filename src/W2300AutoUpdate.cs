using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// One update offered by the feed: version, package address, size and SHA-256, and the
    /// installer entry inside the package (beside which W-Update.ps1 must sit).
    /// </summary>
    internal sealed class W2300UpdatePackage
    {
        internal Version Version;
        internal string DisplayVersion;
        internal Uri PackageUri;
        internal long Size;
        internal string Sha256;
        internal string Installer;
    }

    /// <summary>
    /// A downloaded package whose size and SHA-256 matched the feed, unpacked beside the archive.
    /// </summary>
    internal sealed class W2300VerifiedUpdate
    {
        internal W2300UpdatePackage Package;
        internal string ArchivePath;
        internal string InstallerPath;
    }

    /// <summary>
    /// Asks the update server for the newest version and downloads and checks its package. The
    /// feed address is the setting W2300_UPDATE_FEED (environment variable, http or https);
    /// without it no check talks to any server. The feed is JSON:
    /// {"version":"7.10.2600.0","displayVersion":"2.0.1-R1","package":"ww.zip","size":n,"sha256":hex,"installer":"W-Update.ps1"},
    /// the package address taken relative to the feed address. Installing stays with
    /// W2300AutoUpdateUi (Windows only).
    /// </summary>
    internal static class W2300AutoUpdate
    {
        internal const string FeedSetting = "W2300_UPDATE_FEED";

        /// <summary>
        /// Returns the offered package when its version is newer than current, otherwise null.
        /// </summary>
        internal static W2300UpdatePackage Check(Version current, CancellationToken cancellation)
        {
            string address = (Environment.GetEnvironmentVariable(FeedSetting) ?? "").Trim();
            Uri feed;
            if (!Uri.TryCreate(address, UriKind.Absolute, out feed) || (feed.Scheme != Uri.UriSchemeHttp && feed.Scheme != Uri.UriSchemeHttps))
                throw new InvalidOperationException("Für die Updateprüfung ist keine gültige Update-Adresse eingestellt (" + FeedSetting + ").");
            Dictionary<string, object> values;
            using (MemoryStream buffer = new MemoryStream())
            {
                Download(feed, buffer, 65536, cancellation, null);
                values = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(new System.Text.UTF8Encoding(false, true).GetString(buffer.ToArray()));
            }
            Func<string, string> text = key => { object value; return values != null && values.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture).Trim() : ""; };
            Version version; long size; Uri package;
            if (!Version.TryParse(text("version"), out version) || !long.TryParse(text("size"), NumberStyles.None, CultureInfo.InvariantCulture, out size) || size <= 0
                || !Regex.IsMatch(text("sha256"), "^[0-9a-fA-F]{64}$") || text("package").Length == 0 || !Uri.TryCreate(feed, text("package"), out package)
                || (package.Scheme != Uri.UriSchemeHttp && package.Scheme != Uri.UriSchemeHttps))
                throw new InvalidDataException("Die Antwort des Updateservers ist unvollständig oder ungültig.");
            if (current != null && version <= current) return null;
            return new W2300UpdatePackage
            {
                Version = version, DisplayVersion = text("displayVersion").Length > 0 ? text("displayVersion") : version.ToString(), PackageUri = package, Size = size,
                Sha256 = text("sha256").ToLowerInvariant(), Installer = text("installer").Length > 0 ? text("installer") : "W-Update.ps1"
            };
        }

        /// <summary>
        /// Downloads into stagingRoot\version\, refuses a package whose size or SHA-256 differs
        /// from the feed (the file is deleted), then unpacks it into Paket\ beside the archive.
        /// Entries that would leave that folder refuse the package.
        /// </summary>
        internal static W2300VerifiedUpdate DownloadAndVerify(W2300UpdatePackage package, string stagingRoot, CancellationToken cancellation, IProgress<int> progress)
        {
            if (package == null) throw new ArgumentNullException("package");
            string folder = Path.Combine(Path.GetFullPath(stagingRoot), package.Version == null ? "update" : package.Version.ToString());
            Directory.CreateDirectory(folder);
            string name = Path.GetFileName(package.PackageUri.AbsolutePath);
            string archive = Path.Combine(folder, string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? "ww.zip" : name);
            string hash;
            try
            {
                using (FileStream output = new FileStream(archive, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    Download(package.PackageUri, output, package.Size, cancellation, value => { if (progress != null) progress.Report((int)(value * 100 / package.Size)); });
                    output.Position = 0;
                    using (SHA256 sha = SHA256.Create()) hash = string.Concat(sha.ComputeHash(output).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
                    if (output.Length != package.Size || hash != package.Sha256)
                        throw new InvalidDataException("Das Updatepaket ist beschädigt oder verändert: Größe oder SHA-256-Prüfsumme stimmt nicht mit dem Updateserver überein.");
                }
            }
            catch { try { File.Delete(archive); } catch { } throw; }
            string unpacked = Path.Combine(folder, "Paket");
            if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
            string root = Path.GetFullPath(unpacked) + Path.DirectorySeparatorChar;
            using (ZipArchive zip = new ZipArchive(File.OpenRead(archive), ZipArchiveMode.Read))
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    cancellation.ThrowIfCancellationRequested();
                    string target = Path.GetFullPath(Path.Combine(unpacked, entry.FullName.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar)));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Das Updatepaket enthält einen ungültigen Pfad: " + entry.FullName);
                    if (entry.FullName.EndsWith("/", StringComparison.Ordinal)) { Directory.CreateDirectory(target); continue; }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            string installer = Path.GetFullPath(Path.Combine(unpacked, package.Installer.Replace('/', Path.DirectorySeparatorChar)));
            if (!installer.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(installer))
                throw new InvalidDataException("Im Updatepaket fehlt " + package.Installer + ".");
            if (progress != null) progress.Report(100);
            return new W2300VerifiedUpdate { Package = package, ArchivePath = archive, InstallerPath = installer };
        }

        /// <summary>
        /// Copies the response body into target; more than limit bytes refuse the download.
        /// Cancelling aborts the request.
        /// </summary>
        private static void Download(Uri address, Stream target, long limit, CancellationToken cancellation, Action<long> progress)
        {
            cancellation.ThrowIfCancellationRequested();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            request.Timeout = 20000; request.ReadWriteTimeout = 20000; request.UserAgent = "W-Update/" + W1703EditionConfig.TechnicalVersion;
            using (cancellation.Register(request.Abort))
            {
                try
                {
                    using (WebResponse response = request.GetResponse())
                    using (Stream body = response.GetResponseStream())
                    {
                        byte[] buffer = new byte[81920]; long total = 0; int read;
                        while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            cancellation.ThrowIfCancellationRequested();
                            total += read;
                            if (total > limit) throw new InvalidDataException("Der Updateserver liefert mehr Daten als angekündigt.");
                            target.Write(buffer, 0, read);
                            if (progress != null) progress(total);
                        }
                    }
                }
                catch (WebException) when (cancellation.IsCancellationRequested) { throw new OperationCanceledException(cancellation); }
            }
        }
    }

    /// <summary>
    /// The splash sound: the embedded W1131Combined.Audio.wav (PCM), cut to the splash duration
    /// and played from any second, so a paused splash resumes its sound in step. Where no sound
    /// device exists the player stays silent; nothing here stops the splash.
    /// </summary>
    internal sealed class W2300StartupAudio : IDisposable
    {
        private static readonly bool DeviceAvailable = FindDevice();
        private readonly byte[] format;
        private readonly byte[] samples;
        private readonly int bytesPerSecond, blockAlign;
        private SoundPlayer player;
        private MemoryStream stream;

        internal W2300StartupAudio(double durationSeconds)
        {
            byte[] wave;
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(W1131CombinedSplashForm.AudioResource))
            {
                if (resource == null) throw new InvalidOperationException("Startton-Ressource fehlt: " + W1131CombinedSplashForm.AudioResource);
                using (MemoryStream copy = new MemoryStream()) { resource.CopyTo(copy); wave = copy.ToArray(); }
            }
            if (wave.Length < 12 || BitConverter.ToUInt32(wave, 0) != 0x46464952 || BitConverter.ToUInt32(wave, 8) != 0x45564157) throw new InvalidDataException("Der Startton ist keine WAV-Datei.");
            for (int position = 12; position + 8 <= wave.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(wave, position, 4);
                int length = (int)Math.Min(BitConverter.ToUInt32(wave, position + 4), (uint)(wave.Length - position - 8));
                if (id == "fmt " && length >= 16) { format = new byte[length]; Array.Copy(wave, position + 8, format, 0, length); }
                if (id == "data") { samples = new byte[length]; Array.Copy(wave, position + 8, samples, 0, length); }
                position += 8 + length + (length & 1);
            }
            if (format == null || samples == null || BitConverter.ToUInt16(format, 0) != 1) throw new InvalidDataException("Der Startton ist kein PCM-WAV.");
            bytesPerSecond = BitConverter.ToInt32(format, 8); blockAlign = Math.Max(1, (int)BitConverter.ToUInt16(format, 12));
            long limit = (long)(Math.Max(0, durationSeconds) * bytesPerSecond) / blockAlign * blockAlign;
            if (limit < samples.Length) Array.Resize(ref samples, (int)limit);
        }

        /// <summary>
        /// Starts the sound at the given second (block aligned); past the end nothing plays.
        /// </summary>
        internal void PlayFrom(double seconds)
        {
            Stop();
            if (!DeviceAvailable) return;
            long offset = (long)(Math.Max(0, seconds) * bytesPerSecond) / blockAlign * blockAlign;
            if (offset >= samples.Length) return;
            int length = samples.Length - (int)offset;
            stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0x46464952); writer.Write(4 + 8 + format.Length + 8 + length); writer.Write(0x45564157);
            writer.Write(0x20746D66); writer.Write(format.Length); writer.Write(format);
            writer.Write(0x61746164); writer.Write(length); writer.Write(samples, (int)offset, length);
            writer.Flush(); stream.Position = 0;
            try { player = new SoundPlayer(stream); player.Play(); }
            catch { Stop(); }
        }

        internal void Stop()
        {
            try { if (player != null) { player.Stop(); player.Dispose(); } } catch { }
            player = null;
            if (stream != null) stream.Dispose();
            stream = null;
        }

        public void Dispose() { Stop(); }

        /// <summary>
        /// Windows: a wave output device exists. Elsewhere Mono's SoundPlayer plays through ALSA,
        /// so an ALSA playback device must exist; without one ALSA would only print errors.
        /// </summary>
        private static bool FindDevice()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) return waveOutGetNumDevs() > 0;
                return Directory.Exists("/dev/snd") && Directory.GetFiles("/dev/snd", "pcmC*p").Length > 0;
            }
            catch { return false; }
        }

        [System.Runtime.InteropServices.DllImport("winmm.dll")]
        private static extern uint waveOutGetNumDevs();
    }
}
