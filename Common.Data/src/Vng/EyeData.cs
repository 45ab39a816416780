/*
 * Defines a 2D float point and a per-eye gaze sample built on it. EyePoint stores X and Y and has
 * copy, narrowing and rounding helpers. EyeData adds a blink flag and EyeStates bit flags, and
 * each Clone returns a new object of its own type.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;

namespace Common.Data.Vng {

  public class EyePoint:ICloneable {

    public float X { get; set; }
    public float Y { get; set; }

    public EyePoint() { }
    public EyePoint(EyePoint p) {
      X = p.X;
      Y = p.Y;
    }
    public EyePoint(float x, float y) {
      X = x;
      Y = y;
    }

    /// <summary>
    /// Doubles are narrowed to float, so precision beyond float is lost.
    /// </summary>
    public EyePoint(double x, double y) {
      X = (float)x;
      Y = (float)y;
    }

    /// <summary>
    /// Y stays at 0.
    /// </summary>
    public EyePoint(float x) {
      X = x;
    }

    /// <summary>
    /// Rounds both coordinates to n decimals, with halves rounded away from zero; Round(1) turns
    /// (2.25, -2.25) into (2.3, -2.3).
    /// </summary>
    public void Round(int n = 0) {
      X = (float)Math.Round(X, n, MidpointRounding.AwayFromZero);
      Y = (float)Math.Round(Y, n, MidpointRounding.AwayFromZero);
    }

    public virtual object Clone() => 
      new EyePoint(X,Y);

    public override string ToString() => 
      string.Format("({0}:{1})",X,Y);



  }

  public class EyeData : EyePoint, ICloneable {

    public EyeData() {}
    public EyeData(EyePoint point, bool isBlinking = false, EyeStates eyeStates = EyeStates.None) {
      X = point.X;
      Y = point.Y;

      IsBlinking = isBlinking;
      EyeState = eyeStates;

    }

    public EyeData(EyeData eyeData) {

      X = eyeData.X;
      Y = eyeData.Y;
      IsBlinking = eyeData.IsBlinking;
      EyeState = eyeData.EyeState;
    }

    public EyeData(float x, float y, bool isBlinking = false, EyeStates eyeState = EyeStates.None) {

      X = x;
      Y = y;
      IsBlinking = isBlinking;
      EyeState = eyeState;

    }
    
    public bool IsBlinking { get; set; }

    public EyeStates EyeState { get; set; }

    [Obsolete]
    public EyePoint Angle { get => this; set {
        X = value.X;
        Y = value.Y;
      }
    }

    /// <summary>
    /// Json.NET checks this and never writes Angle, though Angle can still be read from input.
    /// </summary>
    public bool ShouldSerializeAngle() => false;

    public override object Clone() =>
      new EyeData(X, Y, IsBlinking, EyeState);

    /// <summary>
    /// IsBlinking is written only when true, so a missing value loads as false.
    /// </summary>
    public bool ShouldSerializeIsBlinking() => IsBlinking;
    

  }

  
}
