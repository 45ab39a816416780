/*
 * Manages the maintenance settings page that chooses transducers per output type, and keeps the
 * air (AC1) and bone (BC) selections from sharing a transducer. Before the base tab is built, the
 * static FixTransducers makes sure the selection dictionary exists. If nothing is selected yet, it
 * seeds each transducer output with the transducer currently mapped by the core transducer
 * manager. The constructor then subscribes one handler to both the AC1 and BC collections. That
 * handler removes from the other collection whatever the changed one contains.
 */
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services;
using Modules.AudBaseModule.Views;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// Maintenance Page within the settings for Transducer Selection
    /// </summary>
    class MaintenanceSetupTabViewModel : TransducerSetupTabViewModel
    {
        private readonly MaintenanceSettings m_maintenanceSettings;
        private readonly GenericSetupTabViewModel m_setupTab;

        /// <summary>
        /// Set while the handler is running, so a CollectionChanged raised by its own RemoveAll
        /// does not start a second pass.
        /// </summary>
        private bool m_changingCollection;

        public MaintenanceSetupTabViewModel(MaintenanceSettings maintenanceSettings, IAudiometer audiometer)
            : base(maintenanceSettings, audiometer, FixTransducers(maintenanceSettings), SettingsResources.Maintenance_Group, "Maintenance")
        {
            m_maintenanceSettings = maintenanceSettings;

            m_setupTab = new GenericSetupTabViewModel(SettingsResources.Outputs_Group, "Transducers", null, m_maintenanceSettings, null);

            // We should not be able to add air transducer as bone and biceversa
            if (m_maintenanceSettings.SelectedTransducers.TryGetValue(OutputType.AC1, out var airTransducers))
            {
                // AC1 and BC share one handler; it tells them apart by sender.
                airTransducers.CollectionChanged += OnAcCollectionChanged;
            }

            if (m_maintenanceSettings.SelectedTransducers.TryGetValue(OutputType.BC, out var boneTransducers))
            {
                boneTransducers.CollectionChanged += OnAcCollectionChanged;
            }
        }

        protected override bool OutputsFilter(OutputType outputType)
        {
            // Every output type is shown on this page.
            return true;
        }

        /// <summary>
        /// Prevent Selecting Transducer that contains the same element in both Air and Bone Conductor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAcCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Prevent Circular Execution
                if (m_changingCollection)
                {
                    return;
                }
                m_changingCollection = true;

                m_maintenanceSettings.SelectedTransducers.TryGetValue(OutputType.AC1, out var airTransducers);
                m_maintenanceSettings.SelectedTransducers.TryGetValue(OutputType.BC, out var boneTransducers);

                if (airTransducers == null || boneTransducers == null)
                {
                    return;
                }

                // The collection that just changed wins. Adding transducer T to air removes T from
                // bone, and adding it to bone removes it from air.
                if (sender == airTransducers)
                {
                    boneTransducers.RemoveAll(x => airTransducers.Contains(x));
                }
                else
                {
                    airTransducers.RemoveAll(x => boneTransducers.Contains(x));
                }
            }
            finally
            {
                // Set Back To False Regardless
                m_changingCollection = false;
            }
        }

        private static IDictionary<OutputType, IObservableCollection<ITransducer>> FixTransducers(MaintenanceSettings settings)
        {
            // Always Initialize If Needed
            settings.SelectedTransducers ??= new Dictionary<OutputType, IObservableCollection<ITransducer>>();

            // We Already Have Some Transducers Selected
            if (settings.SelectedTransducers.Values.Any(x => x.Any()))
            {
                settings.Cleanup();
                return settings.SelectedTransducers;
            }

            // When no IAudCore is resolved, the loop still adds empty collections but seeds
            // nothing.
            var transducerManager = SeldavexServiceProvider.Resolve<IAudCore>()?.TransducerManager;
            ITransducer transducer = null;

            // Add Output Types Map When Not available, works with new settings key and outputs
            foreach (var outputType in OutputTypeExtensions.GetTransducerOutputs())
            {
                // Only output types that are missing get a new collection; existing keys, even
                // empty ones, are kept.
                if (!settings.SelectedTransducers.Keys.Contains(outputType))
                {
                    settings.SelectedTransducers[outputType] = new ObservableCollection<ITransducer>();
                }

                // First Time the Transducer Manager Will be empty. We Can populate First Time Settings from Here (Temporary)
                if (transducerManager?.OutputMap?.OutputMap?.TryGetValue(outputType, out transducer) == true)
                {
                    settings.SelectedTransducers[outputType].Add(transducer);
                }
            }

            settings.Cleanup();
            return settings.SelectedTransducers;
        }

        /// <summary>
        /// No access levels are offered and the selector is hidden, so this tab has no per-level
        /// restriction.
        /// </summary>
        public override IList<AccessLevel> AccessLevels => null;

        public ISettings MaintenanceSettings => m_maintenanceSettings;

        /// <summary>
        /// Exposes the nested transducer tab for the Outputs group, which shares this tab's
        /// maintenance settings object.
        /// </summary>
        public object SetupTab => m_setupTab;

        public override bool ShowAccessLevel => false;

        protected override ISettings Settings => m_maintenanceSettings;

        protected override UIElement CreateIcon()
        {
            return new MaintenanceIcon();
        }

        protected override UIElement CreateView()
        {
            return new MaintenanceSetupView(this);
        }
    }
}
