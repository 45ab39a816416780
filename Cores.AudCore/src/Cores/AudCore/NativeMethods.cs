using System.Runtime.InteropServices;
using System.Security;

namespace Cores.AudCore
{
    /// <summary>
    /// The native entry points of the audio engine that the tinnitus signal and the equalization
    /// call under these names. Where Module1 imports the same entry point, the call goes through
    /// Module1; the others live, like Module1's, in the assembly's native part, which is not
    /// rebuilt. A gain filter or noise producer that was never made (demo mode runs no engine) is
    /// skipped here, as the tinnitus signal's own checks skip it before the other calls.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        internal static void SetPulseTimes(CPixPulseFilter* filter, int onTime, int offTime) => Module1.SetPulseTiming(filter, onTime, offTime);

        internal static void SetProducerLevel(CPixSoundProducer* producer, double level) => Module1.SetSoundIntensity(producer, level);

        internal static CBiQuadIIR* GetProducerIIR(CPixSoundProducer* producer) => producer != null ? Module1.GetSoundFilter(producer) : null;

        internal static void SetGainFilterGain(CPixGainFilter* filter, double gain, int channel)
        {
            if (filter != null)
                Module1.MakeGain(filter, gain, channel);
        }

        [DllImport("AudCore.dll", EntryPoint = "ASC__GainFilter_Mute", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void SetGainFilterMute(CPixGainFilter* filter, [MarshalAs(UnmanagedType.U1)] bool mute, int channel);

        [DllImport("AudCore.dll", EntryPoint = "ASC__SoundProducer_Type", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void SetSoundType(CPixSoundProducer* producer, int soundType);

        [DllImport("AudCore.dll", EntryPoint = "ASC__SoundProducer_Frequency", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void SetSoundFrequency(CPixSoundProducer* producer, double frequency);

        [DllImport("AudCore.dll", EntryPoint = "ASC__CompressorFilter_Enable", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void SetCompressorEnabled(CPixCompressorFilter* filter, [MarshalAs(UnmanagedType.U1)] bool enable);

        [DllImport("AudCore.dll", EntryPoint = "ASC__AudioMux_InputCount", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int GetMuxInputCount(CPixAudioMux* mux);

        [DllImport("AudCore.dll", EntryPoint = "ASC__AudioMux_Route", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void SetMuxRoute(CPixAudioMux* mux, int input, int output, int channel);

        [DllImport("AudCore.dll", EntryPoint = "ASC__Equalizer_CEqData_Add", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void AddEqPoint(CPixEqualizer.CEqData* data, int filterType, int frequency, double level, double q);
    }
}
