/*
 * Joins an exception's message with its inner exceptions' messages, outermost first, with the
 * separator between each.
 */
using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class ExceptionHelper
    {
        public static String GetFullMessage(Exception e, String separator = "\n\n")
        {
            var str = e.Message;
            if (e.InnerException != null)
            {
                str += separator + GetFullMessage(e.InnerException, separator);
            }
            return str;
        }
    }
}
