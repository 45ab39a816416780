/*
 * Turns a list of range points into one curve with Frequency as X and, depending on the max flag,
 * each point's Max or Min as Y. A second series built from gain points serves as the base curve,
 * using the negated gain as Y. The constructor subscribes to the base processor's PropertyChanged
 * so that changes to SmoothIndex and Interpolation are copied here, and Dispose removes that
 * handler. Assigning DataPoints recomputes Y only when a different list reference is given, and
 * assigning Redd recomputes the base gain only when SetProperty reports a change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class RangeCurveProcessor : BaseCurveProcessor
    {
        readonly BaseCurveProcessor m_baseProcessor;
        readonly bool m_isMax;
        IList<GainPoint> m_redd;
        IList<RangePoint> m_rangePoints;

        public RangeCurveProcessor(bool isMax, BaseCurveProcessor baseProcessor)
            : base(baseProcessor)
        {
            m_isMax = isMax;
            m_baseProcessor = baseProcessor;
            baseProcessor.PropertyChanged += OnBaseProcessorPropertyChanged;
        }
        #region RangeCurveViewModel Members


        public virtual IList<RangePoint> DataPoints
        {
            get { return m_rangePoints; }
            set
            {
                // This is a reference check, so changing the same list in place and assigning it
                // again does not recompute Y.
                if (m_rangePoints == value)
                    return;

                m_rangePoints = value;
                CalculateY();
            }
        }

        public IList<GainPoint> Redd
        {
            get { return m_redd; }
            set
            {
                if (SetProperty(value, ref m_redd, nameof(Redd)))
                    CalculateBaseGain();
            }
        }

        #endregion

        #region BaseCurveViewModel Members

        protected override int GetLength()
        {
            // A null point list counts as length 0.
            return DataPoints?.Count ?? 0;
        }



        protected override double GetX(int index)
        {
            return DataPoints[index].Frequency;
        }

        protected override double GetY(int index)
        {
            // With the max flag set, a point with Min 2 and Max 5 yields 5, otherwise 2.
            return m_isMax ? DataPoints[index].Max : DataPoints[index].Min;
        }

        #endregion

        #region IRemBaseCurveViewModel

        protected override int GetBaseLength()
        {
            return m_redd?.Count ?? 0;
        }

        protected override double GetBaseX(int index)
        {
            return m_redd[index].Frequency;
        }

        protected override double GetBaseY(int index)
        {
            // The gain's sign is flipped, so a gain of 6 gives a base Y of -6.
            return -m_redd[index].Gain;
        }


        #endregion

        void OnBaseProcessorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only these two property names are copied from the base processor, and every
                // other notification is ignored.
                case nameof(SmoothIndex):
                    SmoothIndex = m_baseProcessor.SmoothIndex;
                    break;

                case nameof(Interpolation):
                    Interpolation = m_baseProcessor.Interpolation;
                    break;
            }
        }

        public override void Dispose()
        {
            // Detaching the handler keeps the base processor's event from still referencing this
            // processor after disposal.
            if (m_baseProcessor != null)
                m_baseProcessor.PropertyChanged -= OnBaseProcessorPropertyChanged;
            base.Dispose();
        }
    }
}
