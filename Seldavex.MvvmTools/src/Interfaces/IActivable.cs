/*
 * Contract for objects exposing a readable and writable IsActive flag.
 */
namespace Seldavex.MvvmTools.Interfaces;

public interface IActivable
{
    bool IsActive { set; get; }
}
