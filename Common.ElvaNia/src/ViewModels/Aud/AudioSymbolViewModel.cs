/*
 * Builds the rows of an audiogram symbol legend from a symbol manager. AudioSymbols runs
 * CreateSymbols the first time it is read. CreateSymbols walks a fixed list of base keys in
 * display order, and CreateSymbolLine combines each key with the Right, Left and Both ear flags.
 * Each combined key must pass the include/exclude masks, and the manager must return a symbol for
 * that exact key, before it becomes a UI element. Base keys that yield no element are dropped. The
 * list is rebuilt when a mask, UseShortNames or the manager's CurrentSymbolSet changes.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.Symbol;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Common.ElvaNia.Module.ViewModels.Aud
{
  /// <summary>
  /// One ear-specific cell of a legend row: the full key including its ear flag, and the rendered
  /// element for it.
  /// </summary>
  public class AudioSymbolViewModel
  {
    public SymbolKey SymbolKey { get; set; }

    public UIElement UIElement { get; set; }
  }


  /// <summary>
  /// One legend row: a base key without ear flag, plus up to three per-ear cells.
  /// </summary>
  public class AudioSymbolLineViewModel
  {
    public SymbolKey SymbolKey { get; set; }

    public bool UseShortNames { get; set; }

    /// <summary>
    /// Builds the label from the first matching category, in order: transducer, threshold, symbol
    /// type, status. It then appends masking and aided suffixes, each after a thin space (U+2009).
    /// A key matching no category yields just the suffixes, or an empty string.
    /// </summary>
    public string Name
    {
      get
      {
        var result = string.Empty;
        if (SymbolKey.ToTransducerType() != TransducerType.None)
          result += SuiteProps.ResourceEnumString(SymbolKey.ToTransducerType(), UseShortNames);
        else if (SymbolKey.IsThreshold())
          result += SuiteProps.ResourceEnumString(SymbolKey.ToThresholdType(), UseShortNames);
        else if (SymbolKey.SymbolType() != global::Common.Interfaces.Enums.SymbolKey.Undefined)
          result += SuiteProps.ResourceEnumString(SymbolKey.SymbolType(), UseShortNames);
        else if (SymbolKey.ToStatus() != AudStatus.Undefined)
          result += SuiteProps.ResourceEnumString(SymbolKey.ToStatus(), UseShortNames);

        if (SymbolKey.IsMasked())
          result += "\u2009" + Resources.Masked;
        // With alternative masking, the suffix names the opposite state: a masked key says it also
        // has an unmasked variant, and vice versa.
        if (SymbolKey.HaveAltMasking())
          result += "\u2009" + (SymbolKey.IsMasked() ? Resources.HasUnmasked : Resources.HasMasked);

        if (SymbolKey.IsAided())
          result += "\u2009" + Resources.Aided;

        return result;
      }
    }

    /// <summary>
    /// Slots are indexed by the earside index of the ear flag; ears for which no element was
    /// created stay null.
    /// </summary>
    public AudioSymbolViewModel[] Symbols { get; set; } = new AudioSymbolViewModel[3];
  }


  public class AudioSymbolsViewModel : PropertyChangeHelper
  {
    /// <summary>
    /// Used when SymbolSize is null.
    /// </summary>
    private const int c_DefaultSymbolSize = 12;
    private readonly ISymbolManager m_symbolManager;
    private List<AudioSymbolLineViewModel> m_audioSymbols;
    private SymbolKey? m_includeMask;
    private SymbolKey? m_excludeMask;
    private bool m_useShortNames;

    public AudioSymbolsViewModel()
    {
      m_symbolManager = SeldavexServiceProvider.Resolve<ISymbolManager>();
      AddWeakPropertyChangeHandler(m_symbolManager, OnSymbolManagerPropertyChanged);
      // Falls back to false when the general settings are unavailable.
      ReverseEars = SuiteProps.GetSetting<global::Common.Config.TestSettings.GeneralSettings>()?.SwitchDualGraphs ?? false;
    }

    public double? SymbolSize { get; set; }
    public bool HideBorder { get; set; }

    public SymbolKey? IncludeMask
    {
      get => m_includeMask;
      set
      {
        if(this.SetProperty(value, ref m_includeMask))
          CreateSymbols();
      }
    }

    public SymbolKey? ExcludeMask
    {
      get => m_excludeMask;
      set
      {
        if (this.SetProperty(value, ref m_excludeMask))
          CreateSymbols();
      }
    }

    public bool ReverseEars { get; set; }

    public bool UseShortNames
    {
      get => m_useShortNames;
      set
      {
        // AudioSymbols is notified even when the value did not change, so bindings reread the list
        // either way.
        if (SetProperty(value, ref m_useShortNames))
          CreateSymbols();
        this.OnPropertyChanged(nameof(AudioSymbols));
      }
    }

    /// <summary>
    /// Every ExcludeMask bit must be absent and every IncludeMask bit present. With ExcludeMask =
    /// IsMasked, AirthresholdKind|IsMasked|Right is rejected. With IncludeMask = IsMasked|Right,
    /// only keys carrying both bits pass.
    /// </summary>
    private bool Validate(SymbolKey key)
    {
      if (ExcludeMask.HasValue && (key & ExcludeMask.Value) != SymbolKey.Undefined)
        return false;

      if (IncludeMask.HasValue && (key & IncludeMask.Value) != IncludeMask.Value)
        return false;

      return true;
    }

    private AudioSymbolLineViewModel CreateSymbolLine(SymbolKey baseKey)
    {
      AudioSymbolLineViewModel line = null;
      foreach (var earsideKey in new[] {SymbolKey.Right, SymbolKey.Left, SymbolKey.Both})
      {
        var symbolKey = baseKey | earsideKey;
        if (!Validate(symbolKey))
          continue;

        // The manager may substitute another key; such fallbacks are skipped so a row shows only
        // symbols defined for the requested key.
        var symbol = m_symbolManager.GetSymbol(symbolKey, out var newKey);
        if (newKey != symbolKey)
          continue;

        var element = symbol?.CreateUiElement(size: SymbolSize ?? c_DefaultSymbolSize);
        if (element == null)
          continue;

        // The row is created lazily, so it returns null when no ear produced an element, and
        // CreateSymbols then omits it.
        if (line == null)
        {
          line = new AudioSymbolLineViewModel
          {
            SymbolKey = baseKey,
            UseShortNames = UseShortNames,
          };
        }

        line.Symbols[earsideKey.ToEarside().Index()] = new AudioSymbolViewModel() { SymbolKey = symbolKey, UIElement = element };
      }
      return line;
    }

    /// <summary>
    /// Order of the _Add calls is the order of rows in the legend. The result replaces the cached
    /// list; callers raise the AudioSymbols notification themselves where they need it.
    /// </summary>
    private List<AudioSymbolLineViewModel> CreateSymbols()
    {
      var audioSymbols = new List<AudioSymbolLineViewModel>();

      void _Add(SymbolKey key)
      {
        var line = CreateSymbolLine(key);
        if (line != null)
          audioSymbols.Add(line);
      }

      _Add(SymbolKey.AirthresholdKind);
      _Add(SymbolKey.AirthresholdKind | SymbolKey.IsMasked);
      _Add(SymbolKey.AirthresholdKind | SymbolKey.StatusNotHeard);
      _Add(SymbolKey.AirthresholdKind | SymbolKey.StatusNotHeard | SymbolKey.IsMasked);
      _Add(SymbolKey.AirthresholdKind | SymbolKey.UnmaskableKind);
      foreach (var kind in new[] { SymbolKey.BonethresholdKind, SymbolKey.UCL })
        _Add(kind);

      _Add(SymbolKey.MCL);

      foreach (var kind in new[] { SymbolKey.IsAided, SymbolKey.Noise, SymbolKey.SpeechBanana})
        _Add(kind | SymbolKey.Undefined);

      m_audioSymbols = audioSymbols;
      return m_audioSymbols;
    }

    private void OnSymbolManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case nameof(ISymbolManager.CurrentSymbolSet):
          CreateSymbols();
          OnPropertyChanged(nameof(AudioSymbols));
          break;
      }
    }

    public IList<AudioSymbolLineViewModel> AudioSymbols => m_audioSymbols ?? (m_audioSymbols = CreateSymbols());
  }
}
