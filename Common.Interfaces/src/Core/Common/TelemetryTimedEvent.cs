/*
 * Brackets a timed telemetry event for a using block. The constructor reports the start to the
 * telemetry control, and Dispose reports the end with the same key and action.
 */
using System;
using System.Collections.Generic;

namespace Common.Interfaces.Core.Common
{
    public class TelemetryTimedEvent : IDisposable
    {
        public TelemetryTimedEvent(ITelemetryControl tc, string key, string action = null, IDictionary<string, object> args = null)
        {
            m_tc = tc;
            m_key = key;
            m_action = action;
            m_tc?.EventStart(key, action, args);
        }
        public void Dispose()
        {
            // The end is reported without arguments. With a null control, neither the start nor
            // the end is sent.
            m_tc?.EventEnd(m_key, m_action, (IDictionary<string, object>)null, null);
        }

        private readonly ITelemetryControl m_tc;
        private readonly string m_key;
        private readonly string m_action;
    }
}
