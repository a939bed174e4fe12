/*
 * Builds an M-TO-W exchange package as a JSON string, computing the content and package checksums
 * as W1101Exchange does. It then checks that Preview takes a correct package as a new record, and
 * refuses one whose package checksum is wrong. It also checks that the JSON parser names the
 * position of a syntax error.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class SmxExchangeTests
    {
        // An extended M-TO-W package with one total-mode result, its content and package checksums
        // taken the way the phone app takes them.
        static string Package(bool breakChecksum)
        {
            // The snapshot is a single total-mode training record scoring 371 out of a maximum of
            // 400.
            string snapshot = "{\"type\":\"training\",\"date\":\"2026-05-01\",\"disciplineId\":\"d-1\",\"inputMode\":\"total\",\"totalScore\":\"371\",\"shotValues\":[],"
                + "\"recordStatus\":\"aktiv\",\"ruleSnapshot\":{\"snapshotVersion\":1,\"disciplineId\":\"d-1\",\"maximumScore\":400}}";
            // ContentChecksum is the hash of the snapshot's canonical form; it must match for the
            // record to be accepted.
            string content = W1101Exchange.Hash(W1101Exchange.Canonical(SmxJsonParser.Parse(snapshot)));
            string body = "{\"Extension\":\"" + W1101Exchange.Extension + "\",\"Direction\":\"M-TO-W\",\"ExportId\":\"exp-1\",\"Sender\":{\"Id\":\"shooter-1\",\"FirstName\":\"Eva\"},"
                + "\"Records\":[{\"Id\":\"rec-1\",\"Revision\":1,\"ShooterId\":\"shooter-1\",\"Origin\":{\"System\":\"M\",\"RecordId\":\"m-1\",\"ShooterId\":\"shooter-1\"},"
                + "\"BaseRevision\":0,\"BaseChecksum\":\"\",\"ContentChecksum\":\"" + content + "\",\"CreatedAt\":\"2026-05-01T10:00:00Z\",\"ModifiedAt\":\"2026-05-01T10:00:00Z\","
                + "\"RecordStatus\":\"aktiv\",\"SessionSnapshot\":" + snapshot + "}],\"ChecksumAlgorithm\":\"SHA-256\"}";
            // The package checksum is taken over the compact JSON, with the argument true, of the
            // body before the Checksum field exists.
            string checksum = W1101Exchange.Hash(SmxJsonParser.Parse(body).ToCompactJson(true));
            // Sixty-four zeros have the length of a SHA-256 hex string but match nothing, so only
            // the checksum comparison can fail.
            if (breakChecksum) checksum = new string('0', 64);
            // Replaces the final brace to append the Checksum field. The added line break and
            // spaces do not enter the hash, which was computed over the parsed body.
            return body.Substring(0, body.Length - 1) + ",\r\n  \"Checksum\": \"" + checksum + "\"}";
        }

        [Fact]
        public void GoodPackageIsPreviewedAsNewRecord()
        {
            // With no existing records to compare against, the single record is previewed as "neu"
            // and marked to apply.
            var preview = W1101Exchange.Preview(SmxJsonParser.Parse(Package(false)), Enumerable.Empty<MobileSessionRecord>());
            var item = Assert.Single(preview);
            Assert.Equal("neu", item.Status);
            Assert.True(item.Apply && item.CanApplyIncoming && !item.Conflict);
        }

        [Fact]
        public void PackageWithWrongChecksumIsRefused()
        {
            var ex = Assert.Throws<InvalidDataException>(() => W1101Exchange.Preview(SmxJsonParser.Parse(Package(true)), Enumerable.Empty<MobileSessionRecord>()));
            Assert.Contains("Prüfsumme", ex.Message);
        }

        [Fact]
        public void MalformedJsonNamesThePosition()
        {
            var ex = Assert.Throws<InvalidDataException>(() => SmxJsonParser.Parse("{\"a\":[1,2,]}"));
            // Counting from 1, the "]" after the trailing comma in {"a":[1,2,]} is character 11.
            Assert.Contains("Zeichen 11", ex.Message);
        }
    }
}
