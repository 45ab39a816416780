/*
 * Configures an optokinetic statistics chart for either gain or asymmetry. Each case sets the axis
 * ranges, units and labels and fills Norms with one polygon. UpdateGrids then rebuilds the grids
 * from those fields, and curves on this chart are drawn as OptokineticStatCurve.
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
    public class OptokineticGraphViewModel: VngStatGraphViewModel
    {
        public OptokineticGraphViewModel(OptokineticStatType type)
            : base(null)
        {
            // UpdateGrids runs after the switch, so an unlisted type still gets grids, built from
            // whatever the range fields already hold.
            switch (type)
            {
                case OptokineticStatType.Gain:
                    m_minX = -90;
                    m_maxX = 90;
                    
                    m_minY = 0;
                    m_maxY = 120;
                  
                    ZeroX = -0.5;
                    UnitsX = "Deg/s";
                    LabelX = "Deg/s";
                    UnitsY = "%";
                    LabelY = "Gain %";
                    SetNorm();
                    break;
                case OptokineticStatType.Asymmetry:
                    m_minX = 0;
                    m_maxX = 90;
                    m_minY = -120;
                    m_maxY = 120;
                    // ZeroY sits on the bottom edge of the -120 to 120 range.
                    ZeroY = -120;
                    LabelX = "Deg/s";
                    UnitsX = "Deg/s";
                    UnitsY = "%";
                    LabelY = "R Weaker %";
                    LabelY2 = "L Weaker %";
                    SetNormA();
                    break;
            }
            UpdateGrids();
        }

        public override Type CurveType
        {
            get { return typeof(OptokineticStatCurve); }
        }

        void SetNorm()
        {
            // The ten points outline a shape that is symmetric about 0 Deg/s, for example (-20,
            // 73) mirrors (20, 73). It closes at Gain 30 at both ends, ±80 Deg/s.
            Point[] points = new Point[] { new Point(-80, 30), new Point(-80, 45), new Point(-30, 65), new Point(-20, 73), new Point(-10, 52),new Point(10, 52), new Point(20, 73), new Point(30, 65), new Point(80, 45), new Point(80, 30) };
            Norms = new List<IList<Point>>     { points             };
        }

        void SetNormA()
        {
            // A single band from 20 % to 40 % that spans the whole 0 to 90 Deg/s X range.
            Point[] points = new Point[] { new Point(0, 20), new Point(0, 40), new Point(90, 40), new Point(90, 20) };
            Norms = new List<IList<Point>>     { points             };
        }
    }
}
