namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Every status other than Found counts as not found, including Undefined.
    /// </summary>
    public static class ReflexStatusExtensions
    {
        /// <summary>
        /// Returns true if the reflex is found.
        /// </summary>
        /// <param name="s">Status of the reflex.</param>
        public static bool IsFound(this ReflexStatus s) => s == ReflexStatus.Found;
        /// <summary>
        /// Returns true if the reflex is not found.
        /// </summary>
        /// <param name="s">Status of the reflex.</param>
        public static bool IsNotFound(this ReflexStatus s) => s != ReflexStatus.Found;
    }
}
