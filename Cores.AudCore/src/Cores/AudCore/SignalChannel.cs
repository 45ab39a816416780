using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;


#pragma warning disable CS0618
#pragma warning restore CS0618

using vc.cppcli.modopts;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Cores.AudCore
{
  /// <summary>
  /// Represents a single output signal channel
  /// </summary>
  internal partial class SignalChannel : BaseSignalChannel, ISignalChannel, IDisposable
  {
    #region private members...
    /// <summary>
    /// Level (dB-SPL or dN/mm2) that the patient is expected to hear (for Bone signals)
    /// </summary>
    public double m_targetLevel;

    /// <summary>
    /// Equalization data corresponding to the current equalization file
    /// </summary>
    protected unsafe CPixEqualizer.CEqData* m_eqData;

    /// <summary>
    /// Compressor data corresponding to the current equalization file
    /// </summary>
    protected CompressorData m_compressorData;

    /// <summary>
    /// Equalization (gain) data that is applied to the output signal
    /// </summary>
    protected IEqualization m_equalization;

    /// <summary>
    /// The audiometer instance of the base class
    /// </summary>
    protected BaseAudiometer m_baseAudiometer;

    #endregion

    #region Construction...
      // The only constructor
    public unsafe SignalChannel(BaseAudiometer audiometer, int index) : base(audiometer, index)
    {
      m_eqData = null;
      m_baseAudiometer = audiometer;
    }

      // Releases the equalization data when not disposed
    ~SignalChannel()
    {
      // The finalizer still frees the native equalization data, since it is unmanaged memory the
      // GC cannot reclaim.
      Dispose(false);
    }
    #endregion

    #region Other Stuff...
      // Releases the equalization data
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

      // Releases the equalization data
    protected virtual void Dispose(bool disposing)
    {
      DeleteEqData();
    }

      // Get the input gain range, in dB
    public override (double, double) InputGainRange 
    {
      get 
      {
        // If microphone signal then return the gain from the audio hardware
        if (m_signalType.IsMicrophone() == true)
        {
          double min = 0, max = 0;
          m_baseAudiometer.m_device.GetInputGainRange(m_inputType, ref min, ref max);
          return (min, max);
        }

      //  Return the Allowed gain (for attenuation of the recording channel in the CPix client)
        return (-20, 20);
      }
    }

      // Loads an equalization curve
    public override bool SetEqualization(IEqualization equalization, int crossFadeTime, bool force)
    {
      // A missing curve counts as 0 dB output gain, so swapping between null and a 0 dB curve does
      // not force a min/max level recalculation.
      double oldGain = m_equalization is null ? 0 : m_equalization.OutputGain;
      double newGain = equalization is null ? 0 : equalization.OutputGain;

      var updateMaxLevel = (oldGain != newGain) ? SignalUpdateFlags.MinMaxLevels : SignalUpdateFlags.None;

      // Update runs only when the curve actually loaded; on failure no flags are added and the
      // caller gets false.
      if (LoadEqualization(equalization, crossFadeTime, force) == true)
      {
        Update(updateMaxLevel | SignalUpdateFlags.Equalization);
        return true;
      }

      return false;
    }

      // The handle to the equalization data, NULL if not in use
    public unsafe CPixEqualizer.CEqData* EqData
    {
      get { return m_eqData; }
    }

      // Get the compressor data
    public CompressorData EqCompressorData
    {
      get { return m_compressorData; }
    }
    #endregion
  }
}
