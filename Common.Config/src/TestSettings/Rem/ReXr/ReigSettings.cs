/*
 * Holds the view options of the insertion-gain test behind the two overlay interfaces it
 * implements. Every property writes its own field through SetProperty. Targets start shown, the
 * REUR curve and the current-level target start hidden, and the list of target levels starts
 * empty.
 */
using Common.Config.Attributes;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Config.TestSettings.Rem.ReXr
{
    /// <summary>
    /// View options of the insertion-gain (REIG) test: its targets and the REUR curve under it.
    /// </summary>
    public class ReigSettings : Settings, IRemTargetOverlaySettings, IRemReurOverlaySettings
    {
        private bool m_showTargets = true;
        private bool m_showTargetForCurrentLevel;
        private IObservableCollection<int> m_targetLevels = new ObservableCollection<int>();
        private bool m_showReur;

        [Group("View_Group")]
        [Label("ShowTarget_Desc")]
        public bool ShowTargets { get => m_showTargets; set => SetProperty(value, ref m_showTargets); }

        [DoNotShow]
        public bool ShowTargetForCurrentLevel { get => m_showTargetForCurrentLevel; set => SetProperty(value, ref m_showTargetForCurrentLevel); }

        /// <summary>
        /// Only replacing the whole collection goes through SetProperty; adding to or removing from
        /// the existing one changes the collection itself and never calls this setter.
        /// </summary>
        [DoNotShow]
        public IObservableCollection<int> TargetLevels { get => m_targetLevels; set => SetProperty(value, ref m_targetLevels); }

        [Group("View_Group")]
        [Label("ShowReur")]
        public bool ShowReur { get => m_showReur; set => SetProperty(value, ref m_showReur); }
    }
}
