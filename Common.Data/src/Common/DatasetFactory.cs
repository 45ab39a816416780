/*
 * Turns a TestId into the matching concrete data set, passing on the session and an optional
 * database row. A set given a row loads it in its constructor through BaseDataSet.LoadData. A set
 * given no row starts empty with no row id, so its first Store inserts a new row. Several ids
 * share one class, and where that class keeps the id it is handed over. Ids with no case fall back
 * to a placeholder.
 */
namespace Common.Data.Common
{
    using System.Data;

    using global::Common.Data.Aud.ACT;
    using global::Common.Data.Aud.Ablb;
    using global::Common.Data.Aud.Audiometry;
    using global::Common.Data.Aud.QuickSin;
    using global::Common.Data.Aud.Sisi;
    using global::Common.Data.Aud.SpeechRecognition;
    using global::Common.Data.Aud.Stenger;
    using global::Common.Data.Aud.ToneDecay;
    using global::Common.Data.Aud.WordRecognition;
    using global::Common.Data.Hit.Common;
    using global::Common.Data.Impedance.Reflex;
    using global::Common.Data.Impedance.Tympanometry;
    using global::Common.Data.Rem.Lsm;
    using global::Common.Data.Rem.OcclusionEffect;
    using global::Common.Data.Rem.Percentile;
    using global::Common.Data.Rem.Recd;
    using global::Common.Data.Rem.ReXr;
    using global::Common.Data.Tinnitus;
    using global::Common.Data.VROA;
    using global::Common.Data.Vng;
    using global::Common.Data.Vo;
    using global::Common.Interfaces.Data;
    using global::Common.Interfaces.Enums;

    public static class DatasetFactory
    {
        /// <summary>
        /// Same as CreateDataSet with the arguments in a different order.
        /// </summary>
        public static IDataSet CreateNewDataSet(ISession session, TestId testId, DataRow dataRow) => CreateDataSet(testId, session, dataRow);

        /// <summary>
        /// A row that fails to load, including one from another data version, still yields a set,
        /// because BaseDataSet's constructor discards LoadData's result. The caller can only tell
        /// from HasData or the set's contents.
        /// </summary>
        public static IDataSet CreateDataSet(TestId testId, ISession session = null, DataRow dataRow = null)
        {
            // Unknown or unlisted test ids get a DummyDataset, which ignores the session and the
            // row, so it never loads or stores anything.
            var dataSet = default(IDataSet);
            // Every branch assigns a new object, so the method never returns null.
            switch (testId)
            {
                default:
                    // The placeholder always reports TestId.Undefined, so the requested id is not
                    // kept.
                    dataSet = new DummyDataset();
                    break;
                case TestId.Tymp:
                    // No test id is passed here for these single-test types.
                    dataSet = new TympDataSet(session, dataRow);
                    break;
                case TestId.Reflex:
                    dataSet = new ReflexDataSet(session, dataRow);
                    break;
                case TestId.ToneAudiometry:
                    dataSet = new AudiometryDataSet(session, dataRow);
                    break;
                case TestId.SpeechRecognition:
                    dataSet = new SpeechRecognitionDataSet(session, dataRow);
                    break;
                case TestId.WordRecognition:
                    dataSet = new WordRecognitionDataSet(session, dataRow);
                    break;
                case TestId.Ablb:
                    dataSet = new AblbDataSet(session, dataRow);
                    break;
                case TestId.ToneDecay:
                    dataSet = new ToneDecayDataSet(session, dataRow);
                    break;
                case TestId.Stenger:
                    dataSet = new StengerDataSet(session, dataRow);
                    break;
                case TestId.Sisi:
                    dataSet = new SisiDataSet(session, dataRow);
                    break;
                case TestId.QuickSin:
                    dataSet = new QuickSinDataSet(session, dataRow);
                    break;
                // All these variants share one result type, and the test id is passed on so it is
                // kept.
                case TestId.Hit:
                case TestId.Ospl90:
                case TestId.FullOnGain:
                case TestId.ReferenceTestGain:
                case TestId.FrequencyResponse:
                case TestId.EquivalentInputNoise:
                case TestId.HarmonicDistortion:
                case TestId.BatteryCurrent:
                case TestId.InputOutput:
                case TestId.AttackRelease:
                case TestId.InductionCoil:
                case TestId.HearingAidInfo:
                case TestId.HitFitting:
                case TestId.HitMPO:
                    // The type argument is an interface, so curve objects are written with $type
                    // names and must pass BaseDataSet.CheckTypeNames when read back.
                    dataSet = new HitDataSet<IHitCurveData>(session, dataRow, testId);
                    break;
                // These result types take the id because one class serves several test ids.
                case TestId.LiveSpeechMap:
                case TestId.HlLiveSpeechMap:
                    dataSet = new LsmDataSet(session, dataRow, testId);
                    break;
                case TestId.Percentiles:
                    dataSet = new PercentileDataSet(session, dataRow, testId);
                    break;
                // The gain tests share the set of their response test (TestId.ToDataSetId).
                case TestId.REUR:
                case TestId.REAR:
                case TestId.REOR:
                case TestId.REIG:
                    dataSet = new ReXrDataSet(session, dataRow, testId);
                    break;
                // RECD, REOE and ACT each map to a class of their own that takes no id.
                case TestId.RECD:
                    dataSet = new RecdDataSet(session, dataRow);
                    break;
                case TestId.REOE:
                    dataSet = new OcclusionDataSet(session, dataRow);
                    break;
                case TestId.ACT:
                    dataSet = new ActDataSet(session, dataRow);
                    break;
                // All six VNG tests share VngDataSet, whose constructor takes the id first, before
                // the session and row.
                case TestId.VngGaze:
                case TestId.VngCaloric:
                case TestId.VngSpontaneous:
                case TestId.VngSmoothPursuit:
                case TestId.VngOptokinetic:
                case TestId.VngSaccade:
                    dataSet = new VngDataSet(testId, session, dataRow);
                    break;
                case TestId.VideoOtoscopy:
                    dataSet = new VoDataSet(session, dataRow);
                    break;
                case TestId.Tinnitus:
                    dataSet = new TinnitusDataSet(session, dataRow);
                    break;
                // Both VRA variants share VROADataSet. TestId is a plain auto-property, so setting
                // it raises no change notice and does not mark the set modified.
                case TestId.VROA:
                case TestId.TraditionalVRA:
                    // The initializer runs after the constructor has loaded the row, so this id
                    // replaces any id read from the stored JSON.
                    dataSet = new VROADataSet(session, dataRow) { TestId = testId };
                    break;
            }

            // A BaseDataSet-derived set made here with a null session throws on Store, because
            // GetData reads the session's DatabaseId. Setting the Session property beforehand
            // avoids this.
            return dataSet;
        }
    }
}
