using System.ComponentModel;
using System.Windows.Input;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The hearing aid of the ear being tested, as the shared hearing aid manager keeps it, and the
    /// loading of a stored hearing aid preset for it.
    /// </summary>
    public class HearingAidViewModel : PropertyChangeHelper
    {
        private readonly HearingAidManager m_hearingAidManager;
        private readonly IEarsideController m_earsideController;

        public HearingAidViewModel()
        {
            // The manager registers itself when it is made, so every view model shares one.
            m_hearingAidManager = SuiteProps.Resolve<HearingAidManager>() ?? new HearingAidManager();
            m_hearingAidManager.PropertyChanged += OnHearingAidManagerPropertyChanged;

            m_earsideController = SuiteProps.Resolve<IEarsideController>();
            if (m_earsideController != null)
                m_earsideController.PropertyChanged += OnEarsideControllerPropertyChanged;

            LoadHearingAidCommand = new ManualCommand(LoadHearingAid);
        }

        public IEarsideController EarsideController => m_earsideController;

        private Earside Earside => m_earsideController?.Earside == Earside.Right ? Earside.Right : Earside.Left;

        public HearingAidSettings SelectedHearingAid =>
            Earside == Earside.Right ? m_hearingAidManager.RightHearingAid : m_hearingAidManager.LeftHearingAid;

        public ICommand LoadHearingAidCommand { get; }

        /// <summary>
        /// A preset picked from the stored ones becomes the hearing aid of the ear; in same-earside
        /// mode of both ears.
        /// </summary>
        private void LoadHearingAid()
        {
            var dialog = new LoadItemDialogViewModel<HearingAidSettings>(HearingAidManager.EnumeratePresets());
            var result = SuiteProps.ShowDialog(dialog);
            if ((result == ButtonType.Load || result == ButtonType.Apply) && dialog.SelectedItem != null)
                m_hearingAidManager.SetHearingAid(m_hearingAidManager.IsSameEarside ? Earside.Same : Earside, dialog.SelectedItem);
        }

        private void OnHearingAidManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == (Earside == Earside.Right ? nameof(HearingAidManager.RightHearingAid) : nameof(HearingAidManager.LeftHearingAid)))
                OnPropertyChanged(nameof(SelectedHearingAid));
        }

        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IEarsideController.Earside))
                OnPropertyChanged(nameof(SelectedHearingAid));
        }
    }
}
