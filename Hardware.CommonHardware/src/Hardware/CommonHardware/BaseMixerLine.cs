/*
 * Keeps the software state of one mixer output line: for each input pin an external damping, a
 * mute flag and a mixer level, plus one internal damping for the whole line. A damping below 200
 * means the input is routed to the line, and 200 or more means it is not. Every setter that
 * actually changes state sets NeedUpdate. Subclasses supply the pin indices and the Write that
 * sends bytes to the hardware.
 */
using Common.Interfaces.Hardware;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    public abstract partial class BaseMixerLine
    {
        #region Fields
        /// <summary>
        /// Upper bound for mixer levels, set to short.MaxValue, 32767.
        /// </summary>
        protected int MaxMixerValue;
        protected Dictionary<InputPinType, double> m_externalDampings;
        protected double m_internalDamping;
        protected Dictionary<InputPinType, bool> m_mutedSignals;
        protected Dictionary<InputPinType, int> m_mixerLevels;
        protected OutputPinType m_outputType;
        protected List<InputPinType> m_inputTypes;
        /// <summary>
        /// Set by any state change; no method here clears it, only the NeedUpdate setter.
        /// </summary>
        protected bool m_needUpdate;
        #endregion Fields

        #region Abstract methods

        protected abstract int InputIndex(InputPinType inputType);
        protected abstract int OutputIndex();
        unsafe protected abstract void Write(Byte* data, uint size);
        #endregion Abstract methods

        #region Protected properties
        protected virtual int Count
        {
            get { 
                int retVal = m_inputTypes.Count;
                GC.KeepAlive(this);
                return retVal;
            }
        }
        #endregion Protected properties

        public BaseMixerLine(OutputPinType outputType, List<InputPinType> inputTypes)
        {
            MaxMixerValue = short.MaxValue;

            m_outputType = outputType;
            m_externalDampings = new Dictionary<InputPinType, double>();
            m_mutedSignals = new Dictionary<InputPinType, bool>();
            m_mixerLevels = new Dictionary<InputPinType, int>();
            // The caller's list is stored as given; inputs added to it later have no damping, mute
            // or level entries.
            m_inputTypes = inputTypes;
            foreach (InputPinType i in inputTypes)
            {
                // Every input starts unrouted (damping 200), at level 0 and unmuted.
                m_externalDampings.Add(i, 200);
                m_mixerLevels.Add(i, 0);
                m_mutedSignals.Add(i, false);
            }
            // Starts true, so the line reports needing an update before anything has been changed.
            m_needUpdate = true;
        }

        public virtual void SetInternalDamping(double damping)
        {
            // Exact comparison, so any different value, however small the difference, marks the
            // line for update.
            if (damping != m_internalDamping)
            {
                m_internalDamping = damping;
                m_needUpdate = true;
            }
        }

        public virtual void SetExternalDamping(InputPinType inputType, double damping)
        {
            Dictionary<InputPinType, double> ed = m_externalDampings;
            // Indexing throws KeyNotFoundException for an input not given to the constructor.
            // Changes within 0.000001 are ignored, so 12.0000005 after 12 changes nothing.
            if (Math.Abs(damping - ed[inputType]) > 0.000001)
            {
                m_externalDampings[inputType] = damping;
                m_needUpdate = true;
            }
        }

        public virtual void MuteExternalDampings()
        {
            // Sets every input to 200, unrouting all of them; inputs already at 200 leave
            // NeedUpdate unchanged.
            foreach (InputPinType i in m_inputTypes)
                SetExternalDamping(i, 200);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool MuteInput(InputPinType inputType, [MarshalAs(UnmanagedType.U1)] bool mute)
        {
            // Returns true only when the mute state actually changed; an unknown input or an
            // unchanged state returns false and leaves NeedUpdate alone.
            if (!m_mutedSignals.ContainsKey(inputType))
            {
                GC.KeepAlive(this);
                return false;
            }
            if (m_mutedSignals[inputType] == mute)
            {
                GC.KeepAlive(this);
                return false;
            }
            m_mutedSignals[inputType] = mute;
            m_needUpdate = true;
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsInputMuted(InputPinType inputType)
        {
            // An input that is not routed, including one unknown to the line, counts as muted
            // whatever its flag says.
            if (!IsRoutedTo(inputType))
                return true;
            if (!m_mutedSignals.ContainsKey(inputType))
            {
                GC.KeepAlive(this);
                return false;
            }
            bool retVal = m_mutedSignals[inputType];
            GC.KeepAlive(this);
            return retVal;
        }

        public virtual bool HaveActualSignal
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Looks only at the stored levels, not at mute or routing state, so any input with
                // a nonzero level counts, even a muted one.
                foreach (KeyValuePair<InputPinType, int> i in m_mixerLevels)
                    if (i.Value != 0)
                    {
                        GC.KeepAlive(this);
                        return true;
                    }
                return false;
            }
        }

        /// <summary>
        /// True when some input is routed to this line and not muted, that is when the line is set
        /// to carry a signal; HaveActualSignal tells whether the written mixer levels carry one.
        /// </summary>
        public bool HaveSignal
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Routing is checked first; the mute lookup relies on each input having had an
                // entry created in the constructor.
                foreach (InputPinType i in m_inputTypes)
                    if (IsRoutedTo(i) && !m_mutedSignals[i])
                        return true;
                return false;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsRoutedTo(InputPinType inputType)
        {
            double damping;
            // Unknown inputs fail TryGetValue and count as not routed; a damping of 199.9 is
            // routed and 200 is not.
            bool ret = m_externalDampings.TryGetValue(inputType, out damping) && (damping < 200);
            GC.KeepAlive(this);
            return ret;
        }

        public bool IsRoutedToAny
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // True as soon as any input's damping is below 200.
                foreach (double i in m_externalDampings.Values)
                    if (i < 200)
                    {
                        GC.KeepAlive(this);
                        return true;
                    }
                return false;
            }
        }

        public OutputPinType OutputType
        {
            get { return m_outputType; }
        }
        public bool NeedUpdate
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_needUpdate; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_needUpdate = value; }
        }

        #region Service methods

        public override string ToString()
        {
            // Example result: "X[2], RoutedToAny: True, HaveSignal: True(False), ([A, 0], [B,
            // 0])". The value in parentheses is HaveActualSignal, and the last part lists each
            // input with its level.
            string text = string.Format("{0}[{1}], RoutedToAny: {2}, HaveSignal: {3}({4}), ({5})",
                m_outputType.ToString(), OutputIndex(), IsRoutedToAny,
                HaveSignal, HaveActualSignal, string.Join(", ", m_mixerLevels));
            GC.KeepAlive(this);
            return text;
        }
        #endregion Service methods
    }
}
