using System;

namespace Seldavex.MvvmTools.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs the action on the object and gives the object back, for use at the end of a
        /// null-conditional chain.
        /// </summary>
        public static T With<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
    }
}
