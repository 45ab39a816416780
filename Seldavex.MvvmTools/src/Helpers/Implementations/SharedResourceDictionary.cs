using System;
using System.Collections.Generic;
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
   /// <summary>
   /// Helper to persist the <see cref="Uri"/> of the resource dictionary.
   /// </summary>
   public class SharedResourceDictionary : ResourceDictionary
   {
      /// <summary>
      /// Gets or sets the <see cref="Uri"/> of the resource dictionary.
      /// </summary>
      public new Uri Source
      {
         get { return m_sourceUri; }
         set
         {
            m_sourceUri = value;

            // The static cache keeps one loaded dictionary per Uri for the whole process. Later
            // instances merge the cached one instead of parsing the XAML again. A null value
            // throws from ContainsKey.
            if (!m_dictionaries.ContainsKey(value))
            {
               base.Source = value;
               m_dictionaries.Add(value, this);
            }
            else
            {
               MergedDictionaries.Add(m_dictionaries[value]);
            }
         }
      }

      private Uri m_sourceUri;
      /// <summary>
      /// The cache is not synchronised, so it is meant to be used from one thread.
      /// </summary>
      private static Dictionary<Uri, ResourceDictionary> m_dictionaries = new Dictionary<Uri, ResourceDictionary>();
   }
}
