using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// Edits the points of the transducer's speech equalizer in place: the point view models become
    /// the equalization's points, so the audiometer plays each edit when its update resumes (see
    /// EqSuspendUpdate), after which the response is read back. Cancel restores the points the
    /// dialog started with.
    /// </summary>
    public class CalibrateEqualizerViewModel : BaseDialogViewModel
    {
        readonly IEqualization m_equalization;
        readonly EqPoint[] m_savedPoints;
        readonly ObservableCollection<EqPointViewModel> m_points = new ObservableCollection<EqPointViewModel>();
        IList<Point> m_response = new List<Point>();
        Earside m_earside = Earside.Left;

        /// <summary>
        /// The dialog being edited; the points suspend its audiometer's updates.
        /// </summary>
        public static CalibrateEqualizerViewModel Current { get; private set; }

        public CalibrateEqualizerViewModel(IHardware hardware, ITransducer transducer)
        {
            Audiometer = hardware.Device.GetInterface<IAudiometer>();
            Transducer = transducer;
            m_equalization = transducer?.GetSpeechEqualization(Audiometer.SpeechEqType);
            if (m_equalization?.EqualizationPoints != null)
            {
                m_savedPoints = m_equalization.EqualizationPoints;
                foreach (var point in m_savedPoints.Select(p => new EqPointViewModel(p)).OrderBy(p => p))
                {
                    m_points.Add(point);
                }
                m_equalization.EqualizationPoints = m_points.ToArray<EqPoint>();
            }
            Current = this;

            Title = $"{transducer?.LongLocalName} {SuiteProps.ResourceString("Calibration")}";
            Buttons.Clear();
            AddButton(ButtonType.OK);
            AddButton(ButtonType.Cancel);
        }

        public IAudiometer Audiometer { get; }

        public ITransducer Transducer { get; }

        public IObservableCollection<EqPointViewModel> Points => m_points;

        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (SetProperty(value, ref m_earside))
                {
                    UpdateResponse();
                }
            }
        }

        /// <summary>
        /// Gain of the equalizer over frequency, as the audiometer reports it for the ear side.
        /// </summary>
        public IList<Point> Response
        {
            get => m_response;
            private set => SetProperty(value, ref m_response);
        }

        public void UpdateResponse()
        {
            IList<Point> response = new List<Point>();
            Response = Audiometer.GetEqualizerResponse(m_earside, ref response) ? response : new List<Point>();
        }

        protected override void Activate()
        {
            Current = this;
            UpdateResponse();
        }

        protected override void Deactivate()
        {
            if (Current == this)
            {
                Current = null;
            }
        }

        protected override void OnCancel()
        {
            if (m_equalization != null)
            {
                m_equalization.EqualizationPoints = m_savedPoints;
                Audiometer.Update();
            }
        }

        protected override FrameworkElement GenerateView()
        {
            return new Views.CalibrateEqualizerView(this);
        }
    }
}
