/*
 * Defines the contract for producing ACT stimuli: start and stop the handler, present stimuli at a
 * given contrast level, play demo sounds, and replace the per-channel signal filters.
 */
using ZALNERO.Common.HardwareControl.Audiometer;
using System;

namespace ZALNERO.Common.AudiometerCore.ACT
{
    public enum ACTDemoMode
    {
        Noise,
        Signal,
        Combined
    }

    public interface IActSignalHandler
    {
        void Start();

        void Stop();

        int Stimulate(int contrastLevel, bool repeat = false);

        void StopStimulate();

        void PlayDemoSound(ACTDemoMode demoMode, int numberOfSamples, int contrastLevel);

        /// <summary>
        /// Left and right take separate filters, so each channel can be shaped independently.
        /// </summary>
        void SetSignalFilters(ISignalFilter newLeftFilter, ISignalFilter newRightFilter);

        event Action<int> OnTargetStimulusStarted;

        event Action OnDemoEndedEvent;
    }
}
