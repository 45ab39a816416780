namespace Seldavex.MvvmTools.Interfaces;

public enum ButtonType
{
    /// <summary>
    /// Undefined is zero, so default(ButtonType) reads as Undefined.
    /// </summary>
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
    /// <summary>
    /// Values are implicit, so inserting a member renumbers all following ones.
    /// </summary>
    Custom1,
    Custom2,
    Custom3,
    Custom4,
    Custom5
}
