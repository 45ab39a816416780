using System;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
  // Input, limits and the audio chain of a signal channel.
  public partial class BaseSignalChannel
  {
      // Channel 0 streams to the device's first USB input, channel 1 to its second
    protected virtual InputType GetInputType()
    {
      return m_index == 0 ? InputType.Usb1 : InputType.Usb2;
    }

      // The highest channel level an output can take: the device's maximum output level, held
      // under MaxSplLimit, less the offset from channel level to output level, and no more than
      // the transducer allows. A negative frequency, an undefined signal type or a null audio
      // mode stand for the channel's own.
    protected virtual double GetMaxLevel(IOutputChannel outputChannel, int frequency, SignalType signalType, AudioMode? audioMode)
    {
      if (frequency < 0)
        frequency = m_frequency;
      if (signalType == SignalType.Undefined)
        signalType = m_proxySignalType ?? m_signalType;
      var mode = audioMode ?? m_audiometer.AudioMode;

      double maxLevel = m_audiometer.GetAbsMaxLevel(outputChannel.FullOutputType(), signalType, frequency);
      if (m_maxSplLimit.HasValue && m_maxSplLimit.Value < maxLevel)
        maxLevel = m_maxSplLimit.Value;
      maxLevel -= m_audiometer.CalculateTargetOffset(this, outputChannel.Earside, outputChannel.Transducer, frequency, signalType, mode);

      if (outputChannel.Transducer != null)
        maxLevel = Math.Min(maxLevel, outputChannel.Transducer.GetMaxLevel(signalType, frequency, mode));

      GC.KeepAlive(this);
      return maxLevel;
    }

    internal unsafe void DeactivateAudio()
    {
      // Undoes ActivateAudio: the gain filter no longer shapes the channel's output.
      if (m_filteredProducer != null)
        CPixFilteredProducer.SetFilterEnabled(m_filteredProducer, (CPixAudioFilter*)m_gainFilter, false);
      GC.KeepAlive(this);
    }
  }
}
