/*
 * Backs a dialog for editing the curves of an audiometry data set, either all of them or one curve
 * passed to the constructor. Each visible curve is wrapped in a curve editor view model by a
 * converter collection built over either the data set itself or a filtered view of it. The
 * selected ear side, threshold type and transducer decide whether a new curve may be added, and
 * ear side plus threshold type pick the editor reported as selected. Adding, deleting and copying
 * to the opposite ear change the data set directly, and each setter or edit refreshes the add
 * command and the selected-editor notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using Modules.BaseModule.Views.Aud;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudiometryDataEditorViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Holds one editor view model per curve in the viewed collection, each made by the
        /// converter lambda in the constructor.
        /// </summary>
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiometryCurveDataEditorViewModel>
            m_curveEditorViewModels;

        private readonly AudiometryDataSet m_audiometryDataSet;

        private readonly ITransducerManager m_transducerManager;

        private bool m_showHighFrequencies;

        /// <summary>
        /// Together with m_selectedThresholdType this decides which editor
        /// SelectedCurveEditorViewModel returns.
        /// </summary>
        private Earside m_selectedEarside = Earside.Right;

        private ITransducer m_selectedTransducer;

        private ThresholdType m_selectedThresholdType = ThresholdType.Threshold;

        private readonly List<Earside> m_earsides = new List<Earside> { Earside.Left, Earside.Right };

        /// <summary>
        /// With Threshold as the only listed type, OnCanExecute normally takes its ear-only branch.
        /// </summary>
        private readonly IObservableCollection<ThresholdType> m_thresholdTypes = new ObservableCollection<ThresholdType>
        {
            ThresholdType.Threshold
        };

        /// <summary>
        /// Null means the whole data set is shown; otherwise only this exact instance is.
        /// </summary>
        private readonly AudiometryCurveData m_currentCurveData;

        public AudiometryDataEditorViewModel(AudiometryDataSet audiometryDataSet, AudiometryCurveData selectedCurveData = null)
        {
            m_currentCurveData = selectedCurveData;

            m_audiometryDataSet = audiometryDataSet;

            // ReferenceEquals makes the filter match only the passed object, not an equal curve;
            // the cast gives both branches of the conditional the same type.
            var dataCollectionToView = m_currentCurveData != null
                ? new FilteredObservableCollection<AudiometryCurveData>(audiometryDataSet, c => ReferenceEquals(c, m_currentCurveData))
                : (IObservableCollection<AudiometryCurveData>) audiometryDataSet;

            m_curveEditorViewModels
                = new ConverterObservableCollection<AudiometryCurveData, AudiometryCurveDataEditorViewModel>(
                    dataCollectionToView, curve => new AudiometryCurveDataEditorViewModel(curve));

            m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;

            // Null when the manager lists no transducers; AddCurve then falls back to an ER3A
            // lookup.
            m_selectedTransducer = m_transducerManager.Transducers.FirstOrDefault();

            // Only the add command has a can-execute check; delete and copy receive the curve as
            // the command parameter.
            AddCurveCommand = new ManualCommand(AddCurve, OnCanExecute);
            DeleteCurveCommand = new GenericManualCommand<AudiometryCurveData>(DeleteCurve);
            CopyToOppositeEarCommand = new GenericManualCommand<AudiometryCurveData>(CopyCurve);
            Title = string.Format(Resources.DataEditor);
            Icon = new EditIcon
            {
                Width = 30,
                Height = 25
            };
            ScrollOnOverflow = false;
        }

        public bool IsSingleCurve => m_currentCurveData != null;

        private void CopyCurve(AudiometryCurveData curveData)
        {
            // Finds a curve on the other ear with the same threshold type and transducer; the
            // null-conditional comparison means two curves without transducer data also match.
            var oldCurve = m_audiometryDataSet.FirstOrDefault(n => n.Earside == curveData.Earside.Opposite()
                                                                   && n.ThresholdType == curveData.ThresholdType
                                                                   && n.TransducerData?.Transducer == curveData.TransducerData?.Transducer);
            if (oldCurve != null)
            {
                SeldavexServiceProvider.Resolve<IDialogHelper>();
                // The existing curve is replaced only after the user confirms; declining leaves
                // the data set unchanged.
                if (SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists))
                {
                    m_audiometryDataSet.Remove(oldCurve);
                    // The clone takes the opposite ear side while the source curve keeps its own.
                    AudiometryCurveData copy = (AudiometryCurveData) curveData.Clone();
                    copy.Earside = curveData.Earside.Opposite();
                    m_audiometryDataSet.Add(copy);
                }
            }
            else
            {
                AudiometryCurveData copy = (AudiometryCurveData) curveData.Clone();
                copy.Earside = curveData.Earside.Opposite();
                m_audiometryDataSet.Add(copy);
            }
        }

        private void DeleteCurve(AudiometryCurveData curveData)
        {
            // Holding Shift deletes without asking.
            if (KeyboardHelper.IsShiftDown
                || SuiteProps.QuestionMessageBox(string.Format(Resources.DeleteCurve) + ": " + curveData.Earside + " " +
                                                 curveData.TransducerData?.Transducer?.Type + "\n\n" + Resources.Continue_Question))
            {
                m_audiometryDataSet.Remove(curveData);
                // Removing a curve can make adding possible again, so the command state and
                // selected editor are refreshed.
                AddCurveCommand.Update();
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        /// <summary>
        /// For Threshold the transducer is ignored: with a right-ear Threshold curve of any
        /// transducer present and Right selected, this returns false. Other types are blocked only
        /// when ear, type and selected transducer all match.
        /// </summary>
        private bool OnCanExecute()
        {
            if (SelectedThresholdType == ThresholdType.Threshold)
            {
                return !m_audiometryDataSet.Any(n =>
                    n.ThresholdType == SelectedThresholdType && n.Earside == SelectedEarside);
            }

            return !m_audiometryDataSet.Any(n =>
                n.ThresholdType == SelectedThresholdType && n.TransducerData?.Transducer == SelectedTransducer &&
                n.Earside == SelectedEarside);
        }

        private void AddCurve()
        {
            // The new curve is filled in before Add, so it joins the set with its ear side, type
            // and transducer already set.
            var curveData = m_audiometryDataSet.CreateCurve();
            curveData.Earside = m_selectedEarside;
            curveData.ThresholdType = SelectedThresholdType;

            curveData.TransducerData = new TransducerData(
                SelectedTransducer ?? m_transducerManager.Transducers.FirstOrDefault(n => n.Type == TransducerType.ER3A),
                m_selectedEarside);

            m_audiometryDataSet.Add(curveData);
            AddCurveCommand.Update();
            // The new curve may be the one matching the current selection, so bindings re-read
            // SelectedCurveEditorViewModel.
            OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
        }

        public bool ShowHighFrequencies
        {
            get => m_showHighFrequencies;
            set
            {
                if (m_showHighFrequencies == value)
                {
                    return;
                }

                m_showHighFrequencies = value;

                // Only editors already in the collection at this moment receive the new value.
                foreach (var curveEditor in m_curveEditorViewModels)
                {
                    curveEditor.ShowHighFrequencies = m_showHighFrequencies;
                }
            }
        }

        public ConverterObservableCollection<AudiometryCurveData, AudiometryCurveDataEditorViewModel>
            CurveEditorViewModels => m_curveEditorViewModels;

        /// <summary>
        /// Returns the first editor whose curve matches the selected ear side and threshold type,
        /// ignoring the transducer; with two matching curves the earlier one in collection order
        /// wins, and null when none match.
        /// </summary>
        public AudiometryCurveDataEditorViewModel SelectedCurveEditorViewModel => m_curveEditorViewModels.FirstOrDefault(n => n.AudiometryCurveData.Earside == SelectedEarside && n.AudiometryCurveData.ThresholdType == SelectedThresholdType);

        public Earside SelectedEarside
        {
            get => m_selectedEarside;
            set
            {
                if (value == m_selectedEarside)
                {
                    return;
                }

                m_selectedEarside = value;
                // The command is refreshed before notifying, so the add button state matches the
                // new ear side.
                AddCurveCommand.Update();
                OnPropertyChanged(nameof(SelectedEarside));
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        public ITransducer SelectedTransducer
        {
            get => m_selectedTransducer;
            set
            {
                if (Equals(value, m_selectedTransducer))
                {
                    return;
                }

                OnPropertyChanged(nameof(CurveEditorViewModels));

                m_selectedTransducer = value;
                // The transducer only affects the add check for non-Threshold types, but the
                // command is refreshed on every change.
                AddCurveCommand.Update();
                OnPropertyChanged(nameof(SelectedTransducer));
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        public ThresholdType SelectedThresholdType
        {
            get => m_selectedThresholdType;
            set
            {
                if (value == m_selectedThresholdType)
                {
                    return;
                }

                m_selectedThresholdType = value;
                // Changing the type switches OnCanExecute between its ear-only and
                // transducer-aware checks.
                AddCurveCommand.Update();
                OnPropertyChanged(nameof(SelectedThresholdType));
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        public List<Earside> Earsides => m_earsides;

        public IObservableCollection<ThresholdType> ThresholdTypes => m_thresholdTypes;

        public ITransducerManager TransducerManager => m_transducerManager;

        public ManualCommand AddCurveCommand { get; }

        public GenericManualCommand<AudiometryCurveData> DeleteCurveCommand { get; }

        public GenericManualCommand<AudiometryCurveData> CopyToOppositeEarCommand { get; }

        protected override System.Windows.FrameworkElement GenerateView()
        {
            // The view receives this instance as its data source.
            return new ToneAudiometryDataEditorView(this);
        }
    }
}
