/*
 * Serializes objects to JSON and fills existing objects from JSON with Newtonsoft.Json, working
 * over files, open streams, byte arrays, strings, XML documents and a chain of settings folders.
 * Most overloads turn a Flags value into a JsonSerializer or JsonSerializerSettings through
 * DefaultSerializer or DefaultSerializerSettings, then call a few base Load and Save methods. When
 * an ICryptoTransform is supplied, the stream is wrapped in a CryptoStream and the transform stays
 * locked for the whole read or write. Most methods catch failures, log them through ProcessError
 * and return false or null, rethrowing only when ThrowException is set. Load<T> and Clone let
 * exceptions propagate.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.SuiteTools
{
    public class JsonTools
    {
        /// <summary>
        /// Flags are combined with | and tested with HasFlag. Every named member except None,
        /// Compact and Minimal is a distinct power of two, so any set of them can be mixed freely.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            Encrypted = 1,
            NoTypenames = 2,
            NoFormatting = 4,
            IgnoreNull = 8,
            ReplaceObjects = 16,
            NoUTF8BOM = 32,
            BaseClassFirst = 64,
            WriteThrough = 128,
            StringEnumConverter = 256,
            HideFile = 512,
            AllowInvalid = 1024,
            ThrowException = 2048,
            /// <summary>
            /// Compact is 4 | 8 = 12: no indentation and no null members, but type names are still
            /// written.
            /// </summary>
            Compact = NoFormatting | IgnoreNull,
            /// <summary>
            /// Minimal is 4 | 2 | 8 | 32 = 46. It also drops type names, and it drops the UTF-8
            /// byte order mark in the overloads that read NoUTF8BOM.
            /// </summary>
            Minimal = NoFormatting | NoTypenames | IgnoreNull | NoUTF8BOM,
            Configuration = 4096,
            ReadOnly = 8192,
            Indent = 16384,
            Strict = 32768,
            Merge = 65536,
            NoBackup = 131072,
            Silent = 262144,
            FirstClass = 524288,
            AsCryptoData = 1048576,
            LoadJoke = 2097152,
            ExcludeBindingWarning = 4194304,
            Independent = 8388608,
            // Private and static members are written too.
            WritePrivate = 16777216,
            WriteStatic = 33554432
        }

        #region BaseMethods
        /// <summary>
        /// Populates the existing obj in place instead of creating a new one. Null arguments raise
        /// ArgumentException inside the try, so they are handled like any parse failure. The reader
        /// is not disposed here; the caller keeps ownership of it.
        /// </summary>
        public static bool Load(object obj, StreamReader stream, JsonSerializer serializer, Flags flags = Flags.None)
        {
            try
            {
                if (obj == null || stream == null || serializer == null) { throw new ArgumentException(); }
                serializer.Populate(stream, obj);
                return true;
            }
            catch (Exception e)
            {
                // AllowInvalid only suppresses logging. ThrowException is checked independently,
                // and the bare throw keeps the original stack trace.
                if (!flags.HasFlag(Flags.AllowInvalid)) { ProcessError(e, obj, GetFileStreamName(stream)); }
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }

        public static bool Load(object obj, string path, JsonSerializer serializer, ICryptoTransform cryptoTransform, Flags flags = Flags.None)
        {
            try
            {
                if (obj == null || path == null || serializer == null) { throw new ArgumentException(); }
                // A missing file returns false without logging, even without AllowInvalid.
                // LoadSetting relies on this to fall through to the next folder quietly.
                if (!File.Exists(path)) { return false; }
                if (cryptoTransform != null)
                {
                    // The lock covers the whole decrypt-and-parse, so one shared transform
                    // instance is never driven by two streams at once.
                    lock (cryptoTransform)
                    {
                        using (var stream = CryptoFileHelper.CreateStreamReader(path, cryptoTransform))
                        { serializer.Populate(stream, obj); }
                    }
                }
                else
                {
                    using (var stream = FileHelper.OpenText(path))
                    { serializer.Populate(stream, obj); }
                }
                return true;
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) { ProcessError(e, obj, path); }
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }

        /// <summary>
        /// Plain file load with no decryption.
        /// </summary>
        public static bool Load(object obj, string path, JsonSerializer serializer, Flags flags = Flags.None) { return Load(obj, path, serializer, null, flags); }

        /// <summary>
        /// Flush pushes the buffered text into the base stream so a caller that reads that stream,
        /// such as the byte-array Save, sees all of it. Unlike Load, failures are always logged
        /// here, because AllowInvalid is not consulted.
        /// </summary>
        public static bool Save(object obj, StreamWriter stream, JsonSerializer serializer, Flags flags = Flags.None)
        {
            try
            {
                if (obj == null || stream == null || serializer == null) { throw new ArgumentException(); }
                serializer.Serialize(stream, obj);
                stream.Flush();

                return true;
            }
            catch (Exception e)
            {
                ProcessError(e, obj, GetFileStreamName(stream));
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }

        public static bool Save(object obj, string path, JsonSerializer serializer, ICryptoTransform cryptoTransform, Flags flags = Flags.None, Encoding encoding = null)
        {
            try
            {
                if (obj == null || path == null) { throw new ArgumentException(); }
                // Unlike the file Load, a null serializer is replaced with one built from flags
                // instead of being rejected.
                serializer ??= DefaultSerializer(flags);
                FileHelper.CreateDirectory(Path.GetDirectoryName(path), false);

                string replaceTemp = null;
                // If the target already exists, output goes to a sibling temp file first. For
                // "app.json" that is "app.json.~save". The old file is replaced only after
                // serialization has finished, so a failed write leaves the previous content in
                // place.
                if (File.Exists(path)) { replaceTemp = path + ".~save"; }

                if (cryptoTransform != null)
                {
                    lock (cryptoTransform)
                    {
                        using (var stream =
                            CryptoFileHelper.CreateStreamWriter(replaceTemp ?? path, cryptoTransform, encoding, FileOptions.SequentialScan | (flags.HasFlag(Flags.WriteThrough) ? FileOptions.WriteThrough : 0)))
                        {
                            serializer.Serialize(stream, obj);
                            stream.Flush();

                            // StreamWriter.Flush only hands the text to the CryptoStream.
                            // FlushFinalBlock writes the padded last block, without which the
                            // ciphertext would end short. The HasFlushedFinalBlock check avoids a
                            // second call, which CryptoStream rejects.
                            if (stream.BaseStream is CryptoStream cs && !cs.HasFlushedFinalBlock) { cs.FlushFinalBlock(); }
                            stream.Close();
                        }
                    }
                }
                else
                {
                    using (var stream = FileHelper.CreateFile(replaceTemp ?? path, encoding, FileOptions.SequentialScan | (flags.HasFlag(Flags.WriteThrough) ? FileOptions.WriteThrough : 0)))
                    {
                        serializer.Serialize(stream, obj);
                        stream.Flush();
                        stream.Close();
                    }
                }

                if (replaceTemp != null)
                {
                    // The old file is deleted before the move because File.Move in this
                    // two-argument form does not overwrite an existing target.
                    File.Delete(path);
                    File.Move(replaceTemp, path);
                }
                // Access rights and the Hidden attribute are applied to the final path, after the
                // temp file has been renamed.
                AllowFileAccess(path);
                // SetAttributes replaces the file's attribute set with Hidden alone, rather than
                // adding Hidden to the existing attributes.
                if (flags.HasFlag(Flags.HideFile)) { File.SetAttributes(path, FileAttributes.Hidden); }
                return true;
            }
            catch (Exception e)
            {
                ProcessError(e, obj, path);
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }

        /// <summary>
        /// Plain file save with no encryption; the encoding is passed through unchanged.
        /// </summary>
        public static bool Save(object obj, string path, JsonSerializer serializer, Flags flags = Flags.None, Encoding encoding = null)
        {
            return Save(obj, path, serializer, null, flags, encoding);
        }

        /// <summary>
        /// Each flag switches off one default: indented output, $type names only where the declared
        /// type differs (Auto), nulls written, and existing member objects reused when populating.
        /// For example, Minimal yields unformatted output with no type names and no nulls. Assembly
        /// names in $type are written without version details.
        /// </summary>
        public static JsonSerializer DefaultSerializer(Flags flags = Flags.None, params JsonConverter[] converters)
        {
            var serializer = new JsonSerializer
            {
                Formatting = !flags.HasFlag(Flags.NoFormatting) ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None,
                TypeNameHandling = !flags.HasFlag(Flags.NoTypenames) ? TypeNameHandling.Auto : TypeNameHandling.None,
                NullValueHandling = !flags.HasFlag(Flags.IgnoreNull) ? NullValueHandling.Include : NullValueHandling.Ignore,
                ObjectCreationHandling = !flags.HasFlag(Flags.ReplaceObjects) ? ObjectCreationHandling.Auto : ObjectCreationHandling.Replace,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ContractResolver = !flags.HasFlag(Flags.BaseClassFirst) ? null : BaseClassFirstContractResolver
            };

            foreach (var converter in converters)
            {
                // Null entries in the converter array are skipped, so callers can pass optional
                // converters without filtering them first.
                if (converter != null) { serializer.Converters.Add(converter); }
            }
            // The enum-as-string converter is added only when none was passed in, which avoids a
            // duplicate.
            if (flags.HasFlag(Flags.StringEnumConverter) && !serializer.Converters.Any(c => c is StringEnumConverter)) { serializer.Converters.Add(new StringEnumConverter()); }
            return serializer;
        }

        /// <summary>
        /// Mirrors DefaultSerializer for the string, XML and clone paths, with one difference.
        /// WritePrivate or WriteStatic install a fresh DefaultContractResolver whose member search
        /// includes those bindings, and this takes precedence over BaseClassFirst. For example,
        /// WritePrivate alone searches Instance | Public | NonPublic members. The converters array
        /// is assigned as given.
        /// </summary>
        public static JsonSerializerSettings DefaultSerializerSettings(Flags flags = Flags.None, params JsonConverter[] converters)
        {
            return new JsonSerializerSettings()
            {
                Formatting = !flags.HasFlag(Flags.NoFormatting) ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None,
                TypeNameHandling = !flags.HasFlag(Flags.NoTypenames) ? TypeNameHandling.Auto : TypeNameHandling.None,
                NullValueHandling = !flags.HasFlag(Flags.IgnoreNull) ? NullValueHandling.Include : NullValueHandling.Ignore,
                ObjectCreationHandling = !flags.HasFlag(Flags.ReplaceObjects) ? ObjectCreationHandling.Auto : ObjectCreationHandling.Replace,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ContractResolver = (flags & (Flags.WritePrivate | Flags.WriteStatic)) != 0 ? new Newtonsoft.Json.Serialization.DefaultContractResolver { DefaultMembersSearchFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | (flags.HasFlag(Flags.WritePrivate) ? System.Reflection.BindingFlags.NonPublic : 0) | (flags.HasFlag(Flags.WriteStatic) ? System.Reflection.BindingFlags.Static : 0) }
                                 : !flags.HasFlag(Flags.BaseClassFirst) ? null : BaseClassFirstContractResolver,
                Converters = converters
            };
        }

        /// <summary>
        /// Builds the serializer from the same flags that later drive AllowInvalid and
        /// ThrowException.
        /// </summary>
        public static bool Load(object obj, string path, ICryptoTransform cryptoTransform, Flags flags = Flags.None, params JsonConverter[] converters) { return Load(obj, path, DefaultSerializer(flags, converters), cryptoTransform, flags); }

        public static bool Save(object obj, string path, ICryptoTransform cryptoTransform, Flags flags = Flags.None, params JsonConverter[] converters)
        {
            // NoUTF8BOM selects a UTF-8 encoding without a preamble. Otherwise null is handed
            // down, and the file helpers decide the encoding.
            return Save(obj, path, DefaultSerializer(flags, converters), cryptoTransform, flags, !flags.HasFlag(Flags.NoUTF8BOM) ? null : new UTF8Encoding(false));
        }

        /// <summary>
        /// With Encrypted set, the decryptor is the one shared in SuiteProps.Configuration, which
        /// is why every use of a transform above is locked.
        /// </summary>
        public static bool Load(object obj, string fileName, Flags flags = Flags.None, params JsonConverter[] converters) { return Load(obj, fileName, flags.HasFlag(Flags.Encrypted) ? SuiteProps.Configuration.DecryptorTransform : null, flags, converters); }

        public static bool Load(object obj, string fileName, params JsonConverter[] converters) { return Load(obj, fileName, Flags.None, converters); }

        /// <summary>
        /// The counterpart of the Load above. With Encrypted set, it uses the shared encryptor.
        /// </summary>
        public static bool Save(object obj, string fileName, Flags flags = Flags.None, params JsonConverter[] converters) { return Save(obj, fileName, flags.HasFlag(Flags.Encrypted) ? SuiteProps.Configuration.EncryptorTransform : null, flags, converters); }

        public static bool Save(object obj, string fileName, params JsonConverter[] converters) { return Save(obj, fileName, Flags.None, converters); }
        #endregion

        #region DataMethods
        /// <summary>
        /// Serializes into a MemoryStream and copies the bytes out. The writers are created with
        /// leaveOpen true, so disposing them does not close the MemoryStream before it is read
        /// back. Without a serializer, Compact is used. The default Encoding.UTF8 makes the output
        /// begin with its three-byte byte order mark. data is null whenever false is returned.
        /// </summary>
        public static bool Save(object obj, out byte[] data, JsonSerializer serializer = null, ICryptoTransform cryptoTransform = null, Encoding encoding = null)
        {
            using (Stream stream = new MemoryStream())
            {
                bool valid = false;
                serializer ??= DefaultSerializer(Flags.Compact);

                if (cryptoTransform != null)
                {
                    lock (cryptoTransform)
                    {
                        using (var writer = new StreamWriter(new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Write), encoding ?? Encoding.UTF8, 4096, true))
                        {
                            valid = Save(obj, writer, serializer);
                            // The final block is flushed only after a successful write, so a
                            // failed write does not produce partial ciphertext.
                            if (valid && writer.BaseStream is CryptoStream cs && !cs.HasFlushedFinalBlock) { cs.FlushFinalBlock(); }
                        }
                    }
                }
                else
                {
                    using (var writer = new StreamWriter(stream, encoding ?? Encoding.UTF8, 4096, true))
                    { valid = Save(obj, writer, serializer); }
                }

                // A successful write that produced no bytes still counts as failure.
                if (valid && stream.Length != 0)
                {
                    data = new byte[stream.Length];
                    // Writing left the position at the end, so it is reset before the single Read.
                    stream.Position = 0;
                    stream.Read(data, 0, (int)stream.Length);

                    return true;
                }

                data = null;
                return false;
            }
        }
        /// <summary>
        /// Formatting and null handling are forced to compact whatever the flags say. Only type
        /// names, the converters and the BOM choice still follow the flags.
        /// </summary>
        public static bool Save(object obj, out byte[] data, Flags flags = Flags.None, ICryptoTransform cryptoTransform = null, params JsonConverter[] converters)
        {
            var serializer = DefaultSerializer(flags, converters);
            serializer.Formatting = Newtonsoft.Json.Formatting.None;
            serializer.NullValueHandling = NullValueHandling.Ignore;

            return Save(obj, out data, serializer, cryptoTransform, !flags.HasFlag(Flags.NoUTF8BOM) ? null : new UTF8Encoding(false));
        }

        /// <summary>
        /// The params-only overload writes no type names.
        /// </summary>
        public static bool Save(object obj, out byte[] data, params JsonConverter[] converters) { return Save(obj, out data, Flags.NoTypenames, null, converters); }

        /// <summary>
        /// Same as the flags overload, with no encryption.
        /// </summary>
        public static bool Save(object obj, out byte[] data, Flags flags = Flags.None, params JsonConverter[] converters) { return Save(obj, out data, flags, null, converters); }

        /// <summary>
        /// Null or empty data returns false without logging. The using blocks dispose the readers
        /// only after the nested Load has returned its result.
        /// </summary>
        public static bool Load(object obj, byte[] data, JsonSerializer serializer, Flags flags, ICryptoTransform cryptoTransform = null)
        {
            if (data == null || data.Length == 0) { return false; }

            using (Stream stream = new MemoryStream(data))
            {
                if (cryptoTransform != null)
                {
                    lock (cryptoTransform)
                    {
                        using (var reader = new StreamReader(new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read)))
                        { return Load(obj, reader, serializer, flags); }
                    }
                }

                using (var reader = StreamHelper.CreateStreamReader(stream, false, 1024))
                { return Load(obj, reader, serializer, flags); }
            }
        }

        /// <summary>
        /// Unlike the other loads, this creates and returns a new T. Nothing is caught, so parse or
        /// decryption errors reach the caller. Empty input returns default(T).
        /// </summary>
        public static T Load<T>(byte[] data, JsonSerializer serializer = null, ICryptoTransform cryptoTransform = null)
        {
            if (data == null || data.Length == 0) { return default; }

            // The fallback reader ignores $type metadata and skips nulls, so members that are
            // missing or null in the data keep their constructed values.
            serializer ??= new JsonSerializer
            { TypeNameHandling = TypeNameHandling.None, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple, NullValueHandling = NullValueHandling.Ignore };

            using (Stream stream = new MemoryStream(data))
            {
                if (cryptoTransform != null)
                {
                    lock (cryptoTransform)
                    {
                        using (var reader = new StreamReader(new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read)))
                        using (var jsonReader = new JsonTextReader(reader))
                        { return serializer.Deserialize<T>(jsonReader); }
                    }
                }

                using (var reader = StreamHelper.CreateStreamReader(stream, false, 1024))
                using (var jsonReader = new JsonTextReader(reader))
                { return serializer.Deserialize<T>(jsonReader); }
            }
        }

        public static bool Load(object obj, byte[] data, Flags flags = Flags.None, ICryptoTransform cryptoTransform = null, params JsonConverter[] converters)
        {
            // Type names are always off here, regardless of flags. Flags only reach the base Load,
            // where they control AllowInvalid and ThrowException.
            JsonSerializer serializer = new JsonSerializer
            { TypeNameHandling = TypeNameHandling.None, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple, NullValueHandling = NullValueHandling.Ignore };
            foreach (var converter in converters)
            {
                if (converter != null) { serializer.Converters.Add(converter); }
            }

            return Load(obj, data, serializer, flags, cryptoTransform);
        }

        /// <summary>
        /// Convenience overload without decryption.
        /// </summary>
        public static bool Load(object obj, byte[] data, Flags flags, params JsonConverter[] converters) { return Load(obj, data, flags, null, converters); }
        #endregion

        #region StringMethods
        /// <summary>
        /// With no settings, the text is built from flags plus NoTypenames.
        /// </summary>
        public static string SaveText(object obj, Flags flags = Flags.None) { return SaveText(obj, flags, null); }

        public static string SaveText(object obj, JsonSerializerSettings settings) { return SaveText(obj, Flags.None, settings); }

        public static string SaveText(object obj, Flags flags, JsonSerializerSettings settings)
        {
            // A null obj throws outside the try, so it is raised even without ThrowException.
            if (obj == null) { throw new ArgumentException(); }

            try
            {
                // NoTypenames is forced only for settings built here. For example, Flags.None
                // gives indented JSON with nulls and no $type. Settings passed by the caller are
                // used unchanged.
                settings ??= DefaultSerializerSettings(flags | Flags.NoTypenames);
                string json = JsonConvert.SerializeObject(obj, settings);
                return json;
            }
            catch (Exception e)
            {
                ProcessError(e, obj);
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }
            return null;
        }

        /// <summary>
        /// Uses the default no-type-name settings.
        /// </summary>
        public static bool LoadText(object obj, string json) { return LoadText(obj, json, null); }

        public static bool LoadText(object obj, string json, JsonSerializerSettings settings, Flags flags = Flags.None)
        {
            try
            {
                // A null string is a quiet false. A null obj, by contrast, reaches PopulateObject
                // and is handled as an error.
                if (json == null) { return false; }
                settings ??= DefaultSerializerSettings(Flags.NoTypenames);
                JsonConvert.PopulateObject(json, obj, settings);

                return true;
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) { ProcessError(e, obj); }
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }
        #endregion

        #region Xml
        /// <summary>
        /// Builds XML by serializing to JSON and converting that JSON to an XmlNode, so the XML
        /// shape follows the JSON property layout.
        /// </summary>
        public static XmlDocument SaveXml(object obj, string rootName = null, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            if (obj == null) { throw new ArgumentException(); }

            try
            {
                settings ??= DefaultSerializerSettings(Flags.NoTypenames | Flags.IgnoreNull);

                var tnh = settings.TypeNameHandling;
                // Type names are switched off for the conversion and restored afterwards, because
                // the settings object may belong to the caller.
                settings.TypeNameHandling = TypeNameHandling.None;
                string json = JsonConvert.SerializeObject(obj, settings);
                var doc = JsonConvert.DeserializeXmlNode(json, rootName, false);

                settings.TypeNameHandling = tnh;

                return doc;
            }
            catch (Exception e)
            {
                ProcessError(e, obj);
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return null;
        }

        /// <summary>
        /// The directory is created before the document is built. A null document means the inner
        /// SaveXml has already logged its failure, so false is returned directly.
        /// </summary>
        public static bool SaveXml(object obj, string path, string rootName = null, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            if (string.IsNullOrEmpty(path)) { throw new ArgumentException(); }

            try
            {
                FileHelper.CreateDirectory(Path.GetDirectoryName(path), false);
                var doc = SaveXml(obj, rootName, settings, flags);
                if (doc == null) { return false; }
                doc.Save(path);
                AllowFileAccess(path);
                return true;
            }
            catch (Exception e)
            {
                ProcessError(e, obj, path);
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }

        /// <summary>
        /// Settings match the inner default: no type names, no nulls, plus the given converters.
        /// </summary>
        public static XmlDocument SaveXml(object obj, string rootName = null, params JsonConverter[] converters) { return SaveXml(obj, rootName, DefaultSerializerSettings(Flags.NoTypenames | Flags.IgnoreNull, converters)); }

        /// <summary>
        /// File form of the overload above.
        /// </summary>
        public static bool SaveXml(object obj, string path, string rootName = null, params JsonConverter[] converters)
        { return SaveXml(obj, path, rootName, DefaultSerializerSettings(Flags.NoTypenames | Flags.IgnoreNull, converters)); }

        /// <summary>
        /// Converts the XML to JSON text and populates obj from it. omitRootObject drops the root
        /// element wrapper. For example, &lt;Cfg&gt;&lt;Name&gt;a&lt;/Name&gt;&lt;/Cfg&gt; becomes
        /// {"Name":"a"} instead of {"Cfg":{"Name":"a"}}, which lets the properties map straight
        /// onto obj.
        /// </summary>
        public static bool LoadXml(object obj, XmlDocument xml, bool omitRootObject = false, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            try
            {
                string json = JsonConvert.SerializeXmlNode(xml, Newtonsoft.Json.Formatting.None, omitRootObject);
                if (json == null) { return false; }
                settings ??= DefaultSerializerSettings(Flags.NoTypenames);
                JsonConvert.PopulateObject(json, obj, settings);

                return true;
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) { ProcessError(e, obj); }
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }

        public static bool LoadXml(object obj, string path, bool omitRootObject = false, JsonSerializerSettings settings = null, Flags flags = Flags.None)
        {
            // An empty path throws before the try, so AllowInvalid does not apply to it.
            if (string.IsNullOrEmpty(path)) { throw new ArgumentException(); }

            try
            {
                var xml = new XmlDocument();
                xml.Load(path);

                return LoadXml(obj, xml, omitRootObject, settings, flags);
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) { ProcessError(e, obj, path); }
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }

        /// <summary>
        /// Settings carry no type names and include the given converters.
        /// </summary>
        public static bool LoadXml(object obj, string path, bool omitRootObject, params JsonConverter[] converters) { return LoadXml(obj, path, omitRootObject, DefaultSerializerSettings(Flags.NoTypenames, converters)); }

        public static bool LoadXml(object obj, XmlDocument xml, bool omitRootObject, params JsonConverter[] converters) { return LoadXml(obj, xml, omitRootObject, DefaultSerializerSettings(Flags.NoTypenames, converters)); }
        #endregion

        #region Settings
        /// <summary>
        /// Settings are always read as encrypted. The three folders are tried in order, and ||
        /// stops at the first successful load. If only the default folder holds the file, the first
        /// two calls return false quietly and the third loads it. A file that exists but fails to
        /// parse is logged, then the next folder is tried.
        /// </summary>
        public static bool LoadSetting(object obj, string fileName, Flags flags = Flags.None, params JsonConverter[] converters)
        {
            flags |= Flags.Encrypted;
            return Load(obj, Path.Combine(SuiteProps.Configuration.CommonSettingsPath, fileName), flags, converters) ||
                   Load(obj, Path.Combine(SuiteProps.Configuration.OemDefaultSettingsPath, fileName), flags, converters) ||
                   Load(obj, Path.Combine(SuiteProps.Configuration.DefaultSettingsPath, fileName), flags, converters);
        }

        /// <summary>
        /// Passes Encrypted, which LoadSetting would add anyway.
        /// </summary>
        public static bool LoadSetting(object obj, string fileName, params JsonConverter[] converters) { return LoadSetting(obj, fileName, Flags.Encrypted, converters); }

        /// <summary>
        /// Saves go only to the common folder, which LoadSetting reads first, so saved values take
        /// precedence on the next load.
        /// </summary>
        public static bool SaveSetting(object obj, string fileName, Flags flags = Flags.None, params JsonConverter[] converters) { return Save(obj, Path.Combine(SuiteProps.Configuration.CommonSettingsPath, fileName), flags | Flags.Encrypted, converters); }

        public static bool SaveSetting(object obj, string fileName, params JsonConverter[] converters) { return Save(obj, Path.Combine(SuiteProps.Configuration.CommonSettingsPath, fileName), Flags.Encrypted, converters); }
        #endregion

        #region Clone
        /// <summary>
        /// Deep-copies by serializing and deserializing with Auto type names, so polymorphic
        /// members keep their runtime types. source.GetType() preserves a derived type even when T
        /// is a base type. The Clone streaming context is visible to serialization callbacks.
        /// Nothing is caught.
        /// </summary>
        public static T Clone<T>(T source, params JsonConverter[] converters)
        {
            if (source == null) { return default; }

            var settings = DefaultSerializerSettings(Flags.NoFormatting, converters);
            settings.Context = new StreamingContext(StreamingContextStates.Clone);

            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source, settings), source.GetType(), settings);
        }

        public static bool Copy(object source, object target, JsonConverter[] converters) { return Copy(source, target, Flags.None, converters); }

        /// <summary>
        /// Copies the source's serialized members onto an existing target through PopulateObject. A
        /// null target fails inside the try and returns false.
        /// </summary>
        public static bool Copy(object source, object target, Flags flags, JsonConverter[] converters)
        {
            if (source == null) { return false; }

            try
            {
                var settings = DefaultSerializerSettings(Flags.NoFormatting, converters);
                settings.Context = new StreamingContext(StreamingContextStates.Clone);

                JsonConvert.PopulateObject(JsonConvert.SerializeObject(source, settings), target, settings);

                return true;
            }
            catch (Exception e)
            {
                if (!flags.HasFlag(Flags.AllowInvalid)) { ProcessError(e, source); }
                if (flags.HasFlag(Flags.ThrowException)) { throw; }
            }

            return false;
        }

        /// <summary>
        /// Passes a null converter array, which ends up as the settings' converter list.
        /// </summary>
        public static bool Copy(object source, object target) { return Copy(source, target, null); }
        #endregion

        /// <summary>
        /// Tags the exception's Data with the object's type name and the file name, then logs it.
        /// For "C:\cfg\app.json" it sets JsonFile to "app.json" and logs under "app". Without a
        /// file name it logs under the class name.
        /// </summary>
        private static void ProcessError(Exception e, object obj = null, string fileName = null)
        {
            string cls = obj?.GetType().FullName;
            if (!string.IsNullOrEmpty(cls)) { e.Data["JsonClass"] = cls; }
            if (!string.IsNullOrEmpty(fileName))
            {
                e.Data["JsonFile"] = Path.GetFileName(fileName);
                ErrorLogger.Log(Path.GetFileNameWithoutExtension(fileName), e);
            }
            else
            { ErrorLogger.Log(nameof(JsonTools), e); }
        }

        /// <summary>
        /// Only readers over a FileStream have a name. Memory and crypto streams give null, so
        /// their errors are logged under the class name.
        /// </summary>
        private static string GetFileStreamName(StreamReader reader) { return (reader?.BaseStream as FileStream)?.Name; }
        private static string GetFileStreamName(StreamWriter writer) { return (writer?.BaseStream as FileStream)?.Name; }

        public static void AllowFileAccess(string path, bool everyone = false) { FileHelper.AllowFileAccess(path, everyone); }
        public static void AllowDirectoryAccess(string path, bool everyone = false) { FileHelper.AllowDirectoryAccess(path, everyone); }
        /// <summary>
        /// Returns the shared instance, so every serializer that uses BaseClassFirst shares one
        /// resolver.
        /// </summary>
        public static JsonBaseClassFirstContractResolver BaseClassFirstContractResolver { get { return JsonBaseClassFirstContractResolver.Instance; } }
    }
}
