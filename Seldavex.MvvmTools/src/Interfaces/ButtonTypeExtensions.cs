namespace Seldavex.MvvmTools.Interfaces;

/// <summary>
/// The same rules as for the ButtonType of Helpers.Interfaces, whose members carry the same values.
/// </summary>
public static class ButtonTypeExtensions
{
    public static bool IsCancel(this ButtonType buttonType)
    {
        return Helpers.Interfaces.ButtonTypeExtensions.IsCancel((Helpers.Interfaces.ButtonType)(int)buttonType);
    }

    public static bool IsOK(this ButtonType buttonType)
    {
        return !IsCancel(buttonType);
    }
}
