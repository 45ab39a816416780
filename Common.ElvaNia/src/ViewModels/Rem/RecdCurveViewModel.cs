/*
 * Shows a RECD-related curve: an ear, coupler or RECD curve. The constructor chooses interpolation
 * settings, builds a RecdCurveProcessor, picks a colour from the curve type and ear side, and runs
 * the first calculation. ToDescription and Dispose change the base behaviour for calculated data
 * and for processor cleanup.
 */
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Interfaces.Enums;
using System;
using System.Windows.Media;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class RecdCurveViewModel : RemCurveViewModel
    {
        private readonly RecdCurveType m_recdCurveType;
        private readonly RecdCurveData m_recdCurveData;
        private RecdCurveProcessor m_recdCurveProcessor;


        public RecdCurveViewModel(RecdCurveData recdCurveData, RecdCurveType recdCurveType, Earside earside, InterpolationMethod interpolate = InterpolationMethod.Loglinear, int smoothIndex = 0)
            : base(earside, recdCurveType.ToString(), interpolate, smoothIndex)
        {
            m_recdCurveData = recdCurveData;
            m_recdCurveType = recdCurveType;

            // Calculated data overrides the caller's settings with log-linear interpolation and no
            // smoothing, but the base constructor has already received the original values. For
            // example, smoothIndex 3 with IsCalculated true gives the processor 0.
            if (m_recdCurveData.IsCalculated)
            {
                interpolate = InterpolationMethod.Loglinear;
                smoothIndex = 0;
            }

            CurveProcessor = m_recdCurveProcessor = new RecdCurveProcessor(recdCurveData, recdCurveType, interpolate, smoothIndex);

            //-- change colours
            switch (RecdCurveType)
            {
                case RecdCurveType.Ear:
                    m_color = Colors.Gray;
                    break;
                case RecdCurveType.Coupler:
                    m_color = Colors.DarkGray;
                    break;
                case RecdCurveType.RECD:
                    // The left ear gets dark blue; any other Earside gets dark red.
                    m_color = m_earside == Earside.Left ? Colors.DarkBlue : Colors.DarkRed;
                    break;
                default:
                    // Any other RecdCurveType value throws, so construction fails before the first
                    // calculation.
                    throw new ArgumentOutOfRangeException();
            }

            //-- trigger calculation on creation
            m_recdCurveProcessor.Calculate();
        }


        public RecdCurveData RecdCurveData => m_recdCurveData;

        public override BaseRemCurveData BaseRemCurveData => m_recdCurveData;

        public RecdCurveType RecdCurveType => m_recdCurveType;


        public override string ToDescription(bool shortFormat = false)
        {
            // Null data gives a null description; calculated data returns only the curve name and
            // skips the base format.
            if (RecdCurveData == null)
                return null;

            if (RecdCurveData.IsCalculated)
                return Name;

            return base.ToDescription(shortFormat);
        }


        public override void Dispose()
        {
            // The null check and null assignment make a second Dispose call skip the processor.
            if (m_recdCurveProcessor != null)
            {
                m_recdCurveProcessor.Dispose();
                m_recdCurveProcessor = null;
            }

            base.Dispose();
        }
    }
}
