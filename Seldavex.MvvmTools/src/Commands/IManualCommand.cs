/*
 * An ICommand extended with an Update method that callers invoke explicitly.
 */
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands;

public interface IManualCommand : ICommand
{
    void Update();
}
