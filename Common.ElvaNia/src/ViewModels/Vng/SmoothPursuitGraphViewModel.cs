/*
 * Configures a smooth pursuit statistics chart for gain, asymmetry or phase plotted against
 * frequency in Hz. It then calls UpdateGrids after the switch, so the grids use the values just
 * assigned. Only the gain case fills Norms. Curves on this chart are drawn as
 * SmoothPursuitStatCurve.
 */
using  Common.Data.Vng;
using  Common.Interfaces.Enums;
using  Common.ElvaNia.Module.Helpers;
using  Common.ElvaNia.Module.ViewModels.Common;
using  Common.ElvaNia.Module.Views.Vng;
using System;
using System.Collections.Generic;
using System.Windows;

namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    public class SmoothPursuitGraphViewModel: VngStatGraphViewModel
    {
        public SmoothPursuitGraphViewModel(SmoothPursuitStatType type)
            : base(null)
        {
            switch (type)
            {
                case SmoothPursuitStatType.Gain:
                    // Gain spans -0.5 to 0.5 Hz, while asymmetry and phase use only 0 to 0.5 Hz.
                    m_minX = -0.5;
                    m_maxX = 0.5;
                    m_minY = 0;
                    m_maxY = 120;
                    ZeroX = -0.5;
                    UnitsX="Hz";
                    LabelX = "Hz";
                    UnitsY = "%";
                    LabelY = "Gain %";
                    SetNorm();
                    break;
                // No norm is set for asymmetry, so Norms keeps whatever value it already held.
                case SmoothPursuitStatType.Asymmetry:
                    m_minX = 0;
                    m_maxX = 0.5;
                    m_minY = -120;
                    m_maxY = 120;
                    ZeroY = -120;
                    LabelX = "Hz";
                    UnitsX = "Hz";
                    UnitsY = "%";
                    LabelY = "R Weaker %";
                    LabelY2 = "L Weaker %";
                    break;
                case SmoothPursuitStatType.Phase:
                    m_minX = 0;
                    m_maxX = 0.5;
                    m_minY = -30;
                    m_maxY = 30;
                    // A ZeroY of -10 lies inside the -30 to 30 degree range rather than on its
                    // edge.
                    ZeroY = -10;
                    UnitsX = "Hz";
                    LabelX = "Hz";
                    UnitsY = "°";
                    LabelY = "Lag °";
                    LabelY2 = "Lead °";
                    break;
            }
            // Runs for every type, including one not matched above.
            UpdateGrids();
        }

        public override Type CurveType
        {
            get { return typeof(SmoothPursuitStatCurve); }
        }

        void SetNorm()
        {
            // The outline is symmetric about 0 Hz, for example (-0.2, 73) and (0.2, 73), and it
            // closes down to 0 % at ±0.5 Hz.
            Point[] points = new Point[] { new Point(-0.5, 0), new Point(-0.5, 45), new Point(-0.3, 65), new Point(-0.2, 73), new Point(-0.1, 52),new Point(0.1, 52), new Point(0.2, 73), new Point(0.3, 65), new Point(0.5, 45), new Point(0.5, 0) };
            Norms = new List<IList<Point>>     { points             };
        }
    }
}
