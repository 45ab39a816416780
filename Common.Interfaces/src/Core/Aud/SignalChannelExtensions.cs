/*
 * Extension queries report whether a signal channel has outputs and whether any of its output
 * channels is routed to a given output type or ear side. Each IsRoutedTo overload treats a null
 * OutputChannels list as not routed and returns false, and stops at the first matching channel.
 * HasOutput reads Count directly and has no null check.
 */
using System.Linq;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public static class SignalChannelExtensions
    {
        public static bool HasOutput(this ISignalChannel channel)
        {
            return (channel.OutputChannels.Count > 0);
        }

        public static Earside OutputEarside(this ISignalChannel channel)
        {
            Earside earside = Earside.Undefined;
            foreach(IOutputChannel outputChannel in channel.OutputChannels)
            {
                earside.Intersect(outputChannel.Earside);
            }
            return earside;
        }

        public static bool IsRoutedTo(this ISignalChannel channel, OutputType toOutputType)
        {
            var outputChannels = channel.OutputChannels;
            // The side bits (OutputType.Both) are masked off both sides before comparing output types.
            return outputChannels?.Any(c => ((int)c.OutputType & ~(int)OutputType.Both) == ((int)toOutputType & ~(int)OutputType.Both)) ?? false;
        }
        /// <summary>
        /// True when any output channel's ear side includes the requested side.
        /// </summary>
        public static bool IsRoutedTo(this ISignalChannel channel, Earside toOutputEarside)
        {
            var outputChannels = channel.OutputChannels;
            return outputChannels?.Any(c => c.Earside.Includes(toOutputEarside)) ?? false;
        }

        /// <summary>
        /// Same test as the Earside overload, but the side is given as an int and handed to the int
        /// overload of Includes.
        /// </summary>
        public static bool IsRoutedTo(this ISignalChannel channel, int toOutputSide)
        {
            var outputChannels = channel.OutputChannels;
            return outputChannels?.Any(c => c.Earside.Includes(toOutputSide)) ?? false;
        }

    }
}
