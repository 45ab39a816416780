using System.Globalization;

namespace Seldavex.MvvmTools.Converters
{
    public partial class IntToBoolConverter
    {
        /// <summary>
        /// For true, the int the parameter names (a number or its text), or 1 without one; for
        /// false, 0.
        /// </summary>
        private static int GetParam(object parameter, bool value)
        {
            if (!value)
                return 0;
            return parameter == null ? 1 : System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
        }
    }
}
