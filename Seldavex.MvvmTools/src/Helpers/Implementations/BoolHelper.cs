namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Exposes the two bool values as static properties, for example for x:Static references in
    /// XAML.
    /// </summary>
    public static class BoolHelper
    {
        /// <summary>
        /// The negative value for bools.
        /// </summary>
        public static bool False => false;

        /// <summary>
        /// The affirmative value for bools.
        /// </summary>
        public static bool True => true;
    }
}
