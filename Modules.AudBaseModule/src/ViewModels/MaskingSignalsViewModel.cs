/*
 * Keeps the masking signals the user can pick from and the current choice. The constructor builds
 * a fixed base list from the given signal types plus matching custom signals. The visible
 * MaskingSignals list is rebuilt as that base list followed by the optional
 * InputBasedMaskingSignal, and each rebuild moves the selection back to the first entry.
 * SignalType and SelectedMaskingSignalViewModel expose the same selection, and
 * MaskingSignalViewModel holds the type, display name and tooltip of one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Converters;

namespace Modules.AudBaseModule.ViewModels
{
    public class MaskingSignalsViewModel : BaseViewModel
    {
        private readonly ObservableCollection<MaskingSignalViewModel> m_baseMaskingSignals = new ObservableCollection<MaskingSignalViewModel>();
        private readonly ObservableCollection<MaskingSignalViewModel> m_maskingSignals = new ObservableCollection<MaskingSignalViewModel>();
        private MaskingSignalViewModel m_selectedMaskingSignalViewModel;
        private MaskingSignalViewModel m_inputBasedMaskingSignal;

        public MaskingSignalsViewModel(IEnumerable<SignalType> baseSignals, ICustomSignalManager signalManager = null, CustomSignalType customSignalType = CustomSignalType.Undefined)
        {
            foreach (var baseSignal in baseSignals)
                m_baseMaskingSignals.Add(new MaskingSignalViewModel(baseSignal));

            // Custom signals are added only when both a manager and a custom type are given. A
            // custom signal qualifies when the AND of its type flags with customSignalType differs
            // from Undefined.
            if (signalManager != null && customSignalType != CustomSignalType.Undefined)
            {
                foreach (var customSignal in signalManager.CustomSignals)
                    if ((customSignal.SignalType & customSignalType) != CustomSignalType.Undefined)
                        m_baseMaskingSignals.Add(new MaskingSignalViewModel(customSignal));
            }

            UpdateMaskingSignalOptions();
            SelectedMaskingSignalViewModel = MaskingSignals.FirstOrDefault();
        }

        public ObservableCollection<MaskingSignalViewModel> MaskingSignals => m_maskingSignals;

        public SignalType SignalType
        {
            get { return m_selectedMaskingSignalViewModel?.SignalType ?? SignalType.Undefined; }
            set
            {
                // A type that is not in the current list is ignored and leaves the selection as it
                // was. If several entries share a type, the first one wins.
                var selectedMaskingSignalViewModel = m_maskingSignals.FirstOrDefault(n => n.SignalType == value);
                if (selectedMaskingSignalViewModel != null)
                    SelectedMaskingSignalViewModel = selectedMaskingSignalViewModel;
            }
        }

        public MaskingSignalViewModel SelectedMaskingSignalViewModel
        {
            get { return m_selectedMaskingSignalViewModel; }
            set
            {
                // When SetProperty reports no change, SignalType is not announced either;
                // otherwise bindings to SignalType are told to refresh as well.
                if (!SetProperty(value, ref m_selectedMaskingSignalViewModel)) return;
                OnPropertyChanged(nameof(SignalType));
            }
        }

        public MaskingSignalViewModel InputBasedMaskingSignal
        {
            get { return m_inputBasedMaskingSignal; }
            set
            {
                if (!SetProperty(value, ref m_inputBasedMaskingSignal)) return;

                // Setting the input-based signal rebuilds the options and resets the selection to
                // the first option, even if the previous choice is still in the list.
                UpdateMaskingSignalOptions();
                SelectedMaskingSignalViewModel = MaskingSignals.FirstOrDefault();
            }
        }

        private void UpdateMaskingSignalOptions()
        {
            m_maskingSignals.Clear();
            foreach (var signal in m_baseMaskingSignals)
                m_maskingSignals.Add(signal);

            if (InputBasedMaskingSignal != null)
                m_maskingSignals.Add(InputBasedMaskingSignal);
        }
    }

    public class MaskingSignalViewModel
    {
        private readonly SignalType m_signalType;
        private readonly string m_name;
        private readonly string m_toolTip;

        public MaskingSignalViewModel(ICustomSignal customSignal)
        {
            m_signalType = customSignal.Signal;
            m_name = customSignal.Name;
            m_toolTip = customSignal.ToolTip;
        }

        public MaskingSignalViewModel(SignalType signalType)
        {
            m_signalType = signalType;
            // Base signal types get a localized name and no tooltip.
            m_name = EnumLocalizationConverter.Convert(signalType, null);
        }

        public SignalType SignalType => m_signalType;
        public string Name => m_name;
        public string ToolTip => m_toolTip;
    }
}
