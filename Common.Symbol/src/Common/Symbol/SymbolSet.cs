/*
 * Loads a symbol set from a JSON file and keeps its symbols in a dictionary keyed by SymbolKey.
 * Load deserializes the whole file text, records the path and falls back to the file name when the
 * JSON has no name. JSON reaches the dictionary only through the private SymbolsByName property,
 * which carries the keys as enum name text. SymbolPartListConverter reads and writes a list of
 * symbol parts with a "Type" field on each item to choose the part class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Common.Interfaces.Enums;
using Common.Interfaces.Symbol;
using Common.Symbol.Parts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Symbol
{
    /// <summary>
    /// A set of audiogram symbols read from a symbol set file (JSON): its name, culture, priority
    /// and the symbols by their key ("Right, Threshold, TransducerAC, StatusHeard").
    /// </summary>
    public class SymbolSet : ISymbolSet
    {
        public const string FileExtension = ".symbols";

        /// <summary>
        /// Within this class only Load sets the path, so a set built another way keeps it null.
        /// </summary>
        public string FilePath { get; private set; }
        public string Name { get; set; }
        public string Culture { get; set; }
        public int Priority { get; set; }
        public bool? SupportBcStyles { get; set; }
        public Color? BothColor { get; set; }

        [JsonIgnore]
        public IDictionary<SymbolKey, ISymbol> Symbols { get; } = new Dictionary<SymbolKey, ISymbol>();

        [JsonProperty("Symbols")]
        private Dictionary<string, Symbol> SymbolsByName
        {
            // Each read builds a new dictionary, and each value must be a Symbol or the cast
            // throws.
            get => Symbols.ToDictionary(s => s.Key.ToString(), s => (Symbol)s.Value);
            set
            {
                // Setting replaces the symbols rather than merging them, and a null "Symbols"
                // value leaves the set empty.
                Symbols.Clear();
                foreach (var symbol in value ?? new Dictionary<string, Symbol>())
                    Symbols[(SymbolKey)Enum.Parse(typeof(SymbolKey), symbol.Key)] = symbol.Value;
            }
        }

        public static SymbolSet Load(string filePath)
        {
            var set = JsonConvert.DeserializeObject<SymbolSet>(File.ReadAllText(filePath));
            set.FilePath = filePath;
            // A missing or empty name takes the file name without its extension, so
            // "Default.symbols" gives "Default".
            if (string.IsNullOrEmpty(set.Name))
                set.Name = Path.GetFileNameWithoutExtension(filePath);
            return set;
        }
    }

    /// <summary>
    /// Reads the parts of a symbol by their "Type" (Line, Ellipse, Rectangle, Text).
    /// </summary>
    internal class SymbolPartListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IList<ISymbolPart>).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var parts = new List<ISymbolPart>();
            // Each array element is cast to JObject, so anything other than an object throws.
            foreach (JObject item in JArray.Load(reader))
            {
                Enum.TryParse((string)item["Type"], out SymbolPartType type);
                Type partType = type switch
                {
                    SymbolPartType.Line => typeof(SymbolLine),
                    SymbolPartType.Ellipse => typeof(SymbolEllipse),
                    SymbolPartType.Rectangle => typeof(SymbolRectangle),
                    SymbolPartType.Text => typeof(SymbolText),
                    _ => null
                };
                // A part whose type maps to no class is dropped without an error.
                if (partType != null)
                    parts.Add((ISymbolPart)item.ToObject(partType, serializer));
            }
            return parts;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var part in (IList<ISymbolPart>)value)
            {
                var item = JObject.FromObject(part, serializer);
                // The type name is added after serializing so that ReadJson can choose the class
                // again.
                item["Type"] = part.Type.ToString();
                item.WriteTo(writer);
            }
            writer.WriteEndArray();
        }
    }
}
