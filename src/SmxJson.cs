/*
 * Turns JSON text into a tree of SmxJsonNode values and writes such a tree back as compact text.
 * SmxJsonParser.Parse works by recursive descent. One character index is passed by reference
 * through ParseValue and its object, array, string and number helpers, and each helper leaves it
 * just past what it consumed. Nodes built by the parser keep the exact source slice for each
 * scalar and property name, so Write can repeat the incoming spelling instead of encoding decoded
 * text again. The accessors on SmxJsonNode read values leniently and turn a wrong kind into empty
 * text, zero or the caller's fallback instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SchiesssportManagerW
{
    /// <summary>
    /// One value of a parsed JSON document. Scalars keep their source text in Raw (strings with
    /// their quotes and escapes), so ToCompactJson gives back the sender's own spelling and a
    /// checksum the sender took over its compact text can be checked again.
    /// </summary>
    internal sealed class SmxJsonNode
    {
        /// <summary>
        /// Decides which other fields matter: Properties for Object, ArrayItems for Array, Text for
        /// String, and Raw for the scalars Write and the accessors read.
        /// </summary>
        public SmxJsonKind Kind;
        public string Raw;
        public string Text;
        /// <summary>
        /// Both lists start empty on every node, so they can be enumerated without null checks. The
        /// parser keeps duplicate property names, in source order.
        /// </summary>
        public List<SmxJsonProperty> Properties = new List<SmxJsonProperty>();
        public List<SmxJsonNode> ArrayItems = new List<SmxJsonNode>();

        /// <summary>
        /// The first property of that exact name, or null for a missing name or a non-object.
        /// </summary>
        public SmxJsonNode Get(string name)
        {
            if (Kind != SmxJsonKind.Object) return null;
            // The == comparison is ordinal and case-sensitive, so "checksum" does not find
            // "Checksum". With duplicate names the earlier property wins.
            SmxJsonProperty property = Properties.FirstOrDefault(x => x.Name == name);
            return property == null ? null : property.Value;
        }

        /// <summary>
        /// Strings give their decoded text, null gives "", other scalars their raw text.
        /// </summary>
        public string AsString()
        {
            if (Kind == SmxJsonKind.String) return Text ?? "";
            if (Kind == SmxJsonKind.Null) return "";
            // Containers give their compact JSON text; an object with one property a set to 1
            // gives {"a":1}.
            if (Kind == SmxJsonKind.Object || Kind == SmxJsonKind.Array) return ToCompactJson();
            // Numbers and booleans give their source text, so 1.50 stays 1.50 rather than 1.5.
            return Raw ?? "";
        }

        /// <summary>
        /// Numbers and numeric strings in invariant notation; anything else gives 0.
        /// </summary>
        public decimal AsDecimal()
        {
            decimal value;
            // Strings are parsed as well, so " 12.5 " gives 12.5 after the trim.
            // NumberStyles.Float allows a sign, a point and an exponent but no thousands
            // separators, and the invariant culture makes the point the only decimal separator.
            if ((Kind == SmxJsonKind.Number || Kind == SmxJsonKind.String)
                && decimal.TryParse(AsString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return 0m;
        }

        public int AsInt()
        {
            decimal value = AsDecimal();
            // An out-of-range value gives 0 instead of wrapping, and the fraction is cut toward
            // zero. For example, 3.9 gives 3, -3.9 gives -3 and 3000000000 gives 0.
            return value > int.MaxValue || value < int.MinValue ? 0 : (int)decimal.Truncate(value);
        }

        /// <summary>
        /// JSON booleans and the strings "true"/"false" give their value; everything else the fallback.
        /// </summary>
        public bool AsBool(bool fallback)
        {
            // Booleans are compared by Raw and strings by their trimmed decoded text, ignoring
            // case, so the string " TRUE " also gives true. Numbers such as 1 or 0 give the
            // fallback.
            string value = Kind == SmxJsonKind.Boolean ? Raw : Kind == SmxJsonKind.String ? (Text ?? "").Trim() : null;
            if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)) return false;
            return fallback;
        }

        public string ToCompactJson()
        {
            // Writes the whole tree, with every Checksum property kept.
            return ToCompactJson(false);
        }

        /// <summary>
        /// Writes the node without white space, properties and items in their order. With
        /// withoutChecksum the top-level "Checksum" property is left out: that is the text a
        /// package checksum is taken over, before the checksum itself is added.
        /// </summary>
        public string ToCompactJson(bool withoutChecksum)
        {
            StringBuilder builder = new StringBuilder();
            Write(builder, withoutChecksum);
            return builder.ToString();
        }

        /// <summary>
        /// Every child is written with withoutChecksum set to false. Only a Checksum property of
        /// the node the call started on is dropped; a nested Checksum is written.
        /// </summary>
        private void Write(StringBuilder builder, bool withoutChecksum)
        {
            switch (Kind)
            {
                case SmxJsonKind.Object:
                    builder.Append('{');
                    bool first = true;
                    foreach (SmxJsonProperty property in Properties)
                    {
                        // Skipping before the comma bookkeeping avoids a leading or doubled comma
                        // when Checksum is the first property or one in the middle.
                        if (withoutChecksum && property.Name == "Checksum") continue;
                        if (!first) builder.Append(',');
                        first = false;
                        // The raw name keeps the sender's escapes. A property without raw text, as
                        // on nodes not built by the parser, is quoted from Name.
                        builder.Append(property.NameRaw ?? W1101Exchange.Quote(property.Name)).Append(':');
                        // A null Value is written as the literal null instead of failing.
                        if (property.Value == null) builder.Append("null"); else property.Value.Write(builder, false);
                    }
                    builder.Append('}');
                    break;
                case SmxJsonKind.Array:
                    builder.Append('[');
                    for (int i = 0; i < ArrayItems.Count; i++)
                    {
                        if (i > 0) builder.Append(',');
                        if (ArrayItems[i] == null) builder.Append("null"); else ArrayItems[i].Write(builder, false);
                    }
                    builder.Append(']');
                    break;
                case SmxJsonKind.String:
                    builder.Append(Raw ?? W1101Exchange.Quote(Text));
                    break;
                case SmxJsonKind.Null:
                    builder.Append(Raw ?? "null");
                    break;
                default:
                    // Numbers and booleans have no fallback and are written from Raw alone.
                    builder.Append(Raw);
                    break;
            }
        }
    }

    internal sealed class SmxJsonProperty
    {
        public string Name;
        public string NameRaw;
        public SmxJsonNode Value;
    }

    /// <summary>
    /// Strict JSON (RFC 8259) into SmxJsonNode trees. Malformed text throws InvalidDataException
    /// with the position, so an import names the fault instead of reading half a file.
    /// </summary>
    internal static class SmxJsonParser
    {
        public static SmxJsonNode Parse(string json)
        {
            // Null is refused here. An empty string passes this check and fails in ParseValue with
            // the end-of-text error at Zeichen 1.
            if (json == null) throw new InvalidDataException("Leerer JSON-Text.");
            int position = 0;
            // A byte order mark is skipped only as the very first character. Anywhere else outside
            // a string it is not white space and is rejected.
            if (json.Length > 0 && json[0] == '\uFEFF') position = 1;
            SmxJsonNode root = ParseValue(json, ref position);
            SkipWhite(json, ref position);
            // Anything after the value other than white space is an error. For {} {}, the index
            // stops at the second brace and the error reports Zeichen 4.
            if (position != json.Length) throw Error("Unerwartete Zeichen nach dem JSON-Wert", position);
            return root;
        }

        private static SmxJsonNode ParseValue(string json, ref int position)
        {
            SkipWhite(json, ref position);
            if (position >= json.Length) throw Error("Unerwartetes Ende des JSON-Textes", position);
            char c = json[position];
            if (c == '{') return ParseObject(json, ref position);
            if (c == '[') return ParseArray(json, ref position);
            if (c == '"')
            {
                int start = position;
                string text = ParseString(json, ref position);
                // The slice runs from the opening quote through the closing one, because
                // ParseString leaves the index just past the closing quote.
                return new SmxJsonNode { Kind = SmxJsonKind.String, Text = text, Raw = json.Substring(start, position - start) };
            }
            // Literal matches a prefix only, so truefalse reads as true. Parse then fails at the
            // following f.
            if (Literal(json, ref position, "true")) return new SmxJsonNode { Kind = SmxJsonKind.Boolean, Raw = "true" };
            if (Literal(json, ref position, "false")) return new SmxJsonNode { Kind = SmxJsonKind.Boolean, Raw = "false" };
            if (Literal(json, ref position, "null")) return new SmxJsonNode { Kind = SmxJsonKind.Null, Raw = "null" };
            // A leading + or a leading point is not a number start and falls through to the error.
            if (c == '-' || (c >= '0' && c <= '9')) return ParseNumber(json, ref position);
            throw Error("Ungültiges Zeichen '" + c + "'", position);
        }

        private static SmxJsonNode ParseObject(string json, ref int position)
        {
            SmxJsonNode node = new SmxJsonNode { Kind = SmxJsonKind.Object };
            position++;
            SkipWhite(json, ref position);
            // Only an empty object may close straight after the brace. After a comma a name is
            // required, so a trailing comma as in {"a":1,} fails with Eigenschaftsname erwartet.
            if (position < json.Length && json[position] == '}') { position++; return node; }
            while (true)
            {
                SkipWhite(json, ref position);
                if (position >= json.Length || json[position] != '"') throw Error("Eigenschaftsname erwartet", position);
                int start = position;
                string name = ParseString(json, ref position);
                string nameRaw = json.Substring(start, position - start);
                SkipWhite(json, ref position);
                if (position >= json.Length || json[position] != ':') throw Error("':' erwartet", position);
                position++;
                node.Properties.Add(new SmxJsonProperty { Name = name, NameRaw = nameRaw, Value = ParseValue(json, ref position) });
                SkipWhite(json, ref position);
                if (position < json.Length && json[position] == ',') { position++; continue; }
                if (position < json.Length && json[position] == '}') { position++; return node; }
                throw Error("',' oder '}' erwartet", position);
            }
        }

        private static SmxJsonNode ParseArray(string json, ref int position)
        {
            SmxJsonNode node = new SmxJsonNode { Kind = SmxJsonKind.Array };
            position++;
            SkipWhite(json, ref position);
            // After a comma another value is required, so [1,] reaches ParseValue at the bracket
            // and fails with Ungültiges Zeichen.
            if (position < json.Length && json[position] == ']') { position++; return node; }
            while (true)
            {
                node.ArrayItems.Add(ParseValue(json, ref position));
                SkipWhite(json, ref position);
                if (position < json.Length && json[position] == ',') { position++; continue; }
                if (position < json.Length && json[position] == ']') { position++; return node; }
                throw Error("',' oder ']' erwartet", position);
            }
        }

        private static string ParseString(string json, ref int position)
        {
            StringBuilder text = new StringBuilder();
            // Steps over the opening quote, which the caller has already checked.
            position++;
            while (true)
            {
                if (position >= json.Length) throw Error("Nicht abgeschlossene Zeichenkette", position);
                char c = json[position++];
                if (c == '"') return text.ToString();
                // Raw control characters below space, such as a literal line break, must be
                // escaped. The error points back at the offending character, hence position - 1.
                if (c < ' ') throw Error("Steuerzeichen in Zeichenkette", position - 1);
                if (c != '\\') { text.Append(c); continue; }
                if (position >= json.Length) throw Error("Nicht abgeschlossene Zeichenkette", position);
                char e = json[position++];
                switch (e)
                {
                    case '"': text.Append('"'); break;
                    case '\\': text.Append('\\'); break;
                    case '/': text.Append('/'); break;
                    case 'b': text.Append('\b'); break;
                    case 'f': text.Append('\f'); break;
                    case 'n': text.Append('\n'); break;
                    case 'r': text.Append('\r'); break;
                    case 't': text.Append('\t'); break;
                    case 'u':
                        int code;
                        // Exactly four hex digits must follow, in either case. Each escape adds
                        // one UTF-16 unit, so a character outside the basic plane arrives as two
                        // escapes and is appended as two chars.
                        if (position + 4 > json.Length || !int.TryParse(json.Substring(position, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            throw Error("Ungültige \\u-Folge", position);
                        text.Append((char)code);
                        position += 4;
                        break;
                    default: throw Error("Ungültige Escape-Folge", position - 1);
                }
            }
        }

        private static SmxJsonNode ParseNumber(string json, ref int position)
        {
            int start = position;
            if (json[position] == '-') position++;
            // A leading 0 stands alone. In 012 the number ends after the 0, and Parse then rejects
            // the 1 at Zeichen 2.
            if (position < json.Length && json[position] == '0') position++;
            else if (!Digits(json, ref position)) throw Error("Ungültige Zahl", start);
            if (position < json.Length && json[position] == '.')
            {
                position++;
                // A point needs at least one digit after it, so 1. is rejected. As with every
                // number error, the message points at the number's first character.
                if (!Digits(json, ref position)) throw Error("Ungültige Zahl", start);
            }
            if (position < json.Length && (json[position] == 'e' || json[position] == 'E'))
            {
                position++;
                if (position < json.Length && (json[position] == '+' || json[position] == '-')) position++;
                if (!Digits(json, ref position)) throw Error("Ungültige Zahl", start);
            }
            // Only the text is stored, and the value is read later by AsDecimal. So 1e30 parses
            // here but reads as 0 there, because it lies beyond the decimal range.
            return new SmxJsonNode { Kind = SmxJsonKind.Number, Raw = json.Substring(start, position - start) };
        }

        private static bool Digits(string json, ref int position)
        {
            int start = position;
            while (position < json.Length && json[position] >= '0' && json[position] <= '9') position++;
            // True only when at least one digit was consumed, which lets callers reject an empty
            // digit run.
            return position > start;
        }

        private static bool Literal(string json, ref int position, string literal)
        {
            if (string.CompareOrdinal(json, position, literal, 0, literal.Length) != 0) return false;
            position += literal.Length;
            return true;
        }

        /// <summary>
        /// Only space, tab, line feed and carriage return count as white space. A form feed or
        /// non-breaking space between tokens is an error.
        /// </summary>
        private static void SkipWhite(string json, ref int position)
        {
            while (position < json.Length && (json[position] == ' ' || json[position] == '\t' || json[position] == '\n' || json[position] == '\r')) position++;
        }

        private static InvalidDataException Error(string message, int position)
        {
            // The position is reported one-based, so index 0 shows as Zeichen 1.
            return new InvalidDataException(message + " (Zeichen " + (position + 1).ToString(CultureInfo.InvariantCulture) + ").");
        }
    }
}
