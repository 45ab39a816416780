/*
 * Keeps one WindowsPosition per suite window as a root settings section. Each one starts as a
 * fresh instance, so a reader never meets null unless null is assigned. The setters are plain
 * auto-properties and, unlike most settings here, do not go through SetProperty.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.Suite
{
    /// <summary>
    /// Where the suite's windows were last placed, so they open there again.
    /// </summary>
    [SettingFlags(SettingFlags.Program)]
    [DoNotShow]
    public class WindowsPositionSettings : RootSettings
    {
        public WindowsPosition MainWindowPosition { get; set; } = new WindowsPosition();
        public WindowsPosition LogWindowPosition { get; set; } = new WindowsPosition();
        public WindowsPosition JournalWindowPosition { get; set; } = new WindowsPosition();
        public WindowsPosition JournalSnippetsWindowPosition { get; set; } = new WindowsPosition();
        public WindowsPosition PatientViewPosition { get; set; } = new WindowsPosition();
        public WindowsPosition MonitorVideoWindowPosition { get; set; } = new WindowsPosition();
        public WindowsPosition VRAClientPosition { get; set; } = new WindowsPosition();
    }
}
