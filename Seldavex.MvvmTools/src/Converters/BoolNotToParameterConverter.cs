/*
 * Reverses BoolToParameterConverter by setting its inherited m_condition to false.
 */
using System.Windows;

namespace Seldavex.MvvmTools.Converters
{
    public class BoolNotToParameterConverter : BoolToParameterConverter
    {
        public BoolNotToParameterConverter()
        {
            m_condition = false;
        }
    }
}
