/*
 * A collection of otoscopy images; its constructors set TestId to VideoOtoscopy after the base
 * constructor runs.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using System.Data;

namespace Common.Data.Vo {
  public class VoDataSet : CollectionDataSet<VoDataImage> {

    public VoDataSet()
      : this(null, null) { }

    internal VoDataSet(ISession session, DataRow dataRow)
      : base(session, dataRow) {
      TestId = TestId.VideoOtoscopy;
    }
  }
}
