/*
 * Extension helpers for TestId: membership tests, localized names, grouping into modules, the
 * dataset a test reads, and session-description visibility.
 */
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Converters;
using System.Linq;


namespace Common.Interfaces.Enums {

    public static class TestIdExstensions {
        /// <summary>
        /// Linear search of the given ids; with no ids passed it returns false.
        /// </summary>
        public static bool IsIn(this TestId testId, params TestId[] testIds) {
            return testIds.Contains(testId);
        }

        public static string ToLocalString(this TestId testId, string adaptation = null) {
            return EnumLocalizationConverter.Convert(testId, adaptation);
        }

        /// <summary>
        /// Same lookup as ToLocalString, with the "short" adaptation.
        /// </summary>
        public static string ToShortString(this TestId testId) {
            return testId.ToLocalString("short");
        }

        /// <summary>
        /// Grouped by the enum's integer value in ranges first, then by name; values outside every
        /// range, e.g. 42 to 44 or above 62, reach the switch and become Undefined unless named
        /// there.
        /// </summary>
        public static ModuleId ToModuleId(this TestId testId) {
            if ((int)testId >= 1 && (int)testId <= 15) {
                return ModuleId.Aud;
            }

            // Rem covers two runs, 16 to 25 and 29 to 36, split by the Lsm run 26 to 28.
            if ((int)testId >= 16 && (int)testId <= 25 || (int)testId >= 29 && (int)testId <= 36) {
                return ModuleId.Rem;
            }

            if ((int)testId >= 26 && (int)testId <= 28) {
                return ModuleId.Lsm;
            }

            if ((int)testId >= 37 && (int)testId <= 41) {
                return ModuleId.Imp;
            }

            if ((int)testId >= 45 && (int)testId <= 62) {
                return ModuleId.Hit;
            }

            switch (testId) {
            case TestId.VideoOtoscopy:
                return ModuleId.Vo;
            case TestId.Hls:
            case TestId.Mha:
                return ModuleId.HlsMha;
            case TestId.Tinnitus:
                return ModuleId.Tinnitus;
            case TestId.TraditionalVRA:
            case TestId.VROA:
                return ModuleId.VROA;
            case TestId.VngSpontaneous:
                return ModuleId.VNG;
            default:
                return ModuleId.Undefined;
            }
        }

        /// <summary>
        /// Gain tests resolve to their paired R test, e.g. REAG to REAR; REIG has no pair and gives
        /// Undefined; every other id returns itself.
        /// </summary>
        public static TestId DataSetId(this TestId testId) {
            switch (testId) {
            case TestId.REUG:
                return TestId.REUR;
            case TestId.REAG:
                return TestId.REAR;
            case TestId.REOG:
                return TestId.REOR;
            case TestId.REIG:
                return TestId.Undefined;
            default:
                return testId;
            }
        }

        /// <summary>
        /// False only for VideoOtoscopy and HearingAidInfo.
        /// </summary>
        public static bool ShowInSessionDesicription(this TestId testId) {

            if (testId == TestId.VideoOtoscopy || testId == TestId.HearingAidInfo) {
                return false;
            }
            return true;
        }
    }
}
