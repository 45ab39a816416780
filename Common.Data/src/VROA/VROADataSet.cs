/*
 * An audiometry data set that also carries a list of test log lines. The public constructors pass
 * a null session and row to the base. Clone copies the base data and then shares the same log
 * collection with the copy.
 */
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using System.Data;

namespace Common.Data.VROA {
  public class VROADataSet : AudiometryDataSet {
    public VROADataSet(TestId testId)
      : this(null, null) {
      TestId = testId;
    }

    public VROADataSet() : this(null, null) { }

    /// <summary>
    /// Starts as an empty collection, so TestLogData is non-null unless something replaces it with
    /// null.
    /// </summary>
    protected IObservableCollection<string> m_testLogData = new AsyncObservableCollection<string>();

    internal VROADataSet(ISession session, DataRow dataRow)
      : base(session, dataRow) { }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public IObservableCollection<string> TestLogData {
      get => m_testLogData;
      set => m_testLogData = value;
    }

    public override object Clone() {
      VROADataSet dataSet = (VROADataSet)CloneDataSet(null);
      // The same instance is assigned, so a log line added through the clone also appears in the
      // original.
      dataSet.TestLogData = TestLogData;

      return dataSet;
    }
  }
}
