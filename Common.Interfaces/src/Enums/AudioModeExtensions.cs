using System.Diagnostics.CodeAnalysis;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods for the <seealso cref="AudioMode"/> enums
    /// </summary>
    public static class AudioModeExtensions
    {
        /// <summary>
        /// Gets the relative sound level in hearing level
        /// </summary>
        /// <param name="audioMode">The audio Mode to check</param>
        public static bool IsHL(this AudioMode audioMode)
        {
            return audioMode == AudioMode.HL;
        }

        /// <summary>
        /// Gets the absolute sound level in sound presure level
        /// </summary>
        /// <param name="audioMode">The audio Mode to check</param>
        public static bool IsSPL(this AudioMode audioMode)
        {
            return audioMode == AudioMode.SPL;
        }

        /// <summary>
        /// Gets the absolute
        /// </summary>
        /// <param name="audioMode">The audio Mode to check</param>
        public static bool IsAbsolute(this AudioMode audioMode)
        {
            // Undefined counts as absolute as well as Absolute.
            return audioMode == AudioMode.Undefined || audioMode == AudioMode.Absolute;
        }

        /// <summary>
        /// Convert <paramref name="testAudioMode"/> of current test to an <see cref="AudioMode"/> for an <see cref="ITest"/>
        /// </summary>
        /// <param name="testAudioMode">The relative or absulte mode for the current test</param>
        /// <param name="transducerType">The current transducer type</param>
        public static AudioMode ToAudioMode(this TestAudioMode testAudioMode, TransducerType transducerType)
        {
            switch (testAudioMode)
            {
                case TestAudioMode.HL:
                    return AudioMode.HL;
                case TestAudioMode.SPL:
                    return AudioMode.SPL;
                case TestAudioMode.SPLforFF:
                    // SPLforFF gives SPL only for free field; any other transducer falls through
                    // to HL.
                    if (transducerType.IsFF())
                    {
                        return AudioMode.SPL;
                    }
                    break;
            }
            // Any value not handled above also gives HL.
            return AudioMode.HL;
        }

        /// <summary>
        /// Convert <paramref name="testAudioMode"/> of current test to an <see cref="AudioMode"/> for an <see cref="ITest"/>
        /// </summary>
        /// <param name="testAudioMode">The relative or absulte mode for the current test</param>
        /// <param name="outputType">The current output type</param>
        public static AudioMode ToAudioMode(this TestAudioMode testAudioMode, OutputType outputType)
        {
            return ToAudioMode(testAudioMode, outputType.TransducerType());
        }
    }
}
