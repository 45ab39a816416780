/*
 * Watches Windows Management Instrumentation for changes to compact-disc drives (Win32_LogicalDisk
 * with DriveType 5), checked every second, and raises CdInserted with the volume name. Watching
 * starts in the constructor and stops in Dispose.
 */
using System;
using System.Management;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class CdHelper : IDisposable
    {
        private readonly ManagementEventWatcher m_watcher;
        public event Action<string> CdInserted;

        public CdHelper()
        {
            var connectionOptions = new ConnectionOptions { EnablePrivileges = true };
            var scope = new ManagementScope(@"root\CIMV2", connectionOptions);
            var query = new WqlEventQuery
            {
                EventClassName = "__InstanceModificationEvent",
                WithinInterval = new TimeSpan(0, 0, 1),
                Condition = @"TargetInstance ISA 'Win32_LogicalDisk' and TargetInstance.DriveType = 5"
            };

            m_watcher = new ManagementEventWatcher(scope, query);
            m_watcher.EventArrived += CDREventArrived;
            m_watcher.Start();
        }

        private void CDREventArrived(object sender, EventArrivedEventArgs e)
        {
            var targetInstance = e.NewEvent.Properties["TargetInstance"];
            if (targetInstance != null)
            {
                var instance = targetInstance.Value as ManagementBaseObject;
                // Changes without a VolumeName raise nothing, so only changes that leave a named
                // volume in the drive reach CdInserted. Handlers are called from the watcher's own
                // thread, so UI work needs marshalling.
                if (instance != null && instance.Properties["VolumeName"].Value != null)
                {
                    CdInserted?.Invoke((string)instance.Properties["VolumeName"].Value);
                }
            }
        }

        public void Dispose()
        {
            m_watcher?.Stop();
        }
    }
}
