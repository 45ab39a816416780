/*
 * Base for settings that hold a chosen set of signals plus one default signal, and keeps the two
 * consistent. Subclasses supply the offered and default signals through GetAvailableSignals and
 * GetDefaultSignals, and an optional filter given to the constructor narrows both. The Signals
 * setter attaches OnSignalCollectionChanged, which refills an emptied set and moves the default to
 * a remaining signal, while the DefaultSignal setter adds a default missing from the set. These
 * corrective edits are queued on the current thread's dispatcher rather than run inline.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Common
{
    public abstract class BaseSignalSettings : Settings, ISignalSettings, ISettings, INotifyPropertyChanged, ICloneable
    {
        public BaseSignalSettings()
        {
            Signals = new AsyncObservableCollection<SignalType>();
        }

        public BaseSignalSettings(IList<SignalType> signals)
        {
            Signals = new AsyncObservableCollection<SignalType>(signals);
        }

        /// <summary>
        /// The filter is set only here; the other constructors leave it null, so FilterSignals
        /// passes lists through unchanged.
        /// </summary>
        public BaseSignalSettings(IList<SignalType> signals, Func<SignalType, bool>? signalFilter)
        {
            m_signalFilter = signalFilter;
            Signals = new AsyncObservableCollection<SignalType>(FilterSignals(signals));
        }


        protected virtual IList<SignalType>? GetDefaultSignals()
        {
            return null;
        }

        public Func<SignalType, bool>? GetSignalFilter()
        {
            return m_signalFilter;
        }

        protected IList<SignalType>? FilterSignals(IList<SignalType>? signals)
        {
            // With no list or no filter the same instance comes back; otherwise a new list holds
            // only the signals the filter accepts.
            if (signals == null || m_signalFilter == null) return signals;

            return signals.Where(s => m_signalFilter(s)).ToList();
        }

        protected virtual IList<SignalType>? GetAvailableSignals()
        {
            return null;
        }

        #region Available And Signals Properties
        
        [DoNotShow]
        [JsonIgnore]
        public virtual IList<object>? AvailableSignals
        {
            get
            {
                var availableSignals = FilterSignals(GetAvailableSignals());
                if (availableSignals == null)
                    return null;

                // Do not add camera if the CD-ROM is not available.
                if (availableSignals.Contains(SignalType.Camera))
                {
                    // Camera is removed only when a hardware manager resolves and reports no
                    // CD-ROM; with no manager the comparison is not true and Camera stays.
                    if (SuiteProps.Resolve<IHardwareManager>()?.IsCdRomAvailable == false)
                        availableSignals.Remove(SignalType.Camera);
                }

                return availableSignals.Cast<object>().ToList();
            }
        }

        [Group("Signal_Group", "GroupProperty")]
        [AvailableValuesProperty(nameof(AvailableSignals))]
        [View(ViewType.ListCheckbox)]
        [Label("Signals_Desc")]
        public virtual AsyncObservableCollection<SignalType> Signals
        {
            get => m_signals;
            set
            {
                // Assigning the current collection again returns early, skipping deduplication and
                // the change notice.
                if (ReferenceEquals(value, m_signals))
                    return;

                if (m_signals != null)
                {
                    m_signals.CollectionChanged -= OnSignalCollectionChanged;
                }

                m_signals = value;

                // Remove any signals that might be double entered
                m_signals?.RemoveDuplicates(s => s);

                m_signals.CollectionChanged += OnSignalCollectionChanged;
                OnPropertyChanged(nameof(Signals));
            }
        }

        [Group("Signal_Group", "GroupProperty")]
        [Label("DefaultSignal_Desc")]
        [AvailableValuesProperty(nameof(AvailableSignals))]
        [View(ViewType.ComboBox)]
        public virtual SignalType DefaultSignal
        {
            get => m_defaultSignal;
            set
            {
                // Nothing further happens when SetProperty returns false.
                if (!SetProperty(value, ref m_defaultSignal, nameof(DefaultSignal)))
                    return;

                if (!Signals.Contains(m_defaultSignal))
                {
                    // CurrentDispatcher belongs to the calling thread, so the add runs only when
                    // that thread's dispatcher processes its queue, after this setter returns.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                            Signals.Add(m_defaultSignal);
                    }));
                }
            }
        }
        
        private void OnSignalCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is not AsyncObservableCollection<SignalType> signals)
                return;

            // Signals can not be empty
            if (!signals.Any())
            {
                // The first removed item is restored, so unchecking the last signal Tone puts Tone
                // back; an event without old items, such as a reset, restores the default signal
                // instead.
                SignalType addBack = (e.OldItems != null && e.OldItems.Count > 0) ? (SignalType) e.OldItems[0]! : m_defaultSignal;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    signals.Add(addBack);
                }));
                return;
            }

            if (!signals.Contains(m_defaultSignal))
            {
                // The deferred assignment finds the first signal already in Signals, so the
                // DefaultSignal setter adds nothing and no loop of edits starts.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => DefaultSignal = Signals.First()));
                return;
            }
        }
        #endregion

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (m_signals == null || !m_signals.Any())
            {
                // The field is filled directly, not through the Signals setter, so no collection
                // handler is attached and no change notice is raised here.
                m_signals ??= new AsyncObservableCollection<SignalType>();

                var defSignals = FilterSignals(GetDefaultSignals());
                if (defSignals != null)
                {
                    foreach (var signal in defSignals)
                    {
                        m_signals.Add(signal);
                    }
                }
            }

            // Deduplication runs even when the stored list was kept, since a stored list may
            // repeat a signal.
            m_signals.RemoveDuplicates(s => s);
        }

        /// <summary>
        /// Tone until a setter or subclass changes it; the collection handler restores this value
        /// into a set emptied without old items.
        /// </summary>
        protected SignalType m_defaultSignal = SignalType.Tone;
        protected readonly Func<SignalType, bool>? m_signalFilter;
        protected AsyncObservableCollection<SignalType>? m_signals;
    }
}
