/*
 * Sets the axis ranges, zero offsets, units and labels of a spontaneous statistics chart for one
 * SpontaneousStatType, then rebuilds its grids. Curves on this chart are drawn as
 * SpontaneousStatCurve. Each layout method only assigns fields, so UpdateGrids must run after it.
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
    public class SpontaneousGraphViewModel: VngStatGraphViewModel
    {
        public override Type CurveType
        {
            get { return typeof(SpontaneousStatCurve); }
        }

        /// <summary>
        /// X grid labels print the raw value with no number formatting.
        /// </summary>
        public override string GridLabelFormatX { get; set; } = "{0}";

        public SpontaneousGraphViewModel(SpontaneousStatType type)
            : base(null)
        {
            // A type not listed here gets neither an axis layout nor an UpdateGrids call.
            switch (type)
            {
                case SpontaneousStatType.Usual:
                case SpontaneousStatType.UsualLeft:
                case SpontaneousStatType.UsualRight:
                    SetSaccades();
                    UpdateGrids();
                    break;
                case SpontaneousStatType.Spv:
                    SetSpv();
                    UpdateGrids();
                    break;
            }
        }

        /// <summary>
        /// With no type given, the chart takes the same layout as SpontaneousStatType.Spv.
        /// </summary>
        public SpontaneousGraphViewModel()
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
        /// The trace X axis runs to 500 s and the Y axis from -40 to 40 Deg/s.
        /// </summary>
        void SetSaccades()
        {
            m_minX = 0;
            m_maxX = 500;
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
