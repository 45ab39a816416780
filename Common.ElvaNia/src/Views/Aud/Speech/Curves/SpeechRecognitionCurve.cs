/*
 * Draws one speech recognition curve on a WPF graph canvas: vertical score bars for test points,
 * an SRT bar with a text label, a dashed line between two calculation points, an optional norm
 * curve, and detection symbols. Changes from the curve view model, the SRT calculator, the curve
 * data, the point view models, the speech test view model, the ear side controller, the symbol
 * manager and the graph scale all lead to BuildLines. BuildLines removes everything drawn last
 * time and rebuilds it from current state. It gathers the parts into m_lines, m_symbols and
 * m_normCurve, adds them to the canvas, and then spreads out symbols that overlap.
 */
namespace Common.ElvaNia.Module.Views.Aud.Speech.Curves
{
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Controls;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Linq;
	using System;

	using Data.Aud.Speech;

	using ViewModels.Aud.Speech;

	using Seldavex.WpfGraph;
	using System.Collections.Specialized;
	using Seldavex.MvvmTools.Collections;
	using Seldavex.MvvmTools.Converters;
	using Seldavex.MvvmTools.Helpers.Implementations;
	using Common.Localization.Properties;
	using Common.Interfaces.Symbol;
	using Common.Interfaces.Enums;
	using Common.Interfaces.ModuleInterface;

	public class SpeechRecognitionCurve: GraphCanvas, IDisposable
	{
		public static readonly DependencyProperty SpeechRecognitionCurveViewModelProperty = DependencyProperty.Register("SpeechRecognitionCurveViewModel", typeof(SpeechRecognitionCurveViewModel), typeof(SpeechRecognitionCurve), new PropertyMetadata(null, OnSpeechRecognitionCurveViewModelChanged));

		/// <summary>
		/// Moves all subscriptions from the old view model to the new one, so a replaced view model
		/// no longer triggers redraws. Pointing the converter collection's BaseCollection at the
		/// new curve data makes the point view models follow that data. Assigning SimpleSrt may
		/// redraw once on its own; the final BuildLines still runs when it does not change, and
		/// when the view model becomes null it clears the drawing.
		/// </summary>
		static private void OnSpeechRecognitionCurveViewModelChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			// event handlers
			SpeechRecognitionCurve self = dependencyObject as SpeechRecognitionCurve;
			SpeechRecognitionCurveViewModel oldViewModel = args.OldValue as SpeechRecognitionCurveViewModel;

			// Clean up and unsubscribe old event handler
			if (oldViewModel != null)
			{
				oldViewModel.PropertyChanged -= self.OnSpeechRecognitionCurveViewModelPropertyChanged;
				oldViewModel.SrtCalculator.PropertyChanged -= self.OnSrtCalculatorValueChanged;
				oldViewModel.SpeechRecognitionCurveData.PropertyChanged -= self.OnDataCurvePropertyChanged;
				self.m_speechPointViewModels.BaseCollection = null;
			}

			// Set new speech recognition hearing level curve view model
			SpeechRecognitionCurveViewModel srtViewModel = args.NewValue as SpeechRecognitionCurveViewModel;
			if (srtViewModel != null)
			{
				// Subscribe to new event handler
				srtViewModel.PropertyChanged += self.OnSpeechRecognitionCurveViewModelPropertyChanged;
				srtViewModel.SrtCalculator.PropertyChanged += self.OnSrtCalculatorValueChanged;
				srtViewModel.SpeechRecognitionCurveData.PropertyChanged += self.OnDataCurvePropertyChanged;
				self.SimpleSrt = srtViewModel.IsShowingSimpleSrt;
				self.m_speechPointViewModels.BaseCollection = srtViewModel.SpeechRecognitionCurveData;
			}

			self.BuildLines();
		}

