/*
 * Base view model that combines PropertyChangeHelper notifications with a virtual unsaved-data
 * flag and cloning and disposal hooks. The explicit ICloneable.Clone routes to the virtual Clone,
 * so subclass overrides apply.
 */
using System;
using System.Xml.Serialization;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
   [Serializable]
   public class SimpleBaseViewModel : PropertyChangeHelper, IDisposable, ICloneable
   {
      public SimpleBaseViewModel()
      {
      }

      [XmlIgnore]
      public virtual bool HasUnsavedData { get; set; }

      object ICloneable.Clone()
      {
         return this.Clone();
      }

      public virtual object Clone()
      {
         SimpleBaseViewModel c = new SimpleBaseViewModel();

         return c;
      }

      public virtual void Dispose()
      {
      }
   }
}
