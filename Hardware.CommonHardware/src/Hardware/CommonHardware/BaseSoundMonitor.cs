#region Using Directives
using System;
using System.ComponentModel;
using Common.Interfaces.Hardware;
using Common.Interfaces.Enums;

#endregion
namespace Hardware.CommonHardware
{
    /// <summary>
    /// Class the implements IHardwareMonitor for soundon.
    /// </summary>
    public abstract class BaseSoundMonitor : IHardwareMonitor
    {
        #region Constructor

        public BaseSoundMonitor()
        {
            m_signalSide = Earside.Right;
            // Default ranges are 0 to 100 for signal and masking and 0 to 50 for talk back.
            // Derived classes can replace the range fields or override the range properties.
            m_signalLevelRange = new Tuple<double, double>(0.0, 100.0);
            m_maskingLevelRange = new Tuple<double, double>(0.0, 100.0);
            m_talkBackLevelRange = new Tuple<double, double>(0.0, 50.0);
            // Levels start at -1.0, below every range. The first valid assignment therefore always
            // differs from the stored value, so setting SignalLevel to 0.0 still triggers Update
            // and PropertyChanged.
            m_signalLevel = -1.0;
            m_maskingLevel = -1.0;
            m_talkbackLevel = -1.0;
            m_signalSide = Earside.Right;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// The device whose monitor this is.
        /// </summary>
        protected IHardwareDevice m_device;

        /// <summary>
        /// True if soundon is active.
        /// </summary> 
        protected bool m_isActive;

        /// <summary>
        /// True if the signal sound is enabled.
        /// </summary> 
        protected bool m_isSignalEnabled;

        /// <summary>
        /// True if the masking sound is enabled.
        /// </summary>
        protected bool m_isMaskingEnabled;

        /// <summary>
        /// True if the talkback sound is enabled.
        /// </summary>
        protected bool m_isTalkBackEnabled;
        #endregion

        #region Abstract function

        /// <summary>
        /// Updates the sound object.
        /// </summary>
        protected abstract void Update();
        #endregion

        #region Methods

        #region OnPropertyChanged
        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        /// <param name="name">The property name that changed.</param>
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot make the invocation hit null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        #endregion


        #region IHardwareMonitor

        #region IsActive

        protected double m_signalLevel;
        protected double m_maskingLevel;
        protected double m_talkbackLevel;
        protected Earside m_signalSide;

        /// <summary>
        /// Gets or sets if this object is active. If so, all event are send. For inactive objects only a connection state will be send.
        /// </summary>
        public virtual bool IsActive
        {
            get
            {
                return m_isActive;
            }
            set
            {
                if (m_isActive != value)
                {
                    m_isActive = value;
                    // Unlike the other settable properties, IsActive calls Update but raises no
                    // PropertyChanged.
                    Update();
                }
            }
        }
        #endregion

        #region IsSignalEnabled
        /// <summary>
        /// Gets or sets if the signal sound is enabled.
        /// </summary>
        public virtual bool IsSignalEnabled
        {
            get
            {
                return m_isSignalEnabled;
            }
            set
            {
                if (m_isSignalEnabled != value)
                {
                    m_isSignalEnabled = value;
                    // Update runs before PropertyChanged, so listeners are notified only after the
                    // hardware has been updated. If Update throws, the field stays changed but no
                    // notification is sent.
                    Update();
                    OnPropertyChanged("IsSignalEnabled");
                }
            }
        }
        #endregion

        #region IsMaskingEnabled
        /// <summary>
        /// Gets or sets if the masking sound is enabled.
        /// </summary>
        public virtual bool IsMaskingEnabled
        {
            get
            {
                return m_isMaskingEnabled;
            }
            set
            {
                if (m_isMaskingEnabled != value)
                {
                    m_isMaskingEnabled = value;
                    Update();
                    OnPropertyChanged("IsMaskingEnabled");
                }
            }
        }
        #endregion

        #region IsTalkBackEnabled
        /// <summary>
        /// Gets or sets if the talk back sound is enabled.
        /// </summary>
        public virtual bool IsTalkBackEnabled
        {
            get
            {
                return m_isTalkBackEnabled;
            }
            set
            {
                if (m_isTalkBackEnabled != value)
                {
                    m_isTalkBackEnabled = value;
                    Update();
                    OnPropertyChanged("IsTalkBackEnabled");
                }
            }
        }
        #endregion

        #region SignalLevel
        /// <summary>
        /// Gets or sets the signal sound level.
        /// </summary>
        public virtual double SignalLevel
        {
            set
            {
                // Out-of-range values are clamped rather than rejected. For example, 120 is stored
                // as 100 and -5 as 0. The ranges are read through the virtual properties, so an
                // override changes the clamping.
                if (value < SignalLevelRange.Item1)
                {
                    value = SignalLevelRange.Item1;
                }
                if (value > SignalLevelRange.Item2)
                {
                    value = SignalLevelRange.Item2;
                }
                // The comparison happens after clamping. Setting 150 while the level is already
                // 100 therefore neither calls Update nor notifies.
                if (m_signalLevel != value)
                {
                    m_signalLevel = value;
                    Update();
                    OnPropertyChanged("SignalLevel");
                }
            }

            get
            {
                return m_signalLevel;
            }
        }

        /// <summary>
        /// Gets the range (minimum and maximum values) of valid SignalLevel values.
        /// </summary>
        public virtual Tuple<double, double> SignalLevelRange { get { return m_signalLevelRange; } }

        /// <summary>
        /// Member for SignalLevelRange
        /// </summary>
        protected Tuple<double, double> m_signalLevelRange;
        #endregion

        #region MaskingLevelRange

        /// <summary>
        /// Gets the range (minimum and maximum values) of valid MaskingLevel values.
        /// </summary>
        public virtual Tuple<double, double> MaskingLevelRange { get { return m_maskingLevelRange; } }

        /// <summary>
        /// Member for MaskingLevelRange.
        /// </summary>
        protected Tuple<double, double> m_maskingLevelRange;
        #endregion

        #region MaskingLevel

        /// <summary>
        /// Gets or sets the masking sound level.
        /// </summary>
        public virtual double MaskingLevel
        {
            set
            {
                if (value < MaskingLevelRange.Item1)
                {
                    value = MaskingLevelRange.Item1;
                }
                if (value > MaskingLevelRange.Item2)
                {
                    value = MaskingLevelRange.Item2;
                }
                if (m_maskingLevel != value)
                {
                    m_maskingLevel = value;
                    Update();
                    OnPropertyChanged("MaskingLevel");
                }
            }
            get
            {
                return m_maskingLevel;
            }
        }
        #endregion

        #region TalkBackLevel

        /// <summary>
        /// Gets or sets the talk back sound level.
        /// </summary>
        public virtual double TalkBackLevel
        {
            set
            {
                // With the default range, a request of 70 is stored as 50.
                if (value < TalkBackLevelRange.Item1)
                {
                    value = TalkBackLevelRange.Item1;
                }
                if (value > TalkBackLevelRange.Item2)
                {
                    value = TalkBackLevelRange.Item2;
                }
                if (m_talkbackLevel != value)
                {
                    m_talkbackLevel = value;
                    Update();
                    OnPropertyChanged("TalkBackLevel");
                }
            }
            get
            {
                return m_talkbackLevel;
            }
        }
        #endregion

        #region TalkBackLevelRange
        /// <summary>
        /// Gets the range (minimum and maximum values) of valid TalkBackLevel values.
        /// </summary>
        public virtual Tuple<double, double> TalkBackLevelRange { get { return m_talkBackLevelRange; } }

        /// <summary>
        /// Member for TalkBackLevelRange.
        /// </summary>
        protected Tuple<double, double> m_talkBackLevelRange;

        #endregion

        #region SignalSide
        /// <summary>
        /// Property for SignalSide.
        /// </summary>
        public virtual Earside SignalSide
        {
            get
            {
                return m_signalSide;
            }

            set
            {
                if (m_signalSide != value)
                {
                    m_signalSide = value;
                    // Changing the side triggers Update but raises no PropertyChanged.
                    Update();
                }
            }
        }
        #endregion

        #region Capabilities

        /// <summary>
        /// Gets the capabilities of this IHardwareMonitor object.
        /// </summary>
        public virtual MonitorCaps Capabilities
        {
            get
            {
                // The base class advertises a fixed capability set. Derived classes with other
                // hardware override this property.
                return MonitorCaps.HaveMaskingLevel | MonitorCaps.HaveSignalLevel | MonitorCaps.CanSetSignalAdvanced | MonitorCaps.CanSetSignalOnOffRemote
                    | MonitorCaps.HaveTalkBackLevel | MonitorCaps.CanSetTalkbackAdvanced | MonitorCaps.HasSignalLevelRange | MonitorCaps.IsGlobalObject | MonitorCaps.CanPauseSound;
            }
        }
        #endregion

        #region SuspendUpdate
        /// <summary>
        /// Suppresses updating monitor settings. ResumeUpdate can be called to unsuspend.
        /// </summary>
        public virtual void SuspendUpdate(Action action)
        {
            // A null action returns at once and leaves the suspension counter unchanged.
            if (action == null)
            {
                return;
            }
            // Calls can nest. Update runs only when the outermost suspension resumes: with the
            // counter at 2, one resume leaves 1 and calls nothing.
            SuspendUpdate();
            try
            {
                action();
            }
            finally
            {
                ResumeUpdate(true);
            }
        }
        /// <summary>
        /// Suppresses updating monitor settings. ResumeUpdate can be called to unsuspend.
        /// </summary>
        public virtual void SuspendUpdate()
        {
            ++m_isUpdateSuspended;
        }
        /// <summary>
        /// Unuspends update monitor settings and optionally updates them.
        /// </summary>
        /// <param name="doUpdate">True to do an update call also.</param>
        public virtual void ResumeUpdate(bool doUpdate)
        {
            // Each ResumeUpdate must match an earlier SuspendUpdate. An unmatched call throws.
            if (--m_isUpdateSuspended < 0)
            {
                throw new Exception("BaseSoundMonitor: Resume called more times than suspend");
            }
            // When doUpdate is false, suspension ends without pushing the settings changed in the
            // meantime.
            if (m_isUpdateSuspended == 0 && doUpdate)
            {
                Update();
            }
        }
        /// <summary>
        /// Gets if update of monitor settings is suspended.
        /// </summary>
        public bool IsUpdateSuspended
        {
            get
            {
                return m_isUpdateSuspended > 0;
            }
        }

        /// <summary>
        /// Holds number of calls to SuspendUpdate.
        /// </summary>
        protected int m_isUpdateSuspended = 0;
        #endregion

        #region PropertyChanged

        /// <summary>
        /// Occurs when a property value changes in this class.
        /// </summary>
        public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = null;

        #endregion

        #endregion



    }
}
