/*
 * Service contract exposing a single StartBusy operation for the busy cursor.
 */
namespace Seldavex.MvvmTools.Interfaces;

public interface  IBusyCursorService
{
    void StartBusy();
}
