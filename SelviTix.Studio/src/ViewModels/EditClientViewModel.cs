/*
 * Backs a dialog that creates a new client or edits an existing one. It works on a separate client
 * object taken from the database of the owning selector. The constructor builds the OK and Cancel
 * buttons and assigns Client, whose setter subscribes to the client's property changes. Each
 * change marks the data dirty and calls Update, and OK stays enabled only while both names are
 * filled and something has changed. Closing with OK or Execute either saves the new client and
 * adds it to the database, or copies the working client back into the edited one and saves that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.ViewModels
{
    internal class EditClientViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// The client passed in for editing; null means the dialog creates a new client.
        /// </summary>
        private IClient m_editClient;
        /// <summary>
        /// Working client bound to the view; edits land here first.
        /// </summary>
        private IClient m_client;

        private readonly ClientSelectorViewModel m_clientSelectorViewModel;

        /// <summary>
        /// Set by the first property change of the working client and never cleared here, so an
        /// untouched dialog keeps OK disabled.
        /// </summary>
        private bool m_dirtyData;

        private readonly List<Gender> m_genders = new List<Gender>
        {
            Gender.Male, Gender.Female, Gender.Other
        };

        public EditClientViewModel(ClientSelectorViewModel clientSelectorViewModel, IClient editClient)
        {
            m_clientSelectorViewModel = clientSelectorViewModel;
            m_editClient              = editClient;

            m_buttons = new List<DialogButton>()
                        {
                            new DialogButton(ButtonType.OK, IsActionButtonEnabled),
                            new DialogButton(ButtonType.Cancel)
                        };

            var newClient = Database.CreateClient();
            // Database is read through the selector, so the selector must already expose it. When
            // editing, the working Client is the value returned by editClient.Clone(newClient), so
            // dialog edits go to that object until Close pushes them back.
            Client = editClient == null ? newClient : (IClient)editClient.Clone(newClient);

            Title = Resources.Client;
        }

        private IDatabase Database { get { return m_clientSelectorViewModel.Database; } }

        /// <summary>
        /// OK is enabled only if the names validate and at least one property of the working client
        /// has changed since it was assigned.
        /// </summary>
        private bool IsActionButtonEnabled()
        {
            if (!ValidateClient())
                return false;

            return m_dirtyData;
        }

        private void OnClientPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_dirtyData = true;
            Update();
        }

        public IClient Client
        {
            get { return m_client; }
            // Moves the PropertyChanged subscription from the old client to the new one, so only
            // the current client marks the dialog dirty; assigning the same instance does nothing.
            private set
            {
                if (m_client == value)
                    return;

                if (m_client != null)
                    m_client.PropertyChanged -= OnClientPropertyChanged;

                m_client = value;

                if (m_client != null)
                    m_client.PropertyChanged += OnClientPropertyChanged;

                OnPropertyChanged();
                Update();
            }
        }

        /// <summary>
        /// A client is valid when it exists and both FirstName and LastName are non-empty; no other
        /// fields are checked.
        /// </summary>
        private bool ValidateClient()
        {
            if (Client == null)
                return false;

            if (string.IsNullOrEmpty(Client?.FirstName))
                return false;
            if (string.IsNullOrEmpty(Client?.LastName))
                return false;

            return true;
        }

        public List<Gender>                Genders      => m_genders;
        /// <summary>
        /// Date range for the date picker: if the current year is Y, it starts on January 1 of Y
        /// minus 60 and ends at the current moment.
        /// </summary>
        public DateTime                    DisplayDate    => new DateTime(DateTime.Now.Year - 60,1,1);
        public DateTime                    DisplayDateEnd => DateTime.Now;

        /// <summary>
        /// Fixed list of three countries with ids 1 to 3, built in code rather than read from the
        /// database.
        /// </summary>
        private List<Country> m_countryList = new List<Country>()
        {
            new Country()
            {
                CountryName = "USA",
                CountryId   = 1
            },
            new Country()
            {
                CountryName = "GERMANY",
                CountryId   = 2
            },
            new Country()
            {
                CountryName = "POLAND",
                CountryId   = 3
            }
        };

        public List<Country> CountryList
        {
            get
            {
                return m_countryList;
            }
            set
            {
                SetProperty(value, ref m_countryList);
            }
        }

        public override void Close(ButtonType buttonType = ButtonType.Close)
        {
            switch (buttonType)
            {
                case ButtonType.OK:
                case ButtonType.Execute:
                    // An invalid client leaves the dialog open, because returning here skips
                    // base.Close.
                    if (!ValidateClient())
                        return;

                    // A new client is saved and then registered with the database. An edited
                    // client has the working values copied into the original through Clone, and
                    // then the original is saved.
                    if (m_editClient == null)
                    {
                        if (Client != null)
                        {
                            Client.Save();
                            Database.AddClient(Client);
                        }
                    }
                    else
                    {
                        if (Client != null)
                        {
                            Client.Clone(m_editClient);
                            m_editClient.Save();
                        }
                    }
                    break;
            }

            // Cancel, Close and every other button type skip saving and only close.
            base.Close(buttonType);
        }

        protected override FrameworkElement GenerateView()
        {
            return new EditClientView(this);
        }
    }
}
