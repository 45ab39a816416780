/*
 * Draws one audiometry curve on a graph canvas: a symbol for each in-range data point, lines
 * joining consecutive points, an optional wide stroke for highlighting and an optional filled
 * hearing-loss area. Any change to the bound view model, its view settings, the point collection,
 * a single point, the symbol manager, the graph or its scale leads to BuildLinesAndSymbols, which
 * tears everything down and rebuilds it. Symbols are wrapped in OffsetHelperItems and passed to
 * one OffsetHelper stored on the graph and shared with the other curves drawn on it. That helper
 * redistributes the symbols before they reach the canvas. The two handlers fed by view-model and
 * point events re-post themselves through the Dispatcher when raised on another thread.
 */
namespace Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Windows;
	using System.ComponentModel;
	using System.Media;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Documents;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Automation.Peers;
	using System.Windows.Markup;
	using System.Xaml;
	using System.Windows.Ink;
	using Seldavex.WpfGraph;
	using ViewModels.Aud.Audiometry.Audiogram;
	using Data.Aud.Audiometry;
	using Common.Interfaces.Enums;
	using Common.Data.Helpers;
	using Common.Interfaces.Symbol;
	using Common.Config.TestSettings.Aud.ToneAudiometry;
	using Seldavex.MvvmTools.Helpers.Implementations;
	using Seldavex.MvvmTools.Services;


	/// <seealso cref="BaseAudiometryCurveData" />
	/// <seealso cref="OffsetHelper" />
	public class AudiogramCurve : GraphCanvas
	{

		/// <summary>
		/// Line thickness used when the symbol gives none. CreateLine scales it by the graph's
		/// ScaleDownFactor, but never below 0.75 times.
		/// </summary>
		private const double m_defaultStrokeThickness = 2d;


		/// <summary>
		/// Holds the lines and symbols from the last build, so ClearLinesAndSymbols can take
		/// exactly those off the canvas again.
		/// </summary>
		private readonly List<GraphLine> m_lines = new List<GraphLine>();
		private readonly List<OffsetHelperItem> m_symbols = new List<OffsetHelperItem>();
		/// <summary>
		/// Reused across builds: its points are cleared and refilled on every rebuild, and it is
		/// added to the canvas only while the curve is highlighted.
		/// </summary>
		private readonly GraphCurve m_highlightCurve = new GraphCurve();
		/// <summary>
		/// Created lazily by CreateShadedArea and then reused. It stays null while shading has
		/// never applied.
		/// </summary>
		private GraphCurve m_shadedArea;
		private OffsetHelper m_offsetHelper;

		private readonly ISymbolManager m_symbolManager;

		public AudiogramCurve()
		{
			m_highlightCurve.Fill = Brushes.Transparent;
			// Alpha 160 of 255 keeps the curve under the wide highlight stroke visible.
			m_highlightCurve.Stroke = new SolidColorBrush(Color.FromArgb(160, 173, 216, 230)).Freeze<SolidColorBrush>();
			m_highlightCurve.StrokeThickness = 10;
			m_highlightCurve.StrokeEndLineCap = m_highlightCurve.StrokeStartLineCap = PenLineCap.Round;
			m_highlightCurve.StrokeLineJoin = PenLineJoin.Round;
			// A ZIndex of -3 places the highlight above the shaded area, which uses -5.
			m_highlightCurve.ZIndex = -3;

			m_symbolManager = SeldavexServiceProvider.Resolve<ISymbolManager>();
            // A new symbol set or bone-conduction line type changes which symbols and lines are
            // drawn, so either one triggers a full rebuild.
            m_symbolManager.AddWeakPropertyChangeHandler(OnSymbolManagerPropertyChanged);


            // The canvas itself is not clipped. Lines clip individually (ClipToGraph is set in
            // CreateLine), while symbols keep ClipToGraph false so edge points stay whole.
            ClipToGraph = false;
		}

        /// <summary>
        /// Null when there is no graph or its DataContext is another type. In either case
        /// CreateShadedArea skips shading.
        /// </summary>
        private BaseAudiogramGraphViewModel AudiogramGraphViewModel => Graph?.DataContext as BaseAudiogramGraphViewModel;

        private void OnSymbolManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ISymbolManager.CurrentSymbolSet):
                case nameof(ISymbolManager.BcSymbolLineType):
                    BuildLinesAndSymbols();
                    break;
            }
        }

		public double SymbolSize
		{
			get => (double)GetValue(SymbolSizeProperty);
			set => SetValue(SymbolSizeProperty, value);
		}


		/// <summary>
		/// Identifies the <see cref="SymbolSize"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SymbolSizeProperty = DependencyProperty.Register(
			nameof(SymbolSize), typeof(double), typeof(AudiogramCurve),
			new FrameworkPropertyMetadata(0D, OnSymbolSizePropertyChangedCallback)
		);


        /// <summary>
        /// Without a graph the factor is 1. Example: SymbolSize 16 with ScaleDownFactor 0.5 gives
        /// 8.
        /// </summary>
        private double ScaleToActualSize(double x)
        {
            return x * (Graph?.ScaleDownFactor ?? 1);
        }

        public double ActualSymbolSize => ScaleToActualSize(SymbolSize);
        


		/// <summary>
		/// Resizes the existing symbols in place without a rebuild. Only content that is a
		/// FrameworkElement is resized.
		/// </summary>
		private static void OnSymbolSizePropertyChangedCallback(DependencyObject dependencyObject,
			DependencyPropertyChangedEventArgs args)
		{
			var source = (AudiogramCurve)dependencyObject;
			
			foreach (var offsetHelperItem in source.m_symbols)
			{
				if (offsetHelperItem.Content.Content is FrameworkElement frameworkElement)
				{
					frameworkElement.Width = source.ActualSymbolSize;
					frameworkElement.Height = source.ActualSymbolSize;
				}
			}


			// Lines are shortened by the symbol size minus 3, so a 16-unit symbol shortens each
			// line by 13 and the line stops before the symbol.
			foreach (var line in source.m_lines)
			{
				line.Shorten = source.ActualSymbolSize - 3d;
			}
		}

		/// <summary>
		/// Moves this curve's symbols from the old graph's OffsetHelper to the new one's. The first
		/// curve on a graph creates that helper and attaches it to the graph, and later curves
		/// reuse it.
		/// </summary>
		protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
		{
			if (oldGraph != null)
			{
				foreach (var offsetHelperItem in m_symbols)
				{
					m_offsetHelper.Remove(offsetHelperItem, true);
				}

				m_offsetHelper = null;
			}

			if (newGraph != null)
			{
				m_offsetHelper = OffsetHelper.GetOffsetHelper(newGraph);
				if (m_offsetHelper == null)
				{
					m_offsetHelper = new OffsetHelper(newGraph);
					OffsetHelper.SetOffsetHelper(newGraph, m_offsetHelper);
				}

				foreach (var offsetHelperItem in m_symbols)
					m_offsetHelper.Add(offsetHelperItem, true);

				// The graph and its helper now exist, so the guard at the top of
				// BuildLinesAndSymbols passes.
				BuildLinesAndSymbols();
			}
		}


		/// <summary>
		/// Moves the subscriptions from the old view model, its settings and its points over to the
		/// new ones. It rebuilds even when the new value is null; with a graph present, that leaves
		/// the curve empty.
		/// </summary>
		private static void OnAudiogramCurvePropertyChangedCallback(DependencyObject dependencyObject,
			DependencyPropertyChangedEventArgs args)
		{
			var source = (AudiogramCurve)dependencyObject;

			if (args.OldValue is AudiogramCurveViewModel oldValue)
			{
				oldValue.PropertyChanged -= source.OnAudiogramCurveViewModelOnPropertyChanged;
				if (oldValue.AudiometryViewSettings is {} audViewSettings)
				{
                    ((INotifyPropertyChanged)audViewSettings).RemoveWeakPropertyChangeHandler(source.OnAudiometryViewSettingsChanged);
				}

				if (oldValue.AudiometryCurveData != null)
				{
					oldValue.AudiometryCurveData.CollectionChanged -= source.OnDataPointsCollectionChanged;
					foreach (var point in oldValue.AudiometryCurveData)
					{
						if (point != null)
							point.PropertyChanged -= source.OnAudDataPointPropertyChanged;
					}
				}
			}

            if (args.NewValue is AudiogramCurveViewModel newValue)
            {
                newValue.PropertyChanged += source.OnAudiogramCurveViewModelOnPropertyChanged;
                if (newValue.AudiometryViewSettings is { } audViewSettings)
                {
                    ((INotifyPropertyChanged)audViewSettings).AddWeakPropertyChangeHandler(source.OnAudiometryViewSettingsChanged);
                }

                if (newValue.AudiometryCurveData != null)
                {
                    newValue.AudiometryCurveData.CollectionChanged += source.OnDataPointsCollectionChanged;
                    foreach (var point in newValue.AudiometryCurveData)
                    {
                        if (point != null)
                            point.PropertyChanged += source.OnAudDataPointPropertyChanged;
                    }
                }
            }

            source.BuildLinesAndSymbols();
		}


		/// <summary>
		/// ShowUnmaskedPoints changes which symbols exist, so it needs a full rebuild.
		/// ShadeHearingLoss rebuilds only the shaded area, and ShadeHearingLossColor only swaps its
		/// fill.
		/// </summary>
		private void OnAudiometryViewSettingsChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(AudiometryViewSettings.ShowUnmaskedPoints):
					BuildLinesAndSymbols();
					break;

				case nameof(AudiometryViewSettings.ShadeHearingLoss):

                    
					// The old area is taken off first so CreateShadedArea never adds it twice.
					// When shading is switched off, CreateShadedArea returns early and the area
					// stays removed.
					if (m_shadedArea != null)
					{
						Remove(m_shadedArea);
						m_shadedArea.Clear();
					}
					
					CreateShadedArea();

					break;

				case nameof(AudiometryViewSettings.ShadeHearingLossColor):
					if (m_shadedArea != null)
						m_shadedArea.Fill = new SolidColorBrush(AudiogramCurveViewModel.AudiometryViewSettings.ShadeHearingLossColor).Freeze<SolidColorBrush>();
                    break;

            }
		}


		private void OnAudDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Canvas elements may only be changed on the dispatcher's thread, so the call is
			// queued there with the same sender and args.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new PropertyChangedEventHandler(OnAudDataPointPropertyChanged), sender, args);
			}
			else
			{
				// The point itself declares which property changes the UI ignores, and those never
				// cost a rebuild.
				if (sender is AudiometryDataPoint && !((AudiometryDataPoint)sender).IgnoreUiObservableProperty(args.PropertyName))
					BuildLinesAndSymbols();
			}
		}


		private void OnAudiogramCurveViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PropertyChangedEventHandler(OnAudiogramCurveViewModelOnPropertyChanged), sender, args);
			}
			else
			{
				switch (args.PropertyName)
				{
					case nameof(AudiogramCurveViewModel.IsHighlighted):
					case nameof(AudiogramCurveViewModel.IsShown):
						BuildLinesAndSymbols();
						break;
				}
			}
		}


		/// <summary>
		/// Keeps the per-point subscriptions in step with the collection, then always rebuilds,
		/// whatever the action.
		/// </summary>
		private void OnDataPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (AudiometryDataPoint item in args.NewItems)
						item.PropertyChanged += OnAudDataPointPropertyChanged;
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach (AudiometryDataPoint item in args.OldItems)
						item.PropertyChanged -= OnAudDataPointPropertyChanged;
					break;

				case NotifyCollectionChangedAction.Replace:
					foreach (AudiometryDataPoint item in args.OldItems)
						item.PropertyChanged -= OnAudDataPointPropertyChanged;
					foreach (AudiometryDataPoint item in args.NewItems)
						item.PropertyChanged += OnAudDataPointPropertyChanged;
					break;

				// On Reset, handlers are attached only when NewItems is supplied.
				case NotifyCollectionChangedAction.Reset:
					if (args.NewItems != null)
					{
						foreach (AudiometryDataPoint item in args.NewItems)
							item.PropertyChanged += OnAudDataPointPropertyChanged;
					}
					break;
			}

			BuildLinesAndSymbols();
		}


		public AudiogramCurveViewModel AudiogramCurveViewModel
		{
			get => (AudiogramCurveViewModel)GetValue(AudiogramCurveViewModelProperty);
			set => SetValue(AudiogramCurveViewModelProperty, value);
		}

        
		/// <summary>
		/// Setting this property runs OnAudiogramCurvePropertyChangedCallback, which rewires the
		/// event subscriptions and rebuilds.
		/// </summary>
		public static readonly DependencyProperty AudiogramCurveViewModelProperty = DependencyProperty.Register(
			nameof(AudiogramCurveViewModel), typeof(AudiogramCurveViewModel), typeof(AudiogramCurve),
			new FrameworkPropertyMetadata(default(AudiogramCurveViewModel), 
				OnAudiogramCurvePropertyChangedCallback)
		);


		/// <summary>
		/// Null when no view model is set.
		/// </summary>
		private AudiometryCurveData AudiometryCurveData => AudiogramCurveViewModel?.AudiometryCurveData;


		/// <summary>
		/// Undoes everything the last build added. RemoveAll(this) drops this curve's items from
		/// the shared helper, and clearing the highlight points lets the next build refill the list
		/// from empty.
		/// </summary>
		private void ClearLinesAndSymbols()
		{
			foreach (var line in m_lines)
				Remove(line);
			m_lines.Clear();

			foreach (var offsetHelperItem in m_symbols)
			{
				Remove(offsetHelperItem.Content);
			}

			m_symbols.Clear();
			m_offsetHelper?.RemoveAll(this);

			Remove(m_highlightCurve);
			m_highlightCurve.Clear();

			if (m_shadedArea != null)
			{
				Remove(m_shadedArea);
				m_shadedArea.Clear();
			}
		}

		private void BuildLinesAndSymbols()
		{
			// Without a graph there is no scale or OffsetHelper to draw with, so nothing is
			// cleared or built. A new graph is scaled before OnGraphChanged hands over its
			// OffsetHelper, and OnGraphChanged then builds the curve.
			if (Graph == null || m_offsetHelper == null)
				return;

			// Clearing comes before the checks below, so a hidden curve or a missing view model
			// leaves an empty canvas rather than stale symbols.
			ClearLinesAndSymbols();
			
			if (AudiogramCurveViewModel == null || Graph == null || !AudiogramCurveViewModel.IsShown)
				return;

			AudiometryDataPoint point = null;
			var audiometryCurveData = AudiogramCurveViewModel.AudiometryCurveData;
			var showUnmasked = AudiogramCurveViewModel.AudiometryViewSettings?.ShowUnmaskedPoints ?? false;

			if (audiometryCurveData == null)
				return;

			// Symbols are created only for points inside the graph's range. Lines and highlight
			// points are added for every point, and the lines rely on their own clipping.
			foreach (var p in audiometryCurveData)
			{
				var f = p.Frequency;

				// Works with either axis direction. Example: MinY 120, MaxY -10 and level 40 take
				// the second branch, 40 >= -10 and 40 <= 120, so the point is inside.
				bool Within(double t, double min, double max)
				{
					if (min < max)
						return t >= min && t <= max;
					return t >= max && t <= min;
				}

				if (Within(f, Graph.MinX, Graph.MaxX) && Within(p.Level, Graph.MinY, Graph.MaxY))
				{
					// When unmasked results are shown and both levels are equal (say 50 and 50),
					// one combined symbol is tried first. If that yields nothing, or the levels
					// differ (say 60 and 40), a masked symbol is drawn at 60 and an unmasked one
					// at 40, with the alt-masking key tried before the plain one.
					if (p.IsMasked)
					{
						if (p.HaveUnmasked && showUnmasked)
						{
							if (!(p.Level == p.UnmaskedLevel && AddSymbol(p, true, true)))
							{
								AddSymbol(p, true, false);
								if (!AddSymbol(p, false, true))
									AddSymbol(p, false, false);
							}
						}
						else
							AddSymbol(p, true, false);
					}
					else
						AddSymbol(p, false, false, true);
				}

				// A line runs from the previous point to p only if the previous point was
				// like-valid. Because point becomes null after a point that is not, no line leaves
				// such a point.
				if (point != null &&
					point.Status.IsLikeValid())
				{
					var graphLine = CreateLine(point, p, false);
					if (graphLine != null)
						m_lines.Add(graphLine);
				}

				point = p.Status.IsLikeValid() ? p : null;

				// The highlight follows every point, including ones out of range or not valid.
				m_highlightCurve.GraphPoints.Add(new GraphPoint(p.Frequency, p.Level));
			}

			CreateShadedArea();

			if (AudiogramCurveViewModel.IsHighlighted)
				Add(m_highlightCurve, -1);

			foreach (var line in m_lines)
				Add(line, -1);

			// All symbols are given to the shared helper and Redistribute runs before any of their
			// content is added to the canvas.
			foreach (var offsetHelperItem in m_symbols)
				m_offsetHelper.Add(offsetHelperItem, false);

			m_offsetHelper.Redistribute();

			foreach (var offsetHelperItem in m_symbols)
				Add(offsetHelperItem.Content, -1);
		}


		/// <summary>
		/// Shades only when the setting is on, the data is not in SPL mode, the transducer is AC or
		/// FF, and the graph view model allows shading of this curve.
		/// </summary>
		private void CreateShadedArea()
		{
			if (AudiogramCurveViewModel.AudiometryViewSettings?.ShadeHearingLoss != true)
				return;

			var audiometryCurveData = AudiometryCurveData;

			if (audiometryCurveData == null || audiometryCurveData.AudioMode.IsSPL() ||
				(audiometryCurveData.TransducerData?.Type.IsAC() != true && audiometryCurveData.TransducerData?.Type.IsFF() != true))
				return;

			if (AudiogramGraphViewModel?.CanShade(AudiogramCurveViewModel) != true)
				return;

			if (m_shadedArea == null)
			{
				m_shadedArea = new GraphCurve
				{
					Fill = new SolidColorBrush(AudiogramCurveViewModel.AudiometryViewSettings.ShadeHearingLossColor).Freeze<SolidColorBrush>(),
					ZIndex = -5
					
				};
			}
			else
				m_shadedArea.Clear();


			// With no points, the area has just been cleared and is not added back.
			if (audiometryCurveData == null || audiometryCurveData.Count == 0)
				return;

			// The polygon is closed against the Graph.MaxY edge. Example: points (250,20) and
			// (1000,40) with MaxY 120 give (250,120), (250,20), (1000,40), (1000,120).
			m_shadedArea.Add(new GraphPoint(audiometryCurveData[0].Frequency, Graph.MaxY));
			foreach (var p in audiometryCurveData)
				m_shadedArea.Add(new GraphPoint(p.Frequency, p.Level));
			m_shadedArea.Add(new GraphPoint(audiometryCurveData[audiometryCurveData.Count - 1].Frequency, Graph.MaxY));

			
			Add(m_shadedArea, -1);
		}

		/// <summary>
		/// Styles the line from the symbol of the later point. The view model's color overrides the
		/// symbol's line color, and black is the last fallback.
		/// </summary>
		private GraphLine CreateLine(AudiometryDataPoint previousPoint,
			AudiometryDataPoint audiometryDataPoint,
			bool haveAltMasking)
		{
			SymbolKey symbolKey = CreateSymbolKey(audiometryDataPoint, haveAltMasking);

			var symbol = m_symbolManager.GetSymbol(symbolKey);

			var dashes = symbol?.StrokeDashArray;

			var color = AudiogramCurveViewModel.Color ?? symbol?.LineColor ?? Colors.Black;

			// For bone conduction a non-default line type applies. Solid makes the line opaque,
			// WindowSilenced also drops the dashes, and None yields no line at all.
			if (symbolKey.ToTransducerType().IsBC() && m_symbolManager.BcSymbolLineType is not null and not BcSymbolLineTypes.Default)
			{
				switch (m_symbolManager.BcSymbolLineType)
				{
					case BcSymbolLineTypes.Solid:
						color.A = 255;
						break;

					case BcSymbolLineTypes.WindowSilenced:
						dashes = null;
						color.A = 255;
						break;

					case BcSymbolLineTypes.None:
						return null;
				}
			}

			var brush = new SolidColorBrush(color).Freeze<SolidColorBrush>();

			if (brush == null)
				return null;

			var graphLine = new GraphLine
			{
				X1 = previousPoint.Frequency,
				X2 = audiometryDataPoint.Frequency,
				Y1 = previousPoint.Level,
				Y2 = audiometryDataPoint.Level,
				Shorten = ActualSymbolSize - 3,
				Stroke = brush,
				StrokeThickness = (symbol?.StrokeThickness ?? m_defaultStrokeThickness) * Math.Max(0.75, Graph.ScaleDownFactor),
				ClipToGraph = true,
				StrokeDashArray = dashes != null ? new DoubleCollection(dashes) : null
			};

			return graphLine;
		}

		/// <summary>
		/// The masked argument overrides point.IsMasked when given. An unmasked key uses
		/// UnmaskedStatus only when the point has an unmasked result; otherwise it uses Status.
		/// Ear, transducer type (Unknown if missing), threshold type and aided state come from the
		/// whole curve.
		/// </summary>
		private SymbolKey CreateSymbolKey(AudiometryDataPoint point, bool haveAltMasking, bool? masked = null)
		{
			var isMasked = masked ?? point.IsMasked;
			return SymbolKeyExtensions.Create(AudiometryCurveData.Earside, isMasked, AudiometryCurveData.TransducerData?.Transducer?.Type ?? TransducerType.Unknown,
				AudiometryCurveData.ThresholdType,
				isMasked ? point.Status : point.HaveUnmasked ? point.UnmaskedStatus : point.Status, AudiometryCurveData.IsAided, false, haveAltMasking);
		}

        /// <summary>
        /// Returns false when the symbol manager gives no UI for the key. BuildLinesAndSymbols
        /// relies on that result to fall back to another symbol.
        /// </summary>
        private bool AddSymbol(AudiometryDataPoint point, bool? isMasked, bool altMasking, bool createDummy = false)
        {
			var graphContent = CreateSymbol(out var key, point, isMasked, altMasking, createDummy);

            if (graphContent == null)
                return false;
			
			var item = new OffsetHelperItem(this, key, m_symbolManager.GetSymbol(key), graphContent,
				AudiometryCurveData.Earside, AudiometryCurveData.TransducerData?.Transducer?.Type ?? TransducerType.Unknown,
				 AudiometryCurveData.ThresholdType);
			m_symbols.Add(item);

			return true;
        }


		private GraphContent CreateSymbol(out SymbolKey symbolKey, AudiometryDataPoint point, bool? isMasked, bool altMasking, bool createDummy = false)
		{
			
			symbolKey = CreateSymbolKey(point, altMasking, isMasked);

			var symbolUI = m_symbolManager.GetSymbolUI(symbolKey, AudiogramCurveViewModel.Color, ActualSymbolSize, createDummy);
            

			if (symbolUI == null)
				return null;


            double level;

            // A masked symbol sits at Level, and an unmasked one at UnmaskedLevel, falling back to
            // Level when that is null. Without an explicit choice the symbol sits at Level.
            if (isMasked.HasValue)
			    level = isMasked.Value ? point.Level : point.UnmaskedLevel ?? point.Level;
			else
				level = point.Level;


			var wrapPanel = new GraphContent
			{
				X = point.Frequency,
                Y = level,
                Content = symbolUI,
				ClipToGraph = false
			};

			return wrapPanel;
		}

		/// <summary>
		/// Symbol sizes, line shortening and line thickness are all computed from ScaleDownFactor
		/// at build time, so a scale change needs a rebuild.
		/// </summary>
		protected override void OnGraphScaleChanged()
		{
			BuildLinesAndSymbols();
		}



	}
}
