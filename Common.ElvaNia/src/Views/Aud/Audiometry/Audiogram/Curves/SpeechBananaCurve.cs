/*
 * Draws the selected speech banana as one filled, closed outline on a graph. Three dependency
 * properties drive it: the banana settings, an optional transform and the ear side. A change to
 * any of them calls Rebuild. The control also follows changes inside the current settings through
 * a weak property-change handler, and follows the transform through its TransformChanged event. It
 * moves both subscriptions from the old value to the new one whenever either property is replaced.
 * Rebuild first moves itself onto the UI thread and clears the graph. It then takes its points
 * from the transform or from the selected setting, and it draws the fill and a closing point only
 * when it has points.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves
{
    /// <summary>
    /// Fills the selected speech banana as one closed region, the way HearingLossLevelCurve fills
    /// its bands. With a transform the points are Transform(setting, Earside); without one (the HL
    /// canoe) they are the setting's own HL points. Redrawn when the transform raises
    /// TransformChanged or the settings change.
    /// </summary>
    public class SpeechBananaCurve : GraphCurve
    {
        /// <summary>
        /// Replacing the settings object moves the weak handler from the old settings to the new
        /// ones and then redraws.
        /// </summary>
        public static readonly DependencyProperty SpeechBananaSettingsProperty = DependencyProperty.Register(
            nameof(SpeechBananaSettings), typeof(SpeechBananaSettings), typeof(SpeechBananaCurve), new PropertyMetadata(null, OnSettingsChangedCallback));

        /// <summary>
        /// The transform is subscribed with an ordinary event, so while it is set, the transform
        /// holds a reference to this control.
        /// </summary>
        public static readonly DependencyProperty SpeechBananaTransformProperty = DependencyProperty.Register(
            nameof(SpeechBananaTransform), typeof(ISpeechBananaTransform), typeof(SpeechBananaCurve), new PropertyMetadata(null, OnTransformChangedCallback));

        /// <summary>
        /// Undefined is the default side, and a new side redraws at once because the transform's
        /// output depends on it.
        /// </summary>
        public static readonly DependencyProperty EarsideProperty = DependencyProperty.Register(
            nameof(Earside), typeof(Earside), typeof(SpeechBananaCurve), new PropertyMetadata(Earside.Undefined, (d, a) => ((SpeechBananaCurve)d).Rebuild()));

        public SpeechBananaSettings SpeechBananaSettings
        {
            get { return (SpeechBananaSettings)GetValue(SpeechBananaSettingsProperty); }
            set { SetValue(SpeechBananaSettingsProperty, value); }
        }

        public ISpeechBananaTransform SpeechBananaTransform
        {
            get { return (ISpeechBananaTransform)GetValue(SpeechBananaTransformProperty); }
            set { SetValue(SpeechBananaTransformProperty, value); }
        }

        public Earside Earside
        {
            get { return (Earside)GetValue(EarsideProperty); }
            set { SetValue(EarsideProperty, value); }
        }

        /// <summary>
        /// The old settings are unsubscribed before the new ones, so edits to a replaced settings
        /// object no longer trigger a redraw.
        /// </summary>
        private static void OnSettingsChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var thisControl = (SpeechBananaCurve)dependencyObject;
            if (args.OldValue is SpeechBananaSettings oldSettings)
            {
                oldSettings.RemoveWeakPropertyChangeHandler(thisControl.OnSettingsPropertyChanged);
            }
            if (args.NewValue is SpeechBananaSettings newSettings)
            {
                newSettings.AddWeakPropertyChangeHandler(thisControl.OnSettingsPropertyChanged);
            }
            thisControl.Rebuild();
        }

        /// <summary>
        /// This mirrors the settings callback, so only the current transform's TransformChanged
        /// reaches this control.
        /// </summary>
        private static void OnTransformChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var thisControl = (SpeechBananaCurve)dependencyObject;
            if (args.OldValue is ISpeechBananaTransform oldTransform)
            {
                oldTransform.TransformChanged -= thisControl.OnTransformChanged;
            }
            if (args.NewValue is ISpeechBananaTransform newTransform)
            {
                newTransform.TransformChanged += thisControl.OnTransformChanged;
            }
            thisControl.Rebuild();
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Rebuild();
        }

        private void OnTransformChanged(object sender, EventArgs args)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            // The transform may be updated from a measurement thread; the points belong to the UI.
            if (!Dispatcher.CheckAccess())
            {
                // BeginInvoke queues the call and returns, so the redraw happens later on the UI
                // thread. Several queued calls each start from Clear, and the last one to run
                // decides the points.
                Dispatcher.BeginInvoke((Action)Rebuild);
                return;
            }

            // The graph is cleared before anything else, so when no points are found, the early
            // return leaves it empty rather than showing the previous banana.
            GraphPoints.Clear();
            var setting = SpeechBananaSettings?.SelectedSpeechBananaSetting;
            // A transform is called even when no setting is selected. Without a transform, a null
            // setting gives null points.
            IList<TonePoint> points = SpeechBananaTransform != null ? SpeechBananaTransform.Transform(setting, Earside) : setting?.Points;
            if (points == null || points.Count == 0)
            {
                return;
            }

            // The fill colour is read on every rebuild, so a colour change in the settings shows
            // after the property-change redraw.
            Fill = Seldavex.WpfGraph.Graph.Freeze(new SolidColorBrush(SpeechBananaSettings.Color));
            foreach (var point in points)
            {
                GraphPoints.Add(new GraphPoint(point.Frequency, point.Level));
            }
            // The last point repeats the first so the outline closes.
            GraphPoints.Add(new GraphPoint(points[0].Frequency, points[0].Level));
        }
    }
}
