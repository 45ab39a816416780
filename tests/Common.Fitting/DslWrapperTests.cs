/*
 * Tests the target curves the wrapper builds for a right ear from an air-conduction audiogram,
 * with empty bone-conduction and UCL lists. The tests check that targets cover the audiogram
 * frequencies above the SPL thresholds and rise with the input level, and that low input levels
 * are raised. They also check that UCL curves carry a band, that earphone and CIC settings shift
 * the targets, and that an empty audiogram gives no target. Each test points the shared
 * configuration at a temporary folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Fitting;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.CommonFitting
{
    public class DslWrapperTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "Fitting_" + Guid.NewGuid().ToString("N"));

        // The fitting settings read their hearing aids from the configured data folder.
        public DslWrapperTests()
        {
            SuiteProps.Configuration = new FakeConfiguration(m_dir);
        }

        public void Dispose()
        {
            SuiteProps.Configuration = null;
            // Deletion is guarded because the folder exists only if something wrote into it.
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Every test uses the right ear and air-conduction points only; the wrapper is disposable,
        /// and each caller disposes it.
        /// </summary>
        private static DslWrapper Wrapper(params GainPoint[] audiogram)
        {
            return new DslWrapper(new FittingSettings())
            {
                EarSide = Earside.Right,
                ACAudiogram = audiogram.ToList(),
                BCAudiogram = new List<GainPoint>(),
                UCLAudiogram = new List<GainPoint>(),
            };
        }

        [Fact]
        public void TargetFromAudiogramIsAudibleAndFollowsTheInputLevel()
        {
            using (var wrapper = Wrapper(new GainPoint(500, 30), new GainPoint(1000, 40), new GainPoint(2000, 50), new GainPoint(4000, 60)))
            {
                // The same audiogram at 65 and 80 dB input; the SPL thresholds are the audibility
                // floor that each target point must pass.
                var target65 = wrapper.GetTargetCurve(FittingCurveType.PrescriptivePressPredictedInSpl, 65);
                var target80 = wrapper.GetTargetCurve(FittingCurveType.PrescriptivePressPredictedInSpl, 80);
                var thresholds = wrapper.ACAudiogramInSPL;

                Assert.Equal(new[] { 500, 1000, 2000, 4000 }, target65.Select(p => p.Frequency));
                // The targets share the thresholds' frequencies, so index i in both lists refers
                // to the same frequency in the loop below.
                Assert.Equal(thresholds.Select(p => p.Frequency), target65.Select(p => p.Frequency));
                for (int i = 0; i < target65.Count; i++)
                {
                    Assert.True(target65[i].Gain > thresholds[i].Gain, $"65 dB speech inaudible at {target65[i].Frequency} Hz");
                    Assert.True(target80[i].Gain > target65[i].Gain);
                }

                // Input levels below 45 dB are raised to 45.
                Assert.Equal(wrapper.GetTargetCurve(FittingCurveType.PrescriptivePressPredictedInSpl, 45).Select(p => p.Gain),
                             wrapper.GetTargetCurve(FittingCurveType.PrescriptivePressPredictedInSpl, 30).Select(p => p.Gain));

                // UCL curves carry a band of 15 dB each side.
                var ucl = wrapper.GetTargetCurve(FittingCurveType.PrescriptivePressUCLInDb, 65);
                Assert.All(ucl, p => Assert.Equal(p.Gain + 15, p.Max));
            }
        }

        [Fact]
        public void TdhAndCicDeepSettingsGiveTheEarphoneAndCicTargets()
        {
            var settings = new FittingSettings();
            // This settings object is separate from the wrapper's until it is assigned to
            // PrescriptionSetting. It is assigned again after each change of aid type so that the
            // wrapper uses the new type.
            settings.FittingOutputSettings.FittingTransducer = FittingTransducer.Tdh;
            var aid = settings.RightHearingAidSettings;
            var style = aid.HearingAidType;
            using (var wrapper = Wrapper(new GainPoint(500, 30), new GainPoint(1000, 40), new GainPoint(2000, 50), new GainPoint(4000, 60)))
            {
                try
                {
                    aid.HearingAidType = HiType.BTE;
                    wrapper.PrescriptionSetting = settings;
                    var bte = wrapper.GetTargetCurve(FittingCurveType.PrecriptivePressInDb, 65);

                    // The stand-in's earphone threshold at 4 kHz: 60 dB HL + free-field reference (-5.4) + REUG (14); inserts give 80.5.
                    Assert.Equal(68.6, wrapper.ACAudiogramInSPL.Last().Gain, 6);
                    // The predicted 4 kHz target for 65 dB input under these earphone settings,
                    // checked to one decimal.
                    Assert.Equal(90.9, wrapper.GetTargetCurve(FittingCurveType.PrescriptivePressPredictedInSpl, 65).Last().Gain, 1);

                    // A CIC's coupler target is 3 dB lower from 2 kHz up than a BTE's.
                    aid.HearingAidType = HiType.CIC_Deep;
                    wrapper.PrescriptionSetting = settings;
                    var cic = wrapper.GetTargetCurve(FittingCurveType.PrecriptivePressInDb, 65);
                    Assert.Equal(bte.Select(p => p.Frequency < 2000 ? p.Gain : p.Gain - 3), cic.Select(p => p.Gain));
                }
                finally
                {
                    // Restores the aid type that was read before the test, even when an assert
                    // fails.
                    aid.HearingAidType = style;
                }
            }
        }

        [Fact]
        public void WithoutAnAudiogramThereIsNoTarget()
        {
            using (var wrapper = Wrapper())
            {
                // With no audiogram points, the target is null rather than an empty list, while
                // the SPL audiogram is an empty list.
                Assert.Null(wrapper.GetTargetCurve(FittingCurveType.PrescriptivePressPredictedInSpl, 65));
                Assert.Empty(wrapper.ACAudiogramInSPL);
            }
        }
    }
}
