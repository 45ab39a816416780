using Common.Interfaces.Core.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows.Threading;
using Windows.Networking.Connectivity;
using ValueTuple = System.ValueTuple;

namespace Common.Telemetry
{
    /// <summary>
    /// Main class and and one support class for running our telemtry.
    /// </summary>
    public class TelemetryControl : ITelemetryControl, IDisposable
    {
        private readonly Interfaces.Configuration.IConfiguration m_configuration; // we need to know what program we are running; 
        private readonly Config.Suite.TelemetrySettings m_settings;
        private readonly TelemetryBase m_telemetryBase; // This is the AppInsights mechanism; we wrap our information and call this to get them sent.
        private readonly List<TelemetryObject> m_stack = new List<TelemetryObject>();
        private readonly TelemetryData m_data = new TelemetryData();
        private bool m_isStartupDataSent = false;
        private bool m_isStarted = false;

        public TelemetryControl(Interfaces.Configuration.IConfiguration configuration, Config.Suite.TelemetrySettings settings = null)
        {
            m_configuration = configuration;
            m_settings = settings ?? SuiteProps.GetSetting<Config.Suite.TelemetrySettings>();

            m_telemetryBase = new TelemetryBase(configuration, m_settings);
            m_settings.PropertyChanged += OnSettingsPropertyChanged;
            // Network changes are checked so that telemetry pauses on metered or roaming links and
            // resumes when the link becomes free again.
            NetworkInformation.NetworkStatusChanged += (s) => OnConnectionStatusChanged(s);  // guard against a Metered connection

            // Stored build and hash state is loaded right away, so upgrade detection and CheckHash
            // work from the first call.
            m_data.Load();
        }

        /// <summary>
        /// No profile, or any error while reading it, counts as metered, so an unknown link never
        /// carries telemetry.
        /// </summary>
        private bool IsMeteredConnection
        {
            get
            {
                try
                {
                    ConnectionProfile connections = NetworkInformation.GetInternetConnectionProfile();
                    if (connections == null)
                    {
                        return true;
                    }

                    ConnectionCost cost = connections.GetConnectionCost();
                    return cost.BackgroundDataUsageRestricted || cost.ApproachingDataLimit || cost.OverDataLimit || cost.Roaming;
                }
                catch
                {
                    return true;
                }
            }
        }


        public void Flush() => m_telemetryBase?.Flush();

        /// <summary>
        /// Turning the user setting on or off starts or stops the whole mechanism; Start and Stop
        /// both ignore repeated calls.
        /// </summary>
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(m_settings.IsEnabled))
            {
                if (m_settings.IsEnabled)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// The delay gives the network time to settle; after that, a running session stops only on
        /// a metered link, and a stopped one restarts only if the user has telemetry on.
        /// </summary>
        private async void OnConnectionStatusChanged(object e)
        {
            // Allow things to settle down...
            await Task.Delay(10000);
            if (m_isStarted)
            {
                if (IsMeteredConnection)
                {
                    Stop();
                }
            }
            else if (!m_isStarted && m_settings.IsEnabled)
            {
                // Connection should be fixed - we can restart telemetry...
                Start();
            }
        }

        /// <summary>
        /// We sent exceptions directly - no waiting, no batching.
        /// </summary>
        public void Exception(Exception exception, IDictionary<string, object> args = null)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            ArgConversion(args, properties);
            m_telemetryBase.Track(TelemetryType.Exception, null, properties, exception);
        }

        /// <summary>
        /// Duplicate keys in the list make the dictionary conversion throw, and that exception
        /// reaches the caller.
        /// </summary>
        public void Exception(Exception exception, IList<(string, object)> args) => Exception(exception, ToDictionary(args));

