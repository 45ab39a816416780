using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

using Application = System.Windows.Application;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
   /// <summary>
   /// Helper that can invoke the <see cref="PropertyChangeHelper.PropertyChanged"/> event on the 
   /// thread that is associated with the consumer.
   /// </summary>
   public class AsyncPropertyChangeHelper : PropertyChangeHelper
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="AsyncPropertyChangeHelper" /> class.
      /// </summary>
      public AsyncPropertyChangeHelper()
      {
         // Falls back to the current thread's dispatcher when there is no WPF Application, for
         // example in unit tests.
         Dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="AsyncPropertyChangeHelper" /> class
      /// with the given dispatcher.
      /// </summary>
      public AsyncPropertyChangeHelper(Dispatcher dispatcher)
      {
         Dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
      }

      /// <summary>
      /// Raises the <see cref="PropertyChangeHelper.PropertyChanged"/> of the <paramref name="propertyName"/>
      /// on the associated thread. 
      /// Using this method guarantees that the<see cref="PropertyChangeHelper.PropertyChanged"/> event
      /// will be fired in the context of the thread that wraps the given dispatcher.
      /// </summary>
      /// <param name="propertyName">Name of the changed property.</param>
      protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
         // A null dispatcher, possible after SetDispatcher(null), raises on the calling thread.
         if(Dispatcher?.CheckAccess() ?? true)
         {
            base.OnPropertyChanged(propertyName);
         }
         else
         {
            // Invoke is synchronous, so the caller blocks until UI listeners finish. If the
            // dispatcher's thread is waiting on this caller, this deadlocks.
            Dispatcher.Invoke(DispatcherPriority.Send, new System.Action(() => base.OnPropertyChanged(propertyName)));
         }
      }

      /// <summary>
      /// Gets the underlaying dispatcher.
      /// </summary>
      public Dispatcher GetDispatcher()
      {
         return Dispatcher;
      }

      /// <summary>
      /// Sets the new dispatcher.
      /// </summary>
      public void SetDispatcher(Dispatcher dispatcher)
      {
         // A null value is accepted here, unlike in the constructor.
         Dispatcher = dispatcher;
      }

      private Dispatcher Dispatcher { get; set; }
   }
}
