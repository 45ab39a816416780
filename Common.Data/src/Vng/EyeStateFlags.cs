namespace Common.Data.Vng {
  /// <summary>
  /// Bit flags describing the quality of one eye sample; values can be combined.
  /// </summary>
  public enum EyeStates {
    None = 0,
    /// <summary>
    /// Требуется переснять кадр
    /// </summary>
    Retake = 1,
    /// <summary>
    /// Перемещение зрачка за пределы экрана (краевой эффект)
    /// </summary>
    OutOfZone = 1 << 1,
    /// <summary>
    /// Неправильное соотношение размеров зрачка вдоль x и y осей
    /// </summary>
    IsStretched = 1 << 2,
    /// <summary>
    /// Моркание
    /// </summary>
    IsBlinking = 1 << 3,
    /// <summary>
    /// Дрожание
    /// </summary>
    IsTremor = 1 << 4,
    /// <summary>
    /// Перемещение
    /// </summary>
    IsShifted = 1 << 5,
    /// <summary>
    /// Размер зрачка выходит за пределы ожидаемых значений
    /// </summary>
    IsPupilOutOfRange = 1 << 6,
    /// <summary>
    /// Разница углов зрачков превышает допустимые значения
    /// </summary>
    IsOutOfDuoPositionLimits = 1 << 7,

    /// <summary>
    /// Mask of every flag that marks a sample unusable; Retake and OutOfZone are not part of it.
    /// </summary>
    IsInvalid = (IsStretched |
                 IsTremor |
                 IsShifted |
                 IsPupilOutOfRange |
                 IsOutOfDuoPositionLimits)
  }

  public static class EyeStatesExtensions {

    /// <summary>
    /// HasFlag with a combined flag is true only when all of its bits are set.
    /// </summary>
    public static bool Test(this EyeStates t, EyeStates flag) =>
      t.HasFlag(flag);
    public static EyeStates Change(this EyeStates t, EyeStates flag, bool state) =>
      state ? t | flag : t & ~flag;
    public static EyeStates Set(this EyeStates t, EyeStates flag) =>
      t | flag;
    public static EyeStates Clear(this EyeStates t, EyeStates flag) =>
      t & ~flag;

    public static bool IsBlinking(this EyeStates t) =>
      t.HasFlag(EyeStates.IsBlinking);

    /// <summary>
    /// Valid unless any invalid bit is set, and a blinking sample always counts as
    /// valid.
    /// </summary>
    public static bool IsValid(this EyeStates t) =>
      (t & EyeStates.IsInvalid) == EyeStates.None || t.IsBlinking();
  }
}
