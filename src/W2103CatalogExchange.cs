/*
 * Reads, rewrites and maps the shared master catalogue. Read parses the file as strict UTF-8 JSON,
 * checks the format marker and the discipline array, and recomputes the payload hash from the
 * parsed tree. The returned W2103SignedCatalog carries the original text, the payload node and
 * that hash. WriteVerified writes only the original text back and puts it through Read again
 * before it replaces the target. Map turns the payload into profiles and merges them against an
 * existing set. Both rely on the fields that Read fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The shared M/W master catalogue (.sdx): a JSON object
    /// {"Format":"M-W-SHARED-CATALOG-1","PayloadSha256":hex,"Payload":{"Stand":…,"Disciplines":[…]}}.
    /// The hash is the SHA-256 of the payload's compact JSON (W1101Exchange.Hash), so a changed
    /// payload is refused on reading. The file is kept and written back byte for byte as received.
    /// </summary>
    internal static class W2103CatalogExchange
    {
        /// <summary>
        /// The marker is compared with != in Read, so a differently cased marker refuses the file.
        /// </summary>
        internal const string Format = "M-W-SHARED-CATALOG-1";

        internal static W2103SignedCatalog Read(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) throw new FileNotFoundException("Der Masterkatalog fehlt.", path);
            // The encoding throws on invalid bytes, so a damaged file fails here instead of being
            // read with replacement characters.
            string text = File.ReadAllText(path, new UTF8Encoding(false, true));
            SmxJsonNode root = SmxJsonParser.Parse(text);
            if (root.Kind != SmxJsonKind.Object || W1101Exchange.Text(root, "Format") != Format) throw new InvalidDataException("Die Datei ist kein M/W-Masterkatalog (" + Format + ").");
            SmxJsonNode payload = root.Get("Payload");
            if (payload == null || payload.Kind != SmxJsonKind.Object || payload.Get("Disciplines") == null || payload.Get("Disciplines").Kind != SmxJsonKind.Array)
                throw new InvalidDataException("Der Masterkatalog enthält keine Disziplinliste.");
            // The hash is taken over the re-serialised payload tree, not the file bytes.
            // Indentation or spacing in the file therefore does not change it, while any changed
            // value does.
            string hash = W1101Exchange.Hash(payload.ToCompactJson(false));
            // The stored hash is compared case-insensitively, so upper- or lower-case hex both
            // pass.
            if (!string.Equals(hash, W1101Exchange.Text(root, "PayloadSha256"), StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Die SHA-256-Prüfsumme des Masterkatalogs stimmt nicht. Die Datei wurde verändert oder ist beschädigt.");
            // PayloadHash holds the recomputed hash, which WriteVerified later compares against.
            return new W2103SignedCatalog { OriginalText = text, Payload = payload, PayloadHash = hash };
        }

        /// <summary>
        /// Writes the received text to path + ".tmp", reads it back through Read and moves it in
        /// place only when it gives the same payload hash.
        /// </summary>
        internal static void WriteVerified(string path, W2103SignedCatalog catalog)
        {
            // Only the received text is ever written, so without it there is nothing to write.
            if (catalog == null || string.IsNullOrEmpty(catalog.OriginalText)) throw new InvalidDataException("Kein Masterkatalog zum Schreiben vorhanden.");
            string full = Path.GetFullPath(path);
            // The folder is created first so that the temporary file beside the target can be
            // created.
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            // The file is written as UTF-8 without a byte order mark, matching the strict reader.
            W2510FormatsCore.Atomic(full, temporary => File.WriteAllText(temporary, catalog.OriginalText, new UTF8Encoding(false)), delegate(string temporary)
            {
                // Read applies its full checks to the temporary file: format marker, discipline
                // list and hash. The write is refused on any failure or on a hash that differs.
                if (!string.Equals(Read(temporary).PayloadHash, catalog.PayloadHash, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Der geschriebene Masterkatalog stimmt nicht mit dem gelesenen überein.");
            });
        }

        /// <summary>
        /// Turns the catalogue's disciplines into profiles keyed "Federation|WeaponType|Code" like
        /// the built-in catalogue (an existing key keeps its spelling). A discipline without a
        /// scoring triple whose key already exists only adds its source to a copy of the existing
        /// profile, as the XML catalogues do. A key given twice refuses the catalogue.
        /// </summary>
        internal static Dictionary<string, DisciplineProfile> Map(W2103SignedCatalog catalog, Dictionary<string, DisciplineProfile> existing)
        {
            if (catalog == null || catalog.Payload == null) throw new InvalidDataException("Kein Masterkatalog geladen.");
            // A case-insensitive copy of existing is made, so lookups ignore case whatever
            // comparer the caller used, and the caller's dictionary is never changed.
            Dictionary<string, DisciplineProfile> known = existing == null ? new Dictionary<string, DisciplineProfile>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, DisciplineProfile>(existing, StringComparer.OrdinalIgnoreCase);
            // Only catalogue rows enter result. Existing profiles that the catalogue does not name
            // are not carried over.
            Dictionary<string, DisciplineProfile> result = new Dictionary<string, DisciplineProfile>(StringComparer.OrdinalIgnoreCase);
            // Every profile of this catalogue gets the same Stand value.
            string stand = W1101Exchange.Text(catalog.Payload, "Stand");
            foreach (SmxJsonNode item in catalog.Payload.Get("Disciplines").ArrayItems)
            {
                DisciplineProfile profile = new DisciplineProfile
                {
                    Federation = Text(item, "Federation"), WeaponType = Text(item, "WeaponType"), Code = Text(item, "Code"), Name = Text(item, "Name"), Distance = Text(item, "Distance"),
                    SeriesCount = Int(item, "SeriesCount"), ShotsPerSeries = Int(item, "ShotsPerSeries"), MaxPerShot = Dec(item, "MaxPerShot"),
                    TimeText = Text(item, "TimeText"), Position = Text(item, "Position"), Calibers = Text(item, "Calibers"), Targets = Text(item, "Targets"), Description = Text(item, "Description"),
                    RuleStatus = Text(item, "RuleStatus"), SourceUrl = Text(item, "SourceUrl"), SourceStatus = Text(item, "SourceStatus"), ScoringMode = Text(item, "ScoringMode"), CatalogStand = stand,
                    TotalShotsFired = Int(item, "TotalShotsFired"), CountedShots = Int(item, "CountedShots"), MaximumResult = Dec(item, "MaximumResult"),
                    Selectable = item.Get("Selectable") == null || item.Get("Selectable").AsBool(true), DetailLevel = Level(Text(item, "DetailLevel")),
                    Stages = (item.Get("Stages") == null ? new List<SmxJsonNode>() : item.Get("Stages").ArrayItems).Select(x => new DisciplineStage { Title = Text(x, "Title"), Distance = Text(x, "Distance"), Time = Text(x, "Time"), Series = Int(x, "Series"), ShotsPerSeries = Int(x, "ShotsPerSeries") }).ToList()
                };
                // Federation, WeaponType, Code and Name are required. A '|' in the first three
                // would blur the key, since '|' is the separator.
                if (profile.Federation.Length == 0 || profile.WeaponType.Length == 0 || profile.Code.Length == 0 || profile.Name.Length == 0 || (profile.Federation + profile.WeaponType + profile.Code).Contains("|"))
                    throw new InvalidDataException("Pflichtfeld fehlt im Masterkatalog: " + item.ToCompactJson());
                // FormC makes a precomposed 'ü' and 'u' plus a combining diaeresis give the same
                // key. Only the key is normalised; the profile's own fields keep the text as read.
                string key = profile.Federation.Normalize(NormalizationForm.FormC) + "|" + profile.WeaponType.Normalize(NormalizationForm.FormC) + "|" + profile.Code.Normalize(NormalizationForm.FormC);
                // Because result ignores case, "DSB|LG|1.10" followed by "dsb|lg|1.10" counts as a
                // duplicate and refuses the catalogue.
                if (result.ContainsKey(key)) throw new InvalidDataException("Doppelter Katalogschlüssel im Masterkatalog: " + key + ".");
                DisciplineProfile current;
                if (known.TryGetValue(key, out current))
                {
                    // The key is switched to the spelling already stored, so a row written
                    // "dsb|lg|1.10" is filed under the existing "DSB|LG|1.10".
                    key = known.Keys.First(x => string.Equals(x, key, StringComparison.OrdinalIgnoreCase));
                    // A row with numeric scoring replaces the existing profile outright. A row
                    // without it keeps the existing data.
                    if (!profile.HasNumericScoring && current != null)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DisciplineProfile));
                        // The XML round trip yields a separate copy, so the profile in existing is
                        // not altered by the following assignments.
                        using (MemoryStream buffer = new MemoryStream()) { serializer.Serialize(buffer, current); buffer.Position = 0; profile = (DisciplineProfile)serializer.Deserialize(buffer); }
                        // From the catalogue row, only the stand and the two source fields
                        // overwrite the copy.
                        profile.CatalogStand = stand; profile.SourceUrl = Text(item, "SourceUrl"); profile.SourceStatus = Text(item, "SourceStatus");
                        // Built-in profiles leave DetailLevel at Unstructured even with scoring;
                        // the copy is validated like a catalogue row, so it gets the level its data has.
                        if (profile.HasNumericScoring && profile.DetailLevel == DisciplineDetailLevel.Unstructured) profile.DetailLevel = profile.Stages.Count > 0 ? DisciplineDetailLevel.FullyModeled : DisciplineDetailLevel.NumericScoring;
                    }
                }
                result[key] = profile;
            }
            return result;
        }

        /// <summary>
        /// Values are trimmed, so " LG " and "LG" give the same key, and a whitespace-only value
        /// fails the required-field check.
        /// </summary>
        private static string Text(SmxJsonNode node, string key) { return W1101Exchange.Text(node, key).Trim(); }

        /// <summary>
        /// A missing key yields 0 rather than an error.
        /// </summary>
        private static int Int(SmxJsonNode node, string key) { SmxJsonNode value = node.Get(key); return value == null ? 0 : value.AsInt(); }

        private static decimal Dec(SmxJsonNode node, string key) { SmxJsonNode value = node.Get(key); return value == null ? 0m : value.AsDecimal(); }

        /// <summary>
        /// Same names as the XML catalogues: empty or IdentityOnly, NumericPresent/NumericScoring,
        /// FullyModeledOfficial/FullyModeled.
        /// </summary>
        private static DisciplineDetailLevel Level(string raw)
        {
            // Values arrive trimmed, and each comparison ignores case, so "numericpresent" maps
            // like "NumericPresent".
            if (raw.Length == 0 || raw.Equals("IdentityOnly", StringComparison.OrdinalIgnoreCase) || raw.Equals("Unstructured", StringComparison.OrdinalIgnoreCase)) return DisciplineDetailLevel.Unstructured;
            if (raw.Equals("NumericPresent", StringComparison.OrdinalIgnoreCase) || raw.Equals("NumericScoring", StringComparison.OrdinalIgnoreCase)) return DisciplineDetailLevel.NumericScoring;
            if (raw.Equals("FullyModeledOfficial", StringComparison.OrdinalIgnoreCase) || raw.Equals("FullyModeled", StringComparison.OrdinalIgnoreCase)) return DisciplineDetailLevel.FullyModeled;
            // An unknown level refuses the whole catalogue rather than guessing a level for that
            // row.
            throw new InvalidDataException("Unbekannter DetailLevel im Masterkatalog: " + raw + ".");
        }
    }
}
