/*
 * Tracks whether a view model has unsaved changes by hooking every property-change notification.
 * OnPropertyChanged asks SetUnsavedDataProperty, which reads attributes by reflection, whether the
 * changed property counts, and if so sets HasUnsavedData. The notification for HasUnsavedData
 * itself is excluded, so setting or clearing the flag never re-triggers it, and
 * m_ignoreUnsavedData suppresses tracking entirely.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
   [Serializable]
   public class SimpleBaseDataViewModel : SimpleBaseViewModel
   {
      private bool m_hasUnsavedData;
      protected bool m_ignoreUnsavedData;

      #region Properties

      [XmlIgnore]
      public override bool HasUnsavedData
      {
         get { return m_hasUnsavedData; }
         set { SetProperty(value, ref m_hasUnsavedData); }
      }

      /// <summary>
      /// Attributes on the class pick one of three modes. With UnsavedDataContract, only DataMember
      /// properties count. With ExplicitUnsavedData, only SetUnsavedData properties count.
      /// Otherwise every property counts unless it is marked IgnoreUnsavedData, and a null or
      /// unknown name also counts.
      /// </summary>
      protected virtual void SetUnsavedDataProperty(string propertyName)
      {
         if (GetType().IsDefined(typeof(UnsavedDataContractAttribute), true))
         {
            if (propertyName != null && (GetType().GetProperty(propertyName)?.IsDefined(typeof(DataMemberAttribute), true) ?? false))
               HasUnsavedData = true;
         }
         else if (GetType().IsDefined(typeof(ExplicitUnsavedDataAttribute), true))
         {
            if (propertyName != null && (GetType().GetProperty(propertyName)?.IsDefined(typeof(SetUnsavedDataAttribute), true) ?? false))
               HasUnsavedData = true;
         }
         else if (propertyName == null || GetType().GetProperty(propertyName)?.IsDefined(typeof(IgnoreUnsavedDataAttribute), true) != true)
         {
            HasUnsavedData = true;
         }
      }

      protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         // Reflection is skipped once the flag is already true.
         if (!m_ignoreUnsavedData && !HasUnsavedData && (propertyName != nameof(HasUnsavedData)))
         {
            SetUnsavedDataProperty(propertyName);
         }

            base.OnPropertyChanged(propertyName);
      }
      #endregion

      #region ICloneable methods

      /// <summary>
      /// Create a clone of the model.
      /// </summary>
      /// <returns>Returns a clone of the model.</returns>
      public override object Clone()
      {
         // The clone carries only the unsaved flag.
         SimpleBaseDataViewModel c = new SimpleBaseDataViewModel
         {
               HasUnsavedData = m_hasUnsavedData
         };

            return c;
      }
      #endregion
   }
}
