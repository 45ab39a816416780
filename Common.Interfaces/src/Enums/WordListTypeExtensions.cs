/*
 * Parses text into a WordListType, falling back to Undefined when the text cannot be parsed.
 */
using System;

namespace Common.Interfaces.Enums
{
    public static class WordListTypeExtensions
    {
        public static WordListType Parse(this string value)
        {
            // This overload is case-sensitive and also accepts numeric strings, even ones matching
            // no declared member.
            var result = Enum.TryParse(value, out WordListType parsed);
            return !result ? WordListType.Undefined : parsed;
        }
    }
}
