/*
 * Reverses BoolToThicknessConverter by setting its inherited m_reversed flag to true.
 */
using System.Windows;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class BoolNotToThicknessConverter : BoolToThicknessConverter
    {
        public BoolNotToThicknessConverter()
        {
            m_reversed = true;
        }
    }
}
