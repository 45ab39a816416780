/*
 * Base view model for a REM curve: it holds the ear side, display name and dot/bin display flags,
 * and exposes its REM data as the base CurveData. Subclasses supply frequencies and levels and may
 * set the curve processor, whose curve type feeds ToDescription, which ToString also returns.
 */
using System;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.ViewModels.Rem {
  public abstract class BaseRemCurveViewModel : BaseCurveViewModel, IRemCurveViewModel {
    #region Constructors

    /// <summary>
    /// Both arguments are optional; a null name makes ToDescription start with an empty prefix,
    /// since C# concatenation treats null as empty.
    /// </summary>
    public BaseRemCurveViewModel( Earside earside = Earside.None, string name = null ) {
      m_earside = earside;
      m_name = name;
      m_lineThickness = 2.0;
    }

    #endregion

    #region Properties

    public virtual BaseRemCurveData BaseRemCurveData { get; }

    public virtual ProbePoint[] DataPoints { get; }

    public override ICurveData CurveData => BaseRemCurveData;

    public abstract double[] Frequencies { get; }

    public abstract double[] Levels { get; }

    public virtual Earside Earside => m_earside;

    /// <summary>
    /// Null propagation yields null when the data, its conditions or the level is missing.
    /// </summary>
    public double? SignalLevel => BaseRemCurveData?.Conditions?.SignalLevel;

    public virtual bool ShowDots {
      get => m_showDots;
      set => SetProperty( value, ref m_showDots );
    }

    public virtual bool IsDashed => false;

    public virtual bool IsBins {
      get => m_isBins;
      set => SetProperty( value, ref m_isBins );
    }

    public virtual string Name => m_name;

    protected virtual RemCurveProcessor CurveProcessor { get; set; }

    #endregion

    #region IRemCurveViewModel

    /// <summary>
    /// Returns null without data; otherwise the name, then a colon and the comma-joined localized
    /// signal type (short form on request) and level.
    /// </summary>
    public virtual string ToDescription( bool shortFormat = false ) {
      if ( BaseRemCurveData == null )
        return null;

      string extra = string.Empty;
      var conditions = BaseRemCurveData.Conditions;
      if ( conditions != null ) {
        if ( conditions.SignalType != SignalType.Undefined )
          extra += EnumLocalizationConverter.Convert( conditions.SignalType, shortFormat ? "short" : null );

        if ( conditions.SignalLevel.HasValue ) {
          if ( !string.IsNullOrEmpty( extra ) )
            extra += ", ";
          // Math.Round uses banker's rounding by default, so 64.5 gives 64 and 65.5 gives 66;
          // U+2009 is a thin space.
          extra += string.Format( "{0}\u2009{1}", ( int )Math.Round( conditions.SignalLevel.Value ), Resources.dB );

          // The curve type text is appended only after a level, and skipped when no processor is
          // set.
          string typeText = CurveProcessor?.CurveType.ToText();
          if ( !string.IsNullOrEmpty( typeText ) )
            extra += $"\u2009{typeText}";
        }
      }

      // With an empty extra, the result is just the name, without the colon.
      return Name + ( string.IsNullOrEmpty( extra ) ? "" : ( ":\u2009" + extra ) );
    }

    #endregion

    #region Overrides

    public override string ToString() {
      return ToDescription();
    }

    #endregion

    #region Data

    protected Earside m_earside;
    protected string m_name;
    protected bool m_showDots;
    protected bool m_isBins;

    #endregion
  }
}
