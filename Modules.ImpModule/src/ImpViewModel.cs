/*
 * The constructor reads the impedance and general settings, takes the hardware manager and
 * registers the tympanometry test and then the reflex test. Everything turns on the ImpSource
 * setter: Activate assigns the manager's selected source, Deactivate assigns null, and while
 * active a change of the manager's selection assigns the new one. Each assignment moves the three
 * event handlers from the old source to the new one, stops or starts the sources and refreshes
 * both commands, whose enabling reads the current source. Curves and reflex lines arrive as plain
 * objects with their ear side, are checked for their type and are passed to their test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Impedance;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Icons;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools;
using Hardware.Impedance.ImpCommon;
using Microsoft.Win32;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.Setup;
using Modules.ImpModule.ViewModels.Reflex;
using Modules.ImpModule.ViewModels.Tymp;
using Seldavex.MvvmTools.Commands;

namespace Modules.ImpModule.ViewModels
{
    /// <summary>
    /// Holds the tympanometry and reflex tests and hands them what the selected impedance source
    /// delivers: each tympanogram and each reflex line goes to the ear's data set of its test.
    /// The source runs only while the module is active.
    /// </summary>
    public class ImpViewModel : BaseModuleViewModel
    {
        private readonly ImpHardwareManager m_impHardwareManager;
        private IImpSource m_impSource;

        public ImpViewModel(Module module) : base(module)
        {
            ImpSettings = m_moduleController.SettingsManager.GetSetting<ImpSettings>();
            GeneralSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
            // The manager's Current instance is reused when one exists, so this view model works
            // on the same manager; a new one is built from the module controller's configuration
            // only when there is none.
            m_impHardwareManager = ImpHardwareManager.Current ?? new ImpHardwareManager(m_moduleController.Configuration);
            // Selection changes are heard for the whole life of the view model, but the handler
            // acts on them only while the module is active.
            m_impHardwareManager.PropertyChanged += OnImpHardwareManagerPropertyChanged;

            TympTestViewModel = new TympTestViewModel(m_moduleController, this);
            ReflexTestViewModel = new ReflexTestViewModel(m_moduleController, this);
            Tests.Add(TympTestViewModel);
            Tests.Add(ReflexTestViewModel);
            ShownTestSettings = ImpSettings.ShownTestSettings;

            // Transfer is offered only when a source is set that does not transfer by itself. Both
            // predicates are only evaluated again on Update, which the ImpSource setter calls on
            // each change of source.
            TransferCommand = new ManualCommand(() => ImpSource?.Transfer(), () => ImpSource != null && !ImpSource.DoesAutoTransfer);
            LoadFileCommand = new ManualCommand(LoadFile, () => ImpSource?.CanLoadFiles == true);
            // Transfer goes with the main actions and loading a file with the extra actions.
            m_actions.Add(new BaseAction(Resources.Transfer, TransferCommand, new LoadFromFileIcon()));
            m_extraActions.Add(new BaseAction(Resources.Load_From, LoadFileCommand, new FolderOpenIcon()));
        }

        public ImpSettings ImpSettings { get; }

        public GeneralSettings GeneralSettings { get; }

        public TympTestViewModel TympTestViewModel { get; }

        public ReflexTestViewModel ReflexTestViewModel { get; }

        public ManualCommand TransferCommand { get; }

        public ManualCommand LoadFileCommand { get; }

        /// <summary>
        /// The source the data comes from; a source that is replaced is stopped and no longer heard.
        /// </summary>
        public IImpSource ImpSource
        {
            get => m_impSource;
            private set
            {
                // Assigning the source already set returns here, so it is not stopped and
                // restarted and its handlers are not attached a second time.
                if (value == m_impSource)
                    return;
                if (m_impSource != null)
                {
                    // The handlers come off before Stop, so nothing the old source raises while
                    // stopping reaches the tests.
                    m_impSource.NewTympCurveReady -= OnNewTympCurveReady;
                    m_impSource.NewReflexLineReady -= OnNewReflexLineReady;
                    m_impSource.Error -= OnImpSourceError;
                    m_impSource.Stop();
                }
                // The field holds the new source before its handlers are attached, so a handler or
                // command predicate run from here on sees it.
                SetProperty(value, ref m_impSource);
                if (m_impSource != null)
                {
                    // The handlers are attached before Start, so a curve delivered as soon as the
                    // source starts is not missed.
                    m_impSource.NewTympCurveReady += OnNewTympCurveReady;
                    m_impSource.NewReflexLineReady += OnNewReflexLineReady;
                    m_impSource.Error += OnImpSourceError;
                    m_impSource.Start();
                }
                // Both predicates read ImpSource, so they are refreshed after each swap, including
                // the swap to null.
                TransferCommand.Update();
                LoadFileCommand.Update();
            }
        }

        private void OnImpHardwareManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // While inactive the change is ignored; the next Activate assigns the selected source
            // anyway.
            if (args.PropertyName == nameof(ImpHardwareManager.SelectedImp) && IsActive)
                ImpSource = m_impHardwareManager.SelectedImp;
        }

        private void OnNewTympCurveReady(Earside earside, object data, DateTime? time)
        {
            // Data of any other type is dropped without notice.
            if (data is TympCurveData curve)
                TympTestViewModel.NewDataAvailable(earside, curve);
        }

        private void OnNewReflexLineReady(Earside earside, object data, DateTime? time)
        {
            if (data is ReflexDataLine line)
                ReflexTestViewModel.NewDataAvailable(earside, line);
        }

        private void OnImpSourceError(string message)
        {
            SuiteProps.ErrorMessageBox(message);
        }

        private void LoadFile()
        {
            // Only reached through LoadFileCommand, whose predicate needs a source that can load
            // files. CheckFileExists makes the dialog refuse names of files that do not exist.
            var ofd = new OpenFileDialog { InitialDirectory = ImpSource.DataPath, Filter = ImpSource.DataFilter, CheckFileExists = true };
            // ShowDialog returns a nullable bool; a cancel and a null result both leave nothing
            // loaded.
            if (ofd.ShowDialog().GetValueOrDefault())
                ImpSource.LoadFile(ofd.FileName);
        }

        /// <summary>
        /// The general page offers the impedance sources that the hardware manager found; the one
        /// chosen is the settings' device, which the manager follows.
        /// </summary>
        protected override ISetup GenerateGeneralSetup()
        {
            var setup = new GeneralModuleSetup(ShownTestSettings, this, null);
            // The device choices are a list copied from AvailableImps when the setup is built, so
            // sources found later show up only in a setup built afterwards.
            setup.SetupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.Hardware_Group, "Hardware", new SettingsIcon(), ImpSettings, new List<ISettingViewModel>
            {
                new ExternalSettingViewModel(nameof(ImpSettings.Device), ImpSettings, SettingsViewModelFactory.Resources, null, m_impHardwareManager.AvailableImps.Cast<object>().ToList())
            }));
            // The hardware tab was inserted at position 0, so the setup opens on it.
            setup.SelectedSetupTab = setup.SetupTabs.First();
            return setup;
        }

        public override void Activate()
        {
            base.Activate();
            // The base is activated first, and only then is the source set and started.
            ImpSource = m_impHardwareManager.SelectedImp;
        }

        public override void Deactivate()
        {
            // The reverse of Activate: the source is stopped and released before the base
            // deactivates.
            ImpSource = null;
            base.Deactivate();
        }
    }
}
