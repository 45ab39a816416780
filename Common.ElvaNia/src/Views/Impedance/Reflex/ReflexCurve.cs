/*
 * Mirrors a ReflexCurveData sequence onto the graph, turning each data point into a GraphPoint
 * with Time as X and Impedance as Y, and derives the axis ranges from the same data. X spans the
 * smallest to the largest Time. Y runs from -0.05 up to a ceiling set by the peak absolute
 * impedance. The TympSettings ReverseReflexGraph flag swaps the two Y bounds, and MinX, MaxX, MinY
 * and MaxY raise change notifications so bound axes follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Impedance;
using Common.Data.Impedance.Reflex;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.WpfGraph;
using System.ComponentModel;
using System.Windows;

namespace Common.ElvaNia.Module.Views.Impedance.Reflex
{
    internal class ReflexCurve : GraphCurve, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TympSettingsProperty = DependencyProperty.Register("TympSettings", typeof(TympSettings), typeof(ReflexCurve), new PropertyMetadata(OnTympSettingsChanged));

        public static readonly DependencyProperty ReflexCurveDataProperty = DependencyProperty.Register("ReflexCurveData", typeof(ReflexCurveData), typeof(ReflexCurve), new PropertyMetadata(null, OnCurveDataPropertyCallback));

        /// <summary>
        /// Unreversed Y bounds. UpdateRangeY copies them into MinY and MaxY in the order set by
        /// ReverseReflexGraph.
        /// </summary>
        private double m_minY = -0.05;

        private double m_maxY = 0.2;

        public double MinX { get; set; }

        public double MaxX { get; set; } = 2000;


        public TympSettings TympSettings
        {
            get
            {
                return (TympSettings)GetValue(TympSettingsProperty);
            }
            set
            {
                SetValue(TympSettingsProperty, value);
            }
        }

        /// <summary>
        /// MinY and MaxY stay 0 until UpdateRangeY first runs, which happens when settings or data
        /// are assigned.
        /// </summary>
        public double MinY { get; set; }

        public double MaxY { get; set; }

        private void UpdateRangeY()
        {
            // Null settings count as not reversed, so MinY ends up at -0.05.
            if ((TympSettings?.ReverseReflexGraph).GetValueOrDefault())
            {
                MinY = m_maxY;
                MaxY = m_minY;
            }
            else
            {
                MinY = m_minY;
                MaxY = m_maxY;
            }
            OnPropertyChanged("MinY");
            OnPropertyChanged("MaxY");
        }

        private static void OnTympSettingsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ReflexCurve reflexCurve = dependencyObject as ReflexCurve;
            if (reflexCurve == null)
            {
                return;
            }
            // Unhooks the old settings before hooking the new ones, so only the current settings
            // can flip the range.
            TympSettings oldTympSettings = args.OldValue as TympSettings;
            if (oldTympSettings != null)
            {
                PropertyChangeHelper.RemoveWeakPropertyChangeHandler(oldTympSettings, reflexCurve.OnTympSettingsPropertyChanged);
            }
            TympSettings newTympSettings = args.NewValue as TympSettings;
            if (newTympSettings != null)
            {
                PropertyChangeHelper.AddWeakPropertyChangeHandler(newTympSettings, reflexCurve.OnTympSettingsPropertyChanged);
            }
            reflexCurve.UpdateRangeY();
        }

        private void OnTympSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ReverseReflexGraph":
                    UpdateRangeY();
                    break;
            }
        }

        private static void OnCurveDataPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ReflexCurve reflexCurve = dependencyObject as ReflexCurve;
            if (reflexCurve == null)
            {
                return;
            }
            // Points are always cleared first, so null data leaves an empty curve with its
            // previous ranges and raises no notification.
            reflexCurve.GraphPoints.Clear();
            ReflexCurveData reflexCurveData = args.NewValue as ReflexCurveData;
            if (reflexCurveData != null)
            {
                foreach (ReflexDataPoint item in reflexCurveData)
                {
                    reflexCurve.GraphPoints.Add(new GraphPoint(item.Time, item.Impedance));
                }
                if (reflexCurveData != null)
                {
                    // Empty data keeps the previous MinX, MaxX and Y bounds, but notifications are
                    // still raised below.
                    if (reflexCurveData.Any())
                    {
                        reflexCurve.MinX = reflexCurveData.Min((ReflexDataPoint p) => p.Time);
                        reflexCurve.MaxX = reflexCurveData.Max((ReflexDataPoint p) => p.Time);
                        double maxImpedance = reflexCurveData.Max((ReflexDataPoint p) => Math.Abs(p.Impedance));
                        reflexCurve.m_minY = -0.05;
                        // Peak absolute impedance plus 0.005, clamped to the range 0.2 to 0.5. For
                        // example, 0.1 gives 0.2, 0.3 gives 0.305 and 0.7 gives 0.5.
                        reflexCurve.m_maxY = Math.Min(Math.Max(maxImpedance + 0.005, 0.2), 0.5);
                    }
                    reflexCurve.OnPropertyChanged("MinX");
                    reflexCurve.OnPropertyChanged("MaxX");
                    reflexCurve.UpdateRangeY();
                }
            }
        }

        public ReflexCurveData ReflexCurveData
        {
            get
            {
                return (ReflexCurveData)GetValue(ReflexCurveDataProperty);
            }
            set
            {
                SetValue(ReflexCurveDataProperty, value);
            }
        }
    }
}
