/*
 * Draws an MHA gain curve on a graph canvas: a dot for each gain point, a black line through the
 * points, and a translucent filled area under them tinted by ear side. When the bound view model
 * changes, the collection and per-point subscriptions move from the old points to the new ones,
 * and the curve is redrawn. Any add, remove or replace in the list, and any Gain or Frequency
 * change, rebuilds every element from scratch. Point changes raised off the UI thread are
 * re-posted to the dispatcher first. Nothing is drawn while there is no view model, no graph, or
 * the control is not visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Common.Interfaces.Enums;
using Seldavex.WpfGraph;
using Modules.HlsMhaModule.ViewModels.Mha;

namespace Modules.HlsMhaModule.Views.Mha
{
	public class MhaGainCurve : GraphCanvas
	{
		/// <summary>
		/// Changing this property calls OnMhaGainCurveViewModelChangedCallback, which moves
		/// subscriptions and redraws.
		/// </summary>
		public static readonly DependencyProperty MhaGainCurveViewModelProperty = DependencyProperty.Register(
			"MhaGainCurveViewModel", typeof (MhaGainCurveViewModel), typeof (MhaGainCurve),
			new FrameworkPropertyMetadata(null, OnMhaGainCurveViewModelChangedCallback));

		#region Member variables
		private readonly GraphCurve m_backgroundCurve;
		private readonly GraphCurve m_lineCurve;
		private readonly List<GraphContent> m_dots = new List<GraphContent>();
		/// <summary>
		/// Starts as None. The setter only builds the background fill when the value changes, so no
		/// fill is assigned there until Earside is set to something else, while dots for None are
		/// drawn pink.
		/// </summary>
		private Earside m_earside = Earside.None;
		#endregion

		#region ctor
		public MhaGainCurve()
		{
			m_backgroundCurve = new GraphCurve(true);
			m_lineCurve = new GraphCurve(true)
				              {
					              Stroke = Brushes.Black,
					              StrokeThickness = 1.5
				              };
		}
		#endregion

		#region DependencyProperty handling
		private static void OnMhaGainCurveViewModelChangedCallback(DependencyObject dependencyObject,
		                                                           DependencyPropertyChangedEventArgs args)
		{
			var curve = (MhaGainCurve) dependencyObject;

			// The pattern match skips this block when there was no previous view model, as on the
			// first binding.
			if (args.OldValue is MhaGainCurveViewModel oldViewModel)
			{
				oldViewModel.Points.CollectionChanged -= curve.OnDataPointsCollectionChanged;
				foreach (MhaGainPoint point in oldViewModel.Points)
				{
					point.PropertyChanged -= curve.OnAudDataPointPropertyChanged;
				}
			}

			if (args.NewValue is MhaGainCurveViewModel newViewModel)
			{
				newViewModel.Points.CollectionChanged += curve.OnDataPointsCollectionChanged;
				foreach (MhaGainPoint point in newViewModel.Points)
				{
					point.PropertyChanged += curve.OnAudDataPointPropertyChanged;
				}
			}
			// Also runs when the new value is null, which clears every drawn element.
			curve.BuildLinesAndSymbols();
		}

		public MhaGainCurveViewModel MhaGainCurveViewModel
		{
			get => (MhaGainCurveViewModel) GetValue(MhaGainCurveViewModelProperty);
			set => SetValue(MhaGainCurveViewModelProperty, value);
		}

		#endregion

		#region Event handlers Dispachted
		private void OnAudDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (!Dispatcher.CheckAccess())
			{
				// Re-posts the same sender and args to the UI thread and returns; the posted call
				// then passes the access check and handles the change.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new PropertyChangedEventHandler(OnAudDataPointPropertyChanged),
				                       sender, args);
				return;
			}

			// Other property names are ignored, so they cause no redraw.
			switch (args.PropertyName)
			{
				case "Gain":
				case "Frequency":
					BuildLinesAndSymbols();
					break;
			}
		}

		private void OnDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// Only Add, Remove and Replace change per-point subscriptions; for other actions none
			// change, but the redraw below still runs.
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (MhaGainPoint point in args.NewItems)
					{
						point.PropertyChanged += OnAudDataPointPropertyChanged;
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (MhaGainPoint point in args.OldItems)
					{
						point.PropertyChanged -= OnAudDataPointPropertyChanged;
					}

					break;
				case NotifyCollectionChangedAction.Replace:
					foreach (MhaGainPoint point in args.OldItems)
					{
						point.PropertyChanged -= OnAudDataPointPropertyChanged;
					}
					foreach (MhaGainPoint point in args.NewItems)
					{
						point.PropertyChanged += OnAudDataPointPropertyChanged;
					}
					break;
			}
			BuildLinesAndSymbols();
		}
		#endregion

		#region Properties
		public Earside Earside
		{
			get => m_earside;
			set
			{
				if (m_earside == value)
					return;
				m_earside = value;
				// Left gives light blue, and any other side (Right, Both, None) gives pink, both
				// at 0.4 opacity.
				m_backgroundCurve.Fill = new SolidColorBrush(m_earside == Earside.Left
					                                             ? Colors.LightBlue
					                                             : Colors.Pink)
					                         {
						                         Opacity = 0.4
					                         };
				// The new brush is frozen, so it can no longer be changed.
				m_backgroundCurve.Fill.Freeze();
			}
		}
		#endregion

		#region Private methods
		private void BuildLinesAndSymbols()
		{
			if (Children == null)
				return;

			// Drawn elements are removed from the canvas before the lists are cleared, so no stale
			// dots or curves remain.
			foreach (GraphContent dot in m_dots)
			{
				Remove(dot);
			}
			Remove(m_backgroundCurve);
			Remove(m_lineCurve);

			m_dots.Clear();
			m_backgroundCurve.Clear();
			m_lineCurve.Clear();

			// Returning after the clear leaves the canvas empty when there is no view model or
			// graph.
			if (MhaGainCurveViewModel == null || Graph == null) return;

			if (Visibility != Visibility.Visible)
			{
				return;
			}

			// With no points, the two empty curves are still added and no dots are created.
			if (MhaGainCurveViewModel.Points.Count > 0)
			{
				foreach (MhaGainPoint point in MhaGainCurveViewModel.Points)
				{
					m_dots.Add(new GraphContent
						           {
							           Content = new Ellipse
								                     {
									                     Width = 15,
									                     Height = 15,
									                     Fill = m_earside == Earside.Left ? Brushes.LightBlue : Brushes.Pink,
									                     StrokeThickness = 1,
									                     Stroke = Brushes.DarkGray
								                     },
							           X = point.Frequency,
							           Y = point.Gain,
							           OrigoPosition = OPosition.Center,
							           ClipToGraph = false
						           });
					m_backgroundCurve.GraphPoints.Add(new GraphPoint(point.Point));
					m_lineCurve.GraphPoints.Add(new GraphPoint(point.Point));
				}
				// Closes the fill shape down to gain 0.01 in list order. For points (250, 10),
				// (1000, 20), (4000, 15) the outline runs 250,10 → 1000,20 → 4000,15 → 4000,0.01 →
				// 250,0.01 → 250,10.
				m_backgroundCurve.GraphPoints.Add(new GraphPoint(MhaGainCurveViewModel.Points.Last().Frequency, 0.01));
				m_backgroundCurve.GraphPoints.Add(new GraphPoint(MhaGainCurveViewModel.Points.First().Frequency, 0.01));
				m_backgroundCurve.GraphPoints.Add(new GraphPoint(MhaGainCurveViewModel.Points.First().Point));
			}
			Add(m_backgroundCurve);
			Add(m_lineCurve);
			foreach (GraphContent dot in m_dots)
			{
				Add(dot);
			}
		}
		#endregion
	}
}
