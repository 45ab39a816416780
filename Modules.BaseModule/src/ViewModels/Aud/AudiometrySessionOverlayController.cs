/*
 * Builds the overlay list of the selected client's earlier tone-audiometry sessions and keeps one
 * shared collection of audiogram curves matching whichever overlays are visible. Assigning DataSet
 * (the current curves) calls UpdateSessions, which drops the old list and has LoadOverlaySessions
 * build a new one lazily: one view model per qualifying session, newest first, each given a color
 * from a rotating palette. The controller listens to each view model's PropertyChanged, so
 * visibility changes add or remove that session's curves from OverlayAudiogramCurveViewModels and
 * highlight changes pass through to the curves. Each view model also receives CopyToCurrent, which
 * copies its session's curves into DataSet.
 */
using Common;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudiometrySessionOverlayController : PropertyChangeHelper
    {
        private readonly IModuleController m_moduleController;
        private readonly AudSettings m_audSettings;
        private AudiometryDataSet m_dataSet;
        private IList<AudiometrySessionOverlayViewModel> m_overlaySessionViewModels;
        /// <summary>
        /// Holds the curves of every overlay session that is currently visible; it is filled and
        /// emptied by visibility changes and cleared whenever the list is rebuilt.
        /// </summary>
        private readonly Seldavex.MvvmTools.Collections.Interfaces.IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels = new Seldavex.MvvmTools.Collections.AsyncObservableCollection<AudiogramCurveViewModel>();

        /// <summary>
        /// Palette handed out in list order, so the newest session gets the first color and the
        /// seventh session reuses it.
        /// </summary>
        private readonly List<Color> m_overlayColors = new List<Color> { Colors.LightSeaGreen, Colors.DarkSalmon, Colors.LightCoral,
            Colors.CornflowerBlue, Colors.MediumTurquoise, Colors.Peru };

        public AudiometrySessionOverlayController(IModuleController moduleController)
        {
            m_moduleController = moduleController;
            m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
        }

        public IList<AudiometrySessionOverlayViewModel> OverlaySessionViewModels => m_overlaySessionViewModels;

        public Seldavex.MvvmTools.Collections.Interfaces.IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_overlayAudiogramCurveViewModels;

        public AudSettings AudSettings => m_audSettings;

        public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

        public AudiometryDataSet DataSet
        {
            get => m_dataSet;
            // The overlay list is rebuilt only when SetProperty reports a new data set.
            set { if (SetProperty(value, ref m_dataSet)) UpdateSessions(); }
        }

        public void ToggleSession(int index)
        {
            // The list is created lazily, so it must exist before indexing; an index past the end
            // is ignored.
            LoadOverlaySessions();

            if (m_overlaySessionViewModels.Count > index)
            {
                // Flipping IsShown makes the view model recompute IsVisible, whose change
                // notification adds or removes its curves in the handler below.
                m_overlaySessionViewModels[index].IsShown = !m_overlaySessionViewModels[index].IsShown;
            }
        }

        public void UpdateSessions()
        {
            m_overlayAudiogramCurveViewModels.Clear();
            // Setting the list to null is what stops LoadOverlaySessions from returning early,
            // forcing a full rebuild.
            m_overlaySessionViewModels = null;
            LoadOverlaySessions();

            OnPropertyChanged("OverlaySessionViewModels");
        }

        private void LoadOverlaySessions()
        {
            // The null check and the creation run as one step under the lock, so only the caller
            // that created the list goes on to fill it.
            lock (this)
            {
                if (m_overlaySessionViewModels != null) return;

                m_overlaySessionViewModels = new List<AudiometrySessionOverlayViewModel>();
            }

            m_overlayAudiogramCurveViewModels.Clear();

            // With no selected client the list stays empty but non-null, so further loads do
            // nothing until UpdateSessions.
            if (m_moduleController.Database.SelectedClient == null) return;

            int i = 0;
            // The open Aud session is excluded below so it never overlays itself; First requires
            // such a session among the module's sessions.
            var currentAudSession = m_moduleController.Sessions.First(s => s.ModuleId == ModuleId.Aud);

            // Keeps Aud sessions other than the open one whose tone-audiometry entry holds at
            // least one curve, ordered newest first.
            foreach (var session in m_moduleController.Database.SelectedClient.Sessions.Where(s =>
                s.ModuleId == ModuleId.Aud && s != currentAudSession && s.Any(d => d.TestId == TestId.ToneAudiometry) &&
                ((IEnumerable<AudiometryCurveData>) s.First(d => d.TestId == TestId.ToneAudiometry)).Any()).OrderByDescending(n => n.CreationDate))
            {
                var sessionViewModel = new AudiometrySessionOverlayViewModel(session, m_audSettings, CopyToCurrent) {
                    OverrideColor = m_overlayColors[i] };
                sessionViewModel.PropertyChanged += OnOverlayAudiometrySessionViewModelPropertyChanged;

                m_overlaySessionViewModels.Add(sessionViewModel);
                // Wraps the palette index: after 5 comes 0.
                i = (i + 1) % m_overlayColors.Count;
            }
        }

        private void OnOverlayAudiometrySessionViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (sender is AudiometrySessionOverlayViewModel context)
            {
                switch (args.PropertyName)
                {
                    // Visible overlays contribute their curves to the shared collection; hidden
                    // ones take theirs back out.
                    case nameof(AudiometrySessionOverlayViewModel.IsVisible):
                        if (context.IsVisible)
                        {
                            foreach (var curve in context.Curves) m_overlayAudiogramCurveViewModels.Add(curve.AudiogramCurveViewModel);
                        }
                        else
                        {
                            foreach (var curve in context.Curves) m_overlayAudiogramCurveViewModels.Remove(curve.AudiogramCurveViewModel);
                        }
                        break;

                    case nameof(AudiometrySessionOverlayViewModel.IsHighlighted):
                        // Highlighting applies to every curve of the session at once.
                        foreach (var curve in context.Curves) curve.CurveViewModel.IsHighlighted = context.IsHighlighted;
                        break;
                }
            }
        }

        /// <summary>
        /// Copies a past session's tone-audiometry curves into the current data set, replacing any
        /// curve with the same ear side, threshold type and transducer type.
        /// </summary>
        private void CopyToCurrent(ISession session)
        {
            var dataSet = (AudiometryDataSet)session.First(n => n.TestId == TestId.ToneAudiometry);

            // If any incoming curve would replace an existing one, the user is asked once;
            // declining cancels the whole copy. Null-conditional access means curves without
            // transducer data match each other.
            if (dataSet.Any(copiedCurve => m_dataSet.Any(currentCurve => copiedCurve.Earside == currentCurve.Earside && copiedCurve.ThresholdType == currentCurve.ThresholdType &&
            copiedCurve.TransducerData?.Transducer?.Type == currentCurve.TransducerData?.Transducer?.Type)) && !SuiteProps.QuestionMessageBox(
                Resources.DataAlreadyExists, null, MessageBoxButton.YesNo)) return;

            foreach (var newData in dataSet)
            {
                var data = m_dataSet.FirstOrDefault(d => d.Earside == newData.Earside && d.ThresholdType == newData.ThresholdType &&
                    d.TransducerData?.Transducer?.Type == newData.TransducerData?.Transducer?.Type);

                if (data != null) m_dataSet.Remove(data);

                // A clone is added so the current data set does not share curve objects with the
                // past session.
                m_dataSet.Add((AudiometryCurveData) newData.Clone());
            }
        }
    }
}
