using System.Collections.Generic;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Enums;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The settings a REM test runs with: its curve types and the overlays it may show. A test
    /// entry fills one and hands it to the test view model when it is activated.
    /// </summary>
    public class RemTestSettings
    {
        public IList<RemCurveType> CurveTypes { get; set; }
        public RemCurveType CurveType { get; set; }
        public IRemThresholdOverlaySettings ThresholdOverlaySettings { get; set; }
        public IRemTargetOverlaySettings TargetOverlaySettings { get; set; }
        public IRemKemarOverlaySettings KemarOverlaySettings { get; set; }
        public IRemReurOverlaySettings ReurOverlaySettings { get; set; }
        public IRemMpoOverlaySettings MpoOverlaySettings { get; set; }
        public IRemSpeechOGramOverlaySettings SpeechOGramOverlaySettings { get; set; }
        public IRemHLOverlaySettings HLOverlaySettings { get; set; }
    }
}
