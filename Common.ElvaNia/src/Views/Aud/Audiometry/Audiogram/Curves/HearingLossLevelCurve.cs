/*
 * Draws hearing-loss level bands on an audiogram graph. Each region of the selected setting
 * becomes a filled rectangle from MinFrequency to MaxFrequency between the region's start and stop
 * levels, plus a text label. Assigning HearingLossRegionSettings unhooks the old settings, clears
 * the drawn elements and hooks the new ones. UpdateSelectedSetting then subscribes to the selected
 * setting's region collection and to each region, and rebuilds. Curve/label pairs are kept per
 * region so later collection or property events can update or remove just the affected entries.
 */
using System;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Specialized;
using Seldavex.WpfGraph;
using Seldavex.MvvmTools.Helpers;


namespace Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves
{
    public class HearingLossLevelCurve : GraphCanvas
    {
        /// <summary>
        /// Minimum frequency of curve to show charts of levels in kHz
        /// </summary>
        public static readonly DependencyProperty MinFrequencyProperty = DependencyProperty.Register(
            nameof(MinFrequency), typeof(int), typeof(HearingLossLevelCurve), new PropertyMetadata(0, OnFrequencyPropertyChangedCallback));

        /// <summary>
        /// Maximum frequency of curve to show charts of levels in kHz
        /// </summary>
        public static readonly DependencyProperty MaxFrequencyProperty = DependencyProperty.Register(
            nameof(MaxFrequency), typeof(int), typeof(HearingLossLevelCurve), new PropertyMetadata(0, OnFrequencyPropertyChangedCallback));

        public static readonly DependencyProperty HearingLossRegionSettingsProperty = DependencyProperty.Register(
            nameof(HearingLossRegionSettings), typeof(HearingLossRegionSettings), typeof(HearingLossLevelCurve), new FrameworkPropertyMetadata(null, OnRegionSettingsChangedCallback));

        /// <summary>
        /// Maps each drawn region to its filled band (Item1) and its label (Item2). Build reuses an
        /// existing entry instead of adding new children, so this map must stay in step with the
        /// canvas children.
        /// </summary>
        private readonly Dictionary<HearingLossRegion, Tuple<GraphCurve, GraphContent>> m_graphCurves = new Dictionary<HearingLossRegion, Tuple<GraphCurve, GraphContent>>();

        /// <summary>
        /// Cached base font size for labels. It is 20 whenever the settings give zero or less.
        /// </summary>
        private double m_fontSize;
        private FontWeight m_fontWeight;
        /// <summary>
        /// The setting whose Regions collection and regions are currently hooked. It is stored so
        /// handlers can be detached from this same instance after the settings' selection has moved
        /// on.
        /// </summary>
        private HearingLossRegionSetting? m_hearingLossSetting;

        public HearingLossLevelCurve()
        {
            ClipToGraph = true;
        }

        private static void OnFrequencyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var thisControl = dependencyObject as HearingLossLevelCurve;
            // With no settings or no selected regions there is nothing to redraw. Otherwise every
            // region is rebuilt in place with the new frequency bounds.
            if (thisControl?.HearingLossRegionSettings?.SelectedHearingLossRegionSetting?.Regions == null)
            {
                return;
            }
            foreach (var region in thisControl.HearingLossRegionSettings.SelectedHearingLossRegionSetting.Regions)
            {
                thisControl.Build(region);
            }
        }

        /// <summary>
        /// Minimum frequency of curve to show charts of levels in kHz
        /// </summary>
        public int MinFrequency
        {
            get { return (int)GetValue(MinFrequencyProperty); }
            set { SetValue(MinFrequencyProperty, value); }
        }

        /// <summary>
        /// Maximum frequency of curve to show charts of levels in kHz
        /// </summary>
        public int MaxFrequency
        {
            get { return (int)GetValue(MaxFrequencyProperty); }
            set { SetValue(MaxFrequencyProperty, value); }
        }

        public HearingLossRegionSettings HearingLossRegionSettings
        {
            get { return (HearingLossRegionSettings)GetValue(HearingLossRegionSettingsProperty); }
            set { SetValue(HearingLossRegionSettingsProperty, value); }
        }

