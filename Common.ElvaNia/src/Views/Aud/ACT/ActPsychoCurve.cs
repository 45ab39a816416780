/*
 * Draws an S curve on a graph canvas from the bound ActPsychoCurveData. It adds a small dot for
 * each response, a larger dot on the curve sample nearest nCL, and green guide lines from that
 * sample to the left and bottom axes. Each change of the data property, and each change of the
 * graph scale, removes every drawn element and rebuilds them all, so nothing is updated in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Common.Data.Aud.ACT;
using Common.ElvaNia.Module.ViewModels.Aud.ACT;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Aud.ACT
{
	public class ActPsychoCurve : GraphCanvas
	{
		public static readonly DependencyProperty ActPsychoCurveDataProperty =
			DependencyProperty.Register(
				nameof(ActPsychoCurveData),
				typeof(ActPsychoCurveData),
				typeof(ActPsychoCurve),
				new FrameworkPropertyMetadata(default(ActPsychoCurveData),
				                              OnActPsychoCurveDataPropertyChangedCallback));

		/// <summary>
		/// Dots added by the last build, kept so the next clear removes exactly these and nothing
		/// else on the canvas.
		/// </summary>
		private readonly List<GraphContent> m_dots = new List<GraphContent>();

		/// <summary>
		/// Created once and reused: each rebuild empties its points, refills them and adds it back.
		/// </summary>
		private readonly GraphCurve m_sCurve;

		private GraphLine m_hLine;
		private GraphLine m_vLine;

		public ActPsychoCurve()
		{
			m_sCurve = new GraphCurve(false) { Stroke = Brushes.DarkGreen, StrokeThickness = 1.5 };

			UseLayoutRounding   = false;
			SnapsToDevicePixels = true;
		}

		public ActPsychoCurveData ActPsychoCurveData
		{
			get => (ActPsychoCurveData)GetValue(ActPsychoCurveDataProperty);
			set => SetValue(ActPsychoCurveDataProperty, value);
		}

		private static void OnActPsychoCurveDataPropertyChangedCallback(DependencyObject dependencyObject,
		                                                                DependencyPropertyChangedEventArgs args)
		{
			if (!(dependencyObject is ActPsychoCurve curve))
			{
				return;
			}

			curve.BuildLinesAndSymbols();
		}

		private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset:
					BuildLinesAndSymbols();

					break;
			}
		}

		private void OnActDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(ActDataPoint.ContrastLevel):
				case nameof(ActDataPoint.Heard):
				case nameof(ActDataPoint.Scored):
					BuildLinesAndSymbols();

					break;
			}
		}

		private void ClearLinesAndSymbols()
		{
			foreach (GraphContent dot in m_dots)
			{
				Remove(dot);
			}

			Remove(m_sCurve);
			Remove(m_hLine);
			Remove(m_vLine);

			m_dots.Clear();

			m_sCurve.Clear();

			m_hLine = null;
			m_vLine = null;
		}

		private void BuildLinesAndSymbols()
		{
			// The guide lines need Graph.MinX and MinY, so without an attached graph nothing is
			// drawn.
			if (Graph == null || Children == null)
			{
				return;
			}

			ClearLinesAndSymbols();

			// A null or empty S curve leaves the canvas cleared, with no response dots or marker
			// even if Responses has entries.
			if (ActPsychoCurveData?.SCurve == null || !ActPsychoCurveData.SCurve.Any())
			{
				return;
			}

			m_sCurve.SetGraphPoints(ActPsychoCurveData.SCurve.Select(p => new GraphPoint(p.Item1, p.Item2)));

			void _AddDot(GraphContent dot)
			{
				m_dots.Add(dot);
				Add(dot);
			}

			Add(m_sCurve);

			foreach ((double responseX, double responseY) in ActPsychoCurveData.Responses)
			{
				_AddDot(CreateSymbol(responseX, responseY));
			}

			(double x, double y) = ActPsychoCurveData.SCurve
			                                         .OrderBy(p => Math.Abs(p.Item1 - ActPsychoCurveData.nCL))
			                                         .First();

			// The point chosen above is the S-curve sample whose X is closest to nCL. For X values
			// 10, 20, 30 and nCL 22, the distances 12, 2 and 8 pick the sample at 20. On a tie,
			// OrderBy keeps source order, so the earlier sample wins.
			_AddDot(CreateSymbol(x, y, true));

			// The horizontal guide runs from the left edge at MinX to the marker, and the vertical
			// one below drops from it to MinY.
			m_hLine = new GraphLine { X1 = Graph.MinX, X2 = x, Y1 = y, Y2 = y, Stroke = Brushes.Green };
			Add(m_hLine);

			m_vLine = new GraphLine { X1 = x, X2 = x, Y1 = y, Y2 = Graph.MinY, Stroke = Brushes.Green };
			Add(m_vLine);
		}

		private GraphContent CreateSymbol(double x, double y, bool nCL = false)
		{
			// The nCL marker is 15 units across and the other dots are 7.
			Ellipse symbol = new Ellipse
			{
				Width           = nCL ? 15 : 7,
				Height          = nCL ? 15 : 7,
				Stroke          = Brushes.Black,
				StrokeThickness = 1,
				Fill            = Brushes.Green
			};

			GraphContent graphContent = new GraphContent
			{
				Content = symbol, X = x, Y = y, OrigoPosition = OPosition.Middle
			};

			return graphContent;
		}

		protected override void OnGraphScaleChanged()
		{
			BuildLinesAndSymbols();
		}
	}
}
