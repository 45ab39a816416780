/*
 * Drives an audiogram chart: it holds the frequency (x) and level (y) axis bounds, the grid and
 * label value lists, the cursor and hover positions, the ear-coloured frame brush and the curves
 * shown for one earside and audio mode. The constructor wraps the supplied curves in a filter on
 * audio mode and earside, sorted by the controller's ear when the graph covers both ears. Setting
 * the start or stop frequency rebuilds the shown frequencies and their labels. Setting the start
 * or stop level rebuilds the level grid and the printed level labels. The view reports its size
 * through ActualSizeChanged, which thins labels at small widths and heights, and Dispose detaches
 * every event handler this class attached.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Tinnitus;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram {
  public abstract class BaseAudiogramGraphViewModel: PropertyChangeHelper, IObservableGraphSize, IDisposable {
    /// <summary>
    /// Shared list of candidate frequencies; it feeds shown frequencies, axis labels, hover
    /// snapping and the axis bounds set by UpdateFrequencyRange.
    /// </summary>
    private static readonly Int32[] m_frequencies = AudConstants.AllFrequencies;
    protected virtual Int32 MaxSupportedFrequency { get; } = 20000;


    protected readonly ObservableCollection<Int32> m_levelsToPrint = [];
    protected readonly ObservableCollection<Int32> m_levels = [];
    protected FilteredObservableCollection<AudiogramCurveViewModel>? m_filteredAudiogramCurves;
    protected IObservableCollection<AudiogramCurveViewModel>? m_audiogramCurves;
    protected IObservableCollection<AudiogramCurveViewModel>? m_overlayCurves;
    protected IObservableCollection<TinnitusPoint>? m_tinnitusPoints;
    protected AudioMode m_audioMode = AudioMode.HL;
    /// <summary>
    /// The cursor values start far below every default axis bound.
    /// </summary>
    protected Double m_cursorFrequency = -20000;
    protected Double m_cursorLevel = -20000;
    protected Double m_maskingCursorLevel = -20000;
    private AudSettings? m_audSettings;

    private AudiometryViewSettings? m_audiometryViewSettings;
    private IEarsideController? m_earsideController;
    private HearingLossRegionSettings? m_hearingLossRegionSettings;
    protected Boolean m_isSelected;
    protected Earside m_earside;
    protected Boolean m_isStatic;
    protected Boolean m_asIcon;
    protected Boolean m_isPrinting;
    protected Int32 m_startFrequency = 125;
    protected Int32 m_stopFrequency = 8000;
    protected Int32 m_startLevel = -10;
    protected Int32 m_stopLevel = 120;
    protected Int32 m_graphXMin = 125;
    protected Int32 m_graphXMax = 8000;
    protected Int32 m_graphYMin = 120;
    protected Int32 m_graphYMax = -10;
    protected readonly IObservableCollection<Int32> m_labelFrequencies = new ObservableCollection<Int32>();
    /// <summary>
    /// Axis ratio handed to the graph; UpdateFrequencyRange switches it between the /20, /30 and
    /// /80 forms of this expression.
    /// </summary>
    protected Double m_ratio = Math.Log10(2) / 20.0;
    protected FrequencyRange m_frequencyRange = FrequencyRange.Normal;
    protected Point m_mousePosition;
    protected Int32 m_mouseHoverFrequency;
    protected Int32 m_mouseHoverLevel;
    protected Double m_actualWidth;
    protected Double m_actualHeight;

    /// <summary>
    /// Width and height below which the axis labels are thinned; see IsSizeXLimited,
    /// ActualSizeChanged and LevelsToPrint.
    /// </summary>
    protected const Int32 m_hideLabelXSizeLimit = 300;
    protected const Int32 m_hideLabelYSizeLimit = 160;

    protected readonly IObservableCollection<Int32> m_shownFrequencies = new ObservableCollection<Int32>();

    protected IPatientResponse? m_patientResponse;

    protected Brush? m_frameBrush;
    protected Brush? m_transducerWatermarkBrush;
    protected Visibility m_showTransducerWatermark;
    protected Brush? m_signalIndicatorBrush;

    protected Boolean m_useMaskingCursor = true;
    protected Boolean m_hideAudiogramCurves;
    protected Boolean m_showMaskingCursor;

    protected Object? m_extensionOverlay;

    public BaseAudiogramGraphViewModel(Earside earside, IObservableCollection<AudiogramCurveViewModel>? audiogramCurveViewModels = null, IEarsideController? earsideController = null, Boolean asIcon = false) {

      // Runs before the earside is stored. At this point m_frequencyRange is Normal and the width
      // is still 0, so the first label set is the thinned one.
      UpdateShownFrequencies();
      m_earside = earside;
      m_asIcon = asIcon;

      // m_earside and m_asIcon are assigned first because the EarsideController setter computes
      // IsSelected from the earside, and CanSelect (through IsStatic) reads AsIcon.
      EarsideController = earsideController;

      if(audiogramCurveViewModels is not null) {
        // The filter lambda reads m_audioMode and m_earside each time it runs, so the AudioMode
        // and Earside setters call Update() to re-evaluate it.
        m_filteredAudiogramCurves = new FilteredObservableCollection<AudiogramCurveViewModel>(audiogramCurveViewModels, curve => FilterCurve(curve));

        // For a both-ears graph with a controller, curves of the same earside compare equal, and a
        // curve on the controller's current ear ranks after the others. The comparer reads the
        // controller when it runs, so OnEarsideChanged calls Update() to re-sort.
        if(m_earside == Earside.Undefined && earsideController is not null)
          m_audiogramCurves = new SortedObservableCollection<AudiogramCurveViewModel>(m_filteredAudiogramCurves, (curve1, curve2) =>
            curve1.AudiometryCurveData.Earside == curve2.AudiometryCurveData.Earside ? 0 : (curve1.AudiometryCurveData.Earside == EarsideController.Earside ? 1 : -1), true);
        else
          m_audiogramCurves = m_filteredAudiogramCurves;
      }

      // Sets a frame brush even when the constructor caused no IsSelected change.
      UpdateFrameBrush();
    }

    /// <summary>
    /// A curve passes when its audio mode matches and either the graph's or the curve's earside is
    /// dual-side by IsDualSide, or the two earsides are equal. For example, a Left graph with
    /// single-sided curves keeps only Left curves.
    /// </summary>
    protected Boolean FilterCurve(AudiogramCurveViewModel curve) {
      return curve.AudiometryCurveData.AudioMode == m_audioMode && (m_earside.IsDualSide() || m_earside == curve.AudiometryCurveData.Earside || curve.AudiometryCurveData.Earside.IsDualSide());
    }

    public abstract ITransducer Transducer { get; }

    public SpeechBananaSettings? SpeechBananaSettings => AudiometryViewSettings?.SpeechBananaSettings;

    public virtual HearingLossRegionSettings? HearingLossRegionSettings {
      // A locally assigned value takes precedence; otherwise the view settings' region settings
      // are used.
      get => m_hearingLossRegionSettings ?? AudiometryViewSettings?.HearingLossRegionSettings;
      set => SetProperty(value, ref m_hearingLossRegionSettings);
    }

    public virtual AudiometryViewSettings? AudiometryViewSettings {
      get => m_audiometryViewSettings;
      set {
        // The reference check keeps the handler from being attached twice to the same settings
        // object.
        if(ReferenceEquals(value, m_audiometryViewSettings))
          return;
        if(m_audiometryViewSettings is not null)
          m_audiometryViewSettings.PropertyChanged -= OnAudiometryViewSettingsPropertyChanged;
        m_audiometryViewSettings = value;
        if(m_audiometryViewSettings is not null)
          m_audiometryViewSettings.PropertyChanged += OnAudiometryViewSettingsPropertyChanged;
        UpdatePresets();

      }
    }

    public virtual AudSettings? AudSettings {
      get => m_audSettings;
      set {
        if(ReferenceEquals(value, m_audSettings))
          return;
        m_audSettings = value;
        // Adopts the nested view settings only when none were set. The field is written directly,
        // so no handler is attached here; UpdatePresets attaches it.
        if(m_audSettings is not null && m_audiometryViewSettings is null)
          m_audiometryViewSettings = m_audSettings.AudiometryViewSettings;
        UpdatePresets();
      }
    }


    protected IEarsideController? EarsideController {
      get => m_earsideController;
      set {
        if(ReferenceEquals(value, m_earsideController))
          return;

        // The controller must implement INotifyPropertyChanged, otherwise these casts throw
        // InvalidCastException.
        if(m_earsideController is not null)
          ((INotifyPropertyChanged)m_earsideController).PropertyChanged -= OnEarsideControllerPropertyChanged;
        m_earsideController = value;
        if(m_earsideController is not null) {
          ((INotifyPropertyChanged)m_earsideController).PropertyChanged += OnEarsideControllerPropertyChanged;
          // Selected when the graph covers both ears, the controller's ear matches the graph, or
          // the controller has no ear.
          IsSelected = m_earside == Earside.Undefined || m_earside == DataEarside || DataEarside == Earside.Undefined;
        }
      }
    }
    /// <summary>
    /// Without a controller, reads give Undefined and writes are dropped.
    /// </summary>
    protected Earside DataEarside { get => EarsideController?.Earside ?? Earside.Undefined; set { if(EarsideController is not null) EarsideController.Earside = value; } }

    public AudioMode AudioMode {
      get => m_audioMode;
      set {
        if(SetProperty(value, ref m_audioMode)) {
          // Unit text depends on the audio mode, so it is re-announced here.
          OnPropertyChanged(nameof(Unit));
          m_filteredAudiogramCurves?.Update();
        }
      }
    }

    /// <summary>
    /// Rebuilds the level grid lines with a 5 or 10 step between the rounded bounds, excluding both
    /// ends. Example with levels -10..120 and step 10: start = RoundLevel(-12.5) = -10 and stop =
    /// RoundLevel(122.5) = 120, giving 0, 10, …, 110.
    /// </summary>
    private void UpdatePresets() {
      try {
        // Collection notifications are held back during the rebuild; the finally block turns them
        // back on even if the rebuild throws.
        m_levels.SuppressNotifications(true, true);
        m_levels.Clear();
        Int32 level;
        if(AudiometryViewSettings is not null) {
          UpdateTransducerWatermarkBrush();

          // Assigned to the field, so no change notification is raised here, unlike the handler
          // below.
          m_showTransducerWatermark = AudiometryViewSettings.ShowTransducerWatermark ? Visibility.Visible : Visibility.Hidden;
          // Removing before adding keeps exactly one subscription. This also hooks up settings
          // adopted through the AudSettings setter.
          AudiometryViewSettings.PropertyChanged -= OnAudiometryViewSettingsPropertyChanged;
          AudiometryViewSettings.PropertyChanged += OnAudiometryViewSettingsPropertyChanged;
          level = AudiometryViewSettings.Show5dBLevels ? 5 : 10;
        } else
          level = 10;

        Int32 start = RoundLevel(StartLevel - 2.5);
        Int32 stop = RoundLevel(StopLevel + 2.5);
        for(Int32 i = start + level; i < stop; i += level)
          m_levels.Add(i);
      } finally {
        m_levels.SuppressNotifications(false, true);
      }
    }

    private void UpdateTransducerWatermarkBrush() {
      // Alpha 64 makes the watermark faint. The ShowHearingLoss case uses a darker grey (160) than
      // the 191 grey used otherwise. The brush is frozen before it is stored.
      TransducerWatermarkBrush = new SolidColorBrush {
        Color = AudiometryViewSettings.ShowHearingLoss
          ? Color.FromArgb(64, m_hideLabelYSizeLimit, m_hideLabelYSizeLimit, m_hideLabelYSizeLimit)
          : Color.FromArgb(64, 191, 191, 191)
      }.Freeze<SolidColorBrush>();
    }

    private void OnAudiometryViewSettingsPropertyChanged(Object? sender, PropertyChangedEventArgs args) {
      switch(args.PropertyName) {
      case nameof(AudiometryViewSettings.ShowTransducerWatermark):
        ShowTransducerWatermark = AudiometryViewSettings.ShowTransducerWatermark ? Visibility.Visible : Visibility.Hidden;
        break;
      case nameof(AudiometryViewSettings.Show5dBLevels):
        // Rebuilds the grid from StartLevel + 10 up to but excluding StopLevel. With -10..120 and
        // 5 dB steps this gives 0, 5, …, 115.
        using(new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(m_levels, true)) {
          m_levels.Clear();
          for(Int32 i = StartLevel + 10; i < StopLevel; i += AudiometryViewSettings.Show5dBLevels ? 5 : 10)
            m_levels.Add(i);
        }
        break;
      case nameof(AudiometryViewSettings.ShowHearingLoss):
        UpdateTransducerWatermarkBrush();
        break;
      }
    }
    protected IObservableCollection<AudiogramCurveViewModel>? AudiogramCurveViewModels => m_audiogramCurves;

    public IObservableCollection<TinnitusPoint>? TinnitusPoints { get => m_tinnitusPoints; protected set => SetProperty(value, ref m_tinnitusPoints); }

    public IObservableCollection<AudiogramCurveViewModel>? OverlayCurves { get => m_overlayCurves; protected set => m_overlayCurves = value; }

    public Object? ExtensionOverlay { get => m_extensionOverlay; set => SetProperty(value, ref m_extensionOverlay); }
    public Earside Earside {
      get => m_earside;
      set {
        if(SetProperty(value, ref m_earside)) {
          // Re-filter first so the curves match the new side before the selection and brush are
          // recomputed.
          m_filteredAudiogramCurves?.Update();
          OnEarsideChanged();
        }
      }
    }
    /// <summary>
    /// Also runs when the controller's ear changes. The IsSelected assignment is ignored while the
    /// graph is static, because CanSelect is false then.
    /// </summary>
    protected virtual void OnEarsideChanged() {
      UpdateFrameBrush();

      IsSelected = m_earside == Earside.Undefined || m_earside == DataEarside || DataEarside == Earside.Undefined;
      if(m_earside == Earside.Undefined && m_audiogramCurves is SortedObservableCollection<AudiogramCurveViewModel> curves)
        curves.Update();
    }

    private void OnEarsideControllerPropertyChanged(Object? sender, PropertyChangedEventArgs args) {
      switch(args.PropertyName) {
      case nameof(IEarsideController.Earside):
        OnEarsideChanged();
        break;
      }
    }

    /// <summary>
    /// Accepts a point slightly outside the axes. With a 125–8000 range, the integer arithmetic
    /// gives 125 - 63/8 = 118 and 8000 + 4000/8 = 8500 as the x limits. For y, a start level of -10
    /// allows down to -11, and the upper limit is fixed at 122 whatever StopLevel is.
    /// </summary>
    protected Boolean IsValidPoint(Point point) {
      if(point.X < m_startFrequency - (m_startFrequency - m_startFrequency / 2) / 8 ||
         point.X > m_stopFrequency + (m_stopFrequency - m_stopFrequency / 2) / 8)
        return false;
      if(point.Y < m_startLevel - Math.Abs(m_startLevel) * 0.1)
        return false;
      if(point.Y > 122)
        return false;
      return true;
    }

    protected void UpdateFrameBrush() {
      // Left and Right use their own brushes. Any other earside falls to the default branch, which
      // picks the colour from the controller's current ear when a controller exists.
      switch(m_earside == Earside.Undefined ? Earside : m_earside) {
      case Earside.Left:
        FrameBrush = SuiteProps.ResourceBrush(IsSelected ? "LeftEarBrush" : "LeftEarInactiveBrush");
        break;
      case Earside.Right:
        FrameBrush = SuiteProps.ResourceBrush(IsSelected ? "RightEarBrush" : "RightEarInactiveBrush");
        break;
      default:
        if(EarsideController is null)
          FrameBrush = SuiteProps.ResourceBrush(IsSelected ? "BothEarsBrush" : "BothEarsInactiveBrush");
        else
          FrameBrush = SuiteProps.ResourceBrush(
            IsSelected
              ? (EarsideController.Earside == Earside.Undefined ? "BothEarsBrush" : (EarsideController.Earside == Earside.Right ? "RightEarBrush" : "LeftEarBrush"))
              : (EarsideController.Earside == Earside.Undefined ? "BothEarsInactiveBrush" : (EarsideController.Earside == Earside.Right ? "RightEarInactiveBrush" : "LeftEarInactiveBrush")));
        break;
      }
    }

    /// <summary>
    /// An explicitly chosen range wins. With Undefined it looks at the highest measured frequency
    /// across the filtered curves: above 12500 gives Full, above 8000 gives Standard, and
    /// anything else, including no curves, gives Normal.
    /// </summary>
    private FrequencyRange DetectFrequencyRange() {
      if(m_frequencyRange is not FrequencyRange.Undefined)
        return m_frequencyRange;
      // Covers both a null and an empty curve collection.
      if(m_filteredAudiogramCurves?.Any() != true)
        return FrequencyRange.Normal;

      Int32 maxFrequency = 0;

      foreach(AudiogramCurveViewModel curve in m_filteredAudiogramCurves) {
        // Curves that are null or have no points are skipped, so they never raise the maximum.
        if(curve?.AudiometryCurveData?.Any() == true) {
          Int32 max = curve.AudiometryCurveData.Max(p => p.Frequency);
          if(max > maxFrequency)
            maxFrequency = max;
        }
      }

      if(maxFrequency > 12500)
        return FrequencyRange.Full;
      if(maxFrequency > 8000)
        return FrequencyRange.Standard;

      return FrequencyRange.Normal;
    }

    /// <summary>
    /// Rebuilds the x-axis labels for the detected range, thinning them when the width is limited.
    /// The list is cleared first and refilled on every call.
    /// </summary>
    protected void UpdateFrequencyLabels() {
      m_labelFrequencies.Clear();

      Boolean odd = true;
      Boolean hideLabelFrequencies = IsSizeXLimited;
      FrequencyRange realFrequencyRange = DetectFrequencyRange();

      switch(realFrequencyRange) {
      case FrequencyRange.Normal:
      case FrequencyRange.Full:
      case FrequencyRange.Standard:
        foreach(Int32 number in m_frequencies.Where(n => n >= m_startFrequency && n <= StopFrequency)) {
          if(number > 8000) {
            // Above 8000 only 16000 is labelled, plus 11200 when labels are not thinned.
            if((hideLabelFrequencies || number != 11200) && number != 16000)
              continue;
          } else if(hideLabelFrequencies && 16000 / (double)number != Math.Floor(16000 / (double)number))
            continue;
          m_labelFrequencies.Add(number);
        }
        break;
      case FrequencyRange.Extended:
        foreach(Int32 number in m_frequencies.Where(n => n >= m_startFrequency && n <= StopFrequency)) {
          // A device capped at 12500 labels only 10000 (when unthinned) and 12500 above 8000, and
          // drops 750 and 1500 when thinned.
          if(MaxSupportedFrequency <= 12500) {
            if(number > 8000) {
              if((hideLabelFrequencies || number != 10000) && number != 12500)
                continue;
            } else {
              switch(number) {
              case 750:
              case 1500:
                if(hideLabelFrequencies)
                  continue;
                break;
              }
            }

            m_labelFrequencies.Add(number);
          } else {
            // Otherwise thinning keeps every other frequency in range, starting with the first
            // one.
            if(hideLabelFrequencies) {
              if(odd)
                m_labelFrequencies.Add(number);
              odd = !odd;
            } else
              m_labelFrequencies.Add(number);
          }
        }
        break;
      }
    }

    private void UpdateShownFrequencies() {
      m_shownFrequencies.Clear();
      // Strict comparisons leave out the axis end points themselves.
      foreach(Int32 number in m_frequencies.Where(n => n > m_startFrequency && n < StopFrequency)) {
        m_shownFrequencies.Add(number);
      }
      UpdateFrequencyLabels();
    }
    public IObservableCollection<AudiogramCurveViewModel>? AudiogramCurves { get => m_audiogramCurves; protected set => SetProperty(value, ref m_audiogramCurves); }
    public IObservableCollection<Int32> Frequencies => m_shownFrequencies;

    private void UpdateLevelLabels() {
      // Only clears the list; the LevelsToPrint getter refills it on its next read.
      m_levelsToPrint.Clear();
      OnPropertyChanged(nameof(LevelsToPrint));
    }

    public IObservableCollection<Int32> LevelsToPrint {
      get {
        if(!m_levelsToPrint.Any()) {
          // A height of exactly 160 counts as small and gives a step of 20. Example with -10..120:
          // a height of 200 gives -10, 0, …, 120 (14 values), and a height of 100 gives -10, 10,
          // …, 110.
          Int32 units = m_actualHeight > m_hideLabelYSizeLimit ? 10 : 20;
          for(Int32 number = RoundLevel(StartLevel - 2.5); number <= RoundLevel(StopLevel + 2.5); number += units) {
            m_levelsToPrint.Add(number);
          }
        }

        return m_levelsToPrint;
      }
    }


    public Boolean IsStatic {
      // Icon and print modes always count as static; the setter stores only the explicit flag.
      get => m_isStatic || AsIcon || IsPrinting;
      set => SetProperty(value, ref m_isStatic);
    }

    protected virtual Boolean CanSelect => !IsStatic;

    public Boolean IsSelected {
      get => m_isSelected;
      set {
        // Changes are ignored while static; a real change refreshes the frame brush.
        if(CanSelect && SetProperty(value, ref m_isSelected))
          UpdateFrameBrush();
      }
    }

    public Double CursorFrequency { get => m_cursorFrequency; set => SetProperty(value, ref m_cursorFrequency); }
    public Double CursorLevel { get => m_cursorLevel; set => SetProperty(value, ref m_cursorLevel); }


    public Boolean IsPrinting {
      get => m_isPrinting;
      set {
        if(SetProperty(value, ref m_isPrinting)) {
          OnPropertyChanged(nameof(IsStatic));
        }
      }
    }

    public Boolean AsIcon {
      get => m_asIcon;
      set {
        if(SetProperty(value, ref m_asIcon)) {
          OnPropertyChanged(nameof(IsStatic));
        }
      }
    }

    /// <summary>
    /// Each read returns a new delegate. The mouse position is a struct field changed in place, so
    /// MousePosition is announced by hand. The hover values are then snapped to the nearest listed
    /// frequency and level step.
    /// </summary>
    public Action<Double, Double> OnMouseMoved => (x, y) => {
      m_mousePosition.X = x;
      m_mousePosition.Y = y;
      OnPropertyChanged(nameof(MousePosition));
      MouseHoverFrequency = RoundFrequency(x);
      MouseHoverLevel = RoundLevel(y);
    };

    public Point MousePosition => m_mousePosition;

    public Int32 MouseHoverFrequency { get => m_mouseHoverFrequency; private set => SetProperty(value, ref m_mouseHoverFrequency); }
    public Int32 MouseHoverLevel { get => m_mouseHoverLevel; private set => SetProperty(value, ref m_mouseHoverLevel); }
    /// <summary>
    /// U+2009 is a thin space placed between the mode name and the "(dB)" suffix.
    /// </summary>
    public String Unit => (AudioMode.IsHL() ? EnumResources.Common_Interfaces_Enums_AudioMode_HL : EnumResources.Common_Interfaces_Enums_AudioMode_SPL) + "\u2009(" + Resources.dB + ")";
    public Int32 StartLevel {
      get => m_startLevel;
      set {
        if(SetProperty(value, ref m_startLevel)) {
          // Keeps the graph's y bound in step with the level, then rebuilds the grid and clears
          // the printed labels.
          GraphYMin = m_startLevel;
          UpdatePresets();
          UpdateLevelLabels();
        }
      }
    }

    public Int32 StopLevel {
      get => m_stopLevel;
      set {
        if(SetProperty(value, ref m_stopLevel)) {
          GraphYMax = m_stopLevel;
          UpdatePresets();
          UpdateLevelLabels();
        }
      }
    }

    public Int32 StartFrequency {
      get => m_startFrequency;
      set {
        if(value == m_startFrequency)
          return;
        // The field is set before UpdateShownFrequencies so the rebuild uses the new bound; the
        // change is announced last.
        m_startFrequency = value;
        UpdateShownFrequencies();
        GraphXMin = m_startFrequency;
        OnPropertyChanged(nameof(StartFrequency));
      }
    }

    public Int32 StopFrequency {
      get => m_stopFrequency;
      set {
        if(value == m_stopFrequency)
          return;
        m_stopFrequency = value;
        UpdateShownFrequencies();
        GraphXMax = m_stopFrequency;
        OnPropertyChanged(nameof(StopFrequency));
      }
    }

    public Brush Stroke => Brushes.Black;

    /// <summary>
    /// A Full range needs more room: at a width of 320, Full labels are thinned while Normal ones
    /// are not.
    /// </summary>
    protected virtual Boolean IsSizeXLimited => m_actualWidth < (m_frequencyRange == FrequencyRange.Full ? 350 : m_hideLabelXSizeLimit);

    /// <summary>
    /// Only graphWidth and graphHeight are used. Labels are rebuilt only when the width crosses the
    /// thinning threshold, checked by comparing IsSizeXLimited before and after the change.
    /// </summary>
    public void ActualSizeChanged(Double graphWidth, Double graphHeight, Double actualWidth, Double actualHeight) {
      if(graphWidth != m_actualWidth) {
        Boolean oldValue = IsSizeXLimited;
        m_actualWidth = graphWidth;
        if(oldValue != IsSizeXLimited) {
          UpdateFrequencyLabels();
        }
      }

      if(graphHeight != m_actualHeight) {
        // Rebuilds the level labels only when the height crosses 160. Example: a change from 150
        // to 170 rebuilds them. The first call from the initial height of 0 to any height of 160
        // or more also rebuilds.
        Boolean changeLevels = m_actualHeight < m_hideLabelYSizeLimit && graphHeight >= m_hideLabelYSizeLimit ||
                               m_actualHeight > m_hideLabelYSizeLimit && graphHeight <= m_hideLabelYSizeLimit;
        m_actualHeight = graphHeight;

        if(changeLevels) {
          UpdateLevelLabels();
        }
      }
    }

    public Int32 GraphXMin { get => m_graphXMin; set => SetProperty(value, ref m_graphXMin); }
    public Int32 GraphXMax { get => m_graphXMax; set => SetProperty(value, ref m_graphXMax); }
    public Int32 GraphYMin { get => m_graphYMin; set => SetProperty(value, ref m_graphYMin); }
    public Int32 GraphYMax { get => m_graphYMax; set => SetProperty(value, ref m_graphYMax); }
    public Double Ratio { get => m_ratio; set => SetProperty(value, ref m_ratio); }

    public IObservableCollection<Int32> LabelFrequencies => m_labelFrequencies;

    public virtual IPatientResponse? PatientResponse { get => m_patientResponse; set => SetProperty(value, ref m_patientResponse); }

    public Double MaskingCursorLevel { get => m_maskingCursorLevel; set => SetProperty(value, ref m_maskingCursorLevel); }
    public Brush? FrameBrush { get => m_frameBrush; set => SetProperty(value, ref m_frameBrush); }

    public IObservableCollection<Int32> Levels {
      get {
        // Builds the grid lazily on first read.
        if(m_levels.Count == 0)
          UpdatePresets();
        return m_levels;
      }
    }
    public Boolean HideAudiogramCurves { get => m_hideAudiogramCurves; set => SetProperty(value, ref m_hideAudiogramCurves); }
    public Brush? TransducerWatermarkBrush { get => m_transducerWatermarkBrush; set => SetProperty(value, ref m_transducerWatermarkBrush); }
    public Visibility ShowTransducerWatermark { get => m_showTransducerWatermark; set => SetProperty(value, ref m_showTransducerWatermark); }
    public Brush? SignalIndicatorBrush { get => m_signalIndicatorBrush; set => SetProperty(value, ref m_signalIndicatorBrush); }
    public virtual Boolean IsTesting => false;
    public virtual Boolean IsMasking => false;
    public virtual Boolean IsSoundAudible => false;

    public Boolean UseMaskingCursor {
      // Turned off while static. ShowMaskingCursor below needs both this raw flag and the show
      // flag.
      get => m_useMaskingCursor && !IsStatic;
      set {
        if(SetProperty(value, ref m_useMaskingCursor))
          OnPropertyChanged(nameof(ShowMaskingCursor));
      }
    }

    public Boolean ShowMaskingCursor {
      get => m_useMaskingCursor && m_showMaskingCursor;
      protected set => SetProperty(value, ref m_showMaskingCursor);
    }

    /// <summary>
    /// Sets the axis bounds and ratio for the current range; any value not listed here leaves them
    /// unchanged. Undefined uses the Normal bounds 125..8000, while label detection still looks at
    /// the data.
    /// </summary>
    protected void UpdateFrequencyRange() {
      switch(m_frequencyRange) {
      default:
        return;
      case FrequencyRange.Undefined:
      case FrequencyRange.Normal:
      case FrequencyRange.Standard:
        StartFrequency = m_frequencies.First();
        StopFrequency = m_frequencyRange == FrequencyRange.Standard ? 12500 : 8000;
        Ratio = Math.Log10(2) / 20.0;
        return;
      case FrequencyRange.Full:
        StartFrequency = m_frequencies.First();
        StopFrequency = Math.Min(MaxSupportedFrequency, m_frequencies.Last());
        Ratio = Math.Log10(2) / 20.0;
        return;
      case FrequencyRange.Extended:
        // The stop frequency is set first so the check below reads the new value. Above 12500 the
        // axis starts at 8000 with ratio /80; otherwise it starts at 1000 with ratio /30.
        StopFrequency = Math.Min(MaxSupportedFrequency, m_frequencies.Last());
        if(StopFrequency > 12500) {
          StartFrequency = 8000;
          Ratio = Math.Log10(2) / 80.0;
        } else {
          StartFrequency = 1000;
          Ratio = Math.Log10(2) / 30.0;
        }
        return;
      }
    }

    public FrequencyRange FrequencyRange {
      get => m_frequencyRange;
      set {
        if(value == m_frequencyRange)
          return;
        // The field is stored before UpdateFrequencyRange so the label rebuild triggered by the
        // new bounds detects the new range.
        m_frequencyRange = value;
        UpdateFrequencyRange();
      }
    }

    protected virtual Int32 LevelUnits => 5;


    /// <summary>
    /// Rounds away from zero, clamps the result into [StartLevel, StopLevel], then snaps it to a
    /// LevelUnits step. Examples with steps of 5: 37.4 becomes 37, remainder 2 &lt; 2.5, result 35;
    /// 38 has remainder 3, result 40.
    /// </summary>
    protected virtual Int32 RoundLevel(Double doubleValue) {
      Int32 value = (Int32)Math.Round(doubleValue, MidpointRounding.AwayFromZero);
      if(value < m_startLevel)
        value = m_startLevel;
      if(value > m_stopLevel)
        value = m_stopLevel;
      if(value % LevelUnits < LevelUnits / 2.0)
        value -= value % LevelUnits;
      else
        value = value - value % LevelUnits + LevelUnits;
      return value;
    }

    /// <summary>
    /// Clamps to the axis, then picks the listed frequency nearest on a log scale, with ties
    /// keeping the earlier entry. Example with 1000 and 2000 listed: 1400 maps to 1000 (log
    /// distances 0.146 vs 0.155), and 1500 maps to 2000.
    /// </summary>
    protected virtual Int32 RoundFrequency(Double doubleValue) {
      Int32 value = (Int32)Math.Round(doubleValue);
      if(value < m_startFrequency)
        value = m_startFrequency;
      if(value > m_stopFrequency)
        value = m_stopFrequency;
      Int32 chosen = 0;
      Double min = Double.MaxValue;
      Double log = Math.Log10(value);
      foreach(Int32 freq in m_frequencies) {
        Double w = Math.Abs(log - Math.Log10(freq));
        if(w < min) {
          min = w;
          chosen = freq;
        }
      }
      return chosen;
    }

    /// <summary>
    /// Checks if curve should be shaded.
    /// </summary>
    /// <param name="curveVm">The curve.</param>
    internal Boolean CanShade(AudiogramCurveViewModel curveVm) {
      if(m_filteredAudiogramCurves is null || !m_filteredAudiogramCurves.Contains(curveVm))
        return false;
      if(curveVm.AudiometryCurveData.TransducerData?.Type.IsAC() == true)
        return true;
      // FF curves are shaded only when no AC curve is among the filtered curves.
      if(curveVm.AudiometryCurveData.TransducerData?.Type.IsFF() == true && !m_filteredAudiogramCurves.Any(c => c.AudiometryCurveData.TransducerData?.Type.IsAC() == true))
        return true;
      return false;
    }

    /// <summary>
    /// default! leaves these commands null until a derived class assigns them.
    /// </summary>
    public GenericManualCommand<Point> StoreCommand { get; protected set; } = default!;
    public GenericManualCommand<Point> DeleteCommand { get; protected set; } = default!;
    public GenericManualCommand<Point> StartSignalCommand { get; protected set; } = default!;
    public GenericManualCommand<Point> StopSignalCommand { get; protected set; } = default!;

    public virtual void Dispose() {
      if(m_audiometryViewSettings is not null)
        m_audiometryViewSettings.PropertyChanged -= OnAudiometryViewSettingsPropertyChanged;
      if(m_earsideController is not null)
        ((INotifyPropertyChanged)m_earsideController).PropertyChanged -= OnEarsideControllerPropertyChanged;
      (m_audiogramCurves as IDisposable)?.Dispose();
      m_filteredAudiogramCurves?.Dispose();

      m_audiogramCurves = null;
    }
  }
}
