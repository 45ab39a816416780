/*
 * Presents harmonic distortion curve data as a THD hit curve view model drawn as bars. Its
 * Description combines frequency, level and THD percentage. The constructor takes the data's color
 * if one is set and subscribes to PropertyChanged. Changes to Thd, Points or Frequency then raise
 * a Description notification, and Dispose unsubscribes before calling base disposal.
 */
using Common.Data.Hit.HarmonicDistortion;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.ComponentModel;

namespace Common.ElvaNia.Module.ViewModels.Hit.HarmonicDistortion
{
    public class HarmonicDistortionCurveViewModel : HitCurveViewModel
    {
        private readonly HarmonicDistortionCurveData m_thdCurveData;

        public HarmonicDistortionCurveViewModel(HarmonicDistortionCurveData hitCurveData, Earside earside)
            : base(hitCurveData, HitCurveType.Thd, earside)
        {
            m_thdCurveData = hitCurveData;

            // Color is overwritten only when the data carries one. Otherwise whatever the base
            // constructor set stays.
            if (m_thdCurveData.Color.HasValue)
            {
                this.Color = m_thdCurveData.Color;
            }

            m_thdCurveData.PropertyChanged += OnThdCurveDataPropertyChanged;

            this.ShowBars = true;
        }

        private void OnThdCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(m_thdCurveData.Thd):
                case nameof(m_thdCurveData.Points):
                // A change to Level alone raises no Description notification here.
                case nameof(m_thdCurveData.Frequency):
                    OnPropertyChanged(nameof(Description));
                    break;
            }
        }

        public override string Description
        {
            get
            {
                // Frequency and Level use default formatting, while THD gets one decimal.
                var description = $"{TestId.HarmonicDistortion.Convert()}, {m_thdCurveData.Frequency}\u2009{Resources.Hertz}, {m_thdCurveData.Level}\u2009{Resources.dB}";

                // N1 gives one decimal place with group separators, so a Thd of 2.34 shows as
                // "2.3%".
                description += $@", {Resources.THD}: {m_thdCurveData.Thd:N1}%";

                return description;
            }
        }

        public override void Dispose()
        {
            // Detaching here stops the data object from keeping this view model alive or calling
            // into it after disposal.
            m_thdCurveData.PropertyChanged -= OnThdCurveDataPropertyChanged;

            base.Dispose();
        }
    }
}
