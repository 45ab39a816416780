using System;
using System.Linq;
using Common.Interfaces.Hardware;
using Common.Interfaces.Enums;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Base class implementing IRemProbeStateMonitor.
    /// </summary>
    public class BaseRemProbeStateMonitor : IRemProbeStateMonitor, IDisposable
    {

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="updateTimeMs">Update interval in ms to recheck adapter status. Value is only used if m_dispatcherTimer is enabled.
        /// Default is 3000 ms.</param>
        public BaseRemProbeStateMonitor(int updateTimeMs)
        {
            // The timer is created stopped and only starts when IsActive becomes true. A
            // DispatcherTimer raises Tick on the dispatcher of the thread that creates it, so
            // Update runs on the constructing thread.
            m_isActive = false;
            m_dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            // The interval is given in milliseconds, so the default of 3000 rechecks the probes
            // every three seconds. DispatcherTimer rejects a negative interval.
            m_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, updateTimeMs);
            m_dispatcherTimer.Tick += OnDispatcherTimerTick;
        }
        /// <summary>
        /// Constructor. Uses default update interval.
        /// </summary>
        public BaseRemProbeStateMonitor()
            : this(3000)
        {
        }
        #endregion

        #region Destructor
        private void destruct()
        {
            // The null check and the reset below make destruct idempotent, so the timer is stopped
            // only the first time.
            if (m_dispatcherTimer != null)
            {
                m_dispatcherTimer.Stop();
                IDisposable disposeTimer = m_dispatcherTimer as IDisposable;
                if (disposeTimer != null)
                {
                    disposeTimer.Dispose();
                }

                // After this the timer reference is null, so UpdateTime reads 0 and ignores
                // writes. IsActive should not be changed after disposal.
                m_dispatcherTimer = null;
            }
        }
        #endregion
        #region Implementation

        private void finalize()
        {
            destruct();
        }
        #endregion

        #region Properties

        #region UpdateTime
        /// <summary>
        /// This is a dispatcher timer interval in ms. If value > 0 update is checked every timer tick.
        /// </summary>
        public int UpdateTime
        {
            // Setter
            set
            {
                // The comparison uses the current interval truncated to whole milliseconds, so an
                // equal value leaves the timer untouched.
                if (m_dispatcherTimer != null && UpdateTime != value)
                {
                    m_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(value);
                }
            }
            // Getter
            get
            {
               return (m_dispatcherTimer != null) ? (int)m_dispatcherTimer.Interval.TotalMilliseconds : 0;
            }
        }
        #endregion

        #region IsActive
        /// <summary>
        /// Gets ot sets if this object is active. If so, all event are send. For inactive objects only a connection state will be send.
        /// </summary>
        public virtual bool IsActive
        {
            // Setter
            set
            {
                if (m_isActive != value)
                {
                    m_isActive = value;
                    if (value)
                    {
                        // Update runs once before the timer starts, so the probe state is current
                        // at once rather than after a full interval, such as 3000 ms.
                        Update();
                        m_dispatcherTimer.Start();
                    }
                    else
                    {
                        // Deactivating only stops polling. Update is not called, so the last
                        // observed probe state remains until the object is activated again.
                        m_dispatcherTimer.Stop();
                    }
                }
            }
            // Getter
            get
            {
                return m_isActive;
            }
        }
        #endregion
        #endregion
        #region IReamProbeStateMonitor

        #region StateChanged
        /// <summary>
        /// Event is send when the state of a REMProbe has changed.
        /// </summary> 
        public virtual event Action<IRemProbeStateMonitor.StateChange, Earside, IRemProbeStateMonitor> StateChanged;
        #endregion

        #region IsConnected
        /// <summary>
        /// Gets if a REMProbe for given ear side (Left or Right) is connected.
        /// </summary>
        /// <returns>True if connected else false.</returns> 
        public virtual bool IsConnected(Earside earside)
        {
            // The base class reports no probe as connected or ready and calibration as unknown.
            // Derived classes override these methods to report real hardware state.
            return false;
        }
        #endregion

        #region IsReady
        /// <summary>
        /// Gets if a REMProbe for given ear side (Left or Right) is ready.
        /// </summary>
        /// <returns>True if ready else false.</returns> 
        public virtual bool IsReady(Earside earside)
        {
            return false;
        }
        #endregion

        #region IsCalibrated
        /// <summary>
        /// Gets if a REMProbe for given ear side (Left or Right) is calibrated.
        /// </summary>
        /// <returns>True if calibrated, false if not or null if unknown.</returns> 
        public virtual bool? IsCalibrated(Earside earside)
        {
            return null;
        }
        #endregion

        #region GetSerial
        /// <summary>
        /// Gets the serial number of a connected REMProbe. Returns non null value if it was connected.
        /// </summary>
        public virtual string GetSerial(Earside earside)
        {
            return null;
        }
        #endregion

        #region GetLastConnectedSerial
        /// <summary>
        /// Gets the Serial number of the last connected REMProbe. Returns non null value when the probe was connected.
        /// </summary>
        /// <returns>A string with a formatted serial number or null value.</returns>
        public virtual string GetLastConnectedSerial(Earside earside)
        {
            return null;
        }
        #endregion

        #region GetBatteryCharge
        /// <summary>
        /// Gets the battery charge in %.
        /// </summary>
        /// <param name="earside">The earside to get the battery charge for.</param>
        public virtual int? GetBatteryCharge(Earside earside)
        {
            return null;
        }
        #endregion

        #region IsPairingSupported
        /// <summary>
        /// Gets if pairing of probes is supported by this IHardwarMonitor object.
        /// </summary>
        public virtual bool IsPairingSupported
        {
            get
            {
                // Pairing is unsupported by default, which matches EnablePairing returning false
                // and ShowPairing doing nothing.
                return false;
            }
        }
        #endregion

        #region ShowPairing
        /// <summary>
        /// Shows the paring screen as an modal dialog.
        /// </summary>
        public virtual void ShowPairing()
        {
        }
        #endregion

        #region EnablePairing
        /// <summary>
        /// Starts or stopps pairing of REM Probes depending on parameter.
        /// </summary>
        /// <param name="earside">The earside to do pairing for.</param>
        /// <param name="enable">True to enable pairing else false.</param>
        /// <returns>True iof pairing was started else false.</returns>
        public virtual bool EnablePairing(Earside earside, bool enable)
        {
            return false;
        }
        #endregion

        #region DebugCommand
        /// <summary>
        /// The base monitor knows no debug commands.
        /// </summary>
        public virtual void DebugCommand(string command, params object[] args)
        {
        }
        #endregion

        #region Update
        /// <summary>
        /// Checks the states of the REM Probes.
        /// </summary>
        protected virtual void Update()
        {

        }
        #endregion

        #endregion
        #region IDisposable

        #region OnDispatcherTimerTick
        protected void OnDispatcherTimerTick(object sender, EventArgs eventArgs)
        {
            // Update runs on the timer's dispatcher thread, so overrides that raise StateChanged
            // do so on that thread.
            Update();
        }
        /// <summary> 
        /// Disposes the object
        /// </summary>
        /// <param name="disposeMask">True when called from Dispose, false when called during finalization.</param>
        protected virtual void Dispose(bool disposeMask)
        {
            if (disposeMask == true)
            {
                destruct();
            }
            else
            {
                destruct();
            }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion

        /// <summary>
        /// This is exposed to derived classes. It is null once the object is disposed.
        /// </summary>
        protected System.Windows.Threading.DispatcherTimer m_dispatcherTimer;
        protected bool m_isActive;
    };
}
