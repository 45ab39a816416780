/*
 * Sets the axis ranges, zero offsets, units and labels of a gaze statistics chart for one
 * GazeStatType, then rebuilds its grids. Curves on this chart are drawn as GazeStatCurve. Each
 * layout method only assigns fields, so UpdateGrids, which takes no arguments, must run after it.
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
    public class GazeGraphViewModel: VngStatGraphViewModel
    {
        public override Type CurveType
        {
            get { return typeof(GazeStatCurve); }
        }

        /// <summary>
        /// X grid labels print the raw value with no number formatting.
        /// </summary>
        public override string GridLabelFormatX { get; set; } = "{0}";

        public GazeGraphViewModel(GazeStatType type)
            : base(null)
        {
            // A type not listed here gets neither an axis layout nor an UpdateGrids call.
            switch (type)
            {
                case GazeStatType.Usual:
                case GazeStatType.UsualLeft:
                case GazeStatType.UsualRight:
                    // The usual trace types share the saccade axis setup.
                    SetSaccades();
                    UpdateGrids();
                    break;
                case GazeStatType.Spv:
                    SetSpv();
                    UpdateGrids();
                    break;
            }
        }

        /// <summary>
        /// With no type given, the chart takes the same layout as GazeStatType.Spv.
        /// </summary>
        public GazeGraphViewModel()
            : base(null)
        {
            SetSpv();
            UpdateGrids();
        }

        void SetNorm()
        {
            Point[] p = new Point[] { new Point(-20, 20), new Point(-20, -20), new Point(20, -20), new Point(20, 20) };
            Norms = new List<IList<Point>>     { p             };
        }

        /// <summary>
        /// Plots 0 to 50 s against -2 to 2 Deg/s, with two Y labels, H and V.
        /// </summary>
        void SetSpv()
        {
            m_minX = 0;
            m_maxX = 50;
            m_minY = -2;
            m_maxY = 2;
           
            ZeroX = -0.5;
            ZeroY = -0.1;
            LabelX = "s";
            UnitsX = "s";
            UnitsY = "Deg/s";
            LabelY = "H";
            LabelY2 = "V";

        }

        /// <summary>
        /// Uses a wider span, 0 to 100 s against -40 to 40 Deg/s, with a single Y label.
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
