/*
 * Shows the wait cursor until the dispatcher goes idle, then restores whatever override cursor was
 * there before. StartBusy sets a static busy flag under a static lock, so a second call from any
 * instance returns early until the flag is cleared. Setup then runs on the element's dispatcher
 * thread and starts a timer whose first tick undoes it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    ///   The busy cursor service. 
    /// </summary>
    public class BusyCursorService : IBusyCursorService, Interfaces.IBusyCursorService
    {
        private readonly FrameworkElement m_frameworkElement;
        /// <summary>
        /// Static, so it is shared by all instances; only Callback clears it.
        /// </summary>
        private static bool s_isBusy;
        private DispatcherTimer m_timer;

        private Cursor m_prevCursor;
        
        /// <summary>
        ///   Initializes a new instance of the <see cref="BusyCursorService" /> class. 
        /// </summary>
        /// <param name="frameworkElement">
        ///   The framework element. 
        /// </param>
        public BusyCursorService(FrameworkElement frameworkElement)
        {
            m_frameworkElement = frameworkElement;
        }

        /// <summary>
        ///   Prepares the busy state for the user 
        /// </summary>
        public void StartBusy()
        {
            lock (s_lockObject)
            {
                if (s_isBusy)
                {
                    return;
                }
                s_isBusy = true;
            }
            if (!m_frameworkElement.Dispatcher.CheckAccess())
            {
                // Invoke is synchronous, so the cursor is already Wait when StartBusy returns.
                m_frameworkElement.Dispatcher.Invoke(() =>
                {
                    Setup();
                });
                return;
            }
            Setup();
        }

        private void Setup()
        {
            m_prevCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            // This constructor starts the timer; at ApplicationIdle priority its tick waits until
            // higher-priority queued work is done, which ends the busy state.
            m_timer = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.ApplicationIdle, Callback, Application.Current.Dispatcher);
        }

        private void Callback(object sender, EventArgs eventArgs)
        {
            if (sender is DispatcherTimer)
            {
                m_timer.Stop();
                m_timer = null;
                
                Mouse.OverrideCursor = m_prevCursor;

                m_prevCursor = null;

                s_isBusy = false;
            }
        }

        private static readonly object s_lockObject = new object();
    }
}