        /// <summary>
        /// Curves follow the control's visibility alone. Labels also need ShowDescriptions to be
        /// set.
        /// </summary>
        protected override void OnVisibilityChanged()
        {
            foreach (var curveContentPair in m_graphCurves.Values)
            {
                curveContentPair.Item1.IsShown = Visibility == Visibility.Visible;
                curveContentPair.Item2.Visibility = Visibility == Visibility.Visible && HearingLossRegionSettings.ShowDescriptions
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        private static void OnRegionSettingsChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var thisControl = (HearingLossLevelCurve)dependencyObject;
            // The handler is removed from the old settings first, so later changes there no longer
            // reach this control.
            if (args.OldValue is HearingLossRegionSettings oldSetting)
            {
                oldSetting.RemoveWeakPropertyChangeHandler(thisControl.OnHearingLossRegionSettingsPropertyChanged);
            }
            // Elements built from the old settings are dropped before anything new is built.
            thisControl.ClearAll();
            if (args.NewValue is HearingLossRegionSettings newSetting)
            {
                // A FontSize of zero or less falls back to 20.
                thisControl.m_fontSize = newSetting.FontSize > 0 ? newSetting.FontSize : 20;
                thisControl.m_fontWeight = newSetting.FontWeight;
                newSetting.AddWeakPropertyChangeHandler(thisControl.OnHearingLossRegionSettingsPropertyChanged);
                thisControl.UpdateSelectedSetting();
            }
            else
            {
                // Called even without settings so the previously hooked setting is detached and
                // the graph is cleared.
                thisControl.UpdateSelectedSetting();
            }
        }

        private void UpdateSelectedSetting()
        {
            // Detaching from the previous selection first keeps a no-longer-selected setting from
            // triggering Build and drawing its regions.
            if (m_hearingLossSetting is not null)
            {
                m_hearingLossSetting.Regions.CollectionChanged -= OnDataPointsCollectionChanged;
                foreach (var hearingLossRegion in m_hearingLossSetting.Regions)
                {
                    hearingLossRegion.PropertyChanged -= OnPointViewModelPropertyChanged;
                }
            }

            // Without settings no setting is selected, so nothing is hooked.
            m_hearingLossSetting = HearingLossRegionSettings?.SelectedHearingLossRegionSetting;
            if (m_hearingLossSetting is not null)
            {
                m_hearingLossSetting.Regions.CollectionChanged += OnDataPointsCollectionChanged;
                foreach (var hearingLossRegion in m_hearingLossSetting.Regions)
                {
                    hearingLossRegion.PropertyChanged += OnPointViewModelPropertyChanged;
                }
            }
            // Runs even when nothing is selected, so stale elements are cleared.
            Rebuild();
        }

        private void OnHearingLossRegionSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A selection change re-hooks and rebuilds. ShowDescriptions only updates visibility.
            // Font changes re-cache the values and rebuild, because labels are created inside
            // Build. Other property names are ignored.
            switch (args.PropertyName)
            {
                case nameof(HearingLossRegionSettings.SelectedHearingLossRegionSetting):
                    UpdateSelectedSetting();
                    return;
                case nameof(HearingLossRegionSettings.ShowDescriptions):
                    OnVisibilityChanged();
                    return;
                case nameof(HearingLossRegionSettings.FontSize):
                case nameof(HearingLossRegionSettings.FontWeight):
                    if (HearingLossRegionSettings is not null)
                    {
                        m_fontSize = HearingLossRegionSettings.FontSize > 0 ? HearingLossRegionSettings.FontSize : 20;
                        m_fontWeight = HearingLossRegionSettings.FontWeight;
                        Rebuild();
                    }
                    return; 
            }
        }

