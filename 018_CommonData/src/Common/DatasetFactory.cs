namespace Common.Data.Common
{
    using System.Data;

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
    using global::Common.Data.Rem.Percentile;
    using global::Common.Data.Rem.ReXr;
    using global::Common.Data.Tinnitus;
    using global::Common.Data.VROA;
    using global::Common.Data.Vo;
    using global::Common.Interfaces.Data;
    using global::Common.Interfaces.Enums;

    public static class DatasetFactory
    {
        public static IDataSet CreateNewDataSet(ISession session, TestId testId, DataRow dataRow) => CreateDataSet(testId, session, dataRow);

        public static IDataSet CreateDataSet(TestId testId, ISession session = null, DataRow dataRow = null)
        {
            // Unknown or unlisted test ids get a DummyDataset, which ignores the session and the
            // row, so it never loads or stores anything.
            var ret = default(IDataSet);
            switch (testId)
            {
                default:
                    ret = new DummyDataset();
                    break;
                case TestId.Tympanometry:
                    ret = new TympDataSet(session, dataRow);
                    break;
                case TestId.ReflexAc:
                    ret = new ReflexDataSet(session, dataRow);
                    break;
                case TestId.Audio:
                    ret = new AudiometryDataSet(session, dataRow);
                    break;
                case TestId.SpeechRecognition:
                    ret = new SpeechRecognitionDataSet(session, dataRow);
                    break;
                case TestId.WordRecognition:
                    ret = new WordRecognitionDataSet(session, dataRow);
                    break;
                case TestId.AblbFull:
                    ret = new AblbDataSet(session, dataRow);
                    break;
                case TestId.ToneDecay:
                    ret = new ToneDecayDataSet(session, dataRow);
                    break;
                case TestId.Stenger:
                    ret = new StengerDataSet(session, dataRow);
                    break;
                case TestId.Sisi:
                    ret = new SisiDataSet(session, dataRow);
                    break;
                case TestId.QuickSin:
                    ret = new QuickSinDataSet(session, dataRow);
                    break;
                // All these variants share one result type, and the test id is passed on so it is
                // kept.
                case TestId.MetzFull:
                case TestId.MetzQuick:
                case TestId.MetzSisEx:
                case TestId.MetzSisCong:
                case TestId.MetzSisFull:
                case TestId.MetzSisQuick:
                case TestId.MetzSisMonoThres:
                case TestId.MetzSisMonoSis:
                case TestId.MetzSisDiplacusis:
                    ret = new HitDataSet<IHitCurveData>(session, dataRow, testId);
                    break;
                // These result types take the id because one class serves several test ids.
                case TestId.BbLsmFull:
                case TestId.DipLsmFull:
                    ret = new LsmDataSet(session, dataRow, testId);
                    break;
                case TestId.Percentile:
                    ret = new PercentileDataSet(session, dataRow, testId);
                    break;
                case TestId.RexrLeftQuick:
                case TestId.RexrRightQuick:
                case TestId.RexrLeftFull:
                case TestId.RexrRightFull:
                case TestId.RexrLeftUnaided:
                case TestId.RexrRightUnaided:
                case TestId.RexrLeftAided:
                case TestId.RexrRightAided:
                case TestId.RexrFeedback:
                case TestId.RexrBinaural:
                    ret = new ReXrDataSet(session, dataRow, testId);
                    break;
                case TestId.VoiceRange:
                    ret = new VoDataSet(session, dataRow);
                    break;
                case TestId.TinnitusMatching:
                    ret = new TinnitusDataSet(session, dataRow);
                    break;
                case TestId.VroaLeft:
                case TestId.VroaRight:
                    // The initializer runs after the constructor has loaded the row, so this id
                    // replaces any id read from the stored JSON.
                    ret = new VROADataSet(session, dataRow) { TestId = testId };
                    break;
            }

            return ret;
        }
    }
}
