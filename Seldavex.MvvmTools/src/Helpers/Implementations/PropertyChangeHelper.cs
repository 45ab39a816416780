using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
   /// <summary>
   /// Helper that can invoke the <see cref="PropertyChangedEventHandler"/> event.
   /// </summary>
   public class PropertyChangeHelper : INotifyPropertyChanged
   {
      /// <summary>
      /// Occurs when a value of a property has been changed.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Invokes the <see cref="PropertyChanged"/> event directly.
      /// </summary>
      protected void InvokePropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         PropertyChanged?.Invoke(sender, args);
      }

      /// <summary>
      /// Called when [property changed].
      /// </summary>
      /// <param name="propertyName">Name of the property.</param>
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         // For a null or empty name, WPF bindings treat the event as all properties changed.
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// Called when [property changed] for multiple properties
      /// </summary>
      /// <param name="propertyName">Name of the property.</param>
      /// <param name="propertyNames">Name of the additional properties</param>
      protected void OnPropertyChanged(string propertyName, params string[] propertyNames)
      {
         // Has anyone subscribed to the event?
         if (PropertyChanged != null)
         {
            // Invoke the event with respect to the first property
            OnPropertyChanged(propertyName);

            // Invoke the event with respect to the remaining properties
            foreach (string additionalPropName in propertyNames)
               OnPropertyChanged(additionalPropName);
         }
      }

      /// <summary>
      /// Small helper method to reduce code of 8 lines to 1 line. 
      /// </summary>
      /// <remarks>
      /// Example usage:
      /// <code>
      /// private bool m_someData;
      /// 
      /// public bool SomeData
      /// {
      ///   get { return m_someData; }
      ///   set 
      ///   { 
      ///     if (value != m_someData)
      ///     {
      ///        m_someData = value; 
      ///        OnPropertyChanged("SomeData");
      ///     }
      ///   }
      /// }
      /// </code>
      /// 
      /// can now be written as:
      /// 
      /// <code>
      /// private	bool m_someData;
      /// 
      /// public bool SomeData
      /// {
      ///   get { return m_someData; }
      ///   set { SetProperty(value, ref m_someData); }
      /// }
      /// </code>
      /// </remarks>
      protected bool SetProperty<T>(T value, ref T prop, [CallerMemberName] string propName = null)
      {
         // Equals is null-aware and uses the type's own equality, so setting the same value raises
         // no event.
         if (Equals(prop, value))
            return false;

         prop = value;
         OnPropertyChanged(propName);
         return true;
      }

      /// <inheritdoc cref="SetProperty{T}(T,ref T,string)"/>
      /// <param name="onSetValueAction">Function to be called after setting property.</param>
      protected bool SetProperty<T>(T value, ref T prop, System.Action onSetValueAction, [CallerMemberName] string propName = null)
      {
         if (Equals(prop, value))
            return false;

         prop = value;
         // The action runs after the field is assigned but before notification, so listeners
         // already see its effects.
         onSetValueAction();
         OnPropertyChanged(propName);
         return true;
      }

      /// <inheritdoc cref="SetProperty{T}(T,ref T,string)"/>
      protected bool SetProperty<T>(T value, T prop, System.Action setValueAction, [CallerMemberName] string propName = null)
      {
         // Here the value is not stored by this method; setValueAction must store it. prop is only
         // used for the comparison.
         if (Equals(prop, value))
            return false;

         setValueAction();
         OnPropertyChanged(propName);
         return true;
      }

      /// <inheritdoc cref="SetProperty{T}(T,ref T,string)"/>
      protected bool SetProperty<T>(System.Func<bool> equalFunc, System.Action setValueAction, [CallerMemberName] string propName = null)
      {
         // As in the other overloads, equal values (equalFunc returns true) set nothing and raise
         // no event.
         if (equalFunc())
            return false;

         setValueAction();
         OnPropertyChanged(propName);
         return true;
      }

      /// <summary>
      /// Like <see cref="ReplaceProperty{T}(T, ref T, PropertyChangedEventHandler)"/> but also raises the <see cref="PropertyChanged"/> event
      /// for the changed property.
      /// </summary>
      public bool SetProperty<T>(T newProp, ref T prop, PropertyChangedEventHandler eventHandler, [CallerMemberName] string propName = null) where T : INotifyPropertyChanged
      {
         if (!ReplaceProperty(newProp, ref prop, eventHandler))
            return false;

         OnPropertyChanged(propName);
         return true;
      }

      /// <summary>
      /// Sets the new value of the given property and takes care of the change listeners:
      /// setting the new property value will remove the <paramref name="eventHandler"/> from the old property object and attach it to the new one.
      /// </summary>
      /// <typeparam name="T">The type of the properties</typeparam>
      /// <param name="newProp">The new property value</param>
      /// <param name="prop">The current property value (like a field)</param>
      /// <param name="eventHandler">An event handler that is used to listen for value changes (will be removed from the old value, added to the new value).</param>
      /// <returns>True, if the property value has been changed; false, if the current and new values are equal (no change necessary).</returns>
      public bool ReplaceProperty<T>(T newProp, ref T prop, PropertyChangedEventHandler eventHandler) where T : INotifyPropertyChanged
      {
         if (Equals(prop, newProp))
            return false;

         // The handler moves from the old object to the new one. Null on either side is allowed.
         if (prop != null)
            prop.PropertyChanged -= eventHandler;
         prop = newProp;
         if (prop != null)
            prop.PropertyChanged += eventHandler;

         return true;
      }

      /// <summary>
      /// Adds the property changed event handler.
      /// </summary>
      /// <param name="source">The <see cref="INotifyPropertyChanged" /> object.</param>
      /// <param name="handler">The <see cref="PropertyChangedEventHandler" />&gt; instance.</param>
      public static void AddWeakPropertyChangeHandler(INotifyPropertyChanged source, System.EventHandler<PropertyChangedEventArgs> handler)
      {
         // Weak subscription does not keep the listener alive through the source. A null source is
         // ignored.
         if (source != null)
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(source, nameof(PropertyChanged), handler);
      }

      /// <summary>
      /// Removes the property changed event handler.
      /// </summary>
      /// <param name="source">The <see cref="INotifyPropertyChanged" /> object.</param>
      /// <param name="handler">The <see cref="PropertyChangedEventHandler" />&gt; instance.</param>
      public static void RemoveWeakPropertyChangeHandler(INotifyPropertyChanged source, System.EventHandler<PropertyChangedEventArgs> handler)
      {
         if (source != null)
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(source, nameof(PropertyChanged), handler);
      }
   }
}
