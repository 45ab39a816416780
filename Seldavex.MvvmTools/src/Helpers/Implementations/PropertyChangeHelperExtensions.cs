using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using Application = System.Windows.Application;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
   /// <summary>
   /// Class with helper extension for the <see cref="PropertyChangeHelper"/>.
   /// </summary>
   public static class PropertyChangeHelperExtensions
   {
      /// <summary>
      /// Adds the property changed event handler.
      /// </summary>
      /// <param name="source">The <see cref="INotifyPropertyChanged" /> object.</param>
      /// <param name="handler">The <see cref="PropertyChangedEventHandler" />&gt; instance.</param>
      public static void AddWeakPropertyChangeHandler(this INotifyPropertyChanged source, System.EventHandler<PropertyChangedEventArgs> handler)
      {
         // Same as the static methods on PropertyChangeHelper, usable on any
         // INotifyPropertyChanged.
         if (source != null)
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(source, nameof(INotifyPropertyChanged.PropertyChanged), handler);
      }

      /// <summary>
      /// Removes the property changed event handler.
      /// </summary>
      /// <param name="source">The <see cref="INotifyPropertyChanged" /> object.</param>
      /// <param name="handler">The <see cref="PropertyChangedEventHandler" />&gt; instance.</param>
      public static void RemoveWeakPropertyChangeHandler(this INotifyPropertyChanged source, System.EventHandler<PropertyChangedEventArgs> handler)
      {
         if (source != null)
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(source, nameof(INotifyPropertyChanged.PropertyChanged), handler);
      }
   }
}
