/*
 * Tone audiometry signal settings. They give the base class a fixed default list of Tone,
 * Narrowband and PedN, return that same list from GetDefaultSignals, and start with Tone as the
 * default signal. Signals and DefaultSignal only forward to the base; they exist to carry
 * attributes that limit the selectable values and choose the control that shows them.
 */
namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    using Attributes;
    using global::Common.Config.TestSettings.Common;
    using global::Common.Interfaces.Enums;
    using Seldavex.MvvmTools.Collections;
    using System.Collections.Generic;

    public class ToneSignalSettings : BaseSignalSettings
    {
        #region Private Properties

        /// <summary>
        /// One static list shared by every instance, used both as the constructor argument and as
        /// the GetDefaultSignals result.
        /// </summary>
        static readonly IList<SignalType> c_defaultSignals = new List<SignalType> {
                SignalType.Tone,
                SignalType.Narrowband,
                SignalType.PedN
            };

        #endregion

        #region Constructors

        public ToneSignalSettings()
            : base(c_defaultSignals)
        {
            // Must be one of the values the DefaultSignal property allows. Tone is in
            // that list.
            m_defaultSignal = SignalType.Tone;
        }

        #endregion

        protected override IList<SignalType> GetDefaultSignals()
        {
            return c_defaultSignals;
        }

        #region Public Properties

        /// <summary>
        /// Only PedN and narrowband can be chosen here, even though the defaults also include
        /// Tone.
        /// </summary>
        [Attributes.Group(Groups.Signal_Group)]
        [AvailableValuesList(SignalType.PedN, SignalType.Narrowband)]
        [View(ViewType.ListCheckbox)]
        [Label(Labels.Signals_Desc)]
        public override AsyncObservableCollection<SignalType> Signals
        {
            get { return base.Signals; }
            set { base.Signals = value; }
        }

        /// <summary>
        /// Warble can be picked as the default signal even though it is not in the default signal
        /// list.
        /// </summary>
        [Attributes.Group(Groups.Signal_Group)]
        [AvailableValuesList(SignalType.Tone, SignalType.Warble, SignalType.PedN, SignalType.Narrowband)]
        [View(ViewType.ListRadioButton)]
        [Label(Labels.DefaultSignal_Desc)]
        public override SignalType DefaultSignal
        {
            get { return base.DefaultSignal; }
            set { base.DefaultSignal = value; }
        }

        #endregion
    }
}
