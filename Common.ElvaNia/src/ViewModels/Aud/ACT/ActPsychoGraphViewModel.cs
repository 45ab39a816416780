/*
 * Holds the data for a curve graph: an S-curve, an nCL value and response points, each an (NCL,
 * PercentCorrect) pair. The points are plotted over a fixed range of -4 to 16 on X and 0 to 100 on
 * Y. The constructor pads the base graph's bounds and sets the axis units; the grid properties
 * lazily yield tick positions from the same constants.
 */
using System.Collections.Generic;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Aud.ACT
{
    public class ActPsychoGraphViewModel : BaseGraphViewModel
	{
        #region Members

        private const int c_minX = -4;
	    private const int c_maxX = 16;
	    private const int c_minY = 0;
	    private const int c_maxY = 100;

		#endregion

		#region Constructor

		public ActPsychoGraphViewModel(
			IEnumerable<(double NCL, double PercentCorrect)> curve, 
			double nCL, 
			IEnumerable<(double NCL, double PercentCorrect)> responses)
		{
			// The padding of half a unit on X and three on Y keeps edge points off the border: X
			// spans -4.5 to 16.5 and Y spans -3 to 103.
			m_minX = c_minX - 0.5;
			m_maxX = c_maxX + 0.5;
			m_minY = c_minY - 3;
			m_maxY = c_maxY + 3;
			ActPsychoCurveData = new ActPsychoCurveData
			{
				SCurve = curve,
				nCL = nCL,
				Responses = responses
			};

			m_unitsX = "dB nCL";
            m_unitsY = "% Correct";
        }

		#endregion

		#region Properties

		public ActPsychoCurveData ActPsychoCurveData { get; private set; }

		public IEnumerable<int> XGridLines
	    {
	        get
	        {
                for (var x = c_minX; x <= c_maxX; x++)
                {
                    yield return x;
                }
	        }
	    }

	    public IEnumerable<int> XGridLabels
	    {
	        get
	        {
                // Labels fall on every second grid line: -4, -2, up to 16.
                for (var x = c_minX; x <= c_maxX; x += 2)
                {
                    yield return x;
                }
	        }
	    }

	    public IEnumerable<int> YGridLines
	    {
	        get
	        {
	            for (var y = c_minY; y <= c_maxY; y += 10)
	            {
	                yield return y;
	            }
	        }
	    }

	    public IEnumerable<int> YGridLabels
	    {
	        get
	        {
	            // Bounded by m_maxY (103) instead of c_maxY, but stepping by 10 still stops at
	            // 100.
	            for (var y = 0; y <= m_maxY; y += 10)
	            {
	                yield return y;
	            }
	        }
	    }

		#endregion
	}
}
