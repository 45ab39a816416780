/*
 * Keeps a stack of open dialog view models that are presented as one dialog. Show adds a model
 * only if setting its IsShown sticks, and Close removes it. The last model added is the top one:
 * it receives keys and is the one CloseTopDialog closes. Subscribing to each model's
 * PropertyChanged removes a model that hides itself and keeps NoClose in step with
 * DisableSystemClose. IsShown stays true while any model is open.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
  /// <summary>
  /// Manage multiple dialogs and give the impression that they are all one dialog
  /// </summary>
  public class DialogViewModel : PropertyChangeHelper
  {
    private readonly GenericManualCommand<IDialogViewModel> m_closeCommand;
    private readonly AsyncObservableCollection<IDialogViewModel> m_viewModels = new AsyncObservableCollection<IDialogViewModel>();
    private bool m_isShown;

    #region Constructors

    public DialogViewModel()
    {
      m_closeCommand = new GenericManualCommand<IDialogViewModel>(model => { Close(model); });
    }

    #endregion

    public bool IsShown
    {
      get => m_isShown;
      private set => SetProperty(value, ref m_isShown);
    }

    #region Show/Close

    public bool Show(IDialogViewModel viewModel)
    {
      // Setting IsShown runs the model's init. If the model refuses, nothing is added or
      // subscribed.
      viewModel.IsShown = true;
      if (!viewModel.IsShown)
        return false;

      ViewModels.Add(viewModel);
      viewModel.PropertyChanged += OnViewModelPropertyChanged;

      OnPropertyChanged(nameof(NoClose));
      IsShown = true;
      return true;
    }

    public void Close(IDialogViewModel viewModel, ButtonType buttonType = ButtonType.Close)
    {
      // A model that is not in the list, such as one closed twice, is ignored.
      if (ViewModels.FirstOrDefault(x => x == viewModel) == null)
        return;

      ViewModels.Remove(viewModel);
      // Unsubscribing before hiding stops the model's own IsShown notification from calling Close
      // again.
      viewModel.PropertyChanged -= OnViewModelPropertyChanged;
      viewModel.IsShown = false;

      OnPropertyChanged(nameof(NoClose));
      if (ViewModels.Count == 0)
        IsShown = false;
    }

    public void CloseTopDialog()
    {
      if (m_viewModels.Count > 0)
        Close(m_viewModels.Last());
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case nameof(IDialogViewModel.IsShown):
          if (((IDialogViewModel)sender).IsShown == false)
            Close((IDialogViewModel)sender);
          break;
        case nameof(IDialogViewModel.DisableSystemClose):
          OnPropertyChanged(nameof(NoClose));
          break;
      }
    }

    #endregion

    /// <summary>
    /// One or more of the open view models has requested that a close is hidden
    /// </summary>
    public bool NoClose => ViewModels.Any(d => d.DisableSystemClose);

    #region Close

    public bool HandleKeyDown(System.Windows.Input.Key key, bool repeat)
    {
      // Only the top dialog sees keys. With no dialogs open, the key is reported as unhandled.
      return ViewModels.LastOrDefault()?.HandleKeyDown(key, repeat) ?? false;
    }
    public bool HandleKeyUp(System.Windows.Input.Key key)
    {
      return ViewModels.LastOrDefault()?.HandleKeyUp(key) ?? false;
    }

    #endregion

    #region Commands

    public GenericManualCommand<IDialogViewModel> CloseCommand => m_closeCommand;

    #endregion

    #region Public properties

    /// <summary>
    /// Each open model's CanClose must accept Undefined. With no models open, the result is true.
    /// </summary>
    public bool CanClose => ViewModels?.All(vm => vm.CanClose(ButtonType.Undefined)) != false;
    public IObservableCollection<IDialogViewModel> ViewModels => m_viewModels;

    public System.Windows.Input.ICommand HelpCommand
    {
      get
      {
        // The first model with a help command wins, which is the bottom-most one and not the top
        // dialog.
        var result = m_viewModels.FirstOrDefault(v => v.HelpCommand != null);
        return result?.HelpCommand;
      }
    }

    #endregion
  }
}
