/*
 * Mirrors the audiometer's hardware monitor for signal, masking and talk-back. The constructor
 * pushes the stored monitor settings into the hardware. Each setter writes the same value to both
 * the hardware and the settings object, so the two stay equal. When the audiometer has no monitor,
 * getters fall back to 0, false or a null range and setters do nothing.
 */
using System;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace StudioAudiometerApi
{
   internal class AudiometerMonitor : PropertyChangeHelper, IAudiometerMonitor
   {
      private readonly IAudiometer m_audiometer;
      private readonly MonitorSettings m_monitorSettings;

      public AudiometerMonitor(IAudiometer audiometer, MonitorSettings monitorSettings)
      {
         m_audiometer = audiometer;
         m_monitorSettings = monitorSettings;

         //initial settings
         if (Monitor != null)
         {
            // All six stored values are applied inside one SuspendUpdate scope on the monitor.
            using (new SuspendUpdate(Monitor))
            {
               Monitor.IsSignalEnabled = m_monitorSettings.IsMonitoringSignal;
               Monitor.SignalLevel = m_monitorSettings.SignalLevel;

               Monitor.IsMaskingEnabled = m_monitorSettings.IsMonitoringMasking;
               Monitor.MaskingLevel = m_monitorSettings.MaskingLevel;

               Monitor.IsTalkBackEnabled = m_monitorSettings.IsMonitoringTalkBack;
               Monitor.TalkBackLevel = m_monitorSettings.TalkBackLevel;
            }
         }
      }


      private IHardwareMonitor Monitor => m_audiometer?.Monitor;

      public Tuple<double, double> SignalLevelRange => Monitor?.SignalLevelRange;

      public Tuple<double, double> MaskingLevelRange => Monitor?.MaskingLevelRange;

      public double SignalLevel
      {
         get => Monitor?.SignalLevel ?? 0d;
         set
         {
            if (Monitor != null)
               SetProperty(value, SignalLevel, () => { Monitor.SignalLevel = m_monitorSettings.SignalLevel = value; });
         }
      }

      public double MaskingLevel
      {
         get => Monitor?.MaskingLevel ?? 0d;
         set
         {
            if (Monitor != null)
               SetProperty(value, MaskingLevel, () => { Monitor.MaskingLevel = m_monitorSettings.MaskingLevel = value; });
         }
      }

      public Tuple<double, double> TalkBackLevelRange => Monitor?.TalkBackLevelRange;

      public double TalkBackLevel
      {
         get => Monitor?.TalkBackLevel ?? 0d;
         set
         {
            if (Monitor != null)
               SetProperty(value, TalkBackLevel, () => { Monitor.TalkBackLevel = m_monitorSettings.TalkBackLevel = value; });
         }
      }

      public bool IsSignalEnabled
      {
         get => Monitor?.IsSignalEnabled ?? false;
         set
         {
            if (Monitor != null)
               SetProperty(value, IsSignalEnabled, () => { Monitor.IsSignalEnabled = m_monitorSettings.IsMonitoringSignal = value; });
         }
      }

      public bool IsMaskingEnabled
      {
         get => Monitor?.IsMaskingEnabled ?? false;
         set
         {
            if (Monitor != null)
               SetProperty(value, IsMaskingEnabled, () => { Monitor.IsMaskingEnabled = m_monitorSettings.IsMonitoringMasking = value; });
         }
      }

      public bool IsTalkBackEnabled
      {
         get => Monitor?.IsTalkBackEnabled ?? false;
         set
         {
            if (Monitor != null)
               SetProperty(value, IsTalkBackEnabled, () => { Monitor.IsTalkBackEnabled = m_monitorSettings.IsMonitoringTalkBack = value; });
         }
      }
   }
}
