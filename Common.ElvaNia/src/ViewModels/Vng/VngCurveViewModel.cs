/*
 * Wraps one raw VNG curve for plotting with its curve kind and eye side, picks its color and line
 * thickness, and forwards property changes from the data to the view. Highlighting is driven
 * through the IsMouseOverAction delegate. ShowSaccades is a bindable flag that goes through
 * SetProperty.
 */
using System.Windows.Media;
using  Common.Data.Vng;
using  Common.ElvaNia.Module.ViewModels.Common;
using System;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    public class VngCurveViewModel : BaseCurveViewModel
    {
        private readonly VngCurveData m_vngCurveData;
        private readonly EyeSide m_eyeSide;
        private readonly VngCurveType m_curveType;
        private bool m_showSaccades;

        public VngCurveViewModel(VngCurveData curveData, VngCurveType curveType, EyeSide eyeSide, Color? color = null)
        {
            m_vngCurveData = curveData;
            m_eyeSide = eyeSide;
            m_curveType = curveType;
            // Target curves are always yellow-green and ignore any passed color. Other curves use
            // the passed color, or dark blue for the left eye and dark red for any other eye side.
            if (m_curveType.IsTarget())
                m_color = Colors.YellowGreen;
            else
                m_color = color ?? (m_eyeSide == EyeSide.Left ? Colors.DarkBlue : Colors.DarkRed);

            m_lineThickness = 1;
            // curveData must not be null, because this subscription dereferences it.
            m_vngCurveData.PropertyChanged += OnVngDataPropertyChanged;
        }


        /// <summary>
        /// This overload uses EyeSide.Undefined, which falls into the dark red default.
        /// </summary>
        public VngCurveViewModel(VngCurveData curveData, VngCurveType curveType, Color? color = null):this(curveData,curveType,EyeSide.Undefined,color)
        {
        }

        public override Interfaces.Data.ICurveData CurveData => m_vngCurveData;


        public VngCurveData VngCurveData
        {
            get { return m_vngCurveData; }
        }

        public EyeSide EyeSide
        {
            get { return m_eyeSide; }
        }

        public VngCurveType VngCurveType
        {
            get { return m_curveType; }
        }

        /// <summary>
        /// Returns a delegate to Highlight, so a view can set IsHighlighted from a bool mouse-over
        /// state.
        /// </summary>
        public Action<bool> IsMouseOverAction
        {
            get{ return Highlight;}
        }

        private void Highlight(bool isMouseOver)
        {
            IsHighlighted = isMouseOver;
        }


        public bool ShowSaccades
        {
            get { return m_showSaccades; }
            set
            {
                SetProperty(value, ref m_showSaccades, nameof(ShowSaccades));
            }
        }

        public override string Description
        {
            get
            {
                return $"VNG test";

            }
        }

        /// <summary>
        /// An EyesList change is raised again as a change of VngCurveData. Every data change,
        /// whatever its property name, also raises Description.
        /// </summary>
        private void OnVngDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(VngCurveData.EyesList):
                    OnPropertyChanged(nameof(VngCurveData));
                    break;
                
            }

            OnPropertyChanged(nameof(Description));
        }


        
    }
}
