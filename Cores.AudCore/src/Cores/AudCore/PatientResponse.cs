using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Hardware;

namespace Cores.AudCore
{
  /// <summary>
  /// Encapsulates the AUD Device tester response button
  /// </summary>
  internal class PatientResponse : IPatientResponse
  {
    #region Private Elements...
      // The interface to the hardware device
    private Common.Interfaces.Hardware.IHardwareDevice m_device;

      // Enabled if > 0
    private int m_isEnabled;

      // True if the device is pushed
    private bool m_isPushed;

      // A timer used to check the monitor device
    private DispatcherTimer m_dispatchTimer;
    #endregion

    #region Sink...
      // Notifies when a property changes (Part of INotifyPropertyChanged)
    public virtual event PropertyChangedEventHandler PropertyChanged;

      // Raises the PropertyChanged event
    private void OnPropertyChanged(String name)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    #endregion

    #region Event Handlers...
      // Called every 0.1 second when the device is open
    private void TickHandler(Object sender, EventArgs args)
    {
      bool isPushed = false;

      // Any hardware fault while reading the button is swallowed and reads as not pushed, so a
      // failing device releases the button instead of ending the timer tick.
      try
      {
        if (m_device.IsOpen == true)
          isPushed = m_device.GetInterface<IAudHardwareDevice>().IsPatientResponsePushed;
      }
      catch (Exception)
      {
      }

      // IsPushed is raised only on a change, so listeners see press and release edges, not every
      // 100 ms poll.
      if (m_isPushed != isPushed)
      {
        m_isPushed = isPushed;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPushed"));
      }
    }
    #endregion

    #region Construction...
      // The only constructor
    public PatientResponse(IHardwareDevice device)
    {
      m_device = device;

      // Being a DispatcherTimer, Tick runs on the dispatcher thread that created this object, so
      // IsPushed is raised on that thread.
      m_dispatchTimer = new DispatcherTimer()
      {
        Interval = new TimeSpan(0, 0, 0, 0, 100)
      };

      m_dispatchTimer.Tick += TickHandler;
    }
    #endregion

    #region Interface: IPatientResponse...
      // True if enabled
    public virtual bool IsEnabled
    {
      get
      {
        return m_isEnabled > 0;
      }

      set
      {
        if (value == true)
        {
          // Enabling is reference counted: only the first enable (count going from 0 to 1) starts
          // polling and raises IsEnabled, so nested callers must pair each true with a false.
          if (m_isEnabled++ == 0)
          {
            m_dispatchTimer.Start();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
          }
        }
        else if (m_isEnabled > 0)
        {
          m_isEnabled--;
        }

        // Runs on every disable that leaves the count at zero, and also when the count was already
        // zero, so IsEnabled and IsPushed are raised again even without a real change.
        if (m_isEnabled <= 0)
        {
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));

          m_dispatchTimer.Stop();
          // A press seen before polling stopped would otherwise stay reported as pushed while
          // disabled.
          m_isPushed = false;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPushed"));
        }
      }
    }

      // True if the device is pushed
    public virtual bool IsPushed
    {
      get { return m_isPushed; }
    }
    #endregion
  }
}
