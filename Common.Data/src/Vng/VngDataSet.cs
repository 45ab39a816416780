/*
 * A collection data set of VNG curves. The parameterless constructor passes the default TestId,
 * and the public constructors pass a null session and row.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Newtonsoft.Json;
using System.Data;

namespace Common.Data.Vng {
  public class VngDataSet : CollectionDataSet<IVngCurveData> {
    public VngDataSet(TestId testId)
      :this(testId, null, null) {}

    internal VngDataSet(TestId testId, ISession session, DataRow dataRow)
      : base(testId, session, dataRow) {}

    public VngDataSet()
      : base(default, null, null) { }

  }
}
