/*
 * Contract to suspend an object; updateOnRelease defaults to true.
 */
namespace Seldavex.MvvmTools.Interfaces;

public interface ISuppressable
{
    void Suppress(  bool suppress, bool updateOnRelease = true);
    bool IsSuppressed { get; }
}