        /// <summary>
        /// This is called from TrackEvent and TrackEventEnd... the former might have parameters, the latter calculates time duration.
        /// That means that this method may have to do conversions.
        /// </summary>
        internal void MethodTrack(string key, TelemetryType tracking = TelemetryType.Event, Dictionary<string, string> parameters = null, string callerName = null, TimeSpan? timeSpan = null)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> entry in parameters)
                {
                    properties[entry.Key] = entry.Value;
                }
            }
            if (!string.IsNullOrEmpty(callerName))
            {
                properties["Caller"] = callerName;
            }

            // The duration goes with the properties in whole milliseconds, for example 1234.7 ms
            // becomes "1234": the telemetry client takes no measurements with an event.
            if (timeSpan.HasValue)
            {
                properties["Duration"] = Math.Floor(timeSpan.Value.TotalMilliseconds).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            m_telemetryBase.Track(tracking, key, properties);
        }

        /// <summary>
        /// Return TRUE if the user started the telemetry mechanism...
        /// </summary>
        public bool IsStarted => m_isStarted;
        public Action OnStarted { get; set; }

        /// <summary>
        /// Start the mechnism.
        /// </summary>
        public void Start()
        {
            try
            {
                // Repeat calls are ignored once running. The flag is only set in the continuation,
                // so two quick calls can both get past this check.
                if (m_isStarted)
                {
                    return;
                }

                //Protect against a metered internet connection
                if (IsMeteredConnection)
                {
                    return;
                }

                // This is the UI thread...

                var dispatcher = Dispatcher.CurrentDispatcher;

                // We want to start the AppInsights, and then have its thread call back to start
                // our part.

                m_telemetryBase.Start().ContinueWith(task =>
                                                     {
                                                         // This is another thread - none of this really matters...
                                                         m_isStarted = true;
                                                         // The run event opened here is the one closed by
                                                         // EventEnd in Stop, so its duration covers the whole
                                                         // session.
                                                         EventStart($"{m_configuration.ProgramKey}Run");
                                                         SendStartupData();
                                                         if (OnStarted != null)
                                                         {
                                                             // OnStarted is raised on the dispatcher captured
                                                             // when Start was called, so handlers run on that
                                                             // thread.
                                                             dispatcher.Invoke(DispatcherPriority.Send, OnStarted);
                                                         }
                                                     }); // Find the dispatcher we are running on now - this is our UI thread
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Stop the mechanism. We protect against multiple calls; the app call stop .EXE itself exits, and the
        /// normal unloading of the app may also call stop lays claim while that operation is await - we ignore them.
        /// </summary>
        public void Stop()
        {
            // Calls made before start or after stop do nothing, so Dispose after Stop is harmless.
            if (!m_isStarted)
            {
                return;
            }
            try
            {
                EventEnd($"{m_configuration.ProgramKey}Run");

                // Close off any open ones...

                ClearOpenStacks();

                m_telemetryBase.Stop();
            }
            catch
            {
            }
            // State is saved even when ending events or stopping the client failed.
            m_data.Save();
            m_isStarted = false;
        }

        private void SendStartupData()
        {
            if (m_isStartupDataSent)
            {
                return;
            }
            /// we need to check the version of the current loaded assembly, compare it with our data
            /// and detect the change if the version has been upgraded
            if (!Equals(m_data.BuildId, m_configuration.BuildId))
            {
                // An empty BuildId means there is no earlier record, as on a first run, so the new
                // build is stored without an upgrade event.
                if (m_data.BuildId != default(Guid))
                {
                    string eventName = $"{m_configuration.ProgramName}Updated";
                    // From and To are JSON strings made with the string ToDictionary, for example
                    // {"1.2":"<guid>"}, with the version as key and the build id as value.
                    var parameters = new List<(string Key, object Value)>(2)
                    {
                        ("From", ToDictionary(m_data.Version, m_data.BuildId.ToString())),
                        ("To", ToDictionary(m_configuration.Version.ToString(), m_configuration.BuildId.ToString()))
                    };
                    Event(eventName, null, parameters);
                }

                m_data.BuildId = m_configuration.BuildId;
                m_data.Version = m_configuration.Version.ToString();

                m_data.m_isModified = true;
            }

            m_isStartupDataSent = true;
        }

        private StackFrame FindStackFrame()
        {
            StackTrace stackTrace = new StackTrace();
            for (int i = 1; i < stackTrace.FrameCount; i++)
            {
                var frame = stackTrace.GetFrame(i);
                // Frame zero is this method; the first frame outside this class names the outside
                // caller of the telemetry API.
                if (frame != null && frame.GetMethod().DeclaringType != typeof(TelemetryControl))
                {
                    return frame;
                }
            }

            return null;
        }

        private string MakeCallerName()
        {
            var f = FindStackFrame();
            if (f == null)
            {
                return null;
            }

            MethodBase info = f.GetMethod();
            return $"{info.DeclaringType.FullName}.{info.Name}";
        }

        private void Track(TelemetryType type, string key, string action, IDictionary<string, object> args)
        {
            try
            {
                // Events and traces sent before the start has finished, or on a metered link, are
                // dropped and not queued.
                if (!IsStarted)
                {
                    return;
                }

                Dictionary<string, string> properties = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(action))
                {
                    properties["action"] = action;
                }
                ArgConversion(args, properties);
                MethodTrack(key, type, properties, MakeCallerName());
            }
            catch (Exception)
            {
                // Ignoring any errors in telemetry...
            }
        }

        /// <summary>
        /// Track an event using a set of simple arguments. If only one argument is being sent, it can be sent directly as
        /// the "args" argument.
        ///
        /// The values will be converted to strings using ToString EXCEPT if the object is NOT a primitive, in which case
        /// the object will be JSON serialized.
        /// </summary>
        public void Event(string key, string action, object args) => Track(TelemetryType.Event, key, null, new Dictionary<string, object> { { action, args } });

        /// <summary>
        /// Track an event using a dictionary. A new dictionary will be created with all primitives converted to strings. Any
        /// objects which are not primitives will be JSON serialized (into a TEXT field).
        /// </summary>
        public void Event(string key, IDictionary<string, object> args = null) => Track(TelemetryType.Event, key, null, args);

        /// <summary>
        /// Same as above, converting the list of tuples into a dictionary.
        /// </summary>
        public void Event(string key, IList<(string, object)> args = null) => Track(TelemetryType.Event, key, null, ToDictionary(args));

        /// <summary>
        /// Track an Event with an ACTION - see above.
        /// </summary>
        public void Event(string key, string action, IDictionary<string, object> args = null) => Track(TelemetryType.Event, key, action, args);

        /// <summary>
        /// Track an event with an ACTION (see above) using a list of tuples converted into a dictionary.
        /// </summary>
        public void Event(string key, string action, IList<(string, object)> args = null) => Track(TelemetryType.Event, key, action, ToDictionary(args));

        /// <summary>
        /// Track a trace using a set of simple arguments FOR the trace. If only one argument is being sent, it can be sent directly as
        /// the "args" argument.
        ///
        /// The values will be converted to strings using ToString EXCEPT if the object is NOT a primitive, in which case
        /// the object will be JSON serialized.
        /// </summary>
        public void Trace(string key, string action, object args) => Track(TelemetryType.Trace, key, null, new Dictionary<string, object> { { action, args } });

        /// <summary>
        /// Track a trace using a dictionary. A new dictionary will be created with all primitives converted to strings. Any
        /// objects which are not primitives will be JSON serialized (into a TEXT field).
        /// </summary>
        public void Trace(string key, IDictionary<string, object> args = null) => Track(TelemetryType.Trace, key, null, args);

        /// <summary>
        /// Same as above, converting the list of tuples into a dictionary.
        /// </summary>
        public void Trace(string key, IList<(string, object)> args = null) => Track(TelemetryType.Trace, key, null, ToDictionary(args));

        /// <summary>
        /// Track a trace with an ACTION - see above.
        /// </summary>
        public void Trace(string key, string action, IDictionary<string, object> args = null) => Track(TelemetryType.Trace, key, action, args);

        /// <summary>
        /// Track a trace with an ACTION (see above) using a list of tuples converted into a dictionary.
        /// </summary>
        public void Trace(string key, string action, IList<(string, object)> args = null) => Track(TelemetryType.Trace, key, action, ToDictionary(args));

        /// <summary>
        /// Work method for all Start Event forms.
        /// </summary>
        private void TrackEventStart(string key, string action, IDictionary<string, object> args)
        {
            // Duration records are kept even while stopped; on Stop they are all sent through
            // ClearOpenStacks.
            try
            {
                var parameters = new Dictionary<string, string>();
                ArgConversion(args, parameters);
                var record = new TelemetryObject(key, action, DateTime.Now, parameters, MakeCallerName());
                // Add another on to the stack
                lock (m_stack)
                {
                    m_stack.Add(record);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Start a duration Event. In this case a stopwatch is started, when the event is ended with the same key.
        /// Optionally an action may be provided. In that case the event is not closed unless a matching action call is
        /// given on EventEnd.
        ///
        /// Optionally a Dictionary of name/value parameters may be set up for this event.
        /// </summary>
        public void EventStart(string key, string action = null, IDictionary<string, object> args = null) => TrackEventStart(key, action, args);

        /// <summary>
        /// Same as above, converting the list of tuples into a dictionary.
        /// </summary>
        public void EventStart(string key, string action, IList<(string, object)> args) => TrackEventStart(key, action, ToDictionary(args));

        /// <summary>
        /// Continue adding arguments to a parameter. Note that you may find the Key only, or both the key and action.
        /// If both are specified only those matching events are found.
        ///
        /// If the event is not found, the arguments are sent directly as an Event.
        ///
        /// NOTE: do NOT continue an event with the same keys!
        /// </summary>
        public void EventContinue(string key, string action, IDictionary<string, object> args)
        {
            if (args == null)
            {
                return;
            }
            try
            {
                // The record is only looked at here, not removed, so the added values go out when
                // EventEnd runs.
                var record = FindStackElement(key, action, true);
                if (record == null)
                {
                    Event(key, action, args);
                    return;
                }
                var parameters = new Dictionary<string, string>();
                ArgConversion(args, parameters);
                foreach (var param in parameters)
                {
                    record.Parameters[param.Key] = param.Value;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as above, converting the list of tuples into a dictionary.
        /// </summary>
        public void EventContinue(string key, string action, IList<(string, object)> args) => EventContinue(key, action, ToDictionary(args));

        /// <summary>
        /// Cancel a duration event. In this case the event is not sent as an Event.
        /// NOTE: any parameters added with EventContinue are lost as well!
        /// </summary>
        public void EventCancel(string key, string action = null)
        {
            try
            {
                // The matching record is removed and thrown away without being sent.
                FindStackElement(key, action);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Close out an Event, and send the duration information.
        /// </summary>
        public void EventEnd(string key, string action = null, IDictionary<string, object> args = null, TimeSpan? minDuration = null)
        {
            try
            {
                var record = FindStackElement(key, action);
                if (record == null)
                {
                    return;
                }
                var duration = DateTime.Now - record.Time;
                // Events shorter than minDuration are dropped entirely, and their record has
                // already been removed.
                if (minDuration != null && duration < minDuration)
                {
                    return;
                }

                if (args != null)
                {
                    ArgConversion(args, record.Parameters);
                }
                MethodTrack(record.Key, TelemetryType.Event, record.Parameters, record.CallerName, duration);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as above, converting the list of tuples into a dictionary.
        /// </summary>
        public void EventEnd(string key, string action, IList<(string, object)> args, TimeSpan? minDuration = null) => EventEnd(key, action, ToDictionary(args), minDuration);

        /// <summary>
        /// Convert the args into a primitive (or null if something goes totally wrong).
        /// </summary>
        internal static string ArgConversion(object value)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                if (value is string result)
                {
                    return result;
                }

                // The listed value types are turned into text with ToString; decimal, byte and
                // char are not in the list and so fall through to JSON.
                if (value is bool || value is double || value is float ||
                    value is int || value is uint || value is short || value is ushort ||
                    value is long || value is ulong || value is Enum || value is Guid)
                {
                    return value.ToString();
                }

                if (value is DateTime)
                {
                    DateTime date = (DateTime)value;
                    // The "u" format gives a sortable universal form such as 2001-02-03 04:05:06Z
                    // and does not convert the time zone.
                    return date.ToString("u");
                }

                if (value is TimeSpan)
                {
                    return value.ToString();
                }

              // Any other object is serialized to formatted JSON, private and static members
              // included; a serializer error gives null.
              return JsonTools.SaveText(value, JsonTools.Flags.Indent | JsonTools.Flags.WritePrivate | JsonTools.Flags.WriteStatic);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Convert the dictionary based on the parameterization.
        /// </summary>
        internal static void ArgConversion(IDictionary<string, object> args, IDictionary<string, string> parameters)
        {
            if (args == null)
            {
                return;
            }

            // Values that are null or cannot be converted are skipped, so an existing parameter
            // with the same key is kept.
            foreach (KeyValuePair<string, object> entry in args)
            {
                try
                {
                    if (entry.Value != null)
                    {
                        string result = ArgConversion(entry.Value);
                        if (result != null)
                        {
                            parameters[entry.Key] = result;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// If we have any left over open stacks, we close them off now...
        /// </summary>
        private void ClearOpenStacks()
        {
            IList<TelemetryObject> stack = null;
            lock (m_stack)
            {
                // Open records are sent newest first but are not removed from the stack, so after
                // a restart they are sent again.
                stack = m_stack.OrderByDescending(o => o.Time).ToList();
            }
            if (stack == null)
            {
                return;
            }
            foreach (TelemetryObject record in stack)
            {
                MethodTrack(record.Key, TelemetryType.Event, record.Parameters, record.CallerName, DateTime.Now - record.Time);
            }
        }

        /// <summary>
        /// Find an element on the stack which has the given key, and remove it.. The find is accomplished
        /// by finding the last element with the key.
        /// </summary>
        private TelemetryObject FindStackElement(string key, string action, bool peek = false)
        {
            TelemetryObject e = null;
            lock (m_stack)
            {
                // The search takes the newest match, so nested starts with the same key close last
                // in, first out. A null action matches any action.
                e = m_stack.LastOrDefault(s => s.Key == key && (action == null || s.Action == action));
                if (e == null)
                {
                    return null;
                }
                if (!peek)
                {
                    m_stack.Remove(e);
                }
            }
            return e;
        }

        private TelemetryData.HashData GetHash(string key) => m_data.Hashes.TryGetValue(key, out TelemetryData.HashData data) ? data : null;
        /// <summary>
        /// Returns true only when the stored hash for this key matches; otherwise the new hash is
        /// stored and false is returned, so the caller sends only values that changed.
        /// </summary>
        public bool CheckHash(string key, int hash)
        {
            var data = GetHash(key);
            if (data != null && data.Hash == hash)
            {
                return true;
            }
            m_data.Hashes[key] = new TelemetryData.HashData { Hash = hash, Time = DateTime.Now };
            m_data.m_isModified = true;
            return false;
        }

        /// <summary>
        /// Clear the has for the given key - this means the that the next hash test with the same key will
        /// return false, and a new entry will be recorded (if the hash fails to come out the same later
        /// timne).
        /// </summary>
        public void ClearHash(string key)
        {
            m_data.Hashes.Remove(key);
        }

        /// <summary>
        /// Convert a list of items into a dictionary.
        /// </summary>
        internal static IDictionary<string, object> ToDictionary(IList<(string Key, object Value)> list) => list?.ToDictionary(i => i.Key, i => i.Value);

        // A convience method to convert a key and value into a JSON dictionary being built as a string...
        // Note that this method can reduce some of the runtime overhead of making up arguments and
        // simplifies the syntax for the passed parameter.
        //
        // Key and Value are values which are ADDED to the dictionaryText, which is optional at this
        // time. If none is provided we start one! In any event this method will return a new string
        // whose value is what the old value + "," + key + ":" + value.
        //
        // If addToFront is true, then we actually add this to the front of the dictionary - sometimes this
        // makes life easier...
        public string ToDictionary(string key, string value, string dictionaryText = null, bool addToFront = false)
        {
            // Key and value are placed inside quotes without escaping, so a quote or backslash in
            // either one breaks the JSON.
            var dictValue = $"\"{key}\":\"{value ?? string.Empty}\"";

            if (string.IsNullOrEmpty(dictionaryText))
            {
                dictionaryText = "{" + dictValue + "}";
            }
            else
            {
                if (addToFront)
                {
                    // Adding at the front after a non-empty text leaves a trailing comma when the
                    // text is only "{}".
                    dictionaryText = dictionaryText.Insert(dictionaryText.IndexOf('{') + 1, dictValue + ",");
                }
                else
                {
                    dictionaryText = dictionaryText.Insert(dictionaryText.LastIndexOf('}'), "," + dictValue);
                }
            }

            return dictionaryText;
        }

        /// <summary>
        /// Dispose of the telemetry (calls Stop)
        /// </summary>
        public void Dispose()
        {
            if (m_telemetryBase != null)
            {
                Stop();
                m_telemetryBase.Dispose();
            }
        }
    }

    /// <summary>
    /// Holds onto information for an event that we are tracking.
    /// </summary>
    internal class TelemetryObject
    {
        public TelemetryObject() { }

        public TelemetryObject(string key, string action, DateTime time, Dictionary<string, string> parameters, string callerName)
        {
            Key = key;
            Time = time;
            Parameters = parameters;
            CallerName = callerName;

            // Add the action as another argument among the key/value parameters...

            if (Parameters == null)
            {
                Parameters = new Dictionary<string, string>();
            }
            // The action is always stored, even when null, so Action later returns null both for a
            // missing action and for a null one.
            Parameters["action"] = action;
        }

        /// <summary>
        /// The key for this call.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// We stick this in the dictionary, since it adds noise to the tracking otherwise.
        /// </summary>
        public string Action
        {
            get
            {
                var result = Parameters.TryGetValue("action", out string action);
                return result ? action : null;
            }
        }

        /// <summary>
        /// The parameters that were sent to the start event.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// This is the full name of the Object and Method where the call came from.
        /// </summary>
        public string CallerName { get; }

        /// <summary>
        /// This is the time that we saw this...
        /// </summary>
        public DateTime Time { get; }
    }


    /// <summary>
    /// Data remember from the telemetry session.
    /// </summary>
    internal class TelemetryData
    {
        public class HashData
        {
            public int Hash;
            public DateTime Time;
        }

        /// <summary>
        /// A repository for anyone to hash values to send when used with timer events.
        /// </summary>
        public Dictionary<string, HashData> Hashes { get; } = new Dictionary<string, HashData>();

        /// <summary>
        /// Hashes older than 14 days are dropped when the data is loaded, so a value that has not
        /// changed gets reported again after that.
        /// </summary>
        private const int c_retentionDays = 14;
        private const string c_FileName = "tm.dat";

        internal bool m_isModified = false;

        public Guid BuildId { get; set; }
        public string Version { get; set; }
        internal void Load()
        {
            var path = System.IO.Path.Combine(SuiteProps.Resolve<Interfaces.Configuration.IConfiguration>().DataPath, c_FileName);
            JsonTools.Load(this, path);
            // Dropping old hashes on load does not mark the data as modified, so the trimmed list
            // is only written out when something else changes.
            m_isModified = false;

            // Remove any hashes that we are not interested in

            var keys = Hashes.Where(kvp => (DateTime.Now - kvp.Value.Time).TotalDays > c_retentionDays).Select(kvp => kvp.Key).ToList();
            foreach (var key in keys)
            {
                Hashes.Remove(key);
            }
        }

        internal void Save()
        {
            if (m_isModified)
            {
                // The flag is cleared before writing, so a save that fails is not tried again
                // unless more changes come in.
                m_isModified = false;
                var path = System.IO.Path.Combine(SuiteProps.Resolve<Interfaces.Configuration.IConfiguration>().DataPath, c_FileName);
                JsonTools.Save(this, path, JsonTools.Flags.Indent);
            }
        }
    }
}
