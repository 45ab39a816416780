/*
 * Builds the module's setup dialog. The constructor puts three tabs at index 0 of the base class's
 * tab list, one after another, so they end up in the order General, fitting, Signals, ahead of any
 * tabs already in m_setupTabs. The General tab combines the general, free-field speaker and
 * measurement settings with one or two speaker-calibration choice lists. Each list is filtered by
 * output type from the core's calibration manager. The nested converter uses the same manager to
 * translate between the stored Guid id and the calibration object the list shows. The first tab is
 * selected at the end.
 */
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Common;
using Common.Icons;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Setup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class RemGeneralSetupViewModel : GeneralModuleSetup
    {
        /// <summary>
        /// baseViewModel falls back to remViewModel, and the help topic name falls back to "Rem".
        /// </summary>
        public RemGeneralSetupViewModel(ShownTestSettings shownTestSettings, BaseRemViewModel remViewModel, BaseModuleViewModel baseViewModel = null, IList<ISettings> signalSettings = null, string name = null)
            : base(shownTestSettings, baseViewModel ?? remViewModel, MakeHelpTopic(name ?? "Rem"))
        {
             var settings = remViewModel.RemSettings;
             var core = remViewModel.RemCore;

             // Because every later tab is also inserted at index 0, this Signals tab ends up
             // third. When signalSettings is null it shows the two signal settings of
             // remViewModel.
             m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.Signal_Group, "Signals", new SignalIcon(), signalSettings ?? new List<ISettings>
             {
                remViewModel.SignalSettings,
                remViewModel.ReurSignalSettings,
             }));

            // Inserted after the Signals tab, so the fitting tab ends up second.
            m_setupTabs.Insert(0, new FittingSetupViewModel(remViewModel.FittingSettings, remViewModel.ModuleController));

            // One converter instance serves both choice lists.
            var svc = new SpeakerCalibrationValueConverter(core.SpeakerCalibrationManager);
            var ffSpeakerSettings = settings.GeneralRemSettings.FFSpeakerSettings;

            // The free-field speaker calibration choice lists only calibrations of that output type, with a
            // "(None)" entry.
            var speakerCalibrationSettings = new List<ISettingViewModel>
            {
                new DynamicSettingViewModel<ISpeakerCalibration>(nameof(FFSpeakerSettings.SpeakerCalibrationId), ffSpeakerSettings, true, SettingsViewModelFactory.Resources,
                    new FilteredObservableCollection<ISpeakerCalibration>(core.SpeakerCalibrationManager.SpeakerCalibrations, n => n.OutputType == OutputType.FF), string.Format("({0})", SuiteProps.ResourceStringOrDefault("None"))) {ValueConverter = svc}
            };

            // The second list filters FFAmp calibrations and binds AmplifiedSpeakerCalibrationId.
            // It is added only when amplified free-field output is available.
            if (ffSpeakerSettings.IsAmplifiedFFAvailable)
            {
                speakerCalibrationSettings.Add(
                    new DynamicSettingViewModel<ISpeakerCalibration>(nameof(FFSpeakerSettings.AmplifiedSpeakerCalibrationId), ffSpeakerSettings, true, SettingsViewModelFactory.Resources,
                        new FilteredObservableCollection<ISpeakerCalibration>(core.SpeakerCalibrationManager.SpeakerCalibrations, n => n.OutputType == OutputType.FFAmp), string.Format("({0})", SuiteProps.ResourceStringOrDefault("None"))) { ValueConverter = svc });
            }

            // Inserted last, so the General tab lands at index 0 and is the tab selected below.
            m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new GlobalSettingsIcon(), new List<ISettings>
            {
                remViewModel.GeneralRemSettings,
                ffSpeakerSettings,
                remViewModel.MeasurementSettings
            }, speakerCalibrationSettings));

            SelectedSetupTab = m_setupTabs.FirstOrDefault();
        }

        /// <summary>
        /// Converts between the Guid id kept in the free-field settings and the calibration object
        /// it names.
        /// </summary>
        public class SpeakerCalibrationValueConverter : IValueConverter<ISpeakerCalibration>
        {
            private ISpeakerCalibrationManager m_scManager;

            public SpeakerCalibrationValueConverter(ISpeakerCalibrationManager scManager)
            {
                m_scManager = scManager;
            }
            public ISpeakerCalibration ToValue(object o)
            {
                // o must be a boxed Guid. The object is looked up in the manager, not in a
                // filtered list.
                return m_scManager.GetSpeakerCalibration((Guid)o);
            }

            public object FromValue(ISpeakerCalibration p)
            {
                // Gives null when no calibration is chosen, otherwise the calibration's Guid.
                return p?.Guid;
            }
        }
    }
}
