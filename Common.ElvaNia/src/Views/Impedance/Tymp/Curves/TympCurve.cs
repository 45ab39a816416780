/*
 * Keeps a graph curve in step with a TympCurveViewModel's TympCurveData collection. Each data
 * point is mapped to one GraphPoint, with Pressure as X and Impedance as Y, so edits to a point
 * move its GraphPoint in place. Collection changes add or remove GraphPoints, and replacing the
 * view-model detaches every handler and rebuilds the curve. Events raised off the UI thread are
 * marshalled to the dispatcher. Curves join their graph's group so that highlighting one curve can
 * dim every other curve in that group.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Impedance.Tympanometry;
using Seldavex.MvvmTools;
using Seldavex.WpfGraph;
using Common.ElvaNia.Module.ViewModels.Impedance.Tymp;
using System.Windows;
using System.Windows.Media;

namespace Common.ElvaNia.Module.Views.Impedance.Tymp.Curves
{
    internal class TympCurve : GraphCurve
    {
        public static readonly DependencyProperty TympCurveViewModelProperty = DependencyProperty.Register("TympCurveViewModel", typeof(TympCurveViewModel), typeof(TympCurve), new PropertyMetadata(null, OnTympCurveViewModelPropertyCallback));

        /// <summary>
        /// Links each data point to its GraphPoint and records which points carry a subscribed
        /// handler. Every add path checks ContainsKey first, so a point that appears twice is drawn
        /// and subscribed only once.
        /// </summary>
        private readonly Dictionary<TympDataPoint, GraphPoint> m_map = new Dictionary<TympDataPoint, GraphPoint>();

        /// <summary>
        /// Group membership is what lets UpdateHighlighting find the sibling curves through
        /// GetGroup.
        /// </summary>
        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            if (oldGraph != null)
            {
                oldGraph.RemoveFromGroup(this);
            }
            if (newGraph != null)
            {
                newGraph.AddToGroup(this);
            }
        }

        private void OnTympPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Calls from other threads are reposted with BeginInvoke, so the GraphPoint moves
            // later and the caller is not blocked.
            if (Dispatcher.CheckAccess())
            {
                // Only Pressure and Impedance are handled; any other property change is ignored.
                switch (args.PropertyName)
                {
                    case "Pressure":
                        {
                            TympDataPoint tympDataPoint = (TympDataPoint)sender;
                            m_map[tympDataPoint].X = tympDataPoint.Pressure;
                            break;
                        }
                    case "Impedance":
                        {
                            TympDataPoint tympDataPoint = (TympDataPoint)sender;
                            m_map[tympDataPoint].Y = tympDataPoint.Impedance;
                            break;
                        }
                }
            }
            else
            {
                Dispatcher.BeginInvoke((Action)delegate
                {
                    OnTympPointPropertyChanged(sender, args);
                });
            }
        }

        private void OnTympCurveCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Dispatcher.Invoke below blocks the calling thread until this runs on the UI thread,
            // so the collection is handled before the caller continues.
            if (Dispatcher.CheckAccess())
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (TympDataPoint newItem in args.NewItems)
                        {
                            if (!m_map.ContainsKey(newItem))
                            {
                                GraphPoint graphPoint = new GraphPoint(newItem.Pressure, newItem.Impedance);
                                GraphPoints.Add(graphPoint);
                                newItem.PropertyChanged += OnTympPointPropertyChanged;
                                m_map.Add(newItem, graphPoint);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (TympDataPoint oldItem in args.OldItems)
                        {
                            GraphPoints.Remove(m_map[oldItem]);
                            m_map.Remove(oldItem);
                            oldItem.PropertyChanged -= OnTympPointPropertyChanged;
                        }
                        break;
                    // Old points are removed and unsubscribed before new ones are added, so a
                    // point that is replaced by itself is mapped again rather than skipped.
                    case NotifyCollectionChangedAction.Replace:
                        {
                            foreach (TympDataPoint oldItem in args.OldItems)
                            {
                                GraphPoints.Remove(m_map[oldItem]);
                                m_map.Remove(oldItem);
                                oldItem.PropertyChanged -= OnTympPointPropertyChanged;
                            }
                            foreach (TympDataPoint newItem in args.NewItems)
                            {
                                if (!m_map.ContainsKey(newItem))
                                {
                                    GraphPoint graphPoint = new GraphPoint(newItem.Pressure, newItem.Impedance);
                                    GraphPoints.Add(graphPoint);
                                    newItem.PropertyChanged += OnTympPointPropertyChanged;
                                    m_map.Add(newItem, graphPoint);
                                }
                            }
                            break;
                        }
                    // A reset carries no item lists. Every mapped point is unsubscribed and the
                    // curve is rebuilt from the view-model's current TympCurveData.
                    case NotifyCollectionChangedAction.Reset:
                        {
                            foreach (TympDataPoint oldKey in m_map.Keys)
                            {
                                oldKey.PropertyChanged -= OnTympPointPropertyChanged;
                            }
                            GraphPoints.Clear();
                            m_map.Clear();
                            foreach (TympDataPoint item in TympCurveViewModel.TympCurveData)
                            {
                                if (!m_map.ContainsKey(item))
                                {
                                    GraphPoint graphPoint = new GraphPoint(item.Pressure, item.Impedance);
                                    GraphPoints.Add(graphPoint);
                                    item.PropertyChanged += OnTympPointPropertyChanged;
                                    m_map.Add(item, graphPoint);
                                }
                            }
                            break;
                        }
                    // Move is ignored, so GraphPoints keep their earlier order.
                    case NotifyCollectionChangedAction.Move:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                Dispatcher.Invoke(delegate
                {
                    OnTympCurveCollectionChanged(sender, args);
                });
            }
        }

        /// <summary>
        /// Called when the view-model for this object changes.
        /// </summary>
        /// <param name="dependencyObject">The object whose backing view-model has changed.</param>
        /// <param name="args">Arguments pertaining to the event.</param>
        private static void OnTympCurveViewModelPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            TympCurve tympCurve = dependencyObject as TympCurve;
            if (tympCurve == null)
            {
                return;
            }
            TympCurveViewModel oldViewModel = args.OldValue as TympCurveViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.TympCurveData.CollectionChanged -= tympCurve.OnTympCurveCollectionChanged;
                oldViewModel.PropertyChanged -= tympCurve.OnCurveViewModelPropertyChanged;
            }
            // Unhooks every mapped point even when there was no old view-model, so no stale point
            // can still move this curve.
            foreach (TympDataPoint oldKey in tympCurve.m_map.Keys)
            {
                oldKey.PropertyChanged -= tympCurve.OnTympPointPropertyChanged;
            }
            tympCurve.m_map.Clear();
            tympCurve.GraphPoints.Clear();
            TympCurveViewModel newViewModel = args.NewValue as TympCurveViewModel;
            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += tympCurve.OnCurveViewModelPropertyChanged;
                // The stroke comes from the view-model's Color, which must have a value at this
                // point.
                tympCurve.Stroke = Graph.Freeze(new SolidColorBrush(newViewModel.Color.Value));
                foreach (TympDataPoint item in newViewModel.TympCurveData)
                {
                    if (!tympCurve.m_map.ContainsKey(item))
                    {
                        GraphPoint graphPoint = new GraphPoint(item.Pressure, item.Impedance);
                        tympCurve.GraphPoints.Add(graphPoint);
                        item.PropertyChanged += tympCurve.OnTympPointPropertyChanged;
                        tympCurve.m_map.Add(item, graphPoint);
                    }
                }
                // The collection is subscribed only after the initial fill, so the loop above is
                // the only thing adding these points.
                newViewModel.TympCurveData.CollectionChanged += tympCurve.OnTympCurveCollectionChanged;
                // Recomputes the dimming for the whole group now that this curve has a view-model
                // and a stroke.
                tympCurve.UpdateHighlighting();
            }
        }

        private void OnCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "IsHighlighted":
                    UpdateHighlighting();
                    break;
            }
        }

        private void UpdateHighlighting()
        {
            if (Graph == null)
            {
                return;
            }
            // Group strokes are changed on the graph's own dispatcher, and the call returns at
            // once when it has to repost.
            if (!Graph.Dispatcher.CheckAccess())
            {
                Graph.Dispatcher.BeginInvoke((Action)delegate
                {
                    UpdateHighlighting();
                });
                return;
            }
            IList<TympCurve> group = Graph.GetGroup<TympCurve>(auto: false);
            if (group == null)
            {
                return;
            }
            // Curves without a stroke are skipped. Each stroke is cloned before its opacity is
            // changed, because a frozen brush, such as the one set at assignment, cannot be
            // modified.
            foreach (TympCurve item in group.Where((TympCurve n) => n.Stroke != null))
            {
                // If this curve is highlighted, every other curve is dimmed to 0.2 and this one is
                // left unchanged. For example, with curves A, B and C and A highlighted, B and C
                // fade. If this curve is not highlighted, every curve in the group is restored to
                // opacity 1.0.
                if (TympCurveViewModel.IsHighlighted)
                {
                    if (!Equals(item, this))
                    {
                        Brush dimmedBrush = item.Stroke.Clone();
                        dimmedBrush.Opacity = 0.2;
                        item.Stroke = dimmedBrush;
                    }
                    continue;
                }
                Brush fullBrush = item.Stroke.Clone();
                fullBrush.Opacity = 1.0;
                item.Stroke = fullBrush;
            }
        }

        /// <summary>
        /// The view-model for this object.
        /// </summary>
        public TympCurveViewModel TympCurveViewModel
        {
            get
            {
                return (TympCurveViewModel)GetValue(TympCurveViewModelProperty);
            }
            set
            {
                SetValue(TympCurveViewModelProperty, value);
            }
        }
    }
}
