/*
 * Draws a paired left/right level chart on a graph canvas. For each data point it places a left
 * and a right symbol at the point's frequency, offset 13 pixels to opposite sides, and joins them
 * with a thick line from the left level to the right level. It subscribes to the bound collection
 * and to each point in it. Adding, removing or replacing points, or changing a point's frequency
 * or levels, triggers a full rebuild. Flipping SwitchDualGraphs mirrors which side each symbol
 * sits on.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Common.Data.Aud.Ablb;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Aud.Ablb
{
	public class AblbCurve : GraphCanvas
	{
		public static readonly DependencyProperty AblbDataCurveProperty =
			DependencyProperty.Register(
				nameof(AblbDataCurve),
				typeof(AblbCurveData),
				typeof(AblbCurve),
				new FrameworkPropertyMetadata(default(AblbCurveData), OnAblbCurveDataPropertyChanged));

		public static readonly DependencyProperty SwitchDualGraphsProperty =
			DependencyProperty.Register(
				nameof(SwitchDualGraphs),
				typeof(bool),
				typeof(AblbCurve),
				new FrameworkPropertyMetadata(false, OnSwitchDualGraphsPropertyChangedCallback));

		/// <summary>
		/// Looked up once in the constructor; FindResource throws if no ForegroundBrush resource is
		/// reachable from this element.
		/// </summary>
		private readonly Brush m_lineBrush;
		/// <summary>
		/// Elements added by the last build, tracked so the next rebuild removes only these.
		/// </summary>
		private readonly List<GraphLine> m_lines = new List<GraphLine>();
		private readonly List<UIElement> m_symbols = new List<UIElement>();

		public AblbCurve()
		{
			m_lineBrush = (Brush)FindResource("ForegroundBrush");
		}

		private static void OnAblbCurveDataPropertyChanged(DependencyObject dependencyObject,
		                                                   DependencyPropertyChangedEventArgs args)
		{
			AblbCurve curve = (AblbCurve)dependencyObject;

			// Detaching from the previous collection and its points stops a replaced data set from
			// still triggering rebuilds of this control.
			if (args.OldValue is AblbCurveData oldData)
			{
				oldData.CollectionChanged -= curve.OnDataPointsCollectionChanged;

				foreach (AblbDataPoint dataPoint in oldData)
				{
					dataPoint.PropertyChanged -= curve.OnAblbDataPointPropertyChanged;
				}
			}

			if (args.NewValue is AblbCurveData newData)
			{
				// Only points present now are subscribed here; later additions are picked up in
				// OnDataPointsCollectionChanged.
				newData.CollectionChanged += curve.OnDataPointsCollectionChanged;

				foreach (AblbDataPoint dataPoint in newData)
				{
					dataPoint.PropertyChanged += curve.OnAblbDataPointPropertyChanged;
				}
			}

			curve.BuildLinesAndSymbols();
		}

		private static void OnSwitchDualGraphsPropertyChangedCallback(DependencyObject dependencyObject,
		                                                              DependencyPropertyChangedEventArgs
			                                                              dependencyPropertyChangedEventArgs)
		{
			AblbCurve curve = (AblbCurve)dependencyObject;

			if (dependencyPropertyChangedEventArgs.OldValue != dependencyPropertyChangedEventArgs.NewValue)
			{
				// Symbol offsets and line ends depend on this flag, so everything is rebuilt with
				// the sides mirrored.
				curve.BuildLinesAndSymbols();
			}
		}

		private void OnAblbDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Points may raise changes off the UI thread. The call is re-posted to the dispatcher
			// with the same sender and args, so the visuals are only touched on their owning
			// thread.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				                       new PropertyChangedEventHandler(OnAblbDataPointPropertyChanged), sender, args);
				return;
			}

			switch (args.PropertyName)
			{
				case nameof(AblbDataPoint.LevelLeft):
				case nameof(AblbDataPoint.LevelRight):
				case nameof(AblbDataPoint.Frequency):
					BuildLinesAndSymbols();

					break;
			}
		}

		private void OnDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			// Subscriptions follow Add, Remove and Replace changes. Any other action changes no
			// subscriptions but still reaches the rebuild below.
			switch (notifyCollectionChangedEventArgs.Action)
			{
				case NotifyCollectionChangedAction.Add:
				{
					foreach (AblbDataPoint dataPoint in notifyCollectionChangedEventArgs.NewItems)
					{
						dataPoint.PropertyChanged += OnAblbDataPointPropertyChanged;
					}

					break;
				}

				case NotifyCollectionChangedAction.Remove:
				{
					foreach (AblbDataPoint dataPoint in notifyCollectionChangedEventArgs.OldItems)
					{
						dataPoint.PropertyChanged -= OnAblbDataPointPropertyChanged;
					}

					break;
				}

				case NotifyCollectionChangedAction.Replace:
				{
					foreach (AblbDataPoint dataPoint in notifyCollectionChangedEventArgs.OldItems)
					{
						dataPoint.PropertyChanged -= OnAblbDataPointPropertyChanged;
					}

					foreach (AblbDataPoint dataPoint in notifyCollectionChangedEventArgs.NewItems)
					{
						dataPoint.PropertyChanged += OnAblbDataPointPropertyChanged;
					}

					break;
				}
			}

			BuildLinesAndSymbols();
		}

		public AblbCurveData AblbDataCurve
		{
			get => (AblbCurveData)GetValue(AblbDataCurveProperty);
			set => SetValue(AblbDataCurveProperty, value);
		}

		public bool SwitchDualGraphs
		{
			get => (bool)GetValue(SwitchDualGraphsProperty);
			set => SetValue(SwitchDualGraphsProperty, value);
		}

		private void BuildLinesAndSymbols()
		{
			// Without an attached graph nothing is removed or drawn; the previous elements stay
			// until a later rebuild.
			if (Graph == null)
			{
				return;
			}

			foreach (GraphLine line in m_lines)
			{
				Remove(line);
			}

			m_lines.Clear();

			foreach (UIElement symbol in m_symbols)
			{
				Remove(symbol);
			}

			m_symbols.Clear();

			// A null data set leaves the canvas empty after the removal above.
			if (AblbDataCurve == null)
			{
				return;
			}

			foreach (AblbDataPoint ablbDataPoint in AblbDataCurve)
			{
				GraphLine line = CreateLine(ablbDataPoint);
				if (line != null)
				{
					m_lines.Add(line);
				}

				// With SwitchDualGraphs false, the left symbol sits 13 pixels right of the
				// frequency and the right symbol 13 pixels left; true swaps the two sides.
				m_symbols.Add(new GraphContent
				              	{
				              		Content       = new AblbLeftSymbol(),
				              		X             = ablbDataPoint.Frequency,
				              		Y             = ablbDataPoint.LevelLeft,
				              		OrigoPosition = OPosition.Middle,
				              		ScreenOffsetX = SwitchDualGraphs ? -13 : 13
				              	});

				m_symbols.Add(new GraphContent
				              	{
				              		Content       = new AblbRightSymbol(),
				              		X             = ablbDataPoint.Frequency,
				              		Y             = ablbDataPoint.LevelRight,
				              		OrigoPosition = OPosition.Middle,
				              		ScreenOffsetX = SwitchDualGraphs ? 13 : -13
				              	});
			}

			foreach (GraphLine line in m_lines)
			{
				Add(line);
			}

			foreach (UIElement symbol in m_symbols)
			{
				Add(symbol);
			}
		}

		private GraphLine CreateLine(AblbDataPoint ablbDataPoint)
		{
			// Each end is shifted to match its symbol. With the flag false, a point at frequency
			// 1000 with levels 40 and 60 gets a line from 13 pixels right of 1000 at 40 to 13
			// pixels left of 1000 at 60.
			GraphLine line = new GraphLine
				              {
				              	X1 = ablbDataPoint.Frequency,
				              	X2 = ablbDataPoint.Frequency,
				              	Y1 = ablbDataPoint.LevelLeft,
				              	Y2 = ablbDataPoint.LevelRight,
				              	X1PixelOffset = SwitchDualGraphs ? -13 : 13,
				              	X2PixelOffset = SwitchDualGraphs ? 13 : -13,
				              	Shorten       = 13,
				              	Stroke        = m_lineBrush,
				              	StrokeThickness = 3D,
				              	ClipToGraph   = true
				              };

			return line;
		}
	}
}
