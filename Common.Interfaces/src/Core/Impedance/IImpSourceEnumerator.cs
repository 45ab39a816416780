/*
 * Lists the available impedance source creators as an array.
 */
namespace Common.Interfaces.Core.Impedance
{
    public interface IImpSourceEnumerator
    {
        IImpSourceCreator[] ImpSources { get; }
    }
}
