/*
 * Plain record of the outcome at one tested frequency and ear side; each outcome is its own
 * boolean, so nothing here stops several being set together.
 */
using Common.Interfaces.Enums;

namespace Common.Data.External
{
    public class TestedPoint
    {
        #region Properties

        public bool Distorted { get; set; }
        public Earside Earside { get; set; }
        public bool Failed { get; set; }
        public int Frequency { get; set; }
        public bool NoResponse { get; set; }
        public bool Passed { get; set; }
        public bool Skipped { get; set; }

        #endregion
    }
}
