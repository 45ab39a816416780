/*
 * Inverted form of StretchConverter: its constructor sets Inverted to true.
 */
namespace Seldavex.MvvmTools.Converters
{
    public class StretchNotConverter : StretchConverter
    {
        public StretchNotConverter()
        {
            Inverted = true;
        }
    }
}
