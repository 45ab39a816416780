using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>
    /// One audiogram curve: the threshold points of an ear, transducer and threshold type, drawn
    /// with the audiometry settings it was made with. View settings given here win over the ones
    /// in the audiometry settings.
    /// </summary>
    public class AudiogramCurveViewModel : BaseCurveViewModel
    {
        private readonly AudiometryCurveData m_audiometryCurveData;
        private readonly AudSettings m_audSettings;
        private readonly AudiometryViewSettings m_audiometryViewSettings;

        public AudiogramCurveViewModel(AudiometryCurveData audiometryCurveData, AudSettings audSettings, AudiometryViewSettings audiometryViewSettings = null)
        {
            m_audiometryCurveData = audiometryCurveData;
            m_audSettings = audSettings;
            m_audiometryViewSettings = audiometryViewSettings;
        }

        public override ICurveData CurveData => m_audiometryCurveData;

        public AudiometryCurveData AudiometryCurveData => m_audiometryCurveData;

        public Earside Earside => m_audiometryCurveData.Earside;

        public AudSettings AudSettings => m_audSettings;

        public AudiometryViewSettings AudiometryViewSettings => m_audiometryViewSettings ?? m_audSettings?.AudiometryViewSettings;
    }
}
