/*
 * An abstract REM curve whose frequencies and levels live in two arrays that subclasses fill.
 * MakePoints pairs the two arrays into gain points, and Dispose clears both arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public abstract class SimpleRemCurveViewModel : BaseRemCurveViewModel
    {
        protected double[] m_frequencies;
        protected double[] m_levels;

        public SimpleRemCurveViewModel(Earside earside = Earside.None, string name = null)
            : base(earside, name)
        {
        }

        public sealed override double[] Frequencies => m_frequencies;

        public sealed override double[] Levels => m_levels;

        public IList<GainPoint> MakePoints()
        {
            if (m_frequencies == null || m_frequencies.Length == 0)
            {
                return null;
            }

            // Frequencies are rounded to whole numbers, so 1499.6 becomes 1500; Zip stops at the
            // end of the shorter array.
            return m_frequencies.Zip(m_levels, (f, l) => new GainPoint((int) Math.Round(f), l)).ToList();
        }

        #region Overrides of BaseRemCurveViewModel

        public override void Dispose()
        {
            // After disposal, MakePoints returns null.
            m_levels = null;
            m_frequencies = null;
            base.Dispose();
        }
        #endregion
    }
}
