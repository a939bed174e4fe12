/*
 * Exercises the two-way sync core and the cloud folder that stores its snapshots. Each side's
 * `AppData` is serialized to XML and captured into a snapshot against a shared baseline; snapshots
 * are then merged and applied back onto XML, which is deserialized to check field values. The
 * folder test writes, lists, reads and decodes one snapshot inside a uniquely named temp folder,
 * which the `finally` block deletes again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class CloudSyncTests
    {
        /// <summary>
        /// Serializes with `XmlSerializer`; together with `Data` it gives each side its own
        /// independent copy of the same starting state.
        /// </summary>
        static string Xml(AppData data) { using (var w = new StringWriter()) { new XmlSerializer(typeof(AppData)).Serialize(w, data); return w.ToString(); } }
        static AppData Data(string xml) { using (var r = new StringReader(xml)) return (AppData)new XmlSerializer(typeof(AppData)).Deserialize(r); }

        /// <summary>
        /// The starting state has two clubs and member `m1`, whose record key is `Members/m1` in
        /// every snapshot.
        /// </summary>
        static AppData Start()
        {
            var data = new AppData();
            data.Clubs.Add("SV Nord"); data.Clubs.Add("SV Süd");
            data.Members.Add(new MemberRecord { Id = "m1", FirstName = "Max", LastName = "Muster", Club = "SV Nord" });
            return data;
        }

        [Fact]
        public void ChangesOnBothSidesMergeAndARealConflictIsReported()
        {
            string startXml = Xml(Start());
            // The baseline is captured with no earlier snapshot, for group `G` on device `pc1`;
            // both later captures build on it.
            W2500Snapshot baseline = W2500SyncCore.Capture(startXml, null, "G", "pc1");

            AppData mine = Data(startXml); mine.Members[0].FirstName = "Maximilian";
            W2500Snapshot local = W2500SyncCore.Capture(Xml(mine), baseline, "G", "pc1");
            AppData theirs = Data(startXml); theirs.Members[0].Club = "SV West"; theirs.Clubs.Add("SV West"); theirs.Clubs.Remove("SV Süd");
            W2500Snapshot remote = W2500SyncCore.Capture(Xml(theirs), baseline, "G", "pc2");
            // Each side edited `m1` after the baseline on a different device, and the test expects
            // `Compare` to return 2 for these two clocks.
            Assert.Equal(2, W2500SyncCore.Compare(local.Records.Single(x => x.Key == "Members/m1").Clock, remote.Records.Single(x => x.Key == "Members/m1").Clock));

            var conflicts = new List<W2500Conflict>();
            // The chooser throws, so the test fails if it is ever asked. Edits to different fields
            // (`FirstName` here, `Club` there) must merge without a question.
            W2500Snapshot merged = W2500SyncCore.Merge(local, remote, baseline, c => { throw new InvalidOperationException(); }, conflicts);
            Assert.Empty(conflicts);
            AppData result = Data(W2500SyncCore.ApplyToXml(Xml(mine), merged));
            Assert.Equal("Maximilian", result.Members[0].FirstName);
            Assert.Equal("SV West", result.Members[0].Club);
            // The remote side added `SV West` and removed `SV Süd`, while the local list was
            // unchanged, which leaves `SV Nord`, `SV West`.
            Assert.Equal(new[] { "SV Nord", "SV West" }, result.Clubs);

            // Both sides changed the same field differently: reported, and the chooser decides.
            theirs.Members[0].FirstName = "Moritz";
            // The remote side is recaptured from the same baseline, now with `FirstName` also
            // changed, so both sides hold different values for one field.
            remote = W2500SyncCore.Capture(Xml(theirs), baseline, "G", "pc2");
            // The `conflicts` list is reused and was empty before this call. The chooser answers
            // true, and the check after `ApplyToXml` shows that true keeps the remote value
            // `Moritz`.
            merged = W2500SyncCore.Merge(local, remote, baseline, c => true, conflicts);
            W2500Conflict conflict = Assert.Single(conflicts);
            Assert.Equal("Members/m1", conflict.RecordKey);
            Assert.Equal("FirstName", conflict.Field);
            Assert.Contains("Maximilian", conflict.Local);
            Assert.Contains("Moritz", conflict.Remote);
            Assert.Equal("Moritz", Data(W2500SyncCore.ApplyToXml(Xml(mine), merged)).Members[0].FirstName);

            // A newer version wins without a question, in either order.
            W2500Snapshot later = W2500SyncCore.Capture(W2500SyncCore.ApplyToXml(Xml(mine), merged), merged, "G", "pc1");
            // `later` builds on `merged`, so its clock is newer than `remote`'s. Merging with a
            // null chooser therefore needs no decision, and the conflict count stays at one.
            Assert.Equal("Moritz", Data(W2500SyncCore.ApplyToXml(startXml, W2500SyncCore.Merge(remote, later, baseline, null, conflicts))).Members[0].FirstName);
            Assert.Single(conflicts);
        }

        [Fact]
        public void CloudFolderWritesVerifiedSnapshotsOfItsGroupOnly()
        {
            // A GUID makes the folder name unique per run.
            string folder = Path.Combine(Path.GetTempPath(), "w-cloud-" + Guid.NewGuid().ToString("N"));
            try
            {
                var cloud = new W2500CloudFolder(new W2500Settings { Folder = folder });
                // Listing fails before `Create` has made the folder.
                Assert.Throws<DirectoryNotFoundException>(() => cloud.List("W-sync-"));
                cloud.Create();
                W2500Snapshot snapshot = W2500SyncCore.Capture(Xml(Start()), null, "G", "pc1");
                cloud.WriteVerified("W-sync-1.json", snapshot);
                Assert.Equal(new[] { "W-sync-1.json" }, cloud.List("W-sync-"));
                W2500Snapshot back = W2500SyncCore.Decode(cloud.Read("W-sync-1.json"), "G");
                Assert.Equal(snapshot.SnapshotId, back.SnapshotId);
                // A clock compared with its own decoded copy yields 0.
                Assert.Equal(0, W2500SyncCore.Compare(snapshot.Records[0].Clock, back.Records[0].Clock));
                Assert.Equal("Muster", Data(W2500SyncCore.ApplyToXml(Xml(new AppData()), back)).Members.Single().LastName);
                // A snapshot decoded under another group name is rejected.
                Assert.Throws<InvalidDataException>(() => W2500SyncCore.Decode(cloud.Read("W-sync-1.json"), "andere Gruppe"));
                // A relative path that leads out of the cloud folder is refused.
                Assert.Throws<ArgumentException>(() => cloud.Read("../w-wettkaempfe.xml"));
            }
            finally { if (Directory.Exists(folder)) Directory.Delete(folder, true); }
        }
    }
}
