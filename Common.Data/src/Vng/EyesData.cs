/*
 * Bundles one timestamped frame: left and right eye samples, an optional target, an optional state
 * value and optional image bytes. Indexers and the Get/Set methods choose an eye by EyeSide.
 * Json.NET omits Target, Bitmap and State while they are null.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;

namespace Common.Data.Vng {
  
  public class EyesData : ICloneable {

    public EyesData() { }

    public EyesData(EyesData eyesData) {
      // Shares the Left, Right, Target and Bitmap references with the source; Clone gives
      // independent eye samples.
      DateTime = eyesData.DateTime;

      Left = eyesData.Left;
      Right = eyesData.Right;

      Target = eyesData.Target;
      State = eyesData.State;

      Bitmap = eyesData.Bitmap;

    }

    public DateTime DateTime { get; set; }

    public EyeData Left { get; set; }

    public EyeData Right { get; set; }

    /// <summary>
    /// Reading returns Left only for Left and Right for any other value; writing sets Right only
    /// for Right and Left for any other value.
    /// </summary>
    public EyeData this[int eye] { get => eye == (int) EyeSide.Left ? Left : Right; set {
        if (eye == (int) EyeSide.Right) Right = value;
        else Left = value;
      }
    }
    public EyeData this[EyeSide eye] { get => eye == EyeSide.Left ? Left : Right; set {
        if (eye == EyeSide.Right) Right = value;
        else Left = value;
      }
    }

    public EyeData GetEyeData(int eye) => eye == (int)EyeSide.Left ? Left : Right;

    public EyeData GetEyeData(EyeSide eye) => eye==EyeSide.Left ? Left : Right;

    /// <summary>
    /// Left for the Left value, Right for any other.
    /// </summary>
    public void SetEyeData(int eye, EyeData eyeData) {
      if (eye == (int) EyeSide.Left) Left = eyeData;
      else Right = eyeData;
    }

    public byte[] Bitmap { get; set; }

    public TargetData Target { get; set; }

    public Nullable<float> State { get; set; }

    public long Ticks() => DateTime.Ticks;

    /// <summary>
    /// DateTime ticks are 100 ns each, so dividing by 10,000 gives milliseconds; 25,000,000 ticks
    /// give 2,500 ms.
    /// </summary>
    public double Milliseconds() => Ticks() / 10000d;

    /// <summary>
    /// Left and Right are cloned without null checks, so both must be set. Target may be null, and
    /// the Bitmap array is shared rather than copied.
    /// </summary>
    public virtual object Clone() {
      return new EyesData() {
        DateTime = DateTime,
        
        Bitmap = Bitmap,

        Left = (EyeData)Left.Clone(),
        Right = (EyeData) Right.Clone(),

        Target = (TargetData) Target?.Clone(),
        State = State
      };
    }

    public bool ShouldSerializeTarget() => Target != null;

    public bool ShouldSerializeBitmap() => Bitmap != null;

    public bool ShouldSerializeState() => State!=null;



  }
}
