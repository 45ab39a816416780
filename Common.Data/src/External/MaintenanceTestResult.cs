/*
 * Plain data record for one maintenance test run: a completion flag, an output type paired with a
 * transducer, a level and the tested points.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using System.Collections.Generic;

namespace Common.Data.External
{
    public class MaintenanceTestResult
    {
        #region Properties

        public bool Completed { get; set; }
        public (OutputType, ITransducer) TransducerMap { get; set; }
        public int Level { get; set; }
        public List<TestedPoint> Points { get; set; }

        #endregion
    }
}
