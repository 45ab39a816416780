/*
 * Presents a RemCurveProcessor to the view, exposing its X and Y arrays as Frequencies and Levels
 * and forwarding curve type, smoothing and interpolation straight to it. Property changes raised
 * by the processor are re-raised under this view model's own names, and Dispose detaches that
 * handler from the processor. The description adds an SII percentage when the curve data carries
 * one. Most members dereference the processor field, so CurveProcessor must be assigned before
 * they are used.
 */
using System.ComponentModel;
using Common.Data.Rem.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public abstract class RemCurveViewModel : BaseRemCurveViewModel
    {
        private RemCurveProcessor m_curveProcessor;

        /// <summary>
        /// The processor is not created here, so m_curveProcessor stays null until CurveProcessor
        /// is assigned.
        /// </summary>
        public RemCurveViewModel(Earside earside,
            string name = null,  InterpolationMethod interpolate = InterpolationMethod.Spline,
            int smoothIndex = 0)
            : base(earside, name)
        {
        }

        #region Properties

        public abstract override BaseRemCurveData BaseRemCurveData { get; }
       
        protected override RemCurveProcessor CurveProcessor
        {
            get { return m_curveProcessor; }
            set
            {
                // The forwarding handler is passed along with the new processor, and Dispose later
                // removes it from that processor's PropertyChanged.
                SetProperty(value, ref m_curveProcessor, OnCurveProcessorPropertyChanged);
            }
        }

        // Convenience properties.
        public RemCurveType CurveType
        {
            // These forwarders dereference the processor field directly, so they require
            // CurveProcessor to have been assigned first.
            get { return m_curveProcessor.CurveType; }
            set { m_curveProcessor.CurveType = value; }
        }

        public int SmoothIndex
        {
            get { return m_curveProcessor.SmoothIndex; }
            set { m_curveProcessor.SmoothIndex = value; }
        }

        public InterpolationMethod Interpolation
        {
            get { return m_curveProcessor.Interpolation; }
            set { m_curveProcessor.Interpolation = value; }
        }

        /// <summary>
        /// Gets the set of frequencies.
        /// </summary>
        public override double[] Frequencies
        {
            get { return m_curveProcessor.X; }
        }

        /// <summary>
        /// Gets the set of levels.
        /// </summary>
        public override double[] Levels
        {
            get { return m_curveProcessor.Y; }
        }
        #endregion


        public override string ToDescription(bool shortFormat = false)
        {
            var description = base.ToDescription(shortFormat);
            // A null base description suppresses the whole result. An empty one still gets the SII
            // part, without a leading comma.
            if (description == null)
                return null;

            var sInfo = BaseRemCurveData as IRemSII;
            // The SII part is added only when the curve data implements IRemSII and its SII has a
            // value.
            if (sInfo?.SII != null)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                // SII is a fraction shown as a whole percentage after a thin space. For example,
                // 0.456 becomes 45.6, and N0 rounds it to 46%.
                description += $"{Resources.SII}:\u2009{sInfo.SII * 100:N0}%";
            }

            return description;

        }


        #region Callbacks

        private void OnCurveProcessorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Translates processor property names into this view model's names, so an X change is
            // raised as Frequencies and a Y change as Levels. Other names are ignored.
            switch (args.PropertyName)
            {
                case "X":
                    OnPropertyChanged("Frequencies");
                    break;
                case "Y":
                    OnPropertyChanged("Levels");
                    break;
                case "SmoothIndex":
                    OnPropertyChanged("SmoothIndex");
                    break;
                case "Interpolation":
                    OnPropertyChanged("Interpolation");
                    break;
                case "CurveType":
                    OnPropertyChanged("CurveType");
                    break;
            }
        }

        #endregion

        public override void Dispose()
        {
            // The handler is detached before base disposal, so the processor no longer calls into
            // this view model afterwards.
            var processor = CurveProcessor;
            if (processor != null)
                processor.PropertyChanged -= OnCurveProcessorPropertyChanged;

            base.Dispose();
        }

    }
}
