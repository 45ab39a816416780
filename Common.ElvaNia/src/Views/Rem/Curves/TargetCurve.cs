/*
 * Extends the level curve with a shaded speech area, drawn from TargetCurveViewModel and
 * SpeechOGramTransparency. Setting TargetCurveViewModel runs the base ChangeViewModel, which also
 * stores the model as RemCurveViewModel, and then BuildPath redraws the area. The area is rebuilt
 * from scratch when the model, its IsSpeechOGram flag, the transparency or the level values
 * change. It is emptied whenever the base clears its graph.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.ElvaNia.Module.ViewModels.Rem;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Rem.Curves
{
    public class TargetCurve : RemCurve
    {
        public static readonly DependencyProperty TargetCurveViewModelProperty =
            DependencyProperty.Register("TargetCurveViewModel",
                typeof(ITargetCurveViewModel), typeof(TargetCurve),
            new PropertyMetadata(null, OnTargetCurveViewModelPropertyChangedCallback));
        
        /// <summary>
        /// Defaults to 0.1 opacity for the area fill.
        /// </summary>
        public static readonly DependencyProperty SpeechOGramTransparencyProperty =
            DependencyProperty.Register("SpeechOGramTransparency", typeof(double),
                typeof(TargetCurve), new PropertyMetadata(DefaultOpacity,
                    OnSpeechOGramTransparencyPropertyCallback));

        private readonly GraphCurve m_speechCurve;

        private const double DefaultOpacity = 0.1;

        public TargetCurve() : base(false)
        {
            // Created once and kept for the control's lifetime; BuildPath only clears and refills
            // its points.
            m_speechCurve = new GraphCurve();
            m_speechCurve.Fill = Graph.Freeze(new SolidColorBrush(Colors.Gray) { Opacity = DefaultOpacity });
            m_speechCurve.ClipToGraph = true;
            m_speechCurve.ZIndex = -4;
            Add(m_speechCurve, -1);
        }

        public ITargetCurveViewModel TargetCurveViewModel
        {
            get => (ITargetCurveViewModel)GetValue(TargetCurveViewModelProperty);
            set => SetValue(TargetCurveViewModelProperty, value);
        }

        private static void OnTargetCurveViewModelPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is TargetCurve targetCurve))
                return;

            targetCurve.ChangeViewModel(args.OldValue as IRemCurveViewModel,
                args.NewValue as IRemCurveViewModel);
            // The area is built after the base has stored and drawn the model.
            targetCurve.BuildPath();
        }

        public virtual double SpeechOGramTransparency
        {
            get => (double)GetValue(SpeechOGramTransparencyProperty);
            set => SetValue(SpeechOGramTransparencyProperty, value);
        }

        private static void OnSpeechOGramTransparencyPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is TargetCurve targetCurve)
                targetCurve.BuildPath();
        }

        protected override void ChangeViewModel(IRemCurveViewModel oldViewModel, IRemCurveViewModel newViewModel)
        {
            base.ChangeViewModel(oldViewModel, newViewModel);

            // Only concrete TargetCurveViewModel instances get this extra subscription; shared
            // properties are handled by the base.
            if (oldViewModel is TargetCurveViewModel)
                oldViewModel.PropertyChanged -= OnTargetCurveViewModelPropertyChanged;

            if (newViewModel is TargetCurveViewModel targetCurveVm)
            {
                targetCurveVm.PropertyChanged += OnTargetCurveViewModelPropertyChanged;
                m_speechCurve.Fill = Graph.Freeze(new SolidColorBrush(newViewModel.Color ?? Colors.DarkGray));
            }
        }

        /// <summary>
        /// Same-length level updates move the line's points, then rebuild the area so it follows
        /// the new levels.
        /// </summary>
        protected override void UpdateValues(IRemCurveViewModel remCurveViewModel)
        {
            base.UpdateValues(remCurveViewModel);
            BuildPath();
        }

        private void OnTargetCurveViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { OnTargetCurveViewModelPropertyChanged(sender, args); }));
                return;
            }

            var propName = args.PropertyName;
            switch (propName)
            {
                case nameof(ITargetCurveViewModel.IsSpeechOGram):
                    BuildPath();
                    break;
            }
        }

        protected override void ClearGraph()
        {
            base.ClearGraph();
            m_speechCurve.Clear();
        }

        /// <summary>
        /// Clearing first means every early return leaves no area: no model, no frequencies, or
        /// IsSpeechOGram off.
        /// </summary>
        private void BuildPath()
        {
            m_speechCurve.Clear();
            var targetCurveVm = TargetCurveViewModel;
            if (targetCurveVm == null)
                return;
            if (targetCurveVm.Frequencies == null)
                return;
            if (!targetCurveVm.IsSpeechOGram)
                return;
            // Fill opacity comes from SpeechOGramTransparency, so changing that property rebuilds
            // the area.
            m_speechCurve.Fill = new SolidColorBrush(targetCurveVm.Color ?? Colors.DarkGray)
                { Opacity = SpeechOGramTransparency };
            m_speechCurve.Fill.Freeze();

            // An explicit SpeechRange takes priority: min values go forward and max values
            // backward, closing the band.
            if (targetCurveVm.SpeechRange != null)
            {
                for (var i = 0; i < targetCurveVm.SpeechRange.Length; i++)
                    m_speechCurve.Add(new GraphPoint(targetCurveVm.SpeechRange[i].Frequency,
                        targetCurveVm.SpeechRange[i].Min));
                for (var i = targetCurveVm.SpeechRange.Length - 1; i >= 0; i--)
                    m_speechCurve.Add(new GraphPoint(targetCurveVm.SpeechRange[i].Frequency,
                        targetCurveVm.SpeechRange[i].Max));
                return;
            }

            // Without SpeechRange the band is level ± offset; with an offset of 10, a level of 60
            // spans 50 to 70. An offset of 0 draws nothing.
            var speechRange = targetCurveVm.DefaultSpeechOGramOffset;
            if (speechRange == 0)
                return;

            for (var i = 0; i < targetCurveVm.Frequencies.Length; i++)
                m_speechCurve.Add(new GraphPoint(targetCurveVm.Frequencies[i], targetCurveVm.Levels[i] - speechRange));
            for (var i = targetCurveVm.Frequencies.Length - 1; i >= 0; i--)
                m_speechCurve.Add(new GraphPoint(targetCurveVm.Frequencies[i], targetCurveVm.Levels[i] + speechRange));
        }
    }
}
