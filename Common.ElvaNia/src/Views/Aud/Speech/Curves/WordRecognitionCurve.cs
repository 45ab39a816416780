/*
 * Draws one word-recognition curve on a graph canvas as symbols, connecting lines and an optional
 * highlight stroke, built from the bound view model's data points. The view model property
 * callback subscribes to the view model, to its point collection and to a wrapper view model per
 * point. Changes to any of these, to the current symbol set, to the MCL/UCL offset or to the graph
 * scale lead to BuildLinesAndSymbols. That method clears everything this class added and recreates
 * it. Changing SymbolSize instead resizes the existing symbols and line shortening in place. After
 * each rebuild, symbols sharing a position are spread horizontally, with MCL/UCL symbols handled
 * in a separate pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Interfaces.Enums;
using Common.Interfaces.Symbol;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Seldavex.WpfGraph;
using JetBrains.Annotations;

namespace Common.ElvaNia.Module.Views.Aud.Speech.Curves;

public class WordRecognitionCurve : GraphCanvas
{
  /// <summary>
  /// Setting this runs OnWrViewModelPropertyChangedCallback, which moves the event subscriptions
  /// from the old view model to the new one and rebuilds.
  /// </summary>
  public static readonly DependencyProperty WordRecognitionCurveViewModelProperty =
    DependencyProperty.Register(nameof(WordRecognitionCurveViewModel), typeof(WordRecognitionCurveViewModel), typeof(WordRecognitionCurve),
      new FrameworkPropertyMetadata(defaultValue: null, OnWrViewModelPropertyChangedCallback));
  /// <summary>
  /// Base symbol size before graph scaling (see ActualSymbolSize); its callback updates existing
  /// symbols and lines without a rebuild.
  /// </summary>
  public static readonly DependencyProperty SymbolSizeProperty =
    DependencyProperty.Register(nameof(SymbolSize), typeof(double), typeof(WordRecognitionCurve), new FrameworkPropertyMetadata(0d, OnSymbolSizePropertyChangedCallback));
  /// <summary>
  /// Added to the Y of symbols only when the curve's threshold type is UCL or MCL; lines and the
  /// highlight keep the raw score. A change triggers a full rebuild.
  /// </summary>
  public static readonly DependencyProperty MclUclOffsetYProperty =
    DependencyProperty.Register(nameof(MclUclOffsetY), typeof(double), typeof(WordRecognitionCurve), new FrameworkPropertyMetadata(0d, OnMclUclOffsetYPropertyChangedCallback));
  private readonly ISymbolManager m_symbolManager;
  /// <summary>
  /// This list and the symbol list hold what this instance added to the canvas, so
  /// ClearLinesAndSymbols can remove exactly those elements.
  /// </summary>
  private readonly List<GraphLine> m_lines = new();
  private readonly List<GraphContent> m_symbols = new();
  /// <summary>
  /// Reused across rebuilds: its points are cleared and refilled, and it is added to the canvas
  /// only while the view model is highlighted.
  /// </summary>
  private readonly GraphCurve m_highlightCurve = new();
  /// <summary>
  /// One wrapper per data point, kept to receive Level, Score, IsMasked and Status change
  /// notifications; the drawing itself reads the raw data points.
  /// </summary>
  private readonly IObservableCollection<SpeechDataPointViewModel> m_recognitionPointViewModels = new AsyncObservableCollection<SpeechDataPointViewModel>();

  public WordRecognitionCurve()
  {
    // A wide, round-capped, translucent stroke with no fill, drawn along the curve's points when
    // highlighted.
    m_highlightCurve.Fill = Brushes.Transparent;
    m_highlightCurve.Stroke = new SolidColorBrush(Color.FromArgb(160, 173, 216, 230)); //LightBlue
    m_highlightCurve.Stroke.Freeze();
    m_highlightCurve.StrokeThickness = 20;
    m_highlightCurve.StrokeEndLineCap = PenLineCap.Round;
    m_highlightCurve.StrokeStartLineCap = PenLineCap.Round;
    m_highlightCurve.StrokeLineJoin = PenLineJoin.Round;
    m_highlightCurve.ZIndex = -10;
    // Subscribes to the symbol manager so a change of CurrentSymbolSet redraws the symbols with
    // the new set.
    m_symbolManager = SeldavexServiceProvider.Resolve<ISymbolManager>();
    ((INotifyPropertyChanged)m_symbolManager).AddWeakPropertyChangeHandler(OnSymbolManagerPropertyChanged);
  }

  private void OnSymbolManagerPropertyChanged(object? sender, PropertyChangedEventArgs args)
  {
    switch (args.PropertyName)
    {
      case nameof(ISymbolManager.CurrentSymbolSet):
      {
        BuildLinesAndSymbols();
        break;
      }
    }
  }

  public double SymbolSize
  {
    get => (double)GetValue(SymbolSizeProperty);
    set => SetValue(SymbolSizeProperty, value);
  }
  public double MclUclOffsetY
  {
    get => (double)GetValue(MclUclOffsetYProperty);
    set => SetValue(MclUclOffsetYProperty, value);
  }

  /// <summary>
  /// Resizes in place instead of rebuilding. Each symbol's Content is cast to Viewbox, so the
  /// symbol manager's UI must be one. Lines get Shorten = size - 3, the same value used when lines
  /// are created; e.g. SymbolSize 12 at scale factor 1 gives Shorten 9.
  /// </summary>
  private static void OnSymbolSizePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
  {
    var curve = (WordRecognitionCurve)dependencyObject;
    foreach (var symbol in curve.m_symbols)
    {
      ((Viewbox)symbol.Content!).Width = curve.ActualSymbolSize;
      ((Viewbox)symbol.Content).Height = curve.ActualSymbolSize;
    }
    foreach (var line in curve.m_lines)
    {
      line.Shorten = curve.ActualSymbolSize - 3;
    }
  }

  private static void OnMclUclOffsetYPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
  {
    var curve = (WordRecognitionCurve)dependencyObject;
    curve.BuildLinesAndSymbols();
  }

  /// <summary>
  /// The old view model's handlers are detached and its wrappers cleared before new wrappers are
  /// made, so no stale wrapper can trigger rebuilds for the new curve. The rebuild also runs when
  /// the new value is null, which removes the previous curve from the canvas if a graph is
  /// attached.
  /// </summary>
  private static void OnWrViewModelPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
  {
    var wrCurve = (WordRecognitionCurve)dependencyObject;
    var oldViewModel = (WordRecognitionCurveViewModel?)args.OldValue;
    if (oldViewModel != null)
    {
      oldViewModel.PropertyChanged -= wrCurve.OnWrCurveViewModelPropertyChanged;
      oldViewModel.WordRecognitionCurveData.CollectionChanged -= wrCurve.OnWrCurveCollectionChanged;
      foreach (var pointViewModel in wrCurve.m_recognitionPointViewModels)
      {
        pointViewModel.PropertyChanged -= wrCurve.OnWrPointViewModelPropertyChanged;
      }
      wrCurve.m_recognitionPointViewModels.Clear();
    }
    var newViewModel = (WordRecognitionCurveViewModel?)args.NewValue;
    if (newViewModel != null)
    {
      newViewModel.WordRecognitionCurveData.CollectionChanged += wrCurve.OnWrCurveCollectionChanged;
      newViewModel.PropertyChanged += wrCurve.OnWrCurveViewModelPropertyChanged;
      foreach (var point in newViewModel.WordRecognitionCurveData)
      {
        var pointViewModel = new SpeechDataPointViewModel(point);
        pointViewModel.PropertyChanged += wrCurve.OnWrPointViewModelPropertyChanged;
        wrCurve.m_recognitionPointViewModels.Add(pointViewModel);
      }
    }
    wrCurve.BuildLinesAndSymbols();
  }

  /// <summary>
  /// Only properties that change a symbol's position, its key or whether a line is drawn cause a
  /// rebuild; other property changes are ignored.
  /// </summary>
  private void OnWrPointViewModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
  {
    switch (args.PropertyName)
    {
      case nameof(SpeechDataPointViewModel.Level):
      case nameof(SpeechDataPointViewModel.Score):
      case nameof(SpeechDataPointViewModel.IsMasked):
      case nameof(SpeechDataPointViewModel.Status):
      {
        BuildLinesAndSymbols();
        break;
      }
    }
  }

  /// <summary>
  /// IsShown decides whether anything is drawn and IsHighlighted whether the highlight stroke is
  /// added, so both need a rebuild.
  /// </summary>
  private void OnWrCurveViewModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
  {
    switch (args.PropertyName)
    {
      case nameof(WordRecognitionCurveViewModel.IsHighlighted):
      case nameof(WordRecognitionCurveViewModel.IsShown):
      {
        BuildLinesAndSymbols();
        break;
      }
    }
  }

  /// <summary>
  /// Keeps the wrapper list in step with the point collection, then rebuilds. Move and Reset change
  /// no wrappers and go straight to the rebuild.
  /// </summary>
  private void OnWrCurveCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
  {
    switch (args.Action)
    {
      case NotifyCollectionChangedAction.Add:
      {
        foreach (SpeechDataPoint point in args.NewItems!)
        {
          var pointViewModel = new SpeechDataPointViewModel(point);
          pointViewModel.PropertyChanged += OnWrPointViewModelPropertyChanged;
          m_recognitionPointViewModels.Add(pointViewModel);
        }
        break;
      }
      case NotifyCollectionChangedAction.Remove:
      {
        foreach (SpeechDataPoint dataPoint in args.OldItems!)
        {
          // Wrappers are matched to removed points by their DataPoint; a removed point with no
          // wrapper is skipped.
          var pointViewModel = m_recognitionPointViewModels.FirstOrDefault(n => n.DataPoint == dataPoint);
          if (pointViewModel != null)
          {
            pointViewModel.PropertyChanged -= OnWrPointViewModelPropertyChanged;
            m_recognitionPointViewModels.Remove(pointViewModel);
          }
        }
        break;
      }
      case NotifyCollectionChangedAction.Replace:
      {
        // Replace is handled as an add of the new items followed by a removal of the old ones.
        foreach (SpeechDataPoint point in args.NewItems!)
        {
          var pointViewModel = new SpeechDataPointViewModel(point);
          pointViewModel.PropertyChanged += OnWrPointViewModelPropertyChanged;
          m_recognitionPointViewModels.Add(pointViewModel);
        }
        foreach (SpeechDataPoint dataPoint in args.OldItems!)
        {
          var pointViewModel = m_recognitionPointViewModels.FirstOrDefault(n => n.DataPoint == dataPoint);
          if (pointViewModel != null)
          {
            pointViewModel.PropertyChanged -= OnWrPointViewModelPropertyChanged;
            m_recognitionPointViewModels.Remove(pointViewModel);
          }
        }
        break;
      }
    }
    BuildLinesAndSymbols();
  }

  /// <summary>
  /// Dereferences the view model without a null check, so it may only be read while
  /// WordRecognitionCurveViewModel is set.
  /// </summary>
  private SpeechCurveData WordRecognitionCurveData => WordRecognitionCurveViewModel.WordRecognitionCurveData;
  public WordRecognitionCurveViewModel? WordRecognitionCurveViewModel
  {
    get => (WordRecognitionCurveViewModel)GetValue(WordRecognitionCurveViewModelProperty);
    set => SetValue(WordRecognitionCurveViewModelProperty, value);
  }

  private ISymbolSet? SymbolSet => m_symbolManager.CurrentSymbolSet;

  /// <summary>
  /// Removes only the elements this class added and empties the highlight curve's points.
  /// </summary>
  private void ClearLinesAndSymbols()
  {
    foreach (var line in m_lines)
    {
      Remove(line);
    }
    m_lines.Clear();
    foreach (var symbol in m_symbols)
    {
      Remove(symbol);
    }
    m_symbols.Clear();
    Remove(m_highlightCurve);
    m_highlightCurve.Clear();
  }

  /// <summary>
  /// Full redraw: clear, choose a layout, add highlight, lines and symbols to the canvas, then
  /// spread overlapping symbols. The overlap passes read Children, so they must run after the Add
  /// calls.
  /// </summary>
  private void BuildLinesAndSymbols()
  {
    // Without a graph nothing is cleared either, since symbol creation needs the graph's axis
    // range.
    if (Graph == null)
    {
      return;
    }
    ClearLinesAndSymbols();
    // A hidden curve or a missing view model ends with the canvas cleared of this curve.
    if (WordRecognitionCurveViewModel == null || Graph == null || !WordRecognitionCurveViewModel.IsShown)
    {
      return;
    }
    // Binaural layout when any point's masking level differs from its level; a null MaskingLevel
    // also counts as different under the lifted != comparison. Each point gets a left symbol at
    // Level and a right one at MaskingLevel (or Level), joined by a horizontal line. No highlight
    // points are collected here.
    if (WordRecognitionCurveData.IsBinaural && WordRecognitionCurveData.Any(p => p.Level != p.MaskingLevel))
    {
      foreach (var recognitionPoint in WordRecognitionCurveData)
      {
        // Math.Round rounds midpoints to even, e.g. 62.5 gives 62 and 63.5 gives 64. This branch
        // does not apply MclUclOffsetY.
        var leftSymbol = CreateSymbol(recognitionPoint.Level, System.Math.Round(recognitionPoint.Score), Earside.Left, recognitionPoint.Status);
        if (leftSymbol != null)
        {
          m_symbols.Add(leftSymbol);
        }
        var rightSymbol = CreateSymbol(recognitionPoint.MaskingLevel ?? recognitionPoint.Level, System.Math.Round(recognitionPoint.Score), Earside.Right, recognitionPoint.Status);
        if (rightSymbol != null)
        {
          m_symbols.Add(rightSymbol);
        }
        var lineBrush = CreateBrush();
        m_lines.Add(new GraphLine
        {
          X1 = recognitionPoint.Level,
          X2 = recognitionPoint.MaskingLevel ?? recognitionPoint.Level,
          Y1 = System.Math.Round(recognitionPoint.Score),
          Y2 = System.Math.Round(recognitionPoint.Score),
          Shorten = ActualSymbolSize-3,
          Stroke = lineBrush,
          StrokeThickness = 2,
        });
      }
    }
    else
    {
      // Otherwise one symbol per distinct level, in order of first appearance in the data.
      SpeechDataPoint? lastMeasuredDataPoint = null;
      foreach (int level in WordRecognitionCurveData.Select(n => n.Level).Distinct())
      {
        var lineBrush = CreateBrush();
        var levelPoints = WordRecognitionCurveData.Where(n => n.Level == level);
        // At a level measured more than once, the first masked point wins, else the first point;
        // e.g. an unmasked and a masked point at 40 yield the masked one.
        var levelPoint = levelPoints.FirstOrDefault(p => p.IsMasked) ?? levelPoints.First();
        var symbol = CreateSymbol(levelPoint, null);
        if (symbol != null)
        {
          m_symbols.Add(symbol);
        }
        // Consecutive chosen points are joined only when both statuses are like-valid. Because
        // lastMeasuredDataPoint advances regardless, an invalid point breaks the chain on both
        // sides: with valid 40, invalid 50 and valid 60, no line is drawn.
        if (lastMeasuredDataPoint != null && lastMeasuredDataPoint.Status.IsLikeValid() && levelPoint.Status.IsLikeValid())
        {
          m_lines.Add(CreateLine(lastMeasuredDataPoint, levelPoint, lineBrush));
        }
        lastMeasuredDataPoint = levelPoint;
        // The highlight path uses the unrounded score, while lines use rounded scores.
        m_highlightCurve.GraphPoints.Add(new GraphPoint(levelPoint.Level, levelPoint.Score));
      }
    }
    if (WordRecognitionCurveViewModel.IsHighlighted)
    {
      Add(m_highlightCurve, -1);
    }
    foreach (var line in m_lines)
    {
      Add(line, -1);
    }
    foreach (var symbol in m_symbols)
    {
      Add(symbol, -1);
    }
    ShiftOverlappedSymbols();
    ShiftOverlappedMclUclSymbols();
  }

  /// <summary>
  /// Resolution order: the explicit argument, then the view model's Color, then for a binaural
  /// earside the symbol set's BothColor, then the earside's line color.
  /// </summary>
  private Color GetColor(Color? color = null)
  {
    color ??= WordRecognitionCurveViewModel!.Color;
    if (color != null)
    {
      return (Color)color;
    }
    if (WordRecognitionCurveData.Earside.IsBinaural())
    {
      color = SymbolSet?.BothColor;
    }
    color ??= WordRecognitionCurveData.Earside.GetLineColor(false);
    return (Color)color;
  }

  /// <summary>
  /// Opacity comes from WrOpacity when set; the brush is frozen after that, so it can no longer be
  /// changed.
  /// </summary>
  private SolidColorBrush CreateBrush(Color? color = null)
  {
    var brush = new SolidColorBrush(GetColor(color));
    if (WordRecognitionCurveViewModel!.WrOpacity != null)
    {
      brush.Opacity = (double)WordRecognitionCurveViewModel.WrOpacity;
    }
    brush.Freeze();
    return brush;
  }

  /// <summary>
  /// Spreads non-MCL/UCL symbols that the comparer groups together, taken from the canvas children,
  /// by a quarter of the symbol size each. Offsets are reset first so a symbol that no longer
  /// shares a position returns to its place.
  /// </summary>
  private void ShiftOverlappedSymbols()
  {
    var symbols = Children
      .Cast<UIElement>()
      .Where(ui => ui is GraphContent { ContentTag: SymbolKey } s && !((SymbolKey)s.ContentTag).IsMclUcl())
      ?.Cast<GraphContent>();
    var symbolGroups = symbols?.GroupBy(p => (p.X, p.Y), new CloseScorePointComparer());

    foreach (var symbol in symbols ?? [])
    {
      symbol.ScreenOffsetX = 0;
    }

    double symbolWidth = ActualSymbolSize/4;
    foreach (var symbolGroup in symbolGroups ?? [])
    {
      var symbolsInGroup = symbolGroup.ToList();
      if (symbolsInGroup.Count >= 2)
      {
        // -Count / 2 is integer division truncating toward zero, centring the group on 0. With
        // width w: 2 symbols give -w/2, w/2; 3 give -w, 0, w; 4 give -1.5w, -0.5w, 0.5w, 1.5w.
        double screenOffsetX = -symbolsInGroup.Count / 2 * symbolWidth;
        if ((symbolsInGroup.Count & 1) == 0)
        {
          screenOffsetX += symbolWidth / 2;
        }
        foreach (var symbol in symbolGroup)
        {
          symbol.ScreenOffsetX = screenOffsetX;
          screenOffsetX += symbolWidth;
        }
      }
    }
  }

  /// <summary>
  /// MCL/UCL symbols are grouped on their own: exactly equal Y and X within 5 of an anchor, ordered
  /// by SymbolKey, spread by a full symbol width. The first ungrouped symbol anchors each group, so
  /// at X 40, 44 and 48 the anchor 40 takes 40 and 44, then 48 takes 44 and 48, and 44 keeps the
  /// later offset.
  /// </summary>
  private void ShiftOverlappedMclUclSymbols()
  {
    var symbols = Children
      .Cast<UIElement>()
      .Where(ui => ui is GraphContent { ContentTag: SymbolKey } s && ((SymbolKey)s.ContentTag).IsMclUcl());
    var symbolsToGroup = symbols.Cast<GraphContent>().ToList();

    foreach (var symbol in symbolsToGroup)
    {
      symbol.ScreenOffsetX = 0;
    }

    var groupedSymbols = new List<GraphContent>();
    double symbolWidth = ActualSymbolSize;
    foreach (var symbol in symbolsToGroup)
    {
      if (symbol == null || groupedSymbols.Any(s => s == symbol))
      {
        continue;
      }
      var symbolsInGroup = symbolsToGroup.Where(s => symbol.Y == s.Y && System.Math.Abs(symbol.X - s.X) < 5).OrderBy(n => n.ContentTag).ToList();
      if (symbolsInGroup.Count >= 2)
      {
        groupedSymbols.AddRange(symbolsInGroup);

        double screenOffsetX = -symbolsInGroup.Count / 2 * symbolWidth;
        if ((symbolsInGroup.Count & 1) == 0)
        {
          screenOffsetX += symbolWidth / 2;
        }
        foreach (var groupSymbol in symbolsInGroup)
        {
          groupSymbol.ScreenOffsetX = screenOffsetX;
          screenOffsetX += symbolWidth;
        }
      }
    }
  }

  /// <summary>
  /// Symbol size scaled by the graph's ScaleDownFactor, or unscaled without a graph; e.g. 16 × 0.75
  /// gives 12.
  /// </summary>
  private double ActualSymbolSize => SymbolSize * (Graph?.ScaleDownFactor ?? 1d);

  /// <summary>
  /// Joins two points at their rounded scores, shortened by ActualSymbolSize - 3 at the ends.
  /// </summary>
  private GraphLine CreateLine(SpeechDataPoint prevPoint, SpeechDataPoint point, Brush brush)
  {
    return new GraphLine()
    {
      X1 = prevPoint.Level,
      X2 = point.Level,
      Y1 = System.Math.Round(prevPoint.Score),
      Y2 = System.Math.Round(point.Score),
      Shorten = ActualSymbolSize-3,
      Stroke = brush,
      StrokeThickness = 2,
    };
  }

  /// <summary>
  /// A null isMasked is treated as unmasked. Transducer type, threshold type and the aided flag
  /// come from the curve data, so every symbol of one curve shares them.
  /// </summary>
  private SymbolKey GetSymbolKey(Earside earside, AudStatus audStatus, bool? isMasked = null)
  {
    return SymbolKeyExtensions.Create(earside, isMasked ?? false, WordRecognitionCurveData.TransducerData?.Transducer?.Type, WordRecognitionCurveData.ThresholdType, audStatus, WordRecognitionCurveData.IsAided, false, false);
  }

  [ContractAnnotation("-> notnull")]
  private ISymbol GetSymbol(Earside earside, AudStatus audStatus, bool? isMasked = null)
  {
    return m_symbolManager.GetSymbol(GetSymbolKey(earside, audStatus, isMasked));
  }

  /// <summary>
  /// Returns null for a point outside the graph's X or Y range, so no symbol is drawn there; lines
  /// are built separately and are not filtered this way. Needs Graph to be non-null, which
  /// BuildLinesAndSymbols checks first.
  /// </summary>
  private GraphContent? CreateSymbol(double x, double y, Earside earside, AudStatus audStatus, bool? isMasked = null)
  {
    // Inclusive range test for either axis direction; e.g. with min 120 and max -10, a value of 0
    // is inside.
    bool _Within(double e, double min, double max)  
    {
      return min < max ? e >= min && e <= max : e >= max && e <= min;
    }

    if (!_Within(x, Graph!.MinX, Graph.MaxX) || !_Within(y, Graph.MinY, Graph.MaxY))
    {
      return null;
    }
    var symbolKey = GetSymbolKey(earside, audStatus, isMasked);
    // ContentTag holds the SymbolKey so the overlap passes can find symbols among the canvas
    // children and tell MCL/UCL ones apart.
    return new GraphContent
    {
      X = x,
      Y = y,
      Opacity = WordRecognitionCurveViewModel!.WrOpacity ?? 1.0,
      OrigoPosition = OPosition.RightCenter,
      Content = m_symbolManager.GetSymbolUI(symbolKey, WordRecognitionCurveViewModel.Color, ActualSymbolSize, true),
      ContentTag = symbolKey
    };
  }

  /// <summary>
  /// Maps a data point to a symbol: applies the MCL/UCL Y offset, uses the curve's earside and
  /// decides the mask flag.
  /// </summary>
  private GraphContent? CreateSymbol(SpeechDataPoint? point, bool? masked)
  {
    if (point == null)
    {
      throw new ArgumentNullException(nameof(point));
    }
    double score = point.Score;
    if (WordRecognitionCurveData.ThresholdType is ThresholdType.UCL or ThresholdType.MCL)
    {
      score += MclUclOffsetY;
    }
    // With masked null, a monaural curve passes point.IsMasked and a binaural curve passes null,
    // which GetSymbolKey treats as unmasked. An explicit false passes point.IsMasked and an
    // explicit true passes null.
    return CreateSymbol(point.Level, score, WordRecognitionCurveData.Earside, point.Status, !(masked ?? WordRecognitionCurveData.IsBinaural) ? point.IsMasked : null);
  }

  /// <summary>
  /// Rebuilds on scale change because ActualSymbolSize depends on the graph's ScaleDownFactor.
  /// </summary>
  protected override void OnGraphScaleChanged()
  {
    BuildLinesAndSymbols();
  }

  private class CloseScorePointComparer : IEqualityComparer<(double X, double Y)>
  {
    /// <summary>
    /// Two positions match when X is identical and Y differs by less than 1; e.g. (50, 80.2) and
    /// (50, 80.9) match, while (50, 80) and (50, 81) do not.
    /// </summary>
    public bool Equals((double X, double Y) p1, (double X, double Y) p2)
    {
      return p1.X == p2.X && System.Math.Abs(p1.Y - p2.Y) < 1;
    }

    public int GetHashCode((double X, double Y) p)
    {
      return p.GetHashCode();
    }
  }
}
