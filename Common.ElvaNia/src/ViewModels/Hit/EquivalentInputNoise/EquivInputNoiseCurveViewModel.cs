/*
 * Wraps equivalent-input-noise curve data as a hit curve view model whose Description shows the
 * noise value and the HFA-50 value. The constructor subscribes to the data's PropertyChanged
 * events, so that an EquivNoise change raises a change notification for Description. Dispose
 * removes that subscription before base disposal.
 */
using System;
using System.ComponentModel;
using System.Text;
using Common.Data.Hit.EquivInputNoise;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Hit.EquivalentInputNoise
{
    public class EquivInputNoiseCurveViewModel : HitCurveViewModel
    {
        private readonly EquivInputNoiseCurveData m_einCurveData;


        public EquivInputNoiseCurveViewModel(EquivInputNoiseCurveData curveData, HitCurveType curveType,
            Earside earside, InterpolationMethod interpolate = InterpolationMethod.Ansi, int smoothIndex = 0)
            : base(curveData, curveType, earside, interpolate, smoothIndex)
        {
            m_einCurveData = curveData;

            // This handler keeps the data object holding a reference to this view model until
            // Dispose runs.
            m_einCurveData.PropertyChanged += OnEquivInputNoiseCurveDataPropertyChanged;
        }

        private void OnEquivInputNoiseCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only EquivNoise changes refresh Description, so a change to Hfa50 alone raises
                // no notification here.
                case nameof(m_einCurveData.EquivNoise):
                    OnPropertyChanged(nameof(Description));
                    break;
            }
        }

        public override string Description
        {
            get
            {
                // F0 rounds to whole numbers, so an EquivNoise of 23.4 shows as 23. A thin space
                // (U+2009) separates each value from its dB unit.
                return $"{TestId.EquivalentInputNoise.Convert()}: {m_einCurveData.EquivNoise:F0}\u2009{Resources.dB}, {Resources.HFA}-50:\u2009{m_einCurveData.Hfa50:F0}\u2009{Resources.dB}";
            }
        }

        public override void Dispose()
        {
            m_einCurveData.PropertyChanged -= OnEquivInputNoiseCurveDataPropertyChanged;

            base.Dispose();
        }
    }
}
