/*
 * Abstract base for hit curve view models that pairs an Earside and an optional line level with
 * curve data supplied by subclasses. Callers reading the inherited CurveData get the subclass's
 * HitCurveData. Subclasses also provide the X and Y arrays and Clear.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Hit {
    
    public abstract class BaseHitCurveViewModel : BaseCurveViewModel, IHitCurveViewModel {

    #region Private Properties

        protected Earside m_earside;
        protected double? m_lineLevel;

        public double BarWidth { get; set; } = 3;

        public BaseHitCurveViewModel(Earside earside)
            {
                m_earside = earside;
            }

    #endregion

    #region Public Properties

        /// <summary>
        /// Routing the base CurveData through HitCurveData means subclasses supply their data
        /// through one abstract property.
        /// </summary>
        public override ICurveData CurveData => HitCurveData;
        public abstract IHitCurveData HitCurveData { get; }

        public Earside Earside {
            get => m_earside;
            set {
                // Assigning the current side returns early, so no change notification is raised.
                if (value == m_earside) return;
                m_earside = value;
                OnPropertyChanged();
            }
        }
        
        public double? LineLevel {
            get => m_lineLevel;
            set => SetProperty(value, ref m_lineLevel);
        }

        /// <summary>
        /// The default getter returns a fixed value and the setter discards its input; SmoothIndex
        /// and Interpolation follow the same pattern until overridden.
        /// </summary>
        public virtual bool IsFrequencyBar { get => false; set { } }

        /// <summary>
        /// Unlike Earside, this auto-property raises no change notification when set.
        /// </summary>
        public bool ShowBars { get; set; }

        public virtual int SmoothIndex { get => 0; set { } }


        public virtual InterpolationMethod Interpolation { get => InterpolationMethod.Linear; set {} }

        public abstract double[] X { get; }

        public abstract double[] Y { get; }

    #endregion

    #region Public Methods

        public abstract void Clear();

    #endregion

    }



}
