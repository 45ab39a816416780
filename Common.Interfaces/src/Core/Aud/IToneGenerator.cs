/*
 * Declares a tone generator with one settable integer Frequency.
 */
namespace Common.Interfaces.Core.Aud
{
    public interface IToneGenerator
    {
        int Frequency { get; set; }
    }

}
