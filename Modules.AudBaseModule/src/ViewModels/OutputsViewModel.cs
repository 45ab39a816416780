/*
 * Builds the list of audiometer outputs a view can choose from and tracks which one is selected.
 * OutputsViewModel takes the caller's collection of output types, strips denied and excluded
 * types, wraps each survivor in an OutputViewModel and keeps the wrappers sorted by output type.
 * When the selected entry is removed or changes its IsEnabled value, the selection moves to the
 * first remaining entry. Changing the selection records the previous and last air-conduction
 * output types, moves the PropertyChanged subscription and asks the parent view model to check
 * calibration. Each OutputViewModel finds its transducer through the transducer manager's output
 * map, picks an icon name, and follows power state from the hardware power monitor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.Config.TestSettings.Aud.Common;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Modules.AudBaseModule.ViewModels
{
    public class OutputsViewModel : PropertyChangeHelper, IDisposable
    {
        private readonly IHardware m_hardware;
        private readonly ITransducerManager m_transducerManager;
        private readonly BaseAudViewModel m_audViewModel;

        private readonly IObservableCollection<OutputType> m_availableOutputTypes;
        private readonly IObservableCollection<OutputViewModel> m_availableOutputs;

        private OutputViewModel m_selectedOutputViewModel;

        private CollectionElementPropertyObserver<OutputViewModel> m_outputsElementPropertyObserver;

        private readonly TransducerSettings m_transducerSettings;

        private OutputType m_lastOutputType;
        private OutputType m_lastAcOutputType;

        /// <summary>
        /// Shared by both public constructors. Hardware is read from audViewModel, so audViewModel
        /// must not be null. IAudCore is resolved from the service provider, which must already
        /// have it registered.
        /// </summary>
        private OutputsViewModel(BaseAudViewModel audViewModel, TransducerSettings transducerSettings = null)
        {
            m_hardware = audViewModel.Hardware;
            m_audViewModel = audViewModel;

            m_transducerSettings = transducerSettings;

            var audCore = SeldavexServiceProvider.Resolve<IAudCore>();
            m_transducerManager = audCore.TransducerManager;
        }

        /// <summary>
        /// The outputTypes collection is used directly, not copied, so the DpoAe removal and the
        /// fallback Add below change the caller's collection.
        /// </summary>
        public OutputsViewModel(IObservableCollection<OutputType> outputTypes, BaseAudViewModel audViewModel, TransducerSettings transducerSettings = null, ICollection<OutputType> excludedOutputs = null, ICollection<OutputType> ensureOutputs = null) : this(audViewModel, transducerSettings)
        {
            m_availableOutputTypes = outputTypes;

            //Remove DPOAE output type from available output types if audiometer not allows it.
            var featureControl = m_hardware.Device.GetInterface<IFeatureControl>();
            // A device without IFeatureControl counts as not denying the feature, so DpoAe stays
            // in the list.
            if (featureControl?.IsDenied(AudFeature.DPOae) ?? false)
            {
                m_availableOutputTypes.Remove(OutputType.DpoAe);
            }

            var hardwarePowerMonitor = m_hardware.Device.GetInterface<IHardwarePowerMonitor>();

            // The wrappers form a live pipeline from the output types to the view models. The
            // filter drops excluded types and types the audiometer lacks, ensureOutputs is applied
            // on top, each type becomes an OutputViewModel, and the result is sorted by comparing
            // OutputType values. The filter lambda reads excludedOutputs each time it runs, so
            // later changes to that collection affect the result.
            m_availableOutputs = new SortedObservableCollection<OutputViewModel>(
                new ConverterObservableCollection<OutputType, OutputViewModel>(
                    new EnsureObservableCollection<OutputType>(
                        new FilteredObservableCollection<OutputType>(m_availableOutputTypes, o => (excludedOutputs == null || !excludedOutputs.Contains(o)) && (m_hardware == null || m_audViewModel.Audiometer.Outputs.Contains(o)))
                    , ensureOutputs, false)
                , output => new OutputViewModel(output, m_transducerManager, hardwarePowerMonitor), false),
                (o1, o2) => o1.OutputType.CompareTo(o2.OutputType), true);

            //If each available output type is filtered out, add just one output type the filter allows.
            //It solves issue in PlayListRecord for cases when we do not record anything (like INS gain setup) 
            //and so Recorded outputs collection is empty and View elements do not work correctly
            if(m_availableOutputs.Count == 0)
            {
                // The fallback is the audiometer's first output, or Right when the audiometer or
                // its outputs are null.
                OutputType ot = m_audViewModel.Audiometer?.Outputs != null ? m_audViewModel.Audiometer.Outputs.First() : OutputType.Right;
                // Removed from the exclusions before the Add so the filter lambda lets the new
                // type through into m_availableOutputs.
                excludedOutputs?.Remove(ot);
                m_availableOutputTypes.Add(ot);
            }

            // The handler acts only on removals, so the Add above needs no handling.
            m_availableOutputs.CollectionChanged += OnAvailableOutputsCollectionChanged;

            // The field is assigned directly, bypassing the setter, so the first selection gets no
            // calibration check, no change notifications and no update of the last-type fields.
            m_selectedOutputViewModel = m_availableOutputs.FirstOrDefault();

            if(m_selectedOutputViewModel != null)
            {
                m_selectedOutputViewModel.PropertyChanged += OnSelectedOutputViewModelPropertyChanged;
            }

            // Watches property changes on every element of the sorted collection so a change of
            // IsEnabled on the selected entry can move the selection.
            m_outputsElementPropertyObserver = new CollectionElementPropertyObserver<OutputViewModel>(m_availableOutputs, OnOutputViewModelChanged);

            // If the initial selection is not air conduction, the first non-bone output stands in
            // as the last AC output. With nothing available, this falls back to OutputType.Undefined.
            m_lastAcOutputType = !OutputType.IsAC()
                                    ? AvailableOutputs.FirstOrDefault(n => !n.OutputType.IsBC())?.OutputType ?? OutputType.Undefined
                                    : OutputType;
            // Both last-type fields start equal. Example: if the first output is bone conduction,
            // both take the first output that is not bone conduction.
            m_lastOutputType = m_lastAcOutputType;

            // Does nothing when no TransducerSettings were passed to the constructor.
            OutputSetupCommand = new ManualCommand(() =>
                                    {
                                        if (m_transducerSettings != null)
                                        {
                                            m_audViewModel.ShowSetup(m_transducerSettings);
                                        }
                                    });
        }

        /// <summary>
        /// Uses the settings' UsedOutputs as the source collection, so that collection receives any
        /// removals or additions. No ensure list is passed.
        /// </summary>
        public OutputsViewModel(TransducerSettings transducerSettings, BaseAudViewModel audViewModel, ICollection<OutputType> excludedOutputs = null) : this(transducerSettings.UsedOutputs, audViewModel, transducerSettings, excludedOutputs)
        {
        }

        /// <summary>
        /// Updated only in the SelectedOutputViewModel setter, and only when a non-null selection
        /// is replaced.
        /// </summary>
        public OutputType LastOutputType => m_lastOutputType;
        public OutputType LastAcOutputType => m_lastAcOutputType;

        public IObservableCollection<OutputType> AvailableOutputTypes => m_availableOutputTypes;
        public IObservableCollection<OutputViewModel> AvailableOutputs => m_availableOutputs;

        /// <summary>
        /// Returns Undefined while nothing is selected.
        /// </summary>
        public OutputType OutputType => m_selectedOutputViewModel?.OutputType ?? OutputType.Undefined;

        public bool IsOutputMonophonic => m_selectedOutputViewModel != null && m_selectedOutputViewModel.OutputType.IsMonophonic();

        public ITransducer Transducer
        {
            get { return SelectedOutputViewModel?.Transducer; }
        }

        /// <summary>
        /// Returns null when the selected output has no transducer or nothing is selected.
        /// </summary>
        public TransducerData CreateTransducerData(Earside earside)
        {
            if (Transducer == null)
            {
                return null;
            }

            return new TransducerData(Transducer, earside);
        }

        /// <summary>
        /// Returns null when nothing is selected, otherwise the selected output builds the channel.
        /// </summary>
        public IOutputChannel CreateOutputChannel(Earside earside)
        {
            return m_selectedOutputViewModel?.CreateOutputChannel(earside) ?? null;
        }

        public OutputViewModel SelectedOutputViewModel
        {
            get { return m_selectedOutputViewModel; }
            set
            {
                // Re-assigning the same instance, including null over null, raises no events and
                // leaves the last-type fields unchanged.
                if (ReferenceEquals(m_selectedOutputViewModel, value))
                    return;

                if(m_selectedOutputViewModel != null)
                {
                    // Must run before the field is replaced, because OutputType still reads the
                    // outgoing selection here.
                    m_lastOutputType = OutputType;
                    if(m_lastOutputType.IsAC())
                    {
                        m_lastAcOutputType = m_lastOutputType;
                    }
                    // Unsubscribes so Transducer changes on the old entry no longer raise
                    // SelectedOutputViewModel.
                    m_selectedOutputViewModel.PropertyChanged -= OnSelectedOutputViewModelPropertyChanged;
                }

                m_selectedOutputViewModel = value;

                if(m_selectedOutputViewModel != null)
                {
                    // The new entry's Transducer may be null; it is passed on as is.
                    m_audViewModel?.CheckCalibration(m_selectedOutputViewModel.Transducer);
                    m_selectedOutputViewModel.PropertyChanged += OnSelectedOutputViewModelPropertyChanged;
                }

                // OutputType and IsOutputMonophonic are derived from the selection, so they are
                // notified together with it.
                OnPropertyChanged(nameof(SelectedOutputViewModel));
                OnPropertyChanged(nameof(OutputType));
                OnPropertyChanged(nameof(IsOutputMonophonic));
            }
        }

        private void OnOutputViewModelChanged(object sender, PropertyChangedEventArgs args)
        {
            // Either direction of the IsEnabled change triggers this. The first entry in sort
            // order is taken without checking its IsEnabled. If the selected entry is already
            // first, the setter's reference check makes this a no-op.
            if (args.PropertyName == nameof(OutputViewModel.IsEnabled) && sender == m_selectedOutputViewModel)
            {
                SelectedOutputViewModel = m_availableOutputs.FirstOrDefault();
            }
        }

        private void OnAvailableOutputsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Only Remove actions are handled, and only when the removed items include the current
            // selection.
            if (notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Remove && notifyCollectionChangedEventArgs.OldItems.Contains(m_selectedOutputViewModel))
            {
                SelectedOutputViewModel = m_availableOutputs.FirstOrDefault();
            }
        }

        private void OnSelectedOutputViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Re-raising SelectedOutputViewModel makes bindings that go through it read Transducer
            // again.
            if (args.PropertyName == nameof(OutputViewModel.Transducer))
            {
                OnPropertyChanged(nameof(SelectedOutputViewModel));
            }
        }

        public void Dispose()
        {
            // Nulling the observer makes repeated Dispose calls do nothing.
            if (m_outputsElementPropertyObserver != null)
            {
                m_outputsElementPropertyObserver.Dispose();
                m_outputsElementPropertyObserver = null;
            }
        }

        public ICommand OutputSetupCommand { get; set; }
    }

    /// <summary>
    /// Represents one output type. The displayed name, icon and transducer come from the output map
    /// when it has an entry for the type, and from the type's own localized strings or a transducer
    /// search otherwise. Availability follows the power monitor.
    /// </summary>
    public class OutputViewModel : PropertyChangeHelper
    {
        private readonly OutputType m_outputType;
        private readonly ITransducerManager m_transducerManager;
        private readonly IHardwarePowerMonitor m_hardwarePowerMonitor;
        private readonly ITransducerOutputMap m_outputMap;

        private string m_iconName;

        private bool m_isEnabled = true;
        private bool m_isAvailable = true;

        public OutputViewModel(OutputType outputType, ITransducerManager transducerManager, IHardwarePowerMonitor hardwarePowerMonitor)
        {
            m_outputType = outputType;
            m_transducerManager = transducerManager;
            m_hardwarePowerMonitor = hardwarePowerMonitor;

            // The map is captured once, and the later lookups read its OutputMap dictionary.
            m_outputMap = m_transducerManager.OutputMap;

            // Runs before the subscription below, so the first icon is set without any listener.
            UpdateIconName();

            if (m_outputMap != null)
            {
                m_outputMap.PropertyChanged += OnOutputMapPropertyChanged;
            }
            else
            {
                m_isAvailable = false;
            }

            // Both branches assign IsAvailable, replacing any value set above. Without power
            // monitoring the output counts as available.
            if (m_hardwarePowerMonitor?.IsSupported ?? false)
            {
                IsAvailable = m_hardwarePowerMonitor.IsOutputPowered(outputType);
                m_hardwarePowerMonitor.PowerChanged += OnPowerChanged;

                m_hardwarePowerMonitor.IsActive = true;
            }
            else
            {
                IsAvailable = true;
            }
        }

        private void OnOutputMapPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a replaced OutputMap matters. The icon is recomputed and every property derived
            // from the mapping is re-raised.
            if (args.PropertyName == nameof(ITransducerOutputMap.OutputMap))
            {
                UpdateIconName();

                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(Transducer));
                OnPropertyChanged(nameof(ToolTip));
            }
        }

        private void OnPowerChanged(IList<OutputType> changedOutputs)
        {
            // The list of changed outputs is not inspected; this output's powered state is queried
            // again instead.
            IsAvailable = m_hardwarePowerMonitor?.IsOutputPowered(m_outputType) ?? true;
        }

        private void UpdateIconName()
        {
            // An unmapped output gets HelpIcon even when it is free field, because this check
            // comes first.
            if (MappedTransducer == null)
            {
                IconName = "HelpIcon";
                return;
            }

            // For mapped free-field outputs, the output type decides the icon before the
            // transducer type does.
            if (m_outputType.IsFreeField())
            {
                IconName = m_outputType.IsPoweredFF() ? "SpeakerAmpIcon" : "SpeakerIcon";
                return;
            }

            // Example: a mapped AC transducer with SubType Inserts gives InsertIcon, any other AC
            // subtype gives TransducerIcon, and a BC transducer gives BoneIcon.
            switch (MappedTransducer.Type)
            {
                case TransducerType.AC:
                    if (MappedTransducer.SubType == TransducerSubType.Inserts)
                    {
                        IconName = "InsertIcon";
                    }
                    else
                    {
                        IconName = "TransducerIcon";
                    }
                    return;
                case TransducerType.BC:
                    IconName = "BoneIcon";
                    return;
                default:
                    IconName = "HelpIcon";
                    return;
            }
        }

        public OutputType OutputType => m_outputType;
        /// <summary>
        /// Falls back to searching the manager's transducers when the map has no entry for this
        /// output.
        /// </summary>
        public ITransducer Transducer => MappedTransducer ?? GetTransducer();

        /// <summary>
        /// Null when there is no map or the map lacks this output type.
        /// </summary>
        private ITransducer MappedTransducer => m_outputMap != null && m_outputMap.OutputMap.TryGetValue(m_outputType, out var transducer) ? transducer : null;

        private ITransducer GetTransducer()
        {
            // Free-field outputs take the first FF transducer without logging. Other types log the
            // missing mapping and take the first transducer of the matching type. Either search
            // can return null.
            if(m_outputType.IsFF())
            {
                return m_transducerManager.Transducers.FirstOrDefault(t => t.Type == TransducerType.FF);
            }

            ErrorLogger.Log(nameof(OutputViewModel), "No output map assignment for " + m_outputType.ToString());
            return m_transducerManager.Transducers.FirstOrDefault(t => t.Type == m_outputType.TransducerType());
        }

        /// <summary>
        /// Uses the mapped transducer's local name, or the output type's short localized string
        /// when unmapped.
        /// </summary>
        public string Name => MappedTransducer != null ? MappedTransducer.LocalName : m_outputType.ShortLocalizedString();

        public string LongName => MappedTransducer != null ? MappedTransducer.LongLocalName : m_outputType.LocalizedString();

        public string ToolTip => m_outputType.LocalizedString();

        public string IconName
        {
            get { return m_iconName; }
            private set
            {
                // Icon is derived from m_iconName, so it is re-raised only when the name actually
                // changes.
                if (SetProperty(value, ref m_iconName))
                {
                    OnPropertyChanged(nameof(Icon));
                }
            }
        }

        public System.Windows.UIElement Icon => Common.Icons.IconFromNameConverter.GetIcon(m_iconName);

        public bool IsAvailable
        {
            get { return m_isAvailable; }
            set
            {
                if(SetProperty(value, ref m_isAvailable))
                {
                    // IsEnabled depends on m_isAvailable, so a change in availability also
                    // notifies IsEnabled.
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public bool IsEnabled
        {
            // Both flags must hold. Setting IsEnabled to true while the output is unpowered still
            // reads false.
            get { return m_isEnabled && m_isAvailable; }
            set
            {
                SetProperty(value, ref m_isEnabled);
            }
        }

        public TransducerData CreateTransducerData(Earside earside)
        {
            if (Transducer == null)
            {
                return null;
            }

            return new TransducerData(Transducer, earside);
        }

        public IOutputChannel CreateOutputChannel(Earside earside)
        {
            // Creates a new channel on each call, using the current Transducer, which may be null.
            return new Cores.Core.Aud.OutputChannel(m_outputType, Transducer, earside);
        }
    }
}
