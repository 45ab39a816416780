/*
 * Extension helpers build full output types from a channel's type and ear side, and compare output
 * channels. IsEqual needs both the output type and the ear side to match exactly. The Includes
 * overloads instead accept a channel whose ear side covers the requested side.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public static class OutputChannelExtensions
    {
        public static OutputType FullOutputType(this IOutputChannel outputChannel)
        {
            return outputChannel.OutputType.AddEarside(outputChannel.Earside);
        }

        /// <summary>
        /// Uses the supplied ear side instead of the channel's own Earside.
        /// </summary>
        public static OutputType FullOutputType(this IOutputChannel outputChannel, Earside earside)
        {
            return outputChannel.OutputType.AddEarside(earside);
        }

        public static bool IsEqual(this IOutputChannel outputChannel, IOutputChannel checkOutputChannel)
        {
            return (outputChannel.OutputType == checkOutputChannel.OutputType && outputChannel.Earside == checkOutputChannel.Earside);
        }

        /// <summary>
        /// Only the Output() parts of the two types are compared, and the side taken from
        /// outputType through Earside() must be covered by the channel's side.
        /// </summary>
        public static bool Includes(this IOutputChannel outputChannel, OutputType outputType)
        {
            return (outputChannel.OutputType.Output() == outputType.Output() && outputChannel.Earside.Includes(outputType.Earside()));
        }

        public static bool Includes(this IOutputChannel outputChannel, OutputType outputType, Earside earside)
        {
            return (outputChannel.OutputType.Output() == outputType.Output() && outputChannel.Earside.Includes(earside));
        }


        /// <summary>
        /// Unlike the OutputType overloads, this one requires the full OutputType values to be
        /// equal, not just their Output() parts.
        /// </summary>
        public static bool Includes(this IOutputChannel outputChannel, IOutputChannel checkOutputChannel)
        {
            return (outputChannel.OutputType == checkOutputChannel.OutputType && outputChannel.Earside.Includes(checkOutputChannel.Earside));
        }
    }
}
