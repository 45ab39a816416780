/*
 * Wraps one caloric result curve for plotting, with its statistic type and an optional curve
 * color. The two fuller constructors also record the ear and the caloric temperature, pick a
 * default color from the temperature, and turn ear and temperature into the Direction and UpDnSide
 * signs. The fullest constructor also keeps four more curve data references. The base class stores
 * the curve data and exposes it.
 */
using  Common.Data.Vng.Caloric;
using  Common.Interfaces.Enums;
using System.Windows.Media;

namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    public class CaloricStatCurveViewModel : VngStatCurveViewModel<CaloricResultCurveData>
    {
        /// <summary>
        /// LW, LC, RW and RC are set only by the fullest constructor and stay null when either of
        /// the other constructors is used.
        /// </summary>
        public CaloricResultCurveData LW;
        public CaloricResultCurveData LC;
        public CaloricResultCurveData RW;
        public CaloricResultCurveData RC;
        /// <summary>
        /// ConvertToDirectionAndSide is not called here, so Direction and UpDnSide stay 0,
        /// CaloricType and Earside keep their default values, and ColorCurve stays null when no
        /// color is passed.
        /// </summary>
        public CaloricStatCurveViewModel(CaloricStatType type, CaloricResultCurveData curveData, Color? color = null)
            : base(curveData)
        {
            Type = type;
            ColorCurve = color;
        }

        public CaloricStatCurveViewModel(CaloricStatType type, CaloricResultCurveData curveData, CaloricType cType, Earside earside,
            Color? color = null)
            : base(curveData)
        {
            Type = type;
            // A passed color wins; otherwise Cool gives blue and any other caloric type gives red.
            ColorCurve = color ?? (cType == CaloricType.Cool ? Colors.Blue : Colors.Red);
            Earside = earside;
            CaloricType = cType;
            ConvertToDirectionAndSide(cType, earside);
        }

        public CaloricStatCurveViewModel(CaloricStatType type, CaloricResultCurveData curveData, CaloricResultCurveData lw, CaloricResultCurveData lc, CaloricResultCurveData rw, CaloricResultCurveData rc, CaloricType cType, Earside earside,
            Color? color = null)
            : base(curveData)
        {
            Type = type;
            ColorCurve = color ?? (cType == CaloricType.Cool ? Colors.Blue : Colors.Red);
            Earside = earside;
            CaloricType = cType;
            LW = lw;
            LC = lc;
            RW = rw;
            RC = rc;
            ConvertToDirectionAndSide(cType, earside);
        }
        /// <summary>
        /// Direction is +1 for the left ear and -1 for the right. UpDnSide flips with both ear and
        /// temperature: Left with Cool gives -1, and Right with Cool gives +1. Any other pairing
        /// leaves both values unchanged, which is 0 right after construction.
        /// </summary>
        private void ConvertToDirectionAndSide(CaloricType type, Earside earside)
        {
            if (earside==Earside.Left && type == CaloricType.Cool)
            {
                Direction = 1;
                UpDnSide = -1;
            }
            else if (earside==Earside.Left && type == CaloricType.Warm)
            {
                Direction = 1;
                UpDnSide = 1;
            }
            else if (earside==Earside.Right && type == CaloricType.Cool)
            {
                Direction = -1;
                UpDnSide = 1;
            }
            else if (earside==Earside.Right && type == CaloricType.Warm)
            {
                Direction = -1;
                UpDnSide = -1;
            }
        }
        public int Direction { get; set; }
        public int UpDnSide { get; set; }
        public CaloricType CaloricType { get; set; }
        public Earside Earside { get; set; }
        public CaloricStatType Type { get; set; }
        public Color? ColorCurve { get; set; }
    }
}