        /// <summary>
        /// Any property change on a region redraws that region's pair in place, whichever property
        /// changed.
        /// </summary>
        private void OnPointViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Build((HearingLossRegion)sender);
        }

        private void OnDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Add hooks each new region and builds it. Remove unhooks each region and drops its
            // pair from the canvas and the map, but only while Graph is set. Reset clears
            // everything and rebuilds from the current selection. Other actions change nothing.
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (HearingLossRegion newViewModel in args.NewItems!)
                    {
                        newViewModel.PropertyChanged += OnPointViewModelPropertyChanged;
                        Build(newViewModel);
                    }
                    return;
                case NotifyCollectionChangedAction.Remove:
                    foreach (HearingLossRegion removedItem in args.OldItems!)
                    {
                        removedItem.PropertyChanged -= OnPointViewModelPropertyChanged;
                        if (Graph != null)
                        {
                            Children.Remove(m_graphCurves[removedItem].Item1);
                            Children.Remove(m_graphCurves[removedItem].Item2);
                            m_graphCurves.Remove(removedItem);
                        }
                    }
                    return;
                case NotifyCollectionChangedAction.Reset:
                    ClearAll();
                    if (HearingLossRegionSettings is not null)
                    {
                        // Reset rebuilds from the settings' current selection, read at the time of
                        // the event.
                        foreach (var region in HearingLossRegionSettings.SelectedHearingLossRegionSetting!.Regions)
                        {
                            Build(region);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes each pair's curve and label off the canvas, then empties the map. Clearing the map
        /// matters: otherwise Build would reuse elements that are no longer on the canvas.
        /// </summary>
        private void ClearAll()
        {
            foreach (var item in m_graphCurves.Values)
            {
                Remove(item.Item1);
                Remove(item.Item2);
            }
            m_graphCurves.Clear();
        }

        private void Rebuild()
        {
            ClearAll();
            HearingLossRegionSetting? selectedSetting = HearingLossRegionSettings?.SelectedHearingLossRegionSetting;
            if (selectedSetting != null)
            {
                foreach (var region in selectedSetting.Regions)
                {
                    Build(region);
                }
            }
        }

        private void Build(HearingLossRegion region)
        {
            // Nothing can be drawn until the canvas has a children collection.
            if (Children == null)
            {
                return;
            }
            Tuple<GraphCurve, GraphContent> pair;
            // An existing pair is updated in place, so repeated calls for one region never add
            // duplicate children.
            if (m_graphCurves.ContainsKey(region))
            {
                pair = m_graphCurves[region];
            }
            else
            {
                pair = new Tuple<GraphCurve, GraphContent>(new GraphCurve(), new GraphContent());
                m_graphCurves.Add(region, pair);
                Add(pair.Item1);
                Add(pair.Item2);
            }

            var curve = pair.Item1;
            var content = pair.Item2;

            // A new frozen brush is created on every build, so color changes on the region take
            // effect.
            curve.Fill = new SolidColorBrush(region.Color);
            curve.Fill.Freeze();
            // The points are copied to a list first, because removing from the collection while
            // enumerating it directly would break the enumeration.
            List<GraphPoint> gPoints = curve.GraphPoints.ToList();
            foreach (GraphPoint p in gPoints)
            {
                curve.GraphPoints.Remove(p);
            }
            // Five points trace a closed rectangle that ends where it starts. For example,
            // MinFrequency 0, MaxFrequency 8, StartLevel 20 and StopLevel 40 give (0,20), (8,20),
            // (8,40), (0,40), (0,20).
            curve.GraphPoints.Add(new GraphPoint(MinFrequency, region.StartLevel));
            curve.GraphPoints.Add(new GraphPoint(MaxFrequency, region.StartLevel));
            curve.GraphPoints.Add(new GraphPoint(MaxFrequency, region.StopLevel));
            curve.GraphPoints.Add(new GraphPoint(MinFrequency, region.StopLevel));
            curve.GraphPoints.Add(new GraphPoint(MinFrequency, region.StartLevel));
            // Clips the band to the frequency range horizontally and to -10..120 vertically, with
            // corner radii of 5.
            curve.GraphClip = new RectangleGeometry(new Rect(new Point(MinFrequency, -10), new Point(MaxFrequency, 120)), 5, 5);

            // The label is recreated on each build, so cached font size and weight changes apply.
            // A background brush is set only when FontBackground has a value, and padding defaults
            // to zero.
            var tb = new TextBlock
            {
                Text = region.LocalizedDescription,
                Foreground = Seldavex.WpfGraph.Graph.Freeze(new SolidColorBrush(region.FontColor)),
                Background = (region.FontBackground is { } bg ? Seldavex.WpfGraph.Graph.Freeze(new SolidColorBrush(bg)) : null),
                Padding = region.FontPadding ?? new Thickness(0),
                FontSize = ActualFontSize,
                FontWeight = m_fontWeight,
                VerticalAlignment = VerticalAlignment.Top
            };

            content.Child = tb;

            // Without a FontPosition, the label is anchored at MinFrequency and StartLevel with a
            // 10-unit screen offset to the right. It is pushed down 5 only when the band spans
            // more than 10. For example, start 20 and stop 40 give levelDif 20 and an offset of 5,
            // while start 20 and stop 25 give 0. A stop level below the start level also gives 0.
            var levelDif = region.StopLevel - region.StartLevel;
            if (region.FontPosition == null)
            {
                content.X = MinFrequency;
                content.Y = region.StartLevel;
                content.ScreenOffsetX = 10;
                content.ScreenOffsetY = levelDif > 10 ? 5 : 0;
            }
            else
            {
                // An explicit FontPosition uses graph coordinates directly, and no screen offset
                // is applied.
                content.X = region.FontPosition.Value.X;
                content.Y = region.FontPosition.Value.Y;
            }
            content.HorizontalAlignment = HorizontalAlignment.Center;
            // Uses the same visibility rules as OnVisibilityChanged, so newly built pairs match
            // the current state.
            curve.IsShown = Visibility == Visibility.Visible;
            content.Visibility = Visibility == Visibility.Visible && HearingLossRegionSettings.ShowDescriptions
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Scales the cached size by the graph's ScaleDownFactor, and leaves it unscaled when there
        /// is no graph. For example, 20 with a factor of 0.5 gives 10.
        /// </summary>
        private double ActualFontSize => m_fontSize * (Graph?.ScaleDownFactor ?? 1);

        /// <summary>
        /// Only the font size of existing labels is adjusted. Bands and positions are left as they
        /// are, with no rebuild.
        /// </summary>
        protected override void OnGraphScaleChanged()
        {
            foreach (var item in m_graphCurves.Values)
            {
                if (item.Item2.Child is TextBlock tb)
                {
                    tb.FontSize = ActualFontSize;
                }
            }
        }
    }
}
