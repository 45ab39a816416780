/*
 * Defines the abstract base for test data sets that persist as JSON, either compressed into a row
 * of the tests table through Store and LoadData or as text through Save and Load. All four paths
 * share the converters from SessionSerializerHelper. Both loaders run CheckTypeNames over the text
 * before PopulateObject fills the existing instance, so every $type entry must resolve to a
 * permitted type. The m_sqlId field decides whether Store inserts or updates, and Remove clears
 * it. HasNewData and IsModified are cleared after each successful store or load, and any other
 * property change raises an IsModified notification.
 */
namespace Common.Data.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;

    using global::Common.Data.Helpers;
    using global::Common.Interfaces.Data;
    using global::Common.Interfaces.Enums;
    using global::Common.SuiteTools;
    using Seldavex.MvvmTools.Helpers.Implementations;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;

    using static global::Common.SuiteTools.SuiteProps;

    using CloneHelper = Seldavex.MvvmTools.Helpers.Implementations.CloneHelper;

    [JsonObject]
    public abstract class BaseDataSet : PropertyChangeHelper, IDataSet
    {
        /// <summary>
        /// LoadData populates only rows whose dataversion column equals this value, and Store
        /// writes it back before each write.
        /// </summary>
        private const int CurrentDataVersion = 1;

        /// <summary>
        /// Shared binder that turns $type names into Type objects for the permission check; only
        /// ResolveType uses it.
        /// </summary>
        private static readonly DefaultSerializationBinder TypeBinder = new DefaultSerializationBinder();

        protected Guid m_guid;
        /// <summary>
        /// Row id in the tests table: null until the first insert and again after Remove, which
        /// makes the next Store insert a new row.
        /// </summary>
        protected long? m_sqlId;
        protected ISession m_session;
        protected bool m_hasNewData;
        protected bool m_isModified;
        protected bool m_isReadOnly;

        public BaseDataSet(TestId testId = TestId.Undefined)
        {
            this.TestId = testId;
            this.m_guid = Guid.NewGuid();
        }

        /// <summary>
        /// Chains to the other constructor for a fresh guid and an undefined TestId, then fills
        /// from the row; the session is assigned first because a later Store reads its DatabaseId.
        /// </summary>
        public BaseDataSet(ISession session, DataRow dataRow)
            : this(TestId.Undefined)
        {
            this.Session = session;
            if (dataRow != null)
            {
                this.LoadData(dataRow);
            }
        }

        /// <summary>
        /// The negative orders put Version and then TestId ahead of every other property in the
        /// written JSON; a null Version is left out.
        /// </summary>
        [JsonProperty(Order = -1001, NullValueHandling = NullValueHandling.Ignore)]
        public virtual int? Version { get; set; }

        [JsonProperty(Order = -1000)]
        public TestId TestId { get; set; }

        [JsonIgnore]
        public abstract bool HasData { get; }

        /// <summary>
        /// LoadData sets this from the row's dataversion column even when it then refuses the row,
        /// and Store resets it to CurrentDataVersion.
        /// </summary>
        [JsonIgnore]
        protected int DataVersion { get; set; } = CurrentDataVersion;

        [JsonIgnore]
        public virtual DateTime? CalibrationDate => null;

        [JsonIgnore]
        [CloneIgnore]
        public ISession Session
        {
            get => this.m_session;
            set => this.m_session = value;
        }

        [JsonIgnore]
        public object DatabaseId => this.m_sqlId;

        [JsonIgnore]
        public virtual bool HasNewData
        {
            get => this.m_hasNewData;
            set => this.SetProperty(value, ref this.m_hasNewData);
        }

        [JsonIgnore]
        [CloneIgnore]
        public virtual bool IsModified
        {
            get => this.m_isModified;
            set
            {
                // Only a change to true copies HasData into HasNewData; for example, marking an
                // empty set modified leaves HasNewData false, while clearing the flag leaves
                // HasNewData alone.
                if (this.SetProperty(value, ref this.m_isModified) && this.m_isModified)
                {
                    this.HasNewData = this.HasData;
                }
            }
        }

        [JsonIgnore]
        public virtual bool IsReadOnly
        {
            get => this.m_isReadOnly;
            set => this.SetProperty(value, ref this.m_isReadOnly);
        }

        public abstract void Clear();

        public virtual void Store(IDatabase database)
        {
            // Serialization runs before DataVersion is reset or the row is written, so a failed
            // save throws and leaves the database row and the flags unchanged. The type names are
            // written, as LoadData reads them (curves kept under an interface, such as HIT's).
            if (!JsonTools.Save(this, out byte[] data, JsonTools.Flags.None, converters: SessionSerializerHelper.Converters.ToArray()))
            {
                throw new Exception("Cannnot store object");
            }

            this.DataVersion = CurrentDataVersion;
            data = data.CompressData();
            // The id returned by Insert is kept, so the next Store on the same instance updates
            // that row instead of adding one.
            if (!this.m_sqlId.HasValue)
            {
                this.m_sqlId = database.SqlDb.Insert("tests", this.GetData(data));
            }
            else
            {
                database.SqlDb.Update("tests", this.GetData(data), $"id={this.m_sqlId}");
            }

            // Reached only if serialization and the write returned without throwing.
            this.HasNewData = this.IsModified = false;
        }

        protected virtual bool LoadData(DataRow dataRow)
        {
            if (dataRow == null)
            {
                return false;
            }

            // The id and version are read before the version check, so a row of another version
            // still has both recorded although its data is not loaded.
            this.m_sqlId = Convert.ToInt64(dataRow["id"]);
            this.DataVersion = Convert.ToInt32(dataRow["dataversion"]);
            if (this.DataVersion != CurrentDataVersion)
            {
                return false;
            }

            var data = default(string);
            try
            {
                // The blob is decompressed with the counterpart of the CompressData call in Store
                // before it is read as text.
                var stream = new MemoryStream(((byte[])(dataRow["data"])).DecompressData());
                using (var reader = StreamHelper.CreateStreamReader(stream, false, 1024))
                {
                    data = reader.ReadToEnd();
                    // Rejects a disallowed $type before PopulateObject can create any object from
                    // it; the exception lands in the catch below.
                    CheckTypeNames(data);
                    JsonConvert.PopulateObject(data, this, new JsonSerializerSettings
                    {
                        Converters = SessionSerializerHelper.Converters,
                        TypeNameHandling = TypeNameHandling.Auto,
                        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                    });
                }

                // Reached only when population succeeded; a failure leaves both flags as they
                // were.
                this.HasNewData = this.IsModified = false;
            }
            catch (Exception ex)
            {
                // data is still null when the failure comes before ReadToEnd, such as in
                // decompression, so the log then carries no text.
                ErrorLogger.Log("BaseDataSet", new[] { ErrorLogger.ToErrorString(ex) + "\nData:\n" + data });
                ErrorMessageBox(ex.Message);
                return false;
            }

            return true;
        }

        public virtual void Remove(IDatabase database)
        {
            if (this.m_sqlId.HasValue)
            {
                database.SqlDb.Delete("tests", $"id={this.m_sqlId}");
                // Clearing the id makes a later Store insert a new row instead of updating the
                // deleted one.
                this.m_sqlId = null;
            }
        }

        public virtual void Save(Stream stream, bool leaveOpen = false)
        {
            // leaveOpen is passed to the StreamWriter, so with true the caller's stream stays
            // usable after the writer is disposed.
            using (var wr = new StreamWriter(stream, Encoding.UTF8, 4096, leaveOpen))
            {
                // Auto writes $type only where a value's runtime type differs from its declared
                // type, and Load reads those names back the same way.
                var serializer = new JsonSerializer
                {
                    Formatting = Formatting.Indented,
                    TypeNameHandling = TypeNameHandling.Auto,
                    TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                };

                foreach (var t in SessionSerializerHelper.Converters)
                {
                    serializer.Converters.Add(t);
                }

                serializer.Serialize(wr, this);
                wr.Flush();
            }
        }

        public virtual void Load(Stream stream)
        {
            using (var reader = StreamHelper.CreateStreamReader(stream, false, 1024))
            {
                var json = reader.ReadToEnd();
                // Same type check as LoadData, but here any exception propagates to the caller
                // instead of being logged.
                CheckTypeNames(json);
                JsonConvert.PopulateObject(json, this, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                    Converters = SessionSerializerHelper.Converters,
                });
            }

            // HasData is computed, so populating raises no change for it; it is announced here.
            this.OnPropertyChanged(nameof(this.HasData));
            this.HasNewData = this.IsModified = false;
        }

        protected BaseDataSet CloneDataSet(BaseDataSet target = null)
        {
            var clone = (BaseDataSet)CloneHelper.CloneObject(this, target);
            // IsModified is set first because its setter, when true, overwrites HasNewData; the
            // next line then restores the source's HasNewData value.
            clone.IsModified = this.IsModified;
            clone.HasNewData = this.HasNewData;
            return clone;
        }

        public virtual object Clone() => this.CloneDataSet();

        internal static void CheckTypeNames(string json)
        {
            // A bare value such as a number or string is not a container and passes unchecked.
            var root = JToken.Parse(json) as JContainer;
            if (root == null)
            {
                return;
            }

            // DescendantsAndSelf walks every nesting level, so a $type inside nested objects or
            // arrays is checked too.
            foreach (var property in root.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                var name = (string)property.Value;
                if (string.IsNullOrEmpty(name) || !IsPermittedType(ResolveType(name)))
                {
                    throw new JsonSerializationException($"Type '{name}' is not allowed in data sets.");
                }
            }
        }

        private static Type ResolveType(string name)
        {
            // Finds the first comma outside brackets, which separates the type from its assembly;
            // in "System.Collections.Generic.List`1[[A.B, A]], mscorlib" the comma inside the
            // brackets is skipped and the split falls before mscorlib.
            int depth = 0, split = -1;
            for (var i = 0; i < name.Length && split < 0; i++)
            {
                if (name[i] == '[') depth++;
                else if (name[i] == ']') depth--;
                else if (name[i] == ',' && depth == 0) split = i;
            }

            // With no assembly part the name is bound with a null assembly name.
            return split < 0
                ? TypeBinder.BindToType(null, name.Trim())
                : TypeBinder.BindToType(name.Substring(split + 1).Trim(), name.Substring(0, split).Trim());
        }

        internal static bool IsPermittedType(Type type)
        {
            // An array is judged by its element type, so T[] passes exactly when T does.
            if (type.IsArray)
            {
                return IsPermittedType(type.GetElementType());
            }

            // A closed generic needs its definition and every argument permitted; for List<T> the
            // definition passes through the System.Collections.Generic rule, then T is checked on
            // its own.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                return IsPermittedType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsPermittedType);
            }

            // Types outside the GAC are allowed. GAC types pass only if they are value types,
            // string, Version (a session's) or collections from the two listed namespaces.
            return !type.Assembly.GlobalAssemblyCache
                || type.IsValueType
                || type == typeof(string)
                || type == typeof(Version)
                || type.Namespace == "System.Collections.Generic"
                || type.Namespace == "System.Collections.ObjectModel";
        }

        /// <summary>
        /// Column values for the tests row; m_session must be set, as its DatabaseId fills
        /// sessionid.
        /// </summary>
        private Dictionary<string, object> GetData(byte[] data)
        {
            return new Dictionary<string, object>
            {
                ["guid"] = this.m_guid.ToString(),
                ["sessionid"] = this.m_session.DatabaseId,
                ["testtype"] = (int)this.TestId,
                ["dataversion"] = this.DataVersion,
                ["data"] = data,
            };
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Every other property change also raises an IsModified notification so bindings
            // re-read it; excluding IsModified itself stops this recursive call from looping, and
            // the flag's value is not changed here.
            if (propertyName != nameof(this.HasData) && propertyName != nameof(this.HasNewData) && propertyName != nameof(this.IsModified))
            {
                this.OnPropertyChanged(nameof(this.IsModified));
            }
        }

        public virtual DateTime? GetCalibrationDate(bool oldest = false) => null;
    }
}
