/*
 * Picks one of four layouts for a saccade statistics chart from SaccadeStatType: the time trace,
 * or latency, velocity or accuracy against angle. Each layout method assigns ranges, zero offsets,
 * units and labels. UpdateGrids, which takes no arguments, runs afterward to rebuild the grids
 * from those fields. Curves on this chart are drawn as SaccadeStatCurve.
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
    public class SaccadeGraphViewModel: VngStatGraphViewModel
    {
        public override Type CurveType
        {
            get { return typeof(SaccadeStatCurve); }
        }

        /// <summary>
        /// X grid labels print the raw value with no number formatting.
        /// </summary>
        public override string GridLabelFormatX { get; set; } = "{0}";

        public SaccadeGraphViewModel(SaccadeStatType type)
            : base(null)
        {
            // Unlisted types get neither a layout nor an UpdateGrids call.
            switch (type)
            {
                case SaccadeStatType.Usual:
                case SaccadeStatType.UsualLeft:
                case SaccadeStatType.UsualRight:
                    SetSaccades();
                    UpdateGrids();
                    break;
                case SaccadeStatType.Latency:
                    SetLatencyChart();
                    UpdateGrids();
                    break;
                case SaccadeStatType.Velocity:
                    SetVelocityChart();
                    UpdateGrids();
                    break;
                case SaccadeStatType.Accuracy:
                    SetAccuracyChart();
                    UpdateGrids();
                    break;
            }
        }

        /// <summary>
        /// No layout method is called here, so the grids are built from whatever range and label
        /// values the fields already hold.
        /// </summary>
        public SaccadeGraphViewModel()
            : base(null)
        {
            UpdateGrids();
        }

        void SetNorm()
        {
            Point[] p = new Point[] { new Point(-20, 20), new Point(-20, -20), new Point(20, -20), new Point(20, 20) };
            Norms = new List<IList<Point>>     { p             };
        }

        /// <summary>
        /// The latency, velocity and accuracy charts share the -30 to 30 Deg X axis and differ only
        /// in the Y axis: 0 to 300 ms here, 0 to 300 Deg/s for velocity and 0 to 200 % for
        /// accuracy.
        /// </summary>
        void SetLatencyChart()
        {
            m_minX = -30;
            m_maxX = 30;
            m_minY = 0;
            m_maxY = 300;
           
            ZeroX = -0.5;
            ZeroY = -0.1;
            LabelX = "Deg";
            UnitsX = "Deg";
            UnitsY = "ms";
            LabelY = "ms";

        }

        void SetVelocityChart()
        {
            m_minX = -30;
            m_maxX = 30;
            m_minY = 0;
            m_maxY = 300;
           
            ZeroX = -0.5;
            ZeroY = -0.1;
            LabelX = "Deg";
            UnitsX = "Deg";
            UnitsY = "Deg/s";

            LabelY = "Deg/s";

        }

        void SetAccuracyChart()
        {
            m_minX = -30;
            m_maxX = 30;
            m_minY = 0;
            m_maxY = 200;
           
            ZeroX = -0.5;
            ZeroY = -0.1;
            LabelX = "Deg";
            UnitsX = "Deg";
            UnitsY = "%";

            LabelY = "%";

        }

        /// <summary>
        /// The trace layout plots 0 to 100 s against -40 to 40 Deg/s.
        /// </summary>
        void SetSaccades()
        {
            m_minX = 0;
            m_maxX = 100;
            m_minY = -40;
            m_maxY = 40;

          
            ZeroX = -0.5;
            ZeroY = -0.5;
            LabelX = "s";
            UnitsX = "s";
            UnitsY = "Deg/s";
            LabelY = "Deg/s";

        }

    }
}
