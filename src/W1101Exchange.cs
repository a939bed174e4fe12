/*
 * Validates, classifies and builds the extended SMX exchange packages that carry shooting results
 * between the systems labelled M and W. Incoming packages pass through Preview, which checks the
 * package checksum, record identifiers, revisions, shooter and origin keys and each snapshot via
 * ValidateSnapshot. It then marks every record as new, changed, withdrawn, unchanged or in
 * conflict against the local MobileSessionRecord list; Capture and ApplySnapshot copy an accepted
 * record into a session. Outgoing results come from PrepareNativeReturn, which turns a W
 * competition result into a total-mode snapshot, and CreateReturn, which bundles chosen sessions
 * into a W-TO-M package. Content and rule checksums are lowercase SHA-256 hex over Canonical
 * output, while the package checksum covers ToCompactJson(true) output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SchiesssportManagerW {
    internal static class W1101Exchange {
        /// <summary>
        /// Marker value in a package's Extension property; IsExtended needs an exact,
        /// case-sensitive match, and CreateReturn only accepts sessions whose ExchangeExtension
        /// equals it.
        /// </summary>
        internal const string Extension="M1970-EXTERNAL-EVENTS-AND-RETURN/1";
        /// <summary>
        /// Whitelist of snapshot property names: ValidateSnapshot rejects a snapshot with any other
        /// key, and PrepareNativeReturn prefills every one of these names so that its snapshots
        /// carry the full set.
        /// </summary>
        private static readonly string[] SnapshotFields="type date startTime endTime disciplineId disciplineUuid membershipId inputMode totalScore plannedShotCount recordedShotCount shotValues seriesIds shotIds resultFieldIds programVariantId officialProfileId federation weaponType distance stance caliber timeRule note disciplineCodeSnapshot disciplineNameSnapshot ruleVersionSnapshot federationSnapshot organizationIdSnapshot organizationNameSnapshot memberNumberSnapshot ruleSnapshot disciplineRevision eventName eventOrganizer eventLocation championshipLevel placement participantCount includeInOverallStatistics recordStatus".Split(' ');
        /// <summary>
        /// Returns "" when the node is null or the key is absent, so callers can compare against ""
        /// instead of checking for null.
        /// </summary>
        internal static string Text(SmxJsonNode node,string key){var v=node==null?null:node.Get(key);return v==null?"":v.AsString();}
        /// <summary>
        /// Strict UTF-8 without a byte order mark turns the text into bytes, so unpaired surrogates
        /// throw rather than being replaced; the result is always 64 lowercase hex characters.
        /// </summary>
        internal static string Hash(string text){using(var sha=SHA256.Create())return string.Concat(sha.ComputeHash(new UTF8Encoding(false,true).GetBytes(text)).Select(x=>x.ToString("x2",CultureInfo.InvariantCulture)));}
        /// <summary>
        /// Lowercases the status and tests it against the withdrawn or deleted words in both ASCII
        /// and umlaut spelling; null counts as not withdrawn.
        /// </summary>
        internal static bool IsWithdrawn(string status){return new[]{"zurueckgezogen","geloescht","inaktiv","zurückgezogen","gelöscht"}.Contains((status??"").ToLowerInvariant());}
        internal static bool IsExtended(SmxJsonNode root){return Text(root,"Extension")==Extension;}
        /// <summary>
        /// A record is applied only when it is allowed at all, the user picked the M state, and
        /// Preview did not mark it as unchanged or as unchanged/older.
        /// </summary>
        internal static bool ShouldApply(W1101ExchangePreview item,string choice){return item.CanApplyIncoming&&choice=="M-Stand"&&item.Status!="unverändert"&&item.Status!="unverändert/älter";}
        /// <summary>
        /// An empty existing owner always passes; a non-empty one must equal the importing member
        /// ignoring case, otherwise the whole import stops.
        /// </summary>
        internal static void ValidateMembershipOwner(string existingMemberId,string importingMemberId){
            if(!string.IsNullOrEmpty(existingMemberId)&&!string.Equals(existingMemberId,importingMemberId,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Eine Datensatzkennung gehört bereits zu einem anderen Schützen. Der Import wurde abgebrochen.");
        }
        /// <summary>
        /// Finds at most one local member for the package sender and returns null when none
        /// matches. A member matches by its stored M shooter id (ordinal), by owning an earlier
        /// imported session from this shooter, by Id, or by a non-blank UserCode or ExternalId (all
        /// ignoring case). Several different matches throw, and so does a single match already
        /// bound to another M shooter id.
        /// </summary>
        internal static MemberRecord ResolveMember(IEnumerable<MemberRecord> members,SmxJsonNode sender,IEnumerable<MobileSessionRecord> sessions=null){
            string id=Text(sender,"Id"), userCode=Text(sender,"UserCode"), externalId=Text(sender,"ExternalId");
            RequireId(id);
            // Member ids of sessions previously imported for this shooter id, so a member linked
            // only through those sessions is still found.
            var importedOwners=new HashSet<string>((sessions??Enumerable.Empty<MobileSessionRecord>()).Where(x=>x!=null && x.ExchangeShooterId==id && !string.IsNullOrWhiteSpace(x.MemberId)).Select(x=>x.MemberId),StringComparer.OrdinalIgnoreCase);
            var matches=members.Where(x=>x!=null && (string.Equals(x.MExchangeShooterId,id,StringComparison.Ordinal) || importedOwners.Contains(x.Id??"") || string.Equals(x.Id,id,StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrWhiteSpace(userCode)&&string.Equals(x.UserCode,userCode,StringComparison.OrdinalIgnoreCase)) || (!string.IsNullOrWhiteSpace(externalId)&&string.Equals(x.ExternalId,externalId,StringComparison.OrdinalIgnoreCase)))).Distinct().ToList();
            if(matches.Count>1)throw new InvalidDataException("Die Schützenkennungen passen zu mehreren Mitgliedern. Bitte die Zuordnung in der Mitgliederverwaltung klären; es wurde nichts übernommen.");
            var member=matches.SingleOrDefault();
            if(member!=null&&!string.IsNullOrEmpty(member.MExchangeShooterId)&&!string.Equals(member.MExchangeShooterId,id,StringComparison.Ordinal))throw new InvalidDataException("Dieses Mitglied ist bereits mit einer anderen M-Schützenkennung verbunden.");
            return member;
        }
        /// <summary>
        /// Reads a revision that must be a JSON number made of digits only: NumberStyles.None
        /// rejects signs, decimal points and whitespace, so "3" passes while "-1", "1.0" or a
        /// string node fail. The zero flag sets the lower bound to 0 instead of 1, as for a base
        /// revision.
        /// </summary>
        internal static int Revision(SmxJsonNode node,string name,bool zero){var v=node==null?null:node.Get(name);int value;if(v==null||v.Kind!=SmxJsonKind.Number||!int.TryParse(v.Raw,NumberStyles.None,CultureInfo.InvariantCulture,out value)||value<(zero?0:1))throw new InvalidDataException(name+": ungültige Revision.");return value;}
        /// <summary>
        /// Identifiers must be non-blank, at most 256 characters and free of control characters
        /// below the space.
        /// </summary>
        internal static void RequireId(string value){if(string.IsNullOrWhiteSpace(value)||value.Length>256||value.Any(x=>x<' '))throw new InvalidDataException("Eine dauerhafte Kennung fehlt oder ist ungültig.");}
        /// <summary>
        /// Accepts exactly 64 hex digits in either case and returns them lowercased, so callers can
        /// compare against stored lowercase hashes; it never returns an empty string.
        /// </summary>
        internal static string RequireHash(string value){if(value==null||value.Length!=64||value.Any(x=>!Uri.IsHexDigit(x)))throw new InvalidDataException("Ungültige Inhaltsprüfsumme.");return value.ToLowerInvariant();}
        /// <summary>
        /// Needs at least 20 characters with 'T' at index 10 and a successful round-trip parse; the
        /// yyyy-MM-ddTHH:mm:ss.fffZ form written by this class has 24 characters.
        /// </summary>
        internal static void RequireTime(string value){DateTime parsed;if(value==null||value.Length<20||value[10]!='T'||!DateTime.TryParse(value,CultureInfo.InvariantCulture,DateTimeStyles.RoundtripKind,out parsed))throw new InvalidDataException("Ungültiger Änderungszeitpunkt.");}
        internal static string Quote(string value){
            var b=new StringBuilder("\"");
            foreach(char c in value??""){
                switch(c){
                case '"':b.Append("\\\"");break;
                case '\\':b.Append("\\\\");break;
                case '\b':b.Append("\\b");break;
                case '\f':b.Append("\\f");break;
                case '\n':b.Append("\\n");break;
                case '\r':b.Append("\\r");break;
                case '\t':b.Append("\\t");break;
                default:
                    if(c<' ')b.Append("\\u"+((int)c).ToString("x4",CultureInfo.InvariantCulture));else b.Append(c);
                    break;
                }
            }
            return b.Append('"').ToString();
        }
        /// <summary>
        /// Keeps the unescaped text in Text and the quoted form in Raw; Canonical reads Text, not
        /// Raw.
        /// </summary>
        internal static SmxJsonNode String(string value){return new SmxJsonNode{Kind=SmxJsonKind.String,Text=value??"",Raw=Quote(value)};}
        internal static SmxJsonNode Number(int value){return new SmxJsonNode{Kind=SmxJsonKind.Number,Raw=value.ToString(CultureInfo.InvariantCulture)};}
        /// <summary>
        /// G29 keeps full decimal precision without padding, so 10.50m is written as 10.5.
        /// </summary>
        internal static SmxJsonNode Number(decimal value){return new SmxJsonNode{Kind=SmxJsonKind.Number,Raw=value.ToString("G29",CultureInfo.InvariantCulture)};}
        internal static SmxJsonNode Object(){return new SmxJsonNode{Kind=SmxJsonKind.Object};}
        /// <summary>
        /// Replaces the value of an existing property in place, keeping its position, or appends a
        /// new one; names compare case-sensitively.
        /// </summary>
        internal static void Set(SmxJsonNode node,string name,SmxJsonNode value){var p=node.Properties.FirstOrDefault(x=>x.Name==name);if(p==null)node.Properties.Add(new SmxJsonProperty{Name=name,NameRaw=Quote(name),Value=value});else p.Value=value;}
        /// <summary>
        /// Deep copy made by serializing and parsing again, so changes to the copy do not reach the
        /// source node.
        /// </summary>
        internal static SmxJsonNode Copy(SmxJsonNode value){return SmxJsonParser.Parse(value.ToCompactJson(false));}
        /// <summary>
        /// Hashes the rule snapshot without capturedAt, disciplineId and disciplineUuid, so two
        /// rule snapshots differing only in those fields give the same checksum.
        /// </summary>
        internal static string SemanticRuleChecksum(SmxJsonNode snapshot){var clone=Copy(snapshot.Get("ruleSnapshot"));clone.Properties.RemoveAll(x=>x.Name=="capturedAt"||x.Name=="disciplineId"||x.Name=="disciplineUuid");return Hash(Canonical(clone));}
        /// <summary>
        /// Deterministic text form used for every content and rule hash. Object properties are
        /// sorted by ordinal name, array order is kept, strings are re-quoted from their Text, and
        /// kinds other than object, array, string and number are written from Raw.
        /// </summary>
        internal static string Canonical(SmxJsonNode value){
            if(value==null)return "null";
            if(value.Kind==SmxJsonKind.Object)return "{"+string.Join(",",value.Properties.OrderBy(x=>x.Name,StringComparer.Ordinal).Select(x=>Quote(x.Name)+":"+Canonical(x.Value)).ToArray())+"}";
            if(value.Kind==SmxJsonKind.Array)return "["+string.Join(",",value.ArrayItems.Select(Canonical).ToArray())+"]";
            if(value.Kind==SmxJsonKind.String)return Quote(value.Text);
            // Numbers are normalised through double, so raw forms such as 1, 1.0 and 1e0 all
            // become 1; a value with more significant digits than a double holds is rounded first.
            if(value.Kind==SmxJsonKind.Number){
                double number;
                if(!double.TryParse(value.Raw,NumberStyles.Float,CultureInfo.InvariantCulture,out number)||double.IsInfinity(number)||double.IsNaN(number))throw new InvalidDataException("Ungültiger Zahlenwert.");
                // Covers negative zero as well, which would otherwise be written with a sign.
                if(number==0.0)return "0";
                string result=number.ToString("R",CultureInfo.InvariantCulture).ToLowerInvariant();
                int exponent=result.IndexOf('e');
                // Round-trip text can use exponent form. Values from 1e-6 up to below 1e21 are
                // rewritten in plain decimal notation, so 1e20 becomes a 1 followed by twenty
                // zeros. Others keep the mantissa with an explicit sign and no padding on the
                // power: 1.5E-07 becomes 1.5e-7.
                if(exponent>=0){
                    int power=int.Parse(result.Substring(exponent+1),CultureInfo.InvariantCulture);
                    if(Math.Abs(number)>=1e-6&&Math.Abs(number)<1e21)result=number.ToString("0.##############################",CultureInfo.InvariantCulture);else result=result.Substring(0,exponent)+"e"+(power>=0?"+":"-")+Math.Abs(power).ToString(CultureInfo.InvariantCulture);
                }
                return result;
            }
            return value.Raw;
        }
        /// <summary>
        /// Throws InvalidDataException unless the snapshot is an object with known keys, a valid
        /// type, a yyyy-MM-dd date, a discipline id, a version 1 rule snapshot for that same
        /// discipline, and shot values or a total that fit the rule snapshot, plus event, placement
        /// and status rules.
        /// </summary>
        internal static void ValidateSnapshot(SmxJsonNode snapshot){
            if(snapshot==null||snapshot.Kind!=SmxJsonKind.Object||snapshot.Properties.Any(x=>!SnapshotFields.Contains(x.Name)))throw new InvalidDataException("Unbekannter oder fehlender SMX-Ergebnisinhalt.");
            string type=Text(snapshot,"type");if(type!="training"&&type!="wettkampf"&&type!="meisterschaft")throw new InvalidDataException("Ergebnisart fehlt.");
            DateTime date;if(!DateTime.TryParseExact(Text(snapshot,"date"),"yyyy-MM-dd",CultureInfo.InvariantCulture,DateTimeStyles.None,out date))throw new InvalidDataException("Ungültiges Ergebnisdatum.");
            RequireId(Text(snapshot,"disciplineId"));
            // The embedded rule must carry snapshotVersion 1 and name the same disciplineId as the
            // result, tying the result to the rules it was scored under.
            SmxJsonNode rule=snapshot.Get("ruleSnapshot");if(rule==null||rule.Kind!=SmxJsonKind.Object||rule.Get("snapshotVersion")==null||rule.Get("snapshotVersion").AsInt()!=1||Text(rule,"disciplineId")!=Text(snapshot,"disciplineId"))throw new InvalidDataException("Der unveränderliche Regelsnapshot fehlt oder gehört zu einer anderen Disziplin.");
            SmxJsonNode values=snapshot.Get("shotValues");string mode=Text(snapshot,"inputMode");
            // shotValues must always be an array of arrays; in total mode it must be empty, so a
            // total result cannot also carry single shots.
            if((mode!="shots"&&mode!="total")||values==null||values.Kind!=SmxJsonKind.Array||values.ArrayItems.Any(x=>x.Kind!=SmxJsonKind.Array)||(mode=="total"&&values.ArrayItems.Count!=0))throw new InvalidDataException("Ungültige Eingabeart oder Schusswerte.");
            if(mode=="shots"){
                // Text returns "" for a missing key, so an absent totalScore passes here as well
                // as an empty one.
                if(Text(snapshot,"totalScore")!="")throw new InvalidDataException("Ein Einzelergebnis darf kein verborgenes Gesamtergebnis enthalten.");
                // A non-empty stageDefinitions array selects the stage and field layout; otherwise
                // the older serien, schuesseProSerie and maxProSchuss keys describe a uniform
                // grid.
                SmxJsonNode stages=rule.Get("stageDefinitions");bool modern=stages!=null&&stages.Kind==SmxJsonKind.Array&&stages.ArrayItems.Count>0;
                int seriesCount=modern?stages.ArrayItems.Count:(rule.Get("serien")==null?0:rule.Get("serien").AsInt());
                if(seriesCount<1||values.ArrayItems.Count!=seriesCount)throw new InvalidDataException("Die Anzahl der Ergebnisstufen passt nicht zum historischen Regelsatz.");
                // The older layout is always summed; the stage layout only when every stage has
                // scoringMode "sum", and only then does the maximumScore limit below apply.
                bool summed=!modern||stages.ArrayItems.All(x=>Text(x,"scoringMode")=="sum");decimal sum=0;
                for(int s=0;s<seriesCount;s++){
                    SmxJsonNode stage=modern?stages.ArrayItems[s]:null;SmxJsonNode fields=modern?stage.Get("fields"):null;
                    // Example with the older layout: serien 2 and schuesseProSerie 5 need exactly
                    // two inner arrays of five values each.
                    int expectedFields=modern&&fields!=null&&fields.Kind==SmxJsonKind.Array?fields.ArrayItems.Count:(rule.Get("schuesseProSerie")==null?0:rule.Get("schuesseProSerie").AsInt());
                    if(expectedFields<1||values.ArrayItems[s].ArrayItems.Count!=expectedFields)throw new InvalidDataException("Die Anzahl der Ergebnisfelder passt nicht zum historischen Regelsatz.");
                    for(int f=0;f<expectedFields;f++){
                        // Minimum defaults to 0; a stage field may set its own min, and the older
                        // layout has none.
                        SmxJsonNode field=modern?fields.ArrayItems[f]:null;decimal minimum=field!=null&&field.Get("min")!=null?field.Get("min").AsDecimal():0;
                        SmxJsonNode maximum=field==null?rule.Get("maxProSchuss"):field.Get("max");
                        // A missing or JSON null maximum means no upper bound; whole numbers are
                        // required only for stage fields of type integer or hit.
                        ValidateValue(values.ArrayItems[s].ArrayItems[f],minimum,maximum!=null&&maximum.Kind!=SmxJsonKind.Null?maximum.AsDecimal():(decimal?)null,field!=null&&(Text(field,"type")=="integer"||Text(field,"type")=="hit"));
                        if(summed)sum+=values.ArrayItems[s].ArrayItems[f].AsDecimal();
                    }
                }
                decimal maximumScore=rule.Get("maximumScore")==null?0:rule.Get("maximumScore").AsDecimal();
                // With maximumScore 100, shots summing to 97 pass and shots summing to 101 throw;
                // a maximumScore of 0 or a missing one disables this check.
                if(summed&&maximumScore>0&&sum>maximumScore)throw new InvalidDataException("Die Summe übersteigt das historische Regelmaximum.");
            }
            // The total text must parse with only a sign and a decimal point, so exponent or
            // thousands forms fail; it is then bounded from 0 to maximumScore, or left without an
            // upper bound when no positive maximum exists.
            if(mode=="total"){decimal total;if(!decimal.TryParse(Text(snapshot,"totalScore"),NumberStyles.AllowLeadingSign|NumberStyles.AllowDecimalPoint,CultureInfo.InvariantCulture,out total))throw new InvalidDataException("Ungültiges Gesamtergebnis.");decimal maximum=rule.Get("maximumScore")==null?0:rule.Get("maximumScore").AsDecimal();ValidateValue(snapshot.Get("totalScore"),0,maximum>0?maximum:(decimal?)null,false);}
            // Championship results must name event, organizer, location and championship level.
            if(type=="meisterschaft"&&new[]{"eventName","eventOrganizer","eventLocation","championshipLevel"}.Any(x=>string.IsNullOrWhiteSpace(Text(snapshot,x))))throw new InvalidDataException("Veranstaltung, Veranstalter, Ort und Turnierart sind Pflicht.");
            int placement=OptionalPositiveInteger(snapshot.Get("placement")),entries=OptionalPositiveInteger(snapshot.Get("participantCount"));
            // Both numbers are optional and 0 means absent; only when both are given must the
            // placement not exceed the entry count, so place 5 of 4 throws.
            if(placement>0&&entries>0&&placement>entries)throw new InvalidDataException("Die Platzierung übersteigt die Teilnehmerzahl.");
            // Only the ASCII spellings are allowed inside a snapshot, although IsWithdrawn accepts
            // more forms on the outer record.
            if(Text(snapshot,"recordStatus")!="aktiv"&&Text(snapshot,"recordStatus")!="zurueckgezogen")throw new InvalidDataException("Ungültiger Ergebnisstatus.");
        }
        /// <summary>
        /// The value may be a JSON number or string but must parse as a plain decimal no larger
        /// than one billion in magnitude and lie within the bounds; with integer set, 9.5 fails
        /// because truncating gives 9.
        /// </summary>
        private static void ValidateValue(SmxJsonNode value,decimal minimum,decimal? maximum,bool integer){decimal d;if(value==null||(value.Kind!=SmxJsonKind.Number&&value.Kind!=SmxJsonKind.String)||!decimal.TryParse(value.AsString(),NumberStyles.AllowLeadingSign|NumberStyles.AllowDecimalPoint,CultureInfo.InvariantCulture,out d)||Math.Abs(d)>1000000000m||d<minimum||(maximum.HasValue&&d>maximum.Value)||(integer&&decimal.Truncate(d)!=d))throw new InvalidDataException("Ein Ergebniswert liegt außerhalb des historischen Regelsatzes oder ist unvollständig.");}
        /// <summary>
        /// Missing, null or empty-string values count as absent and return 0; anything else must be
        /// a digits-only JSON number from 1 to 1,000,000.
        /// </summary>
        private static int OptionalPositiveInteger(SmxJsonNode value){if(value==null||value.Kind==SmxJsonKind.Null||(value.Kind==SmxJsonKind.String&&value.Text==""))return 0;int number;if(value.Kind!=SmxJsonKind.Number||!int.TryParse(value.Raw,NumberStyles.None,CultureInfo.InvariantCulture,out number)||number<1||number>1000000)throw new InvalidDataException("Platzierung/Teilnehmerzahl müssen positive ganze Zahlen sein.");return number;}

        /// <summary>
        /// Checks an incoming package and returns one preview item per record without changing
        /// local data. The package is accepted either as plain SMX without an Extension or as this
        /// extension; any other extension value is refused. The first invalid record aborts the
        /// whole preview with an exception instead of skipping that record.
        /// </summary>
        internal static List<W1101ExchangePreview> Preview(SmxJsonNode package,IEnumerable<MobileSessionRecord> local){
            bool extended=IsExtended(package);
            if(Text(package,"Extension")!=""&&!extended)throw new InvalidDataException("Die SMX-Erweiterung wird nicht unterstützt.");
            if(extended&&Text(package,"Direction")!="M-TO-W")throw new InvalidDataException("Falsche Übertragungsrichtung.");
            string shooter=Text(package.Get("Sender"),"Id");RequireId(shooter);
            // The package checksum is recomputed over ToCompactJson(true) output, the same call
            // CreateReturn uses when writing it, and compared ignoring case.
            if(extended){RequireId(Text(package,"ExportId"));RequireHash(Text(package,"Checksum"));if(Text(package,"ChecksumAlgorithm")!="SHA-256"||!string.Equals(Hash(package.ToCompactJson(true)),Text(package,"Checksum"),StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Die SHA-256-Prüfsumme des erweiterten SMX-Pakets stimmt nicht.");}
            var sessions=local.Where(x=>x!=null).ToList();
            // Record ids are unique per package ignoring case, matching how local sessions are
            // looked up; origin keys are compared exactly.
            var ids=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var origins=new HashSet<string>(StringComparer.Ordinal);
            var preview=new List<W1101ExchangePreview>();
            foreach(var record in package.Get("Records").ArrayItems){
                if(record.Kind!=SmxJsonKind.Object)throw new InvalidDataException("Ungültiger Datensatz.");
                string id=Text(record,"Id");RequireId(id);
                if(!ids.Add(id))throw new InvalidDataException("Doppelte Datensatzkennung im Paket.");
                int incoming=Revision(record,"Revision",false);
                // SingleOrDefault throws if the local list holds two sessions whose ids differ
                // only in case.
                MobileSessionRecord existing=sessions.SingleOrDefault(x=>string.Equals(x.Id,id,StringComparison.OrdinalIgnoreCase));
                var item=new W1101ExchangePreview{Incoming=record,Existing=existing,Apply=true,Status="neu"};
                if(extended){
                    var origin=record.Get("Origin");var snapshot=record.Get("SessionSnapshot");
                    // Record, origin and package must all name the same shooter, and the origin
                    // system must be M or W.
                    if(Text(record,"ShooterId")!=shooter||Text(origin,"ShooterId")!=shooter||(Text(origin,"System")!="M"&&Text(origin,"System")!="W"))throw new InvalidDataException("Das Paket enthält Ergebnisse eines anderen Schützen oder einen unbekannten Ursprung.");
                    RequireId(Text(origin,"RecordId"));
                    string originKey=Text(origin,"System")+":"+Text(origin,"RecordId");
                    if(!origins.Add(originKey))throw new InvalidDataException("Doppelter Ursprungsdatensatz im Paket.");
                    // A local session may be found by origin instead of by id; if id and origin
                    // point to different local sessions, or the origin matches more than one, the
                    // record is refused.
                    var matchingSessions=sessions.Where(x=>x.OriginSystem==Text(origin,"System")&&x.OriginRecordId==Text(origin,"RecordId")&&x.OriginShooterId==shooter).ToList();
                    if(matchingSessions.Count>1||(existing!=null&&matchingSessions.Count==1&&!ReferenceEquals(existing,matchingSessions[0])))throw new InvalidDataException("Datensatz- und Ursprungskennung widersprechen sich.");
                    existing=existing??matchingSessions.FirstOrDefault();
                    item.Existing=existing;
                    if(existing!=null&&!string.IsNullOrEmpty(existing.ExchangeShooterId)&&(existing.ExchangeShooterId!=shooter||existing.OriginSystem!=Text(origin,"System")||existing.OriginRecordId!=Text(origin,"RecordId")))throw new InvalidDataException("Ein vorhandener Datensatz gehört zu einem anderen Ursprung.");
                    // Content checksum covers the Canonical form of the snapshot, so property
                    // order in the package does not affect it.
                    ValidateSnapshot(snapshot);var incomingChecksum=RequireHash(Text(record,"ContentChecksum"));
                    if(Hash(Canonical(snapshot))!=incomingChecksum)throw new InvalidDataException("Die Inhaltsprüfsumme eines Ergebnisses stimmt nicht.");
                    int baseRevision=Revision(record,"BaseRevision",true);string baseChecksum=Text(record,"BaseChecksum");
                    // Base revision 0 means no earlier state and needs an empty BaseChecksum; any
                    // higher base needs a valid hash and must not exceed the incoming revision.
                    // The comparison with "" only serves to run RequireHash inside the condition,
                    // as RequireHash never returns an empty string.
                    if(baseRevision>incoming||(baseRevision==0?baseChecksum!="":RequireHash(baseChecksum)==""))throw new InvalidDataException("Ungültiger Ausgangsstand.");
                    // Equal revision and base mean no edit, so the content must still equal the
                    // base checksum.
                    if(incoming==baseRevision&&!string.Equals(baseChecksum,incomingChecksum,StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Inhalt wurde ohne neue Revision geändert.");
                    RequireTime(Text(record,"CreatedAt"));RequireTime(Text(record,"ModifiedAt"));
                    bool withdrawn=IsWithdrawn(Text(record,"RecordStatus"));
                    // The outer status and the snapshot's recordStatus must agree, and a withdrawn
                    // record needs a WithdrawnAt time.
                    if(Text(snapshot,"recordStatus")!=(withdrawn?"zurueckgezogen":"aktiv"))throw new InvalidDataException("Rücknahmestatus und Inhalt widersprechen sich.");
                    if(withdrawn)RequireTime(Text(record,"WithdrawnAt"));
                    // Classification against the local session: identical checksum means
                    // unchanged. It counts as changed if the local copy is untouched since its
                    // import and the incoming revision is newer, or if the local state equals the
                    // record's base; anything else is a conflict that is not applied. Example:
                    // local imported at revision 3 and edited to revision 4, incoming base 3 gives
                    // a conflict.
                    if(existing!=null){
                        if(existing.ContentChecksum==incomingChecksum){item.Status="unverändert";item.Apply=false;}
                        else if(!string.IsNullOrEmpty(existing.SessionSnapshotJson)&&existing.ImportedRevision==existing.Revision&&existing.ContentChecksum==existing.ImportedContentChecksum&&incoming>existing.ImportedRevision)item.Status=withdrawn?"zurückgezogen/gelöscht":"geändert";
                        else if(existing.ContentChecksum==baseChecksum&&existing.Revision==baseRevision)item.Status=withdrawn?"zurückgezogen/gelöscht":"geändert";
                        else{item.Status="Konflikt";item.Conflict=true;item.Apply=false;item.Reason="M und W besitzen unterschiedliche Ausgangsstände oder parallele Änderungen.";}
                    }else if(withdrawn)item.Status="zurückgezogen/gelöscht";
                    // Rule checksum here covers the whole rule snapshot, capturedAt and discipline
                    // ids included; the earlier local discipline mapping is kept only if this
                    // exact checksum was confirmed before.
                    item.RuleChecksum=Hash(Canonical(snapshot.Get("ruleSnapshot")));
                    if(existing!=null&&existing.ConfirmedRuleChecksum==item.RuleChecksum)item.LocalDisciplineKey=existing.LocalDisciplineKey;
                }else if(existing!=null){
                    // For plain SMX records: a session already holding an extended snapshot
                    // becomes a conflict that may not be applied at all, an equal or higher local
                    // revision is skipped as unchanged or older, and otherwise the record counts
                    // as changed or withdrawn.
                    if(!string.IsNullOrEmpty(existing.SessionSnapshotJson)){item.Status="Konflikt";item.Conflict=true;item.Apply=false;item.CanApplyIncoming=false;item.Reason="Eine alte SMX-Datei darf einen erweiterten Datensatz nicht still überschreiben.";}else if(existing.Revision>=incoming){item.Status="unverändert/älter";item.Apply=false;}else item.Status=IsWithdrawn(Text(record,"RecordStatus"))?"zurückgezogen/gelöscht":"geändert";
                }
                // Applies to both package kinds: a local session already bound to another shooter
                // can never be reused.
                if(existing!=null&&!string.IsNullOrEmpty(existing.ExchangeShooterId)&&existing.ExchangeShooterId!=shooter)throw new InvalidDataException("Eine Datensatzkennung wurde bereits für einen anderen Schützen verwendet.");
                preview.Add(item);
            }
            return preview;
        }

        /// <summary>
        /// Records where the session came from, and for extended packages also stores the snapshot,
        /// origin and checksums. Imported revision and checksum are copied into the base fields, so
        /// a later local edit is compared against this import. ApplySnapshot then validates the
        /// snapshot again and fills the visible fields.
        /// </summary>
        internal static void Capture(MobileSessionRecord target,SmxJsonNode record,SmxJsonNode package){
            target.ExchangeShooterId=Text(package.Get("Sender"),"Id");target.SmxExportId=Text(package,"ExportId");target.SmxPackageChecksum=Text(package,"Checksum");
            if(!IsExtended(package))return;
            var snapshot=record.Get("SessionSnapshot");var origin=record.Get("Origin");
            target.ExchangeExtension=Extension;target.SessionSnapshotJson=snapshot.ToCompactJson(false);target.OriginSystem=Text(origin,"System");target.OriginRecordId=Text(origin,"RecordId");target.OriginShooterId=Text(origin,"ShooterId");target.ContentChecksum=Text(record,"ContentChecksum").ToLowerInvariant();target.ImportedContentChecksum=target.ContentChecksum;target.ImportedRevision=Revision(record,"Revision",false);target.BaseRevision=target.ImportedRevision;target.BaseChecksum=target.ContentChecksum;
            ApplySnapshot(target,snapshot);
        }
        /// <summary>
        /// Copies snapshot values into the session after validating them. Shot series are numbered
        /// from 1 in array order; ShotCount and MaxScore keep their previous values when the
        /// snapshot lacks them. Only total mode sets Total and the derived figures: total 95 with
        /// MaxScore 100 and ShotCount 10 gives Percent 95 and AveragePerShot 9.5, while best and
        /// worst series are reset to 0.
        /// </summary>
        internal static void ApplySnapshot(MobileSessionRecord target,SmxJsonNode snapshot){
            ValidateSnapshot(snapshot);
            target.Type=Text(snapshot,"type");target.Date=Text(snapshot,"date");target.StartTime=Text(snapshot,"startTime");target.EndTime=Text(snapshot,"endTime");target.EventName=Text(snapshot,"eventName");target.EventOrganizer=Text(snapshot,"eventOrganizer");target.EventLocation=Text(snapshot,"eventLocation");target.ChampionshipLevel=Text(snapshot,"championshipLevel");target.Placement=Text(snapshot,"placement");target.ParticipantCount=Text(snapshot,"participantCount");target.InputMode=Text(snapshot,"inputMode");target.DisciplineId=Text(snapshot,"disciplineId");target.DisciplineRevision=snapshot.Get("disciplineRevision")==null?1:snapshot.Get("disciplineRevision").AsInt();target.Note=Text(snapshot,"note");target.RecordStatus=Text(snapshot,"recordStatus");
            target.ShotSeries=new List<MobileShotSeries>();int number=1;
            foreach(var series in snapshot.Get("shotValues").ArrayItems)target.ShotSeries.Add(new MobileShotSeries{Number=number++,Values=series.ArrayItems.Select(x=>x.AsDecimal()).ToList()});
            target.ShotCount=snapshot.Get("recordedShotCount")==null?target.ShotCount:snapshot.Get("recordedShotCount").AsInt();target.MaxScore=snapshot.Get("ruleSnapshot").Get("maximumScore")==null?target.MaxScore:snapshot.Get("ruleSnapshot").Get("maximumScore").AsDecimal();
            var total=snapshot.Get("totalScore");decimal value;
            if(target.InputMode=="total"&&total!=null&&decimal.TryParse(total.AsString(),NumberStyles.AllowLeadingSign|NumberStyles.AllowDecimalPoint,CultureInfo.InvariantCulture,out value)){
                target.Total=value;target.Percent=target.DerivedMetricsAvailable&&target.ScoreDirection=="higher"&&target.MaxScore>0?(100m*value)/target.MaxScore:0;
                target.AveragePerShot=target.DerivedMetricsAvailable&&target.ShotCount>0?value/target.ShotCount:0;target.BestSeries=0;target.WorstSeries=0;
            }
        }

        /// <summary>
        /// Builds or updates the W-origin session that sends one competition result to M as a
        /// total-mode snapshot. Returns the existing session unchanged when its content checksum
        /// matches; otherwise it returns a new object with the next revision whose base is the
        /// existing state.
        /// </summary>
        internal static MobileSessionRecord PrepareNativeReturn(CompetitionRecord competition,ParticipantResult participant,MemberRecord member,string shooterId,MobileSessionRecord existing,DateTime now,int placement=0,int participantCount=0){
            if(competition==null||participant==null||member==null||competition.IsDemo||participant.IsDemo||member.IsDemo)throw new InvalidDataException("Demo- oder fehlende Datensätze dürfen nicht an M übertragen werden.");
            RequireId(shooterId);RequireId(competition.Id);RequireId(participant.Id);
            // The participant must belong to this member, and the member must already be bound to
            // this M shooter id from an earlier import.
            if(!string.Equals(member.Id,participant.MemberId,StringComparison.OrdinalIgnoreCase)||member.MExchangeShooterId!=shooterId)throw new InvalidDataException("Das Ergebnis ist nicht mit der bestätigten M-Schützenkennung verbunden. Zuerst ein persönliches M-Paket importieren.");
            // Origin id joins competition id and participant id, so each participant result maps
            // to one stable origin key.
            string originRecordId=competition.Id+":"+participant.Id;
            if(existing!=null&&(existing.OriginSystem!="W"||existing.OriginRecordId!=originRecordId||existing.ExchangeShooterId!=shooterId))throw new InvalidDataException("Die vorhandene W-Ursprungskennung gehört zu einem anderen Ergebnis oder Schützen.");
            if(participant.HasTotalCorrection&&string.IsNullOrWhiteSpace(participant.TotalCorrectionReason))throw new InvalidDataException("Die ausdrückliche Gesamtkorrektur benötigt den gespeicherten Korrekturgrund.");
            // Without an explicit total correction every planned series must be present, and each
            // series value must lie between 0 and ShotsPerSeries times MaxPerShot.
            if(!participant.HasTotalCorrection&&(participant.SeriesValues==null||participant.SeriesValues.Count!=competition.SeriesCount))throw new InvalidDataException("Das W-Ergebnis enthält noch nicht alle vorgesehenen Serien.");
            if(!participant.HasTotalCorrection&&participant.SeriesValues.Any(x=>x<0||x>competition.ShotsPerSeries*competition.MaxPerShot))throw new InvalidDataException("Ein W-Serienwert liegt außerhalb der gespeicherten Wettkampfparameter.");
            // Checked multiplication throws OverflowException instead of wrapping around for very
            // large grids.
            int shotCount=checked(competition.SeriesCount*competition.ShotsPerSeries);
            // A stored official maximum wins; otherwise 3 series of 10 shots with MaxPerShot 10.9
            // give 30 times 10.9, which is 327.
            decimal max=competition.OfficialMaximumResultSnapshot>0?competition.OfficialMaximumResultSnapshot:shotCount*competition.MaxPerShot;
            if(shotCount<=0||shotCount>100000||max<=0||participant.Total<0||participant.Total>max)throw new InvalidDataException("Das W-Ergebnis liegt außerhalb des gespeicherten Regelrahmens oder die Wettkampfparameter fehlen.");
            // Discipline id derives from a hash of the competition id, so every result of one
            // competition shares it across exports.
            string disciplineId="w-discipline-"+Hash(competition.Id).Substring(0,32);
            var rule=Object();foreach(var n in new[]{"officialProfileId","ruleStatus","stance","caliber","timeRule","beforeShooting","afterShooting","safety","penalties","sourceReference","sourceStatus","reviewStatus","programVariantId","programVariantLabel"})Set(rule,n,String(""));
            // Fills the older rule layout with an empty stageDefinitions array, so
            // ValidateSnapshot reads serien and schuesseProSerie; capturedAt comes from the
            // competition's creation time, keeping the rule text stable between calls.
            Set(rule,"snapshotVersion",Number(1));Set(rule,"capturedAt",String(competition.CreatedAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ",CultureInfo.InvariantCulture)));Set(rule,"disciplineId",String(disciplineId));Set(rule,"disciplineUuid",String(disciplineId));Set(rule,"code",String(competition.DisciplineCode));Set(rule,"name",String(competition.DisciplineName));Set(rule,"federation",String(competition.Federation));Set(rule,"weaponType",String(competition.WeaponType));Set(rule,"ruleVersion",String(competition.RuleVersion));Set(rule,"distance",String(competition.Distance));Set(rule,"inputModel",String("series"));Set(rule,"automaticScoreComplete",new SmxJsonNode{Kind=SmxJsonKind.Boolean,Raw="true"});Set(rule,"totalShots",Number(shotCount));Set(rule,"maximumScore",Number(max));Set(rule,"serien",Number(competition.SeriesCount));Set(rule,"schuesseProSerie",Number(competition.ShotsPerSeries));Set(rule,"maxProSchuss",Number(competition.MaxPerShot));Set(rule,"stageDefinitions",new SmxJsonNode{Kind=SmxJsonKind.Array});
            // Once a rule snapshot has been sent, the competition's rule fields must not change;
            // the comparison uses Canonical form, so property order does not matter.
            if(existing!=null&&!string.IsNullOrEmpty(existing.WNativeRuleSnapshotJson)&&Canonical(rule)!=Canonical(SmxJsonParser.Parse(existing.WNativeRuleSnapshotJson)))throw new InvalidDataException("Die bereits übertragenen historischen Wettkampfregeln wurden verändert. Für einen anderen Regelsatz einen neuen Wettkampf anlegen; vorhandene Ergebnisse bleiben erhalten.");
            // Prefills every whitelisted key with an empty string so the snapshot always has the
            // full field set before real values are written.
            var record=Object();foreach(var n in SnapshotFields)Set(record,n,String(""));
            // Event type maps by substring: anything containing meister, turnier or championship
            // becomes meisterschaft, exactly training stays training, and everything else, null
            // included, becomes wettkampf.
            string type=(competition.EventType??"").ToLowerInvariant();type=type.Contains("meister")||type.Contains("turnier")||type.Contains("championship")?"meisterschaft":(type=="training"?"training":"wettkampf");Set(record,"type",String(type));
            Set(record,"date",String(competition.Date.ToString("yyyy-MM-dd",CultureInfo.InvariantCulture)));Set(record,"disciplineId",String(disciplineId));Set(record,"disciplineUuid",String(disciplineId));Set(record,"disciplineRevision",Number(1));Set(record,"inputMode",String("total"));Set(record,"totalScore",String(participant.Total.ToString("G29",CultureInfo.InvariantCulture)));Set(record,"plannedShotCount",Number(shotCount));Set(record,"recordedShotCount",Number(shotCount));Set(record,"ruleSnapshot",rule);
            // Total mode needs these arrays present and empty, as ValidateSnapshot rejects shot
            // values next to a total.
            foreach(var n in new[]{"shotValues","seriesIds","shotIds","resultFieldIds"})Set(record,n,new SmxJsonNode{Kind=SmxJsonKind.Array});
            Set(record,"federation",String(competition.Federation));Set(record,"weaponType",String(competition.WeaponType));Set(record,"distance",String(competition.Distance));Set(record,"disciplineCodeSnapshot",String(competition.DisciplineCode));Set(record,"disciplineNameSnapshot",String(competition.DisciplineName));Set(record,"ruleVersionSnapshot",String(competition.RuleVersion));Set(record,"federationSnapshot",String(participant.FederationSnapshot));Set(record,"organizationIdSnapshot",String(participant.OrganizationIdSnapshot));Set(record,"organizationNameSnapshot",String(participant.OrganizationNameSnapshot));Set(record,"memberNumberSnapshot",String(participant.MemberNumberSnapshot));
            Set(record,"eventName",String(competition.Name));Set(record,"eventOrganizer",String(competition.HostClub));Set(record,"eventLocation",String(competition.Location));Set(record,"championshipLevel",String(competition.ChampionshipLevel));
            // Placement and participant count stay "" when not positive, which
            // OptionalPositiveInteger treats as absent. The note records competition status and
            // any correction reason; the result counts as withdrawn when either competition or
            // participant is.
            if(placement>0)Set(record,"placement",Number(placement));if(participantCount>0)Set(record,"participantCount",Number(participantCount));Set(record,"includeInOverallStatistics",new SmxJsonNode{Kind=SmxJsonKind.Boolean,Raw="false"});Set(record,"note",String(participant.Note+"\nW-Wettkampfstatus: "+(competition.Status??"Entwurf")+(participant.HasTotalCorrection?"\nW-Ergebniskorrektur: "+participant.TotalCorrectionReason:"")));bool withdrawn=IsWithdrawn(competition.RecordStatus)||IsWithdrawn(participant.RecordStatus);Set(record,"recordStatus",String(withdrawn?"zurueckgezogen":"aktiv"));
            // Validation runs before hashing, so an invalid result throws before any session is
            // built.
            ValidateSnapshot(record);string checksum=Hash(Canonical(record));
            if(existing!=null&&existing.WNativeSourceChecksum==checksum)return existing;
            // A new session gets an id hashed from shooter and origin id, revision 1 and base 0;
            // an update keeps id and creation time, raises the revision by one and records the old
            // revision and content checksum as its base.
            var session=new MobileSessionRecord{Id=existing==null?"w-result-"+Hash(shooterId+":"+originRecordId).Substring(0,32):existing.Id,MemberId=member.Id,SenderName=member.FullName,UserCode=member.UserCode,ExchangeExtension=Extension,ExchangeShooterId=shooterId,OriginSystem="W",OriginRecordId=originRecordId,OriginShooterId=shooterId,SourceSystem="W",CreatedAt=existing==null?participant.CreatedAt:existing.CreatedAt,ModifiedAt=now,Revision=existing==null?1:checked(existing.Revision+1),BaseRevision=existing==null?0:existing.Revision,BaseChecksum=existing==null?"":existing.ContentChecksum,WNativeSourceChecksum=checksum,WNativeRuleSnapshotJson=rule.ToCompactJson(false),SessionSnapshotJson=record.ToCompactJson(false),ContentChecksum=checksum,ConfirmedRuleChecksum=Hash(Canonical(rule)),LocalDisciplineKey="W:"+competition.Id,DisciplineCode=competition.DisciplineCode,DisciplineName=competition.DisciplineName,Federation=competition.Federation,RuleVersion=competition.RuleVersion,ShotCount=shotCount,MaxScore=max,ScoreUnit="Ringe",ScoreDirection="higher",DerivedMetricsAvailable=true,WithdrawnAt=withdrawn?now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ",CultureInfo.InvariantCulture):""};
            ApplySnapshot(session,record);
            return session;
        }
        /// <summary>
        /// Accepts a trimmed comma or point decimal that is not negative and not above a positive
        /// rule maximum, so "97,5" becomes 97.5. It then turns the snapshot into total mode in
        /// place, clears the shot arrays and validates the result.
        /// </summary>
        internal static void SetCorrectedTotal(SmxJsonNode snapshot,string text){decimal value;if(!decimal.TryParse((text??"").Trim().Replace(',','.'),NumberStyles.AllowLeadingSign|NumberStyles.AllowDecimalPoint,CultureInfo.InvariantCulture,out value)||value<0)throw new InvalidDataException("Das korrigierte Gesamtergebnis muss eine gültige nichtnegative Zahl sein.");decimal max=snapshot.Get("ruleSnapshot").Get("maximumScore")==null?0:snapshot.Get("ruleSnapshot").Get("maximumScore").AsDecimal();if(max>0&&value>max)throw new InvalidDataException("Das Gesamtergebnis übersteigt das historische Regelmaximum.");
            Set(snapshot,"inputMode",String("total"));Set(snapshot,"totalScore",String(value.ToString("G29",CultureInfo.InvariantCulture)));
            foreach(var n in new[]{"shotValues","seriesIds","shotIds","resultFieldIds"})Set(snapshot,n,new SmxJsonNode{Kind=SmxJsonKind.Array});
            ValidateSnapshot(snapshot);}

        /// <summary>
        /// Builds a W-TO-M return package from explicitly chosen sessions, between 1 and 50,000 of
        /// them. Every session must belong to the shooter named by the first one, carry this
        /// extension and have a local discipline mapping; ids and origin keys must be unique.
        /// </summary>
        internal static SmxJsonNode CreateReturn(IEnumerable<MobileSessionRecord> selected,string exportId,DateTime now){
            var list=selected.ToList();if(list.Count==0||list.Count>50000||list.Any(x=>x==null))throw new InvalidDataException("Bitte ausdrücklich Datensätze auswählen.");
            string shooter=list[0].ExchangeShooterId;RequireId(shooter);RequireId(exportId);
            if(list.Any(x=>x.ExchangeShooterId!=shooter||x.OriginShooterId!=shooter||x.ExchangeExtension!=Extension||string.IsNullOrWhiteSpace(x.LocalDisciplineKey)))throw new InvalidDataException("Das Rückpaket darf ausschließlich zugeordnete erweiterte Datensätze eines einzigen Schützen enthalten.");
            if(list.Select(x=>x.Id).Distinct(StringComparer.OrdinalIgnoreCase).Count()!=list.Count||list.Select(x=>x.OriginSystem+":"+x.OriginRecordId).Distinct(StringComparer.Ordinal).Count()!=list.Count)throw new InvalidDataException("Doppelte Ergebnis- oder Ursprungskennung.");
            var root=Object();Set(root,"Format",String("SCHIESSSPORT-MANAGER-EXCHANGE"));Set(root,"FormatVersion",String("1.0"));Set(root,"SchemaVersion",Number(9));Set(root,"Extension",String(Extension));Set(root,"Direction",String("W-TO-M"));Set(root,"SourceSystem",String("W"));Set(root,"CreatedAt",String(now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ",CultureInfo.InvariantCulture)));Set(root,"ExportId",String(exportId));
            var recipient=Object();Set(recipient,"Id",String(shooter));Set(root,"Recipient",recipient);
            var filter=Object();Set(filter,"Scope",String("selected-records"));Set(root,"Filter",filter);
            var records=new SmxJsonNode{Kind=SmxJsonKind.Array};
            foreach(var session in list){
                // Revision rules match what Preview demands of incoming records: revision at least
                // 1, base 0 with an empty checksum, or a higher base with a valid hash.
                RequireId(session.Id);RequireId(session.OriginRecordId);if((session.OriginSystem!="M"&&session.OriginSystem!="W")||session.Revision<1||session.BaseRevision<0||(session.BaseRevision==0?session.BaseChecksum!="":RequireHash(session.BaseChecksum)==""))throw new InvalidDataException("Ungültiger Ursprungs- oder Revisionsstand.");
                // The snapshot is parsed back from its Canonical text, so the written package
                // carries properties in sorted order.
                var snapshot=SmxJsonParser.Parse(session.SessionSnapshotJson);ValidateSnapshot(snapshot);snapshot=SmxJsonParser.Parse(Canonical(snapshot));
                string checksum=Hash(Canonical(snapshot));
                // Stored content checksum, revision order and confirmed rule checksum must all
                // still agree with the snapshot, so a session altered outside these methods is
                // refused.
                if(checksum!=session.ContentChecksum||session.Revision<session.BaseRevision||((session.Revision==session.BaseRevision&&checksum!=session.BaseChecksum)||Hash(Canonical(snapshot.Get("ruleSnapshot")))!=session.ConfirmedRuleChecksum))throw new InvalidDataException("Inhalt, Revision oder bestätigte Disziplinzuordnung stimmen nicht.");
                var recordNode=Object();Set(recordNode,"Id",String(session.Id));Set(recordNode,"TrainingId",String(session.Id));Set(recordNode,"ShooterId",String(shooter));Set(recordNode,"Revision",Number(session.Revision));
                bool withdrawn=IsWithdrawn(session.RecordStatus);
                if(Text(snapshot,"recordStatus")!=(withdrawn?"zurueckgezogen":"aktiv"))throw new InvalidDataException("Rücknahmestatus und Inhalt widersprechen sich.");
                // Outer status is zurueckgezogen for withdrawn sessions, unveraendert when
                // revision equals base and geaendert otherwise; withdrawn sessions must have a
                // valid WithdrawnAt time.
                Set(recordNode,"RecordStatus",String(withdrawn?"zurueckgezogen":(session.Revision==session.BaseRevision?"unveraendert":"geaendert")));Set(recordNode,"CreatedAt",String(session.CreatedAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ",CultureInfo.InvariantCulture)));Set(recordNode,"ModifiedAt",String(session.ModifiedAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ",CultureInfo.InvariantCulture)));if(withdrawn){RequireTime(session.WithdrawnAt);Set(recordNode,"WithdrawnAt",String(session.WithdrawnAt));}
                Set(recordNode,"SourceSystem",String("W"));var origin=Object();Set(origin,"System",String(session.OriginSystem));Set(origin,"RecordId",String(session.OriginRecordId));Set(origin,"ShooterId",String(shooter));Set(recordNode,"Origin",origin);Set(recordNode,"BaseRevision",Number(session.BaseRevision));Set(recordNode,"BaseChecksum",String(session.BaseChecksum));Set(recordNode,"ContentChecksum",String(checksum));Set(recordNode,"SessionSnapshot",snapshot);records.ArrayItems.Add(recordNode);
            }
            // The package checksum is computed over the root as built so far and then added as the
            // last property.
            Set(root,"Records",records);var summary=Object();Set(summary,"RecordCount",Number(list.Count));Set(root,"Summary",summary);Set(root,"ChecksumAlgorithm",String("SHA-256"));Set(root,"Checksum",String(Hash(root.ToCompactJson(true))));return root;
        }
    }
}
