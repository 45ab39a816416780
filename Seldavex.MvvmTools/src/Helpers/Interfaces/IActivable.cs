/*
 * Contract for objects whose active state can be read and set.
 */
namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IActivable
    {
        bool IsActive { get; set; }
    }
}
