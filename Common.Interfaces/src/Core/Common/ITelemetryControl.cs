/*
 * Defines the analytics channel: start and stop it, then record exceptions, one-off events, traces
 * and timed events that open with EventStart, can be extended with EventContinue and close with
 * EventEnd or EventCancel. Most calls come as overload pairs taking arguments either as a
 * dictionary or as an ordered list of name-value tuples. Flush sends messages held in memory on to
 * the database.
 */
using System;
using System.Collections.Generic;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Represents control to send analytics messages to a server
    ///</summary>
    public interface ITelemetryControl : IDisposable
    {
        void Start();
        void Stop();
        bool IsStarted { get; }

        /// <summary>
        /// Delegate slot that a caller can set to be run when telemetry starts.
        /// </summary>
        Action OnStarted
        {
            get;
            set;
        }

        /// <summary>
        /// Writes an <paramref name="e"/> to a database
        /// </summary>
        /// <param name="e">The exception</param>
        /// <param name="args">Additional arguments</param>
        void Exception(Exception e, IDictionary<string, object> args = null);

        /// <summary>
        /// The tuple-list form keeps argument order and allows a name to appear more than once,
        /// which dictionary keys cannot.
        /// </summary>
        void Exception(Exception e, IList<(string, object)> args);

        void Event(string key, string action, object args);

        void Event(string key, IDictionary<string, object> args = null);

        void Event(string key, IList<(string, object)> args);
        void Event(string key, string action, IDictionary<string, object> args = null);

        void Event(string key, string action, IList<(string, object)> args);


        /// <summary>
        /// Opens a timed event identified by key and optional action; the matching EventEnd or
        /// EventCancel uses the same key and action.
        /// </summary>
        void EventStart(string key, string action = null, IDictionary<string, object> args = null);
        void EventStart(string key, string action, IList<(string, object)> args);

        void EventContinue(string key, string action, IDictionary<string, object> args);
        void EventContinue(string key, string action, IList<(string, object)> args);

        /// <summary>
        /// minDuration is optional and nullable, so leaving it out passes no duration limit.
        /// </summary>
        void EventEnd(string key, string action = null, IDictionary<string, object> args = null, TimeSpan? minDuration = null);
        void EventEnd(string key, string action, IList<(string, object)> args, TimeSpan? minDuration = null);

        void EventCancel(string key, string action = null);

        void Trace(string key, string action, object args);
        void Trace(string key, IDictionary<string, object> args = null);
        void Trace(string key, IList<(string, object)> args);
        void Trace(string key, string action, IDictionary<string, object> args = null);
        void Trace(string key, string action, IList<(string, object)> args);

        /// <summary>
        /// Sends all accumulated analytics message stored in memory to a database
        /// </summary>
        void Flush();

        string ToDictionary(string key, string value, string dictionaryText = null, bool addToFront = false);

        /// <summary>
        /// CheckHash and ClearHash both take a key, so hash state is kept per key.
        /// </summary>
        bool CheckHash(string key, int hash);

        void ClearHash(string key);
    }
}
