/*
 * Base for VNG statistics curves, with a comment and creation time that notify on change. Notify
 * raises a change for a property named Data. Clear does nothing here, so subclasses supply their
 * own clearing.
 */
using Common.Interfaces.Data;
using Common.Data.Helpers;
using System;

namespace Common.Data.Vng {
  public class VngStatCurveData : ObservableData, IVngCurveData, IVngStatCurveData {
    protected string m_comment;
    protected DateTime m_createTime = DateTime.Now; 

    public string Comment {
      get => m_comment;
      set => SetProperty(value, ref m_comment);
    }

    public DateTime CreateTime {
      get => m_createTime;
      set => SetProperty(value, ref m_createTime);
    }

    public void Notify() => OnPropertyChanged("Data");

    public virtual void Clear() {
    }

   public override object Clone() {
      return (VngStatCurveData)base.Clone();
    }

  }
}
