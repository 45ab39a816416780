/*
 * Generic base for the statistics curve view models. It holds one curve data object of type TData
 * and exposes that same instance three ways: typed as Data, as IVngStatCurveData, and as the base
 * ICurveData. It also adds two bindable display flags.
 */
using  Common.Data.Vng;
using  Common.ElvaNia.Module.ViewModels.Common;

namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    public class VngStatCurveViewModel<TData> : BaseCurveViewModel, IVngStatCurveViewModel
        where TData : IVngStatCurveData
    {
        private readonly TData m_curveData;
        private bool m_showLines;
        private bool m_showDots;
        public VngStatCurveViewModel(TData curveData)
        {
            m_curveData = curveData;
        }

        public TData Data
        {
            get { return m_curveData; }
        }

        public IVngStatCurveData VngStatCurveData => m_curveData;

        public override Interfaces.Data.ICurveData CurveData => VngStatCurveData;



        /// <summary>
        /// ShowLines and ShowDots both start false, and each setter goes through SetProperty with
        /// its own property name.
        /// </summary>
        public bool ShowLines
        {
            get { return m_showLines; }
            set
            {
                SetProperty(value, ref m_showLines, nameof(ShowLines));
            }
        }
        public bool ShowDots
        {
            get { return m_showDots; }
            set
            {
                SetProperty(value, ref m_showDots, nameof(ShowDots));
            }
        }
    }
}