		/// <summary>
		/// Only these property names cause a redraw; any other change is ignored. SimpleSrt is
		/// copied before redrawing because BuildLines reads the dependency property, not the view
		/// model.
		/// </summary>
		private void OnSpeechRecognitionCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(SpeechRecognitionCurveViewModel.IsHighlighted):
				case nameof(SpeechRecognitionCurveViewModel.IsShown):
				case nameof(SpeechRecognitionCurveViewModel.IsShowingNotCurrent):
				case nameof(SpeechRecognitionCurveViewModel.ShowScoresUsedForSrtCalc):
				case nameof(SpeechRecognitionCurveViewModel.IsCurrentCurve):
					BuildLines();
					break;
				case nameof(SpeechRecognitionCurveViewModel.IsShowingSimpleSrt):
					SimpleSrt = SpeechRecognitionCurveViewModel.IsShowingSimpleSrt;
					BuildLines();
					break;
			}
		}

		#region Simple SRT

		public static readonly DependencyProperty SimpleSrtProperty = DependencyProperty.Register(
			"SimpleSrt", 
			typeof(bool),
			typeof(SpeechRecognitionCurve), 
			new PropertyMetadata(false));

		public bool SimpleSrt
		{
			get => (bool)GetValue(SimpleSrtProperty);
			// The early return skips a redraw when the value has not changed; otherwise the new
			// value is stored before BuildLines reads it.
			set
			{
				if (value == SimpleSrt)
					return;

				SetValue(SimpleSrtProperty, value);
				BuildLines();
			}
		}

		#endregion

		#region Private Variables
		/// <summary>
		/// Parts built by the last BuildLines. They stay here so that ClearLines can remove exactly
		/// those children before the next build.
		/// </summary>
		private readonly List<GraphLine> m_lines = new List<GraphLine>();
		private readonly List<GraphContent> m_symbols = new List<GraphContent>();
		/// <summary>
		/// Wraps each SpeechDataPoint of the current curve data in a SpeechDataPointViewModel; its
		/// source is swapped whenever the curve view model changes.
		/// </summary>
		private readonly ConverterObservableCollection<SpeechDataPoint, SpeechDataPointViewModel> m_speechPointViewModels;
		private readonly CollectionElementPropertyObserver<SpeechDataPointViewModel> m_pointObserver;
		private readonly GraphContent m_srtTextContainer;
		private readonly TextBlock m_srtTextBlock;
		/// <summary>
		/// Shared, frozen grey brushes for bars of passive points and for the dashed calculation
		/// line; the highlighted one is darker and less transparent.
		/// </summary>
		private readonly Brush m_notCurrentBrush        =  Seldavex.WpfGraph.Graph.Freeze<SolidColorBrush>(new SolidColorBrush(Color.FromArgb(128, 128, 128, 128)));
		private readonly Brush m_notCurrentHighlightedBrush = Seldavex.WpfGraph.Graph.Freeze<SolidColorBrush>(new SolidColorBrush(Color.FromArgb(160, 112, 112, 112)));
		private readonly ISymbolManager m_symbolManager;
		private ISpeechTestViewModel m_speechTestViewModel;
		private GraphCurve m_normCurve;

		#endregion

		#region Construction

		/// <summary>
		/// The symbol manager is registered through a weak handler, so its event does not keep this
		/// canvas alive. The point collection starts with no source and is filled only once a view
		/// model is set.
		/// </summary>
		public SpeechRecognitionCurve()
		{
			// Retrieve symbol manager.
			m_symbolManager = Seldavex.MvvmTools.Services.SeldavexServiceProvider.Resolve<ISymbolManager>();

			// Register for property changed event to update our symbols when we change color sets
			PropertyChangeHelper.AddWeakPropertyChangeHandler((INotifyPropertyChanged)m_symbolManager, OnSymbolManagerPropertyChanged);

			// Setup the observable collection of speech recognition score data
			m_speechPointViewModels = new ConverterObservableCollection<SpeechDataPoint, SpeechDataPointViewModel>(null, point => new SpeechDataPointViewModel(point));
			m_speechPointViewModels.CollectionChanged += OnDataPointsCollectionChanged;
			m_pointObserver = new CollectionElementPropertyObserver<SpeechDataPointViewModel>(m_speechPointViewModels, OnSpeechRecognitionPointViewModelPropertyChanged);

			// The label is rotated -90 degrees so it reads vertically along the SRT bar. Its
			// container sits at Y 0, and the negative screen offset moves it up from the axis.
			m_srtTextBlock = new TextBlock()
			{
				LayoutTransform = new RotateTransform() { Angle = -90 },
				Foreground = Brushes.White,
				FontWeight = FontWeights.SemiBold,
				Margin = new Thickness(0, 0, 0, 25) // Provide some extra space to make text appear vertically centered.
			};
			m_srtTextContainer = new GraphContent
			{
				Y = 0,
				OrigoPosition = OPosition.CenterLeftBaseline,
				Content = m_srtTextBlock,
				ScreenOffsetY = -50
			};
		}

		/// <summary>
		/// Finds the speech test view model through the new graph's DataContext. Handlers move from
		/// the old test view model and ear side controller to the new one, and none are attached
		/// when the DataContext is not a SpeechGraphViewModel.
		/// </summary>
		protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
		{
			if (m_speechTestViewModel != null)
			{
				m_speechTestViewModel.PropertyChanged -= OnSpeechTestViewModelPropertyChanged;
				((INotifyPropertyChanged)m_speechTestViewModel.EarsideController).PropertyChanged -= OnEarsideControllerPropertyChanged;
			}

			m_speechTestViewModel = (newGraph?.DataContext as SpeechGraphViewModel)?.SpeechTestViewModel;

			if (m_speechTestViewModel != null)
			{
				m_speechTestViewModel.PropertyChanged += OnSpeechTestViewModelPropertyChanged;
				((INotifyPropertyChanged)m_speechTestViewModel.EarsideController).PropertyChanged += OnEarsideControllerPropertyChanged;
			}
		}

		/// <summary>
		/// A change of symbol set means every symbol must be rebuilt with the new look.
		/// </summary>
		private void OnSymbolManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(ISymbolManager.CurrentSymbolSet):
					BuildLines();
					break;
			}
		}

		private void OnDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			BuildLines();
		}

		#endregion

		#region Properties

		public SpeechRecognitionCurveViewModel SpeechRecognitionCurveViewModel
		{
			get => (SpeechRecognitionCurveViewModel)GetValue(SpeechRecognitionCurveViewModelProperty);
			set => SetValue(SpeechRecognitionCurveViewModelProperty, value);
		}

		/// <summary>
		/// These shortcuts read the current view model without a null check, so callers run only
		/// after BuildLines has confirmed a view model exists.
		/// </summary>
		private Common.Data.Helpers.Calc.SrtCalculator SrtCalculator => SpeechRecognitionCurveViewModel.SrtCalculator;

		private SpeechCurveData SpeechRecognitionDataCurve => SpeechRecognitionCurveViewModel.SpeechRecognitionCurveData;

		/// <summary>
		/// Falls back to Undefined when no speech test view model was found for the graph.
		/// </summary>
		private Common.Interfaces.Enums.Earside ActiveEarside => m_speechTestViewModel?.EarsideController.Earside ?? Common.Interfaces.Enums.Earside.Undefined;

		/// <summary>
		/// Bar widths, symbol sizes and font size all depend on ScaleDownFactor, so a scale change
		/// needs a full rebuild.
		/// </summary>
		protected override void OnGraphScaleChanged()
		{
			base.OnGraphScaleChanged();
			BuildLines();
		}

		#endregion

		#region Functions

		/// <summary>
		/// The test level decides which points count as current level in BuildLines, so a level
		/// change must redraw.
		/// </summary>
		private void OnSpeechTestViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(ISpeechTestViewModel.Level):
					BuildLines();
					break;
			}
		}

		private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(IEarsideController.Earside):
					BuildLines();
					break;
			}
		}

		private void OnSrtCalculatorValueChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(Common.Data.Helpers.Calc.SrtCalculator.Srt):
					BuildLines();
					break;
			}
		}

		private void OnDataCurvePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(Common.Data.Aud.Speech.SpeechCurveData.CurrentDataPoint):
				case nameof(Common.Data.Aud.Speech.SpeechCurveData.LastScoredDataPoint):
					BuildLines();
					break;
			}
		}

		private void OnSpeechRecognitionPointViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(SpeechDataPointViewModel.Level):
				case nameof(SpeechDataPointViewModel.Score):
				case nameof(SpeechDataPointViewModel.IsMasked):
				case nameof(SpeechDataPointViewModel.Status):
					BuildLines();
					break;
			}
		}

		/// <summary>
		/// Builds the vertical label. It starts with the short localized transducer name, but only
		/// when the transducer type is known and not Unknown, then adds the SRT text. When an SRT
		/// exists, the level is appended rounded to a whole number by the "0" format, so a level of
		/// 42.6 shows as 43 followed by the dB unit.
		/// </summary>
		private void MakeSrtText()
		{
			string text = string.Empty;
			if (SrtCalculator.CurveData?.TransducerData?.Transducer?.Type is { } transducerType and not Common.Interfaces.Enums.TransducerType.Unknown)
			{
				text = $"{EnumLocalizationConverter.Convert(transducerType, "short")} ";
			}

			text += global::Common.Localization.Properties.Resources.Srt;
			if (SrtCalculator.Srt != null)
			{
				text += $": {SrtCalculator.Srt.Level:0}" + global::Common.Localization.Properties.Resources.dB;
			}

			m_srtTextBlock.Text = text;
			// The base size of 12 follows the graph's scale-down factor and defaults to 1 when
			// there is no graph.
			m_srtTextBlock.FontSize = 12 * (Graph?.ScaleDownFactor ?? 1);
		}

		private void AddSrtSymbol(SpeechDataPoint pointData, Color? color = null, double? opacity = null)
		{
			AddSrtSymbol(pointData.Level, pointData, color, opacity);
		}

		/// <summary>
		/// Places a symbol at the given level on the bottom axis (Y 0). The symbol key comes from
		/// the status and masking of pointData, so the SRT symbol can use the first calculation
		/// point's key at the SRT level. A null point, such as an empty calculation list, draws
		/// nothing.
		/// </summary>
		private void AddSrtSymbol(double level, SpeechDataPoint pointData, Color? color = null, double? opacity = null)
		{
			if (pointData == null)
			{
				return;
			}

			SpeechRecognitionCurveViewModel viewModel = this.SpeechRecognitionCurveViewModel;
			bool isHighlighted = viewModel.IsHighlighted;
			int zIndexOffset = isHighlighted ? HighlightZIndexOffset : 0;
			var symbol = CreateSymbol(
				level, 
				0, 
				viewModel.SpeechRecognitionCurveData.Earside, 
				pointData, 
				color, 
				opacity);
			if (symbol != null)
			{
				symbol.ScreenOffsetY = -5;
				// The current curve is raised by 100 and a highlighted one by another 200, so it
				// draws above other curves.
				symbol.ZIndex = (viewModel.IsCurrentCurve ? 100 : 0) + zIndexOffset;
				symbol.OrigoPosition = OPosition.CenterLeftBaseline;
				m_symbols.Add(symbol);
			}
		}

		/// <summary>
		/// Removes from the canvas every part the last build added, including the label, and
		/// empties the lists so the next build starts fresh.
		/// </summary>
		private void ClearLines()
		{
			foreach (var line in m_lines)
			{
				Remove(line);
			}

			foreach (var symbol in m_symbols)
			{
				Remove(symbol);
			}

			if (m_normCurve != null)
			{
				Remove(m_normCurve);
			}

			m_lines.Clear();
			m_symbols.Clear();
			m_normCurve = null;

			Remove(m_srtTextContainer);
		}

		/// <summary>
		/// Bar widths in screen units before scaling; HighlightZIndexOffset lifts highlighted parts
		/// above all unhighlighted ones.
		/// </summary>
		private const int NormalWidth = 19, WideWidth = 23, HighlightZIndexOffset = 200;
		private const double SymbolSize = 15.0;

		/// <summary>
		/// Rebuilds the whole drawing. It clears first, then stops with nothing drawn if there is
		/// no view model, the canvas is not visible, or the curve is hidden. In full (non-simple)
		/// mode the current curve gets bars per point. Threshold-like curves get the SRT bar,
		/// symbol, label and maybe a norm curve. SDT curves get one symbol per level.
		/// </summary>
		private void BuildLines()
		{
			if (Graph == null)
				return;

			ClearLines();

			SpeechRecognitionCurveViewModel viewModel = this.SpeechRecognitionCurveViewModel;

			if (viewModel == null ||
				Graph == null || Visibility != Visibility.Visible || !viewModel.IsShown)
				return;

			bool isHighlighted = viewModel.IsHighlighted;
			int zIndexOffset = isHighlighted ? HighlightZIndexOffset : 0;

			m_srtTextContainer.ZIndex = (viewModel.IsCurrentCurve ? 100 : 0) + zIndexOffset;

			// Per-point bars are drawn only for the current curve. A point at exactly the SRT
			// level is skipped because the SRT bar takes its place.
			if (!SimpleSrt)
			{
				foreach (var pointVM in m_speechPointViewModels)
				{
					if (viewModel.IsCurrentCurve && (SrtCalculator.Srt == null || pointVM.DataPoint.Level != SrtCalculator.Srt.Level))
					{
						if (pointVM.DataPoint.Status.IsLikeValid())
						{
							bool isCurrentDataPoint = pointVM.DataPoint == SpeechRecognitionDataCurve.CurrentDataPoint;
							bool isCurrentLevel = m_speechTestViewModel != null && pointVM.DataPoint.Level == m_speechTestViewModel.Level;
							// A valid point gets a bar only on threshold-like curves, and only if
							// it is the current data point, sits at the test's current level, the
							// view asks to show the others, or the method uses several points.
							// Invalid points always get a short bar.
							if ((isCurrentDataPoint || isCurrentLevel || viewModel.IsShowingNotCurrent || SrtCalculator.SrtCalculationMethod.IsMultiPoint()) &&
							    SpeechRecognitionDataCurve.ThresholdType.IsLikeThreshold())
							{
								m_lines.Add(CreateLine(pointVM, isHighlighted));
								AddSrtSymbol(pointVM.DataPoint, null, 0.4);
							}
						}
						else
						{
							AddInvalidLine(pointVM, 0.4);
						}
					}
				}

				// When the calculation used exactly two points, a dashed line joins their scores
				// at their levels, showing the two points the SRT was worked out from.
				if (viewModel.IsCurrentCurve && SrtCalculator.PointsUsedInCalculation.Count == 2)
				{
					var line = new GraphLine
					{
						Stroke = viewModel.IsHighlighted ? m_notCurrentHighlightedBrush : m_notCurrentBrush,
						StrokeDashArray = new DoubleCollection { 2, 1 },
						StrokeThickness = 1.5
					};

					line.Y1 = SrtCalculator.PointsUsedInCalculation[0].GetScore();
					line.Y2 = SrtCalculator.PointsUsedInCalculation[1].GetScore();
					line.X1 = SrtCalculator.PointsUsedInCalculation[0].Level;
					line.X2 = SrtCalculator.PointsUsedInCalculation[1].Level;
					m_lines.Add(line);
				}
			}

			if (SpeechRecognitionDataCurve.ThresholdType.IsLikeThreshold())
			{
				// The SRT bar uses the view model's colour, or the ear side's line colour if none
				// is set. The optional SRT opacity is applied before freezing, because a frozen
				// brush can't be changed.
				if (SrtCalculator.Srt != null && SrtCalculator.Srt.Status.IsLikeValid())
				{
					Brush brush = new SolidColorBrush(viewModel.Color ?? SpeechRecognitionDataCurve.Earside.GetLineColor());
					if (viewModel.SrtOpacity is double opacity)
					{
						brush.Opacity = opacity;
					}
					brush.Freeze();

					m_lines.Add(CreateLine(SrtCalculator.Srt, brush, isHighlighted));

					AddSrtSymbol(SrtCalculator.Srt.Level, SrtCalculator.PointsUsedInCalculation?.FirstOrDefault(), Colors.White);


					m_srtTextContainer.X = SrtCalculator.Srt.Level;
					MakeSrtText();

					// Norm curve mode shifts the norm curve so its 50 percent point sits at the
					// SRT. For SRT 40 and NormCurve50 25, x0 is 15, and a norm point at (30, 60)
					// is drawn at (45, 60). No curve is drawn when the first calculation point
					// scored exactly 50.
					if (!SimpleSrt && SrtCalculator.SrtCalculationMethod == Common.Interfaces.Enums.SrtCalculationMethod.NormCurve)
					{
						// Add the norm curve
						if (SrtCalculator.NormCurve50.HasValue)
						{
							if (SrtCalculator.PointsUsedInCalculation.First().GetScore() != 50.0)
							{
								double x0 = SrtCalculator.Srt.Level - SrtCalculator.NormCurve50.Value;

								m_normCurve = new GraphCurve
								{
									Stroke = brush,
									Transparency = 0.75,
									StrokeThickness = 1.5,
									ZIndex = -900
								};

								// The curve is trimmed to the 30 to 70 percent band. Its ends come
								// from FindNormLevel at 30 and 70, with only inner norm points
								// between them, and an end is left out when FindNormLevel returns
								// null.
								var normLevel = SrtCalculator.FindNormLevel(30);
								if (normLevel != null)
								{
									m_normCurve.GraphPoints.Add(new GraphPoint(x0 + normLevel.Value, 30));
								}

								foreach (var point in SrtCalculator.NormCurve)
								{
									if (point.Y > 30 && point.Y < 70)
									{
										m_normCurve.GraphPoints.Add(new GraphPoint(x0 + point.X, point.Y));
									}
								}

								normLevel = SrtCalculator.FindNormLevel(70);
								if (normLevel != null)
								{
									m_normCurve.GraphPoints.Add(new GraphPoint(x0 + normLevel.Value, 70));
								}
							}
						}
					}
				}
				else
				{
					// Without a valid SRT the label is emptied, though its container is still
					// added later. Only the first invalid point, if there is one, gets a short
					// bar.
					m_srtTextBlock.Text = string.Empty;
					var pointVM = m_speechPointViewModels.FirstOrDefault(n => !n.Status.IsLikeValid());
					if (pointVM != null)
					{
						AddInvalidLine(pointVM);
					}
				}
			}

			if (SpeechRecognitionDataCurve.ThresholdType.IsSDT())
			{
				// SDT curves get one symbol per distinct level. Of the points at that level, a
				// masked one is preferred, otherwise the first, and its score is shifted by
				// SDTOffsetY.
				foreach (int level in SpeechRecognitionDataCurve.Select(n => n.Level).Distinct())
				{
					var possiblePointsForLevel = SpeechRecognitionDataCurve.Where(n => n.Level == level);
					var point = possiblePointsForLevel.FirstOrDefault(p => p.IsMasked) ?? possiblePointsForLevel.First();
					double pointLevel = point.Level;
					double pointScoreAdjusted = point.Score + SDTOffsetY;
					var symbol = CreateSymbol(
						pointLevel, 
						pointScoreAdjusted, 
						SpeechRecognitionDataCurve.Earside, 
						point.Status, 
						point.IsMasked, 
						color: null,
						opacity: null);
					if (symbol != null)
					{
						m_symbols.Add(symbol);
					}
				}
			}

			// Parts are added only after all are built: norm curve, then bars, then symbols, then
			// the label. The overlap pass runs last because it reads the canvas children.
			if (m_normCurve != null)
			{
				Add(m_normCurve);
			}

			foreach (var line in m_lines)
			{
				Add(line);
			}

			foreach (var symbol in m_symbols)
			{
				Add(symbol);
			}

			Add(m_srtTextContainer);

			ShiftOverlappedDetectionSymbols();
		}

		private const int SDTOffsetY = -2;

		/// <summary>
		/// Draws a bar of fixed height 3.5 in place of the score, plus a symbol on the axis.
		/// </summary>
		private void AddInvalidLine(SpeechDataPointViewModel pointVm, double? opacity = null)
		{
			if (pointVm != null)
			{
				var line = CreateLine(pointVm, y: 3.5);
				m_lines.Add(line);
				AddSrtSymbol(pointVm.DataPoint, opacity: opacity);
			}
		}

		/// <summary>
		/// Spreads SDT symbols that share a Y and lie less than 5 units apart in X, and orders each
		/// group by symbol key. Offsets are reset first so earlier shifts don't add up. The integer
		/// division centres each group. Three symbols get -w, 0, w; two get -w/2 and w/2; four get
		/// -1.5w, -0.5w, 0.5w, 1.5w.
		/// </summary>
		private void ShiftOverlappedDetectionSymbols()
		{
			var symbols = Children.Cast<UIElement>().Where(ui => ui is GraphContent gc && gc.ContentTag is SymbolKey key && key.IsSDT());

			var overlapped = symbols.Cast<GraphContent>().ToList();
			foreach (var symbol in overlapped)
			{
				symbol.ScreenOffsetX = 0;
			}

			var symbolsDone = new List<GraphContent>();
			var symbolWidth = ActualSymbolSize;

			foreach (var symbol in overlapped)
			{
				if (symbol != null)
				{
					//Already checked symbol
					if (symbolsDone.Any(s => s == symbol))
						continue;

					//Check for overlap
					var overSymbols = overlapped.Where(s => symbol.Y == s.Y && Math.Abs(symbol.X - s.X)< 5).OrderBy(n => n.ContentTag).ToList();
					if (overSymbols.Count >= 2)
					{
						symbolsDone.AddRange(overSymbols);
						double x = -overSymbols.Count / 2 * symbolWidth;
						if ((overSymbols.Count & 1) == 0)
						{
							x += symbolWidth / 2;
						}

						foreach (var overSymbol in overSymbols)
						{
							overSymbol.ScreenOffsetX = x;
							x += symbolWidth;
						}
					}
				}
			}
		}

		/// <summary>
		/// The bar height is clamped to at least 1, so a score of 0 still shows a stub. Passive
		/// points sit 10 below active ones, so bars for calculation points draw on top.
		/// </summary>
		private GraphLine CreateLine(SpeechDataPointViewModel point, bool isHighlighted = false, double? y = null)
		{
			return new GraphLine
			{
				X1 = point.DataPoint.Level,
				X2 = point.DataPoint.Level,
				Y1 = 0,
				Y2 = Math.Max(y ?? point.Score, 1),
				StrokeEndLineCap = PenLineCap.Round,
				Stroke = this.GetBrush(point, isHighlighted),
				StrokeThickness = (isHighlighted ? WideWidth : NormalWidth) * (Graph?.ScaleDownFactor ?? 1),
				ZIndex = (IsPassivePoint(point) ? -10 : 0) + (isHighlighted ? HighlightZIndexOffset : 0)
			};
		}

		private GraphLine CreateLine(Common.Data.Aud.Speech.SrtScore srt, Brush brush, bool isHighlighted = false)
		{
			return new GraphLine
			{
				X1 = srt.Level,
				X2 = srt.Level,
				Y1 = 0,
				Y2 = srt.Score,
				StrokeEndLineCap = PenLineCap.Round,
				Stroke = brush,
				StrokeThickness = (isHighlighted ? WideWidth : NormalWidth) * (Graph?.ScaleDownFactor ?? 1),
				ZIndex = (SpeechRecognitionCurveViewModel.IsCurrentCurve ? 100 : 0) + (isHighlighted ? HighlightZIndexOffset : 0)
			};
		}

		/// <summary>
		/// Builds the key from ear side, masking (false when not given), the curve's transducer
		/// type, threshold type, status and aided flag, so symbol shape and tagging follow the
		/// curve data.
		/// </summary>
		private Common.Interfaces.Enums.SymbolKey CreateSymbolKey(
			Common.Interfaces.Enums.Earside earside,
			SpeechDataPoint point)
		{
			return CreateSymbolKey(
				earside,
				point.Status,
				point.IsMasked);
		}

		private Common.Interfaces.Enums.SymbolKey CreateSymbolKey(
			Common.Interfaces.Enums.Earside earside,
			Common.Interfaces.Enums.AudStatus audStatus,
			bool? isMasked = null)
		{
			return Common.Interfaces.Enums.SymbolKeyExtensions.Create(
				earside,
				isMasked ?? false,
				SpeechRecognitionDataCurve.TransducerData?.Transducer?.Type,
				SpeechRecognitionDataCurve.ThresholdType,
				audStatus,
				SpeechRecognitionDataCurve.IsAided);
		}

		private GraphContent CreateSymbol(double x, double y, Common.Interfaces.Enums.Earside earside, SpeechDataPoint point, Color? color = null, double? opacity = null)
		{
			return CreateSymbol(
				x, 
				y, 
				earside, 
				point.Status,
				point.IsMasked, 
				color,
				opacity);
		}


		/// <summary>
		/// Returns null when the point falls outside the graph's X or Y range, so every caller must
		/// check for null.
		/// </summary>
		private GraphContent CreateSymbol(double x, double y, Common.Interfaces.Enums.Earside earside, Common.Interfaces.Enums.AudStatus audStatus, 
			bool? isMasked = null, Color? color = null, double? opacity = null)
		{
			// Accepts either axis direction. With MinY 100 and MaxY -10, the test becomes -10 <= r
			// <= 100.
			bool Within(double r, double min, double max)
			{
				if (min < max)
				{
					return r >= min && r <= max;
				}

				return r >= max && r <= min;
			}

			// First make sure this coordinate is actually included in the drawing area of the graph.
			if (!Within(x, Graph.MinX, Graph.MaxX) || !Within(y, Graph.MinY, Graph.MaxY))
			{
				return null;
			}

			var symbolKey = CreateSymbolKey(
				earside,
				audStatus,
				isMasked);

			// Opacity falls back from the argument to the view model's SRT opacity and then to 1.
			// ContentTag keeps the key so ShiftOverlappedDetectionSymbols can find SDT symbols
			// later.
			var symbol = new GraphContent
			{
				X = x,
				Y = y,
				Opacity = opacity ?? SpeechRecognitionCurveViewModel.SrtOpacity ?? 1,
				OrigoPosition = OPosition.Center,
				Content = m_symbolManager.GetSymbolUI(symbolKey, color ?? SpeechRecognitionCurveViewModel.Color, ActualSymbolSize),
				ContentTag = symbolKey
			};

			return symbol;
		}

		private double ActualSymbolSize => SymbolSize * (Graph?.ScaleDownFactor ?? 1);

		/// <summary>
		/// A point is passive unless the calculation method uses several points and this point is
		/// one of those used.
		/// </summary>
		private bool IsPassivePoint(SpeechDataPointViewModel point)
		{
			return !SrtCalculator.SrtCalculationMethod.IsMultiPoint() || !SrtCalculator.PointsUsedInCalculation.Contains(point.DataPoint);
		}

		/// <summary>
		/// Passive points share the grey brushes. Active points get a new frozen brush in the curve
		/// colour at 40 percent opacity.
		/// </summary>
		private Brush GetBrush(SpeechDataPointViewModel point, bool isHighlighted = false)
		{
			if (IsPassivePoint(point))
			{
				if (!isHighlighted)
				{
					return m_notCurrentBrush;
				}
				else
				{
					return m_notCurrentHighlightedBrush;
				}
			}
			else
			{
				Brush brush = new SolidColorBrush(SpeechRecognitionCurveViewModel.Color ?? SpeechRecognitionDataCurve.Earside.GetLineColor()) { Opacity = 0.4 };
				brush.Freeze();
				return brush;
			}
		}
		#endregion

		#region IDisposable Support

		/// <summary>
		/// Detaches every handler this canvas attached, disposes the point observer, detaches the
		/// point collection from its source, and removes all drawn parts from the canvas.
		/// </summary>
		public void Dispose()
		{
			// Lines, symbols, the norm curve and the label are all removed from the children.
			SpeechRecognitionCurveViewModel viewModel = SpeechRecognitionCurveViewModel;
			if (viewModel != null)
			{
				viewModel.PropertyChanged -= OnSpeechRecognitionCurveViewModelPropertyChanged;
				viewModel.SrtCalculator.PropertyChanged -= OnSrtCalculatorValueChanged;
				viewModel.SpeechRecognitionCurveData.PropertyChanged -= OnDataCurvePropertyChanged;
			}

			if (m_speechTestViewModel != null)
			{
				m_speechTestViewModel.PropertyChanged -= OnSpeechTestViewModelPropertyChanged;
				((INotifyPropertyChanged)m_speechTestViewModel.EarsideController).PropertyChanged -= OnEarsideControllerPropertyChanged;
				m_speechTestViewModel = null;
			}

			m_pointObserver.Dispose();
			m_speechPointViewModels.CollectionChanged -= OnDataPointsCollectionChanged;
			m_speechPointViewModels.BaseCollection = null;
			if (Children != null)
			{
				foreach (var line in m_lines)
				{
					Children.Remove(line);
				}

				m_lines.Clear();
				ClearLines();
			}
		}

		#endregion
	}
}
