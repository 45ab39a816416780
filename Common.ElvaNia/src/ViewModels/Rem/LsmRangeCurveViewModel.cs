/*
 * Presents a frequency range as two curves built on one shared LSM base processor, one curve for
 * the minimum values and one for the maximum. Process creates the pair of RangeCurveProcessors on
 * its first call, the first reading each point's Min and the second its Max. It then hands both
 * the same gain points and range points. The three arrays stay null until Process has created the
 * processors, and Dispose sets them back to null.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Lsm;
using Common.ElvaNia.Module.ViewModels.Rem;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class LsmRangeCurveViewModel : IRemRangeCurveViewModel, IDisposable
    {
        readonly LsmCurveProcessor m_baseProcessor;
        RangeCurveProcessor m_minProcessor;
        RangeCurveProcessor m_maxProcessor;

        public LsmRangeCurveViewModel(LsmCurveProcessor lsmCurveProcessor)
        {
            m_baseProcessor = lsmCurveProcessor;
        }

        internal bool IsDirty { get; set; }

        #region IRemRangeCurveViewModel Members

        /// <summary>
        /// X comes from the min processor alone, since both processors read Frequency from the same
        /// points.
        /// </summary>
        public double[] Frequencies { get => m_minProcessor?.X; }

        public double[] Min { get => m_minProcessor?.Y; }

        public double[] Max { get => m_maxProcessor?.Y; }

        #endregion

        #region IRemCurveProcessor

        public bool Process(IList<RangePoint> rangePoints, IList<GainPoint> redd = null)
        {
            // A non-null empty list is refused without touching the processors, but a null list is
            // still assigned.
            if (rangePoints != null && rangePoints.Count == 0)
                return false;

            if (m_minProcessor == null)
                m_minProcessor = new RangeCurveProcessor(false, m_baseProcessor);
            if (m_maxProcessor == null)
                m_maxProcessor = new RangeCurveProcessor(true, m_baseProcessor);

            // Redd is assigned before DataPoints, so each processor runs CalculateBaseGain before
            // its DataPoints setter runs CalculateY.
            m_minProcessor.Redd = redd;
            m_maxProcessor.Redd = redd;

            m_minProcessor.DataPoints = rangePoints;
            m_maxProcessor.DataPoints = rangePoints;

            // Only the successful path clears the flag, so a refused empty list leaves it as it
            // was.
            IsDirty = false;
            return true;
        }

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            m_minProcessor?.Dispose();
            m_maxProcessor?.Dispose();
            m_minProcessor = null;
            m_maxProcessor = null;
        }

        #endregion
    }

}
