/*
 * Backs the users setup page. It lists the access manager's users through a filtered collection,
 * tracks one selected user, and exposes commands that open the login dialog in switch, edit, new,
 * elevate or Noah mode. Init runs only from GenerateView, so the filtered list and the
 * access-manager subscription exist only once the view has been built. Changes to the selection
 * and to the access manager both lead to UpdateProperties, which recomputes the auto-login and
 * change-user flags and re-evaluates the command states.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Common.Config.Suite;
using Common.Interfaces.Access;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using SelviTix.Studio.Services;
using System.Windows;
using SelviTix.Studio.Views.Setup;
using Common.Interfaces.Enums;

namespace SelviTix.Studio.ViewModels.Setup
{
    internal class UserSetupViewModel : BaseSuiteSetupPageViewModel
    {
        private readonly MainViewModel m_mainViewModel;
        private readonly ManualCommand m_createUserCommand;
        private readonly ManualCommand m_deleteUserCommand;
        private readonly ManualCommand m_changeUserCommand;
        private readonly ManualCommand m_modifyUserCommand;
        private readonly ManualCommand m_elevateCommand;
        private readonly ManualCommand m_changeNoahUserCommand;
        private IUser m_selectedUser;
        private string m_name;
        private bool m_canChangeAutoLogin;
        private bool m_canChangeUser;
        private FilteredObservableCollection<IUser> m_shownUsers;

        public UserSetupViewModel(MainViewModel mainViewModel)
        {
            m_mainViewModel = mainViewModel;
            // Modifying needs modify rights, a selected user who is not a Noah user, and a highest
            // level at least equal to the selected user's, so nobody can edit a user ranked above
            // them.
            m_modifyUserCommand = new ManualCommand(ModifyUser, () => HighestAccessLevel.CanModifyUser()
                && SelectedUser != null && !SelectedUser.IsNoahUser && HighestAccessLevel >= SelectedUser.HighestAccessLevel);
            m_createUserCommand = new ManualCommand(CreateUser, () => HighestAccessLevel.CanCreateUsers());
            // Deleting uses the same rank rule but blocks the current user instead of Noah users.
            // The rule against deleting the last user of a level is checked inside DeleteUser.
            m_deleteUserCommand = new ManualCommand(DeleteUser, () => HighestAccessLevel.CanModifyUser() && SelectedUser != null
                && SelectedUser != CurrentUser && HighestAccessLevel >= SelectedUser.HighestAccessLevel);
            // Switching and elevating are built without a can-execute check, so UpdateProperties
            // leaves them alone.
            m_changeUserCommand = new ManualCommand(ChangeUser);
            m_elevateCommand = new ManualCommand(ElevateUser);
            m_changeNoahUserCommand = new ManualCommand(ChangeNoahUser, () => HighestAccessLevel.CanModifyUser());

        }

        private void Init()
        {
            AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;
            // Hidden users are listed only when the highest access level is Supervisor or above.
            // The filter reads the level when Update is called, so a level change needs
            // RefreshUsers to take effect.
            m_shownUsers = new FilteredObservableCollection<IUser>(AccessManager.Users, (user) => !user.Hidden || HighestAccessLevel >= AccessLevel.Supervisor);
            // Unless CurrentUser is null, this differs from the initial null selection, so the
            // setter runs UpdateProperties and gives the flags and command states their first
            // values.
            SelectedUser = CurrentUser;
        }

        private void UpdateProperties()
        {
            // Auto-login can be changed only for a non-Noah current user whose highest level is
            // above User.
            CanChangeAutoLogin = !CurrentUser.IsNoahUser && AccessManager.HighestAccessLevel > AccessLevel.User;
            CanChangeUser = !CurrentUser.IsNoahUser;

            // Only these four commands depend on the selection or on access level, so only they
            // are re-evaluated here.
            m_createUserCommand.Update();
            m_deleteUserCommand.Update();
            m_modifyUserCommand.Update();
            m_changeNoahUserCommand.Update();
        }

        public void RefreshUsers()
        {
            // The selection is remembered by Guid so it can be found again after the filter is
            // re-applied. If that user is now hidden or no longer exists, FirstOrDefault returns
            // null and the selection is cleared.
            var guid = SelectedUser?.Guid;
            m_shownUsers.Update();
            SelectedUser = m_shownUsers.FirstOrDefault(u => u.Guid == guid);
        }

        #region Event Handlers

        private void ChangeUser()
        {
            UserLoginViewModel viewModel = new UserLoginViewModel(LoginViewMode.SwitchUser, AccessManager, SelectedUser);
            m_mainViewModel.DialogHelper.ShowDialog(viewModel);
        }

        private void ModifyUser()
        {
            UserLoginViewModel viewModel = new UserLoginViewModel(LoginViewMode.EditUser, AccessManager, SelectedUser);
            m_mainViewModel.DialogHelper.ShowDialog(viewModel);
        }

        private void CreateUser()
        {
            UserLoginViewModel viewModel = new UserLoginViewModel(LoginViewMode.NewUser, AccessManager, null);
            m_mainViewModel.DialogHelper.ShowDialog(viewModel);
        }

        private void ElevateUser()
        {
            UserLoginViewModel viewModel = new UserLoginViewModel(LoginViewMode.Elevate, AccessManager, null);
            m_mainViewModel.DialogHelper.ShowDialog(viewModel);
        }

        private void ChangeNoahUser()
        {
            UserLoginViewModel viewModel = new UserLoginViewModel(LoginViewMode.NoahUser, AccessManager, null);
            m_mainViewModel.DialogHelper.ShowDialog(viewModel);
        }

        private void DeleteUser()
        {
            //Disallow deleting the last user with the same access level
            if (!m_shownUsers.Any((u) => u != m_selectedUser && u.HighestAccessLevel == m_selectedUser.HighestAccessLevel))
            {
                SuiteProps.WarningMessageBox("Cannot delete last user with the same access level");
                return;
            }

            if (SuiteProps.QuestionMessageBox(string.Format(Resources.User_DeleteUserPrompt, m_selectedUser.Name), Resources.Delete, MessageBoxButton.YesNo))
            {
                // The index is read before deletion so the selection moves to the user that shifts
                // into the same slot. If the deleted user was last, the new last user is chosen
                // instead. For example, deleting index 2 of 3 users leaves Count at 2, so Last()
                // is picked.
                int index = AccessManager.Users.IndexOf(m_selectedUser);
                AccessManager.DeleteUser(m_selectedUser);
                SelectedUser = (index >= AccessManager.Users.Count) ? AccessManager.Users.Last() : AccessManager.Users[index];
            }
        }

        private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only current-user and highest-level changes are handled. A new current user also
            // becomes the selection before the flags are recomputed.
            switch (args.PropertyName)
            {
                case nameof(AccessManager.CurrentUser):
                    SelectedUser = CurrentUser;
                    UpdateProperties();
                    break;

                case nameof(AccessManager.HighestAccessLevel):
                    UpdateProperties();
                    break;
            }
        }

        #endregion

        public IUser CurrentUser => AccessManager.CurrentUser;

        public AccessLevel CurrentAccessLevel => AccessManager.CurrentAccessLevel;

        public AccessLevel HighestAccessLevel => AccessManager.HighestAccessLevel;

        public IUser SelectedUser
        {
            get => m_selectedUser;
            set
            {
                // Assigning the same user again raises no notification and re-evaluates no
                // commands. Name keeps its previous value when the selection becomes null.
                if (value == m_selectedUser)
                    return;
                m_selectedUser = value;
                if (m_selectedUser != null)
                    Name = m_selectedUser.Name;
                OnPropertyChanged(nameof(SelectedUser));
                UpdateProperties();
            }
        }

        public ManualCommand CreateUserCommand => m_createUserCommand;

        public ManualCommand ChangeUserCommand => m_changeUserCommand;

        public ManualCommand ModifyUserCommand => m_modifyUserCommand;

        public ManualCommand DeleteUserCommand => m_deleteUserCommand;

        public ManualCommand ElevateCommand => m_elevateCommand;

        public ManualCommand ChangeNoahUserCommand => m_changeNoahUserCommand;

        public string Name
        {
            get => m_name;
            set => SetProperty(value, ref m_name);
        }

        public bool CanChangeAutoLogin
        {
            get => m_canChangeAutoLogin;
            private set => SetProperty(value, ref m_canChangeAutoLogin);
        }

        public bool CanChangeUser
        {
            get => m_canChangeUser;
            private set => SetProperty(value, ref m_canChangeUser);
        }

        public bool ShowNoahUser => NoahControl.IsNoahAvailable;

        public IObservableCollection<IUser> ShownUsers => m_shownUsers;

        protected override FrameworkElement GenerateView()
        {
            // Init is called here rather than in the constructor, so the user list and the
            // access-manager subscription are set up only when the view is built.
            Init();
            return new UserSetupView(this);
        }

        public override string AccessLevelName => "SuiteUsers";

        public override string ToString()
        {
            return Resources.Users;
        }

        public SuiteSettings SuiteSettings => SuiteProps.GetSetting<SuiteSettings>();
    }
}
