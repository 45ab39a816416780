/*
 * Draws one sampling trace on a live graph from a bound SamplingCurveViewModel. Setting the
 * property moves the PropertyChanged subscription from the old view model to the new one and
 * rebuilds the points; later Points or CurveType changes, raised on any thread, are marshalled to
 * the UI thread and rebuild them again. Each point pairs a sample's time with its reference or
 * probe value, thinned when samples outnumber twice the graph width.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Common.Interfaces.Core.RemHit;
using Seldavex.MvvmTools.Math;
using Seldavex.WpfGraph;
using Modules.RemModule.ViewModels.Sampling;

namespace Modules.RemModule.Views.Sampling
{
    public class SamplingCurve : LiveGraphCurve
    {
        public static readonly DependencyProperty SamplingCurveViewModelProperty = DependencyProperty.Register("SamplingCurveViewModel",
            typeof(SamplingCurveViewModel), typeof(SamplingCurve), new PropertyMetadata(null, OnSamplingCurveViewModelPropertyCallback));

        public SamplingCurveViewModel SamplingCurveViewModel
        {
            get { return (SamplingCurveViewModel)GetValue(SamplingCurveViewModelProperty); }
            set { SetValue(SamplingCurveViewModelProperty, value); }
        }

        /// <summary>
        /// Clearing and unsubscribing the old view model before subscribing the new one keeps the
        /// curve tied only to the current one; setting null leaves it empty.
        /// </summary>
        private static void OnSamplingCurveViewModelPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is SamplingCurve samplingCurve))
            {
                return;
            }

            if (args.OldValue is SamplingCurveViewModel oldViewModel)
            {
                samplingCurve.GraphPoints.Clear();
                oldViewModel.PropertyChanged -= samplingCurve.OnSamplingCurveViewModelPropertyChanged;
            }

            if (args.NewValue is SamplingCurveViewModel newViewModel)
            {
                newViewModel.PropertyChanged += samplingCurve.OnSamplingCurveViewModelPropertyChanged;
                samplingCurve.CreateGraphPoints(newViewModel);
            }
        }

        /// <summary>
        /// Calls off the UI thread re-post themselves and return; the rebuild reads the currently
        /// bound view model, not sender.
        /// </summary>
        private void OnSamplingCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(() => OnSamplingCurveViewModelPropertyChanged(sender, args)));
                return;
            }

            switch (args.PropertyName)
            {
                case "Points":
                case "CurveType":
                    CreateGraphPoints(SamplingCurveViewModel);
                    break;
            }
        }

        /// <summary>
        /// Reference curves plot ReferenceSample and every other curve type plots ProbeSample; a
        /// null view model or null Points leaves the curve empty.
        /// </summary>
        private void CreateGraphPoints(SamplingCurveViewModel curveViewModel)
        {
            GraphPoints.Clear();

            if (curveViewModel?.Points == null)
            {
                return;
            }

            var samples = curveViewModel.Points;
            var numberOfSamples = samples.Length;
            var curveType = curveViewModel.CurveType;

            // Example: 5000 samples on a 600-pixel graph exceed 1200, so a resizer targeting 1200
            // selects the plotted indices; 1000 samples would all be plotted.
            if (numberOfSamples > Graph.ActualWidth * 2.0)
            {
                var resizer = new ArrayResizer(numberOfSamples, (int)Graph.ActualWidth * 2);

                for (var i = 0; i < numberOfSamples; ++i)
                {
                    // IsValid takes i by reference, so besides skipping unselected samples it can
                    // move the loop index.
                    if (!resizer.IsValid(ref i))
                    {
                        continue;
                    }

                    var graphPoint = new GraphPoint(samples[i].Time,
                        curveType == SamplingCurveType.Reference
                            ? samples[i].ReferenceSample
                            : samples[i].ProbeSample);

                    GraphPoints.Add(graphPoint);
                }
            }
            else
            {
                for (var i = 0; i < numberOfSamples; ++i)
                {
                    var graphPoint = new GraphPoint(samples[i].Time,
                        curveType == SamplingCurveType.Reference
                            ? samples[i].ReferenceSample
                            : samples[i].ProbeSample);

                    GraphPoints.Add(graphPoint);
                }
            }
        }
    }
}
