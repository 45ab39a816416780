/*
 * Reverses ObjectSelectorConverter by setting its inherited m_condition to false.
 */
using System.Windows;

namespace Seldavex.MvvmTools.Converters
{
    public class ObjectSelectorNotConverter : ObjectSelectorConverter
    {
        public ObjectSelectorNotConverter()
        {
            m_condition = false;
        }
    }
}
