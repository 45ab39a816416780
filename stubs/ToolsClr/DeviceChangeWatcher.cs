// Stand-in for ToolsClr.DeviceChangeWatcher, outside code no registry serves. The real class hears
// the system's device-arrival and removal messages; no such messages reach this stand-in, so once
// started it stays silent until disposed.
using System;

namespace ToolsClr
{
    public class DeviceChangeWatcher : IDisposable
    {
        /// <summary>
        /// Raised with true when a device arrives, false when one is removed.
        /// </summary>
        public event Action<bool> DeviceChanged;

        public bool IsStarted { get; private set; }

        public void Start() => IsStarted = true;

        public void Dispose()
        {
            IsStarted = false;
            DeviceChanged = null;
        }
    }
}
