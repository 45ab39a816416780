/*
 * Keeps a stack of dialog view models shown over a window, in show order with the newest last.
 * Show asks a dialog to become shown, registers it and subscribes to its property changes. Close
 * undoes those steps, and a dialog that sets its own IsShown to false is closed through that
 * subscription. IsShown stays true while at least one dialog remains, and key input goes only to
 * the newest dialog. NoClose, CanClose and HelpCommand are derived from all open dialogs.
 */
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Interfaces;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class DialogViewModel : PropertyChangeHelper
    {
        private bool m_isShown;
        private bool m_isWindowed;
        private readonly GenericManualCommand<IDialogViewModel> m_closeCommand;
        private readonly AsyncObservableCollection<IDialogViewModel> m_viewModels = new AsyncObservableCollection<IDialogViewModel>();

        public DialogViewModel()
        {
            m_closeCommand = new GenericManualCommand<IDialogViewModel>(model => Close(model));
        }

        public bool IsShown
        {
            get => m_isShown;
            private set => SetProperty(value, ref m_isShown);
        }

        public bool IsWindowed
        {
            get => m_isWindowed;
            set => SetProperty(value, ref m_isWindowed);
        }

        public bool Show(IDialogViewModel viewModel)
        {
            viewModel.IsShown = true;
            // If the dialog's IsShown setter does not take effect, nothing is registered and the
            // caller gets false.
            if (!viewModel.IsShown)
                return false;
            ViewModels.Add(viewModel);
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // NoClose depends on which dialogs are open, so bindings are told to re-read it after
            // each change.
            OnPropertyChanged(nameof(NoClose));
            IsShown = true;
            return true;
        }

        public void Close(IDialogViewModel viewModel, ButtonType buttonType = ButtonType.Close)
        {
            // A dialog that is not in the stack is ignored, so a repeated Close has no effect.
            if (m_viewModels.FirstOrDefault(x => x == viewModel) == null)
                return;
            ViewModels.Remove(viewModel);
            // Unsubscribing before setting IsShown to false keeps that change from re-entering
            // Close through OnViewModelPropertyChanged.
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
                    if (!((IDialogViewModel)sender).IsShown)
                        Close((IDialogViewModel)sender);
                    break;

                case nameof(IDialogViewModel.DisableSystemClose):
                    OnPropertyChanged(nameof(NoClose));
                    break;
            }
        }

        public bool NoClose => m_viewModels.Any(d => d.DisableSystemClose);

        public bool HandleKeyDown(Key key, bool repeat) => m_viewModels.LastOrDefault()?.HandleKeyDown(key, repeat) ?? false;

        public bool HandleKeyUp(Key key) => m_viewModels.LastOrDefault()?.HandleKeyUp(key) ?? false;

        public GenericManualCommand<IDialogViewModel> CloseCommand => m_closeCommand;

        /// <summary>
        /// With no dialogs open, All returns true.
        /// </summary>
        public bool CanClose => ViewModels?.All(vm => vm.CanClose(ButtonType.Undefined)) ?? true;

        public IObservableCollection<IDialogViewModel> ViewModels => m_viewModels;

        /// <summary>
        /// Takes the help command from the oldest open dialog that has one, not from the top
        /// dialog.
        /// </summary>
        public ICommand HelpCommand => m_viewModels.FirstOrDefault(v => v.HelpCommand != null)?.HelpCommand;
    }
}
