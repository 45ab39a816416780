namespace Seldavex.MvvmTools.Interfaces;

/// <summary>
/// Callback signature receiving a view model and a bool named shown.
/// </summary>
public delegate void WindowShownDelegate(object viewModel, bool shown);
