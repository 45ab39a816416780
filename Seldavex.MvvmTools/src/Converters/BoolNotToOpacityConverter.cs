/*
 * Reverses BoolToOpacityConverter by setting its inherited m_condition to false.
 */
using System.Windows;

namespace Seldavex.MvvmTools.Converters
{
    public class BoolNotToOpacityConverter : BoolToOpacityConverter
    {
        public BoolNotToOpacityConverter()
        {
            m_condition = false;
        }
    }
}
