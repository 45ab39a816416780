/*
 * Holds the developer-level application options. Each property carries attributes that place it in
 * the settings editor: its group, label, access level and, for some, a slider view or a minimum
 * width. Each stored value goes through SetProperty on a private field, so a change is reported to
 * bindings.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;

namespace Common.Config.Suite
{
    /// <summary>
    /// The class attribute gives Developer access to the whole set. Each property also carries its
    /// own AccessLevel, and CommandLine sets Supervisor on its own.
    /// </summary>
    [AccessLevel(AccessLevel.Developer, true)]
    public class AdvancedSettings : Settings
    {
        #region Public properties

        /// <summary>
        /// Values 0 to 60 seconds in steps of 1; 0 turns the recovery backup off, per the label.
        /// </summary>
        [Group(nameof(Localization.Properties.Resources.General))]
        [Label("Recovery Time (seconds, 0 to disable)")]
        [AccessLevel(AccessLevel.Developer, true)]
        [View(ViewType.Slider, 0, 60, 1)]
        public int RecoveryBackupTimeSeconds { get => m_recoveryTimeSeconds; set => SetProperty(value, ref m_recoveryTimeSeconds); }

        /// <summary>
        /// The backing field starts as true, so a new instance has update checks on until a value
        /// is assigned.
        /// </summary>
        [Group(nameof(Localization.Properties.Resources.General))]
        [Label("Check for Updates")]
        [AccessLevel(AccessLevel.Developer, true)]
        public bool CheckForUpdates { get => m_checkForUpdates; set => SetProperty(value, ref m_checkForUpdates); }

        /// <summary>
        /// Hidden from the editor but still saved; 1.0 is no zoom.
        /// </summary>
        [DoNotShow]
        public double JournalZoom { get; set; } = 1.0;

        /// <summary>
        /// This is the only property here marked Supervisor rather than Developer. Its backing
        /// field has no initializer, so it reads null until it is set.
        /// </summary>
        [Group(nameof(Localization.Properties.Resources.General))]
        [Label("Command Line")]
        [AccessLevel(AccessLevel.Supervisor, true)]
        [MinWidth(300)]
        public string CommandLine { get => m_commandLine; set => SetProperty(value, ref m_commandLine); }

        /// <summary>
        /// Unlike the other properties, its group is a literal string rather than a resource name.
        /// </summary>
        [Group("GUI")]
        [Label("Consume Mouse Click on Plot Selection")]
        [AccessLevel(AccessLevel.Developer, true)]
        public bool ConsumePlotSelectionMouseClick { get => m_consumePlotSelectionMouseClick; set => SetProperty(value, ref m_consumePlotSelectionMouseClick); }

        #endregion

        #region Private data

        /// <summary>
        /// The default of 10 seconds lies inside the slider's 0 to 60 range.
        /// </summary>
        private int m_recoveryTimeSeconds = 10;
        private bool m_checkForUpdates = true;
        private string m_commandLine;
        /// <summary>
        /// This starts as false, so a plot selection does not consume the click unless it is turned
        /// on.
        /// </summary>
        private bool m_consumePlotSelectionMouseClick;
        
        #endregion
    }
}
