/*
 * Holds keyboard bindings as two maps from key event to command, one for key down and one for key
 * up, and reads them from JSON through a converter for that dictionary type. Each JSON property
 * name lists one or more key chords separated by commas, and its value names the command they all
 * get. A map may build on a base map: BaseOn starts from copies of the base map's entries and lays
 * this map's own entries over them, so its bindings win. MergeFrom copies entries one way, and a
 * later source replaces any key the target already has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Config.Suite {
    public class KeyMap {
        public string BasedOn { get; set; }

        /// <summary>
        /// Derived from both maps, so it is left out of JSON to keep it from being written or read
        /// as data.
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty => !DownMap.Any() && !UpMap.Any();

        /// <summary>
        /// Entries from mapFrom replace those with the same key in mapTo, and other entries in
        /// mapTo stay. A null mapFrom does nothing, but mapTo must not be null.
        /// </summary>
        public void MergeFrom(Dictionary<KeyEvent, Commands> mapTo, Dictionary<KeyEvent, Commands> mapFrom) {
            if (mapFrom != null)
                foreach (var keyvalue in mapFrom) {
                    mapTo[keyvalue.Key] = keyvalue.Value;
                }
        }

        public void MergeFrom(KeyMap keyMap) {
            MergeFrom(DownMap, keyMap?.DownMap);
            MergeFrom(UpMap, keyMap?.UpMap);
        }

        /// <summary>
        /// Rebuilds each map as a copy of the base map's entries with this map's entries merged
        /// over it. If a key is in both, this map's command is kept. A base map without a DownMap
        /// or UpMap leaves that map of this one as it was.
        /// </summary>
        public void BaseOn(KeyMap baseMap) {
            if (baseMap == null)
                return;
            if (baseMap.DownMap != null) {
                // The current map is held aside before it is replaced, so its entries can be laid
                // back on top of the copied base entries.
                Dictionary<KeyEvent, Commands> fromMap = DownMap;
                DownMap = new Dictionary<KeyEvent, Commands>(baseMap.DownMap);
                MergeFrom(DownMap, fromMap);
            }
            if (baseMap.UpMap != null) {
                Dictionary<KeyEvent, Commands> fromMap = UpMap;
                UpMap = new Dictionary<KeyEvent, Commands>(baseMap.UpMap);
                MergeFrom(UpMap, fromMap);
            }
            // Cleared once the base entries are merged in, so the base is not applied a second
            // time.
            BasedOn = null;
        }

        public Dictionary<KeyEvent, Commands> DownMap { get; internal set; } = new Dictionary<KeyEvent, Commands>();
        public Dictionary<KeyEvent, Commands> UpMap { get; internal set; } = new Dictionary<KeyEvent, Commands>();
    }

    class KeyDictConverter : JsonConverter {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (objectType == typeof(Dictionary<KeyEvent, Commands>)) {
                // Entries are added to a dictionary that is already there, so bindings read from
                // JSON lay over any entries it holds rather than replacing them.
                Dictionary<KeyEvent, Commands> keyMap = existingValue as Dictionary<KeyEvent, Commands>;
                if (keyMap == null)
                    keyMap = new Dictionary<KeyEvent, Commands>();
                try {
                    JToken token = JToken.Load(reader);
                    foreach (var child in token.Children()) {
                        if (child.Type == JTokenType.Property) {
                            JProperty propValue = child as JProperty;
                            var cmdText = propValue.Value.ToString();
                            // Command names match without regard to case. An empty value binds the
                            // keys to Commands.Undefined, and any other name that does not parse
                            // stops the whole read.
                            if (!Enum.TryParse(cmdText, true, out Commands cmd)) {
                                if (string.IsNullOrEmpty(cmdText))
                                    cmd = Commands.Undefined;
                                else
                                    throw new Exception($"KeyMap Converter: Invalid command for key [{propValue.Name}]: '{cmdText}'");
                            }
                            // Each name between commas becomes its own key event, and all of them
                            // get the same command.
                            var keys = propValue.Name.Split(',');
                            foreach (var key in keys) {
                                var keyEvent = Convert(key);
                                keyMap[keyEvent] = cmd;
                            }
                        }
                    }
                } catch (Exception) {
                    throw;
                }
                return keyMap;
            }
            return null;
        }

        /// <summary>
        /// Builds one key event from a chord such as "Ctrl+Shift+S", which gives the Control and
        /// Shift modifiers with Key.S. Parts are split on '+' and '-', trimmed and matched without
        /// regard to case. Modifier parts add flags, and any other part sets the key, so a later
        /// key part replaces an earlier one.
        /// </summary>
        KeyEvent Convert(string keyText) {
            KeyEvent keyEvent = default(KeyEvent);
            string[] tokens = keyText.Split(new char[] { '+', '-' });
            foreach (var part in tokens) {
                var partLower = part.Trim().ToLowerInvariant();
                switch (partLower) {
                    case "ctrl":
                    case "control":
                    keyEvent.ModifierKeys |= ModifierKeys.Control;
                    break;
                    case "menu":
                    case "alt":
                    keyEvent.ModifierKeys |= ModifierKeys.Alt;
                    break;
                    case "shift":
                    keyEvent.ModifierKeys |= ModifierKeys.Shift;
                    break;
                    case "windows":
                    case "win":
                    keyEvent.ModifierKeys |= ModifierKeys.Windows;
                    break;
                    default:
                    // A single digit is checked before the general enum parse, because the enum
                    // parse would read "5" as the numeric value of Key rather than the top-row
                    // key. With Key.D0 + digit, "5" becomes Key.D5.
                    if (partLower.Length == 1 && int.TryParse(partLower, out int digit)) {
                        keyEvent.Key = Key.D0 + digit;
                    } else if (Enum.TryParse(partLower, true, out Key k)) {
                        keyEvent.Key = k;
                    } else {
                        // Punctuation and spelled-out names map to the OEM keys that carry those
                        // characters, and both characters on a key give the same result.
                        switch (partLower) {
                            case "`":
                            case "~":
                            keyEvent.Key = Key.Oem3;
                            break;
                            case "minus":
                            case "dash":
                            case "-":
                            case "_":
                            keyEvent.Key = Key.OemMinus;
                            break;
                            case "plus":
                            case "+":
                            case "=":
                            keyEvent.Key = Key.OemPlus;
                            break;
                            case "[":
                            case "{":
                            keyEvent.Key = Key.Oem4;
                            break;
                            case "]":
                            case "}":
                            keyEvent.Key = Key.Oem6;
                            break;
                            case "colon":
                            case ":":
                            case ";":
                            keyEvent.Key = Key.Oem1;
                            break;
                            case "\"":
                            case "'":
                            keyEvent.Key = Key.Oem7;
                            break;
                            case "\\":
                            case "|":
                            keyEvent.Key = Key.Oem5;
                            break;
                            case "comma":
                            case ",":
                            case "<":
                            keyEvent.Key = Key.OemComma;
                            break;
                            case "dot":
                            case ".":
                            case ">":
                            keyEvent.Key = Key.OemPeriod;
                            break;
                            case "/":
                            case "?":
                            keyEvent.Key = Key.Oem2;
                            break;
                            default:
                            throw new Exception($"KeyMap Converter: Invalid syntax, line '{keyText}'");
                        }
                    }
                    break;
                }
            }

            return keyEvent;
        }

        public override bool CanConvert(Type objectType) {
            return objectType == (typeof(Dictionary<KeyEvent, Commands>));
        }

        /// <summary>
        /// Writing is turned off, so the serializer writes these dictionaries itself and WriteJson
        /// is not called.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
