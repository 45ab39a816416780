/*
 * Defines the HIT signal lists and three signal-setting variants built on the same constructor.
 * HitSignalSettings passes the shared default list and an optional filter to its base, then fixes
 * the default signal. The fitting variant defaults to Gain, and the MPO variant defaults to
 * Autoscale with a filter that rejects WhiteNoise.
 */
#region

using System;
using System.Collections.Generic;

using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;

#endregion

namespace Common.Config.TestSettings.Hit
{
    public class HitSignalSettings : BaseSignalSettings
    {
        #region Constructors

        /// <summary>
        /// The default signal is Autoscale and no filter is applied.
        /// </summary>
        public HitSignalSettings()
            : this(SignalType.Autoscale, null)
        {
        }

        /// <summary>
        /// The filter may be null, as the default and fitting constructors pass.
        /// </summary>
        public HitSignalSettings(SignalType defaultSignal, Func<SignalType, bool> signalFilter)
            : base(c_defaultSignals, signalFilter)
        {
            // SignalType.Undefined is not accepted as a default and is replaced by Autoscale, so a
            // default signal is always set.
            m_defaultSignal = defaultSignal == SignalType.Undefined ? SignalType.Autoscale : defaultSignal;
        }

        #endregion

        #region Public methods
        /// <summary>
        /// These are the twelve signals offered for HIT. GetAvailableSignals returns a new copy of
        /// this list on each call, so a caller can change its copy without touching this one.
        /// </summary>
        public static readonly IList<SignalType> c_allSignals = new List<SignalType>
        {
            SignalType.Autoscale,
            SignalType.HfaSpeech,
            SignalType.IssSpeech,
            SignalType.FluctuatingSpeech,
            SignalType.Fse70Speech,
            SignalType.Ltass,
            SignalType.UssSpeech,
            SignalType.Tone,
            SignalType.FortyPctIass,
            SignalType.OssSpeech,
            SignalType.WhiteNoise,
            SignalType.Gain
        };
        /// <summary>
        /// These are the four default signals. GetDefaultSignals and the constructor hand out this
        /// static list itself rather than a copy, so any change to it is seen by every later
        /// caller.
        /// </summary>
        public static readonly IList<SignalType> c_defaultSignals = new List<SignalType>
        {
            SignalType.Autoscale,
            SignalType.IssSpeech,
            SignalType.Gain,
            SignalType.WhiteNoise
        };

        /// <summary>
        /// Returns a list of all available HIT signals
        /// </summary>
        protected override IList<SignalType> GetAvailableSignals() => new List<SignalType>(c_allSignals);

        /// <summary>
        /// Returns a list of all default HIT signals
        /// </summary>
        protected override IList<SignalType> GetDefaultSignals() => c_defaultSignals;

        #endregion
    }

    public class HitFittingSignalSettings : HitSignalSettings
    {
        #region Constructors

        /// <summary>
        /// Gain is passed as the default signal, and there is no filter.
        /// </summary>
        public HitFittingSignalSettings()
            : base(SignalType.Gain, null)
        {
        }

        #endregion
    }

    public class HitMpoSignalSettings : HitSignalSettings
    {
        #region Constructors

        /// <summary>
        /// The filter returns false only for WhiteNoise, which is also one of the four default
        /// signals.
        /// </summary>
        public HitMpoSignalSettings()
            : base(SignalType.Autoscale, s => s != SignalType.WhiteNoise)
        {
        }

        #endregion
    }
}
