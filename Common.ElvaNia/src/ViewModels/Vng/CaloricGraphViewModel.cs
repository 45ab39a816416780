/*
 * Configures a caloric statistics graph from a CaloricStatType chosen once at construction,
 * setting axis ranges, labels and units, and reports CaloricStatCurve as the curve type used to
 * draw it. The four cool and warm types share one setup in SetSaccades, while PodView and
 * Butterfly each set their own values. Only Butterfly also adds a norm outline. UpdateGrids runs
 * after whichever branch was taken.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Common.ElvaNia.Module.ViewModels.Vng
{
    public class CaloricGraphViewModel : VngStatGraphViewModel
    {
        public override string GridLabelFormatX { get; set; } = "{0}";

        public CaloricGraphViewModel(CaloricStatType type)
            : base(null)
        {
            // Any value other than the six handled cases throws ArgumentException, so UpdateGrids
            // is never reached for an unknown type.
            switch (type)
            {
                case CaloricStatType.RightCool:
                    SetSaccades();
                    break;
                case CaloricStatType.LeftCool:
                    SetSaccades();
                    break;
                case CaloricStatType.RightWarm:
                    SetSaccades();
                    break;
                case CaloricStatType.LeftWarm:
                    SetSaccades();
                    break;
                // X spans -100 to 100 and Y spans -80 to 80, symmetric around zero, unlike the
                // saccade types whose X starts at 0.
                case CaloricStatType.PodView:
                    m_minX = -100;
                    m_maxX = 100;
                    m_minY = -80;
                    m_maxY = 80;
                    ZeroX = -.5;
                    LabelX = "s";
                    UnitsX = "s";
                    UnitsY = "Deg/s";
                    LabelY = "Deg/s";
                    break;
                // Butterfly puts percent on X with a span of -101 to 101 and Y of -60 to 60, and
                // is the only case that calls SetNorm.
                case CaloricStatType.Butterfly:
                    m_minX = -101;
                    m_maxX = 101;
                    m_minY = -60;
                    m_maxY = 60;
                    ZeroX = -.5;
                    LabelX = "%";
                    UnitsX = "%";
                    UnitsY = "Deg/s";
                    LabelY = "Deg/s";
                    SetNorm();
                    break;

                default:
                    throw new ArgumentException();
            }
            // Called last, once the branch has set the range fields, labels and units.
            UpdateGrids();
        }

        public override Type CurveType => typeof(Views.Vng.CaloricStatCurve);

        /// <summary>
        /// Builds a single norm from the corners of the square that runs from -20 to 20 on both
        /// axes, in the order (-20,20), (-20,-20), (20,-20), (20,20), and replaces Norms with a
        /// list holding just that outline.
        /// </summary>
        private void SetNorm()
        {
            Point[] norm = new Point[] {
                new Point(-20, 20),
                new Point(-20, -20),
                new Point(20, -20),
                new Point(20, 20)
            };
            Norms = new List<IList<Point>>(1) { norm };
        }

        /// <summary>
        /// Shared by RightCool, LeftCool, RightWarm and LeftWarm: X from 0 to 100 in seconds and Y
        /// from -40 to 40 in Deg/s.
        /// </summary>
        private void SetSaccades()
        {
            m_minX = 0;
            m_maxX = 100;
            m_minY = -40;
            m_maxY = 40;
            ZeroX = -.5;
            LabelX = "s";
            UnitsX = "s";
            UnitsY = "Deg/s";
            LabelY = "Deg/s";
        }
    }

}
