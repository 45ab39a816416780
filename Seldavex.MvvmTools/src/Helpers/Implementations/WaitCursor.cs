/*
 * Shows a busy cursor for the lifetime of an instance by replacing Mouse.OverrideCursor and
 * restoring the previous one on Dispose or finalization. The constructors and Dispose run the
 * cursor change on the application dispatcher thread. They call it directly when already on that
 * thread or when no application dispatcher exists. Exceptions are swallowed, so a failure never
 * reaches the caller.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class WaitCursor : IDisposable
    {
        private void SetCursor(bool set, Cursor cursor = null)
        {
            if (set)
            {
                // The previous override is saved per instance, so nested instances disposed in
                // reverse order restore each level in turn.
                m_prevCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = cursor ?? Cursors.Wait;
                m_changed = true;
            }
            else
            {
                // Clearing the flag first makes later Dispose calls, including the finalizer's, do
                // nothing.
                m_changed = false;
                Mouse.OverrideCursor = m_prevCursor;
            }
        }

        public WaitCursor()
        {
            try
            {
                if (Application.Current?.Dispatcher == null || Application.Current.Dispatcher.CheckAccess())
                {
                    SetCursor(set : true);
                }
                else
                {
                    // Invoke is synchronous, so the cursor is in place by the time the constructor
                    // returns.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SetCursor(set : true);
                    });
                }
            }
            catch
            {
            }
        }

        public WaitCursor(Cursor cursor)
        {
            try
            {
                if (Application.Current?.Dispatcher == null || Application.Current.Dispatcher.CheckAccess())
                {
                    SetCursor(set : true, cursor : cursor);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SetCursor(set : true, cursor : cursor);
                    });
                }
            }
            catch
            {
            }
        }

        ~WaitCursor()
        {
            Dispose();
        }

        public void Dispose()
        {
            try
            {
                if (m_changed)
                {
                    if (Application.Current?.Dispatcher == null || Application.Current.Dispatcher.CheckAccess())
                    {
                        SetCursor(set : false);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SetCursor(set : false);
                        });
                    }
                }
            }
            catch
            {
                // After a failed restore the flag is cleared so the restore is not tried again.
                m_changed = false;
            }
        }

        #region [Private Members]
        private Cursor m_prevCursor;
        private bool m_changed = false;
        #endregion
    }
}
