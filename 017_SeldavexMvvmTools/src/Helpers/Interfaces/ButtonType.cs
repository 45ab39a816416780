using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    /// <summary>
    /// Identifies the button a dialog was closed with; Undefined is used to ask CanClose without a
    /// specific button.
    /// </summary>
    public enum ButtonType
    {
        Undefined,
        Close,
        Cancel,
        OK,
        Yes,
        No,
        Accept,
        Apply,
        Select,
        Refresh,
        Continue,
        SetAsDefault,
        Load,
        Save,
        SaveAs,
        Import,
        Export,
        Browse,
        Open,
        Add,
        Remove,
        Delete,
        Clear,
        ClearAll,
        Change,
        Modify,
        New,
        Create,
        Show,
        View,
        Hide,
        Start,
        Stop,
        Login,
        Setup,
        Information,
        Exit,
        Skip,
        SkipAll,
        Left,
        Right,
        Both,
        Custom1,
        Custom2,
        Custom3,
        Custom4,
        Custom5
    }
}
