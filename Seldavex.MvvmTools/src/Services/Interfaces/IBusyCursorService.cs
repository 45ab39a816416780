/*
 * Service contract with one member, StartBusy, which takes no arguments.
 */
namespace Seldavex.MvvmTools.Services.Interfaces
{
    public interface IBusyCursorService
    {
        void StartBusy();
    }
}
