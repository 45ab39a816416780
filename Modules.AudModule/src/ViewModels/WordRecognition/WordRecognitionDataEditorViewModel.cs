/*
 * Backs the word recognition data editor dialog, which adds, deletes and copies curves in a
 * WordRecognitionDataSet. The constructor picks the curves to show: all of them, or only the one
 * matching a passed curve. It wraps each shown curve in a per-curve editor through a converting
 * collection and takes the starting transducer from that curve or from the transducer manager. The
 * selected ear and transducer decide both which editor is selected and whether a curve can be
 * added. Every add, copy or delete made here re-checks the add command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.Aud.Speech;
using Common.Data.Aud.WordRecognition;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using Modules.AudModule.Views.WordRecognition;

namespace Modules.AudModule.ViewModels.WordRecognition
{
    internal class WordRecognitionDataEditorViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// One editor view model per shown curve, built by the converting collection from m_curves,
        /// so it follows the same filter as m_curves.
        /// </summary>
        private readonly ConverterObservableCollection<WordRecognitionCurveViewModel, WordRecognitionCurveDataEditorViewModel>
            m_curveEditorViewModels;

        private readonly IObservableCollection<WordRecognitionCurveViewModel> m_curves;
        private readonly ITransducerManager m_transducerManager;
        private readonly WordRecognitionDataSet m_wrDataSet;
        /// <summary>
        /// Default ear for new curves and for choosing the selected editor until the user changes
        /// it.
        /// </summary>
        private Earside m_selectedEarside = Earside.Left;
        private ITransducer m_selectedTransducer;

        public WordRecognitionDataEditorViewModel(IObservableCollection<WordRecognitionCurveViewModel> curves,
            WordRecognitionDataSet wordRecognitionDataSet, SpeechCurveData selectedCurveData = null)
        {
            // A non-null curve puts the dialog in single-curve mode: IsSingleCurve turns true and
            // SelectedCurveEditorViewModel looks that curve up by reference.
            m_currentCurveData = selectedCurveData;
            if (selectedCurveData != null)
            {
                // Only curves whose CurveData is that same instance stay visible, so the add check
                // and the editors see just that curve.
                m_curves = new FilteredObservableCollection<WordRecognitionCurveViewModel>(curves,
                    c => c.CurveData == selectedCurveData);
            }
            else
            {
                m_curves = curves;
            }

            m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
            m_wrDataSet = wordRecognitionDataSet;
            m_curveEditorViewModels =
                new ConverterObservableCollection<WordRecognitionCurveViewModel, WordRecognitionCurveDataEditorViewModel>(
                    m_curves, c => new WordRecognitionCurveDataEditorViewModel(c), false);
            // Falls back to the manager's first transducer when the curve has none; with no
            // transducers at all this stays null.
            m_selectedTransducer = selectedCurveData?.TransducerData?.Transducer ??
                                   m_transducerManager.Transducers.FirstOrDefault();

            // Only adding has a can-execute check; delete and copy receive the curve to act on as
            // their command parameter.
            AddCurveCommand = new ManualCommand(AddCurve, OnCanExecute);
            DeleteCurveCommand = new GenericManualCommand<WordRecognitionCurveData>(DeleteCurve);
            CopyToOppositeEarCommand = new GenericManualCommand<WordRecognitionCurveData>(CopyCurve);

            m_title = Resources.DataEditor;
            m_icon = new EditIcon();
        }

        public bool IsSingleCurve => m_currentCurveData != null;

        private readonly SpeechCurveData m_currentCurveData;

        private void CopyCurve(WordRecognitionCurveData curveData)
        {
            SpeechCurveCopy.CopyToOppositeEar(m_wrDataSet, curveData);
            // Update follows each change to the data set so the add command re-evaluates
            // OnCanExecute, whose answer depends on which ear and transducer pairs exist.
            AddCurveCommand.Update();
        }

        private void DeleteCurve(WordRecognitionCurveData curveData)
        {
            m_wrDataSet.Remove(curveData);
            AddCurveCommand.Update();
        }

        private bool OnCanExecute()
        {
            // Adding is blocked while a shown curve already uses the selected transducer on the
            // selected ear, so this command yields at most one curve per pair; in single-curve
            // mode only the filtered curve is checked.
            return !m_curves.Any(n => n.WordRecognitionCurveData.TransducerData?.Transducer == m_selectedTransducer &&
                                      n.WordRecognitionCurveData.Earside == m_selectedEarside);
        }

        private void AddCurve()
        {
            var data = m_wrDataSet.CreateCurve();
            data.Earside = m_selectedEarside;
            data.Signal = SignalType.Speech;
            // Only a binaural ear gets a masking signal, the same speech signal; any other ear
            // gets Undefined.
            data.MaskingSignal = m_selectedEarside.IsBinaural() ? data.Signal : SignalType.Undefined;
            data.TransducerData = new Common.Data.Aud.Common.TransducerData(m_selectedTransducer, m_selectedEarside);
            data.ThresholdType = ThresholdType.Threshold;
            // The curve is fully configured before it is added, and Update then re-checks adding
            // for this ear and transducer pair.
            m_wrDataSet.Add(data);
            AddCurveCommand.Update();
        }

        public IObservableCollection<WordRecognitionCurveDataEditorViewModel> CurveEditorViewModels =>
            m_curveEditorViewModels;

        public WordRecognitionCurveDataEditorViewModel SelectedCurveEditorViewModel
        {
            get
            {
                if (m_currentCurveData != null)
                {
                    // Matches by reference and returns null if that curve's editor is not in the
                    // collection.
                    return m_curveEditorViewModels.FirstOrDefault(n => n.WordRecognitionCurveData == m_currentCurveData);
                }
                else
                {
                    // In multi-curve mode the curve of the selected ear and transducer.
                    return m_curveEditorViewModels.FirstOrDefault(n => n.WordRecognitionCurveData.Earside == SelectedEarside &&
                                                                       n.WordRecognitionCurveData.TransducerData?.Transducer == SelectedTransducer);
                }
            }
        }

        public Earside SelectedEarside
        {
            get => m_selectedEarside;
            set
            {
                // Same-value sets return early, so no command update or notifications fire.
                if (value == m_selectedEarside) return;
                m_selectedEarside = value;
                AddCurveCommand.Update();
                OnPropertyChanged(nameof(SelectedEarside));
                // SelectedCurveEditorViewModel is computed from the ear and transducer, so its
                // change is raised as well.
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        public ITransducer SelectedTransducer
        {
            get => m_selectedTransducer;
            set
            {
                if (value == m_selectedTransducer) return;
                m_selectedTransducer = value;
                AddCurveCommand.Update();
                OnPropertyChanged(nameof(SelectedTransducer));
                // As with the ear, the selected editor and the add check both depend on this
                // value.
                OnPropertyChanged(nameof(SelectedCurveEditorViewModel));
            }
        }

        /// <summary>
        /// Order in which the ears are offered: Right, Left, Both.
        /// </summary>
        private readonly List<Earside> m_earsides = new List<Earside>
        {
            Earside.Right,
            Earside.Left,
            Earside.Both
        };

        public List<Earside> Earsides => m_earsides;

        public ITransducerManager TransducerManager => m_transducerManager;

        public ManualCommand AddCurveCommand { get; }
        public GenericManualCommand<WordRecognitionCurveData> DeleteCurveCommand { get; }
        public GenericManualCommand<WordRecognitionCurveData> CopyToOppositeEarCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new WordRecognitionDataEditorView(this);
        }
    }
}
