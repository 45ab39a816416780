/*
 * Classifies input channels by source (USB or microphone), by role (reference or probe), by ear
 * side and by module (HIT or REM). Each test compares against a fixed set of InputType values.
 * IsStereo is defined through IsUsb, and GetStereoInputs builds on IsStereo.
 */
namespace Common.Interfaces.Enums
{
  public static class InputTypeExtensions
  {
    public static bool IsUsb(this InputType type)
    {
      return type == InputType.Usb1 || type == InputType.Usb2;
    }

    public static bool IsMicrophone(this InputType type)
    {
      return type == InputType.Mic1 || type == InputType.Mic2;
    }

    /// <summary>
    /// A stereo input expands to both USB inputs, so Usb2 also yields {Usb1, Usb2} in that order.
    /// Any other type returns a one-element array holding itself.
    /// </summary>
    public static InputType[] GetStereoInputs(this InputType type)
    {
      if (type.IsStereo())
      {
        switch (type)
        {
          case InputType.Usb1:
          case InputType.Usb2:
            return new[] { InputType.Usb1, InputType.Usb2 };
        }
      }
      return new[] { type };
    }

    public static bool IsStereo(this InputType type)
    {
      return type.IsUsb();
    }

    public static bool IsReference(this InputType inputType)
    {
      return inputType == InputType.Reference
          || inputType == InputType.RefLeft
          || inputType == InputType.RefRight;
    }

    public static bool IsProbe(this InputType inputType)
    {
      return inputType == InputType.Coupler
          || inputType == InputType.TubeLeft
          || inputType == InputType.TubeRight;
    }

    /// <summary>
    /// Reference and Coupler count as left, so each of the six reference or probe inputs lies on
    /// exactly one side.
    /// </summary>
    public static bool IsLeft(this InputType inputType)
    {
      return inputType == InputType.Reference
          || inputType == InputType.Coupler
          || inputType == InputType.RefLeft
          || inputType == InputType.TubeLeft;
    }

    public static bool IsRight(this InputType inputType)
    {
      return inputType == InputType.RefRight
          || inputType == InputType.TubeRight;
    }

    /// <summary>
    /// IsHit and IsRem split those same six inputs: Coupler and Reference belong to HIT, and the
    /// four Ref and Tube side inputs belong to REM.
    /// </summary>
    public static bool IsHit(this InputType inputType)
    {
      return inputType == InputType.Coupler
          || inputType == InputType.Reference;
    }

    public static bool IsRem(this InputType inputType)
    {
      return inputType == InputType.RefLeft
          || inputType == InputType.RefRight
          || inputType == InputType.TubeLeft
          || inputType == InputType.TubeRight;
    }
  }
}
