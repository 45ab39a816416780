/*
 * Contract for objects whose change notifications can be switched off and later restored.
 */
namespace Seldavex.MvvmTools.Collections.Interfaces;

public interface ISuppressableNotifications
{
    void SuppressNotifications(bool suppress, bool resetOnEnable = true);

    bool NotificationsSuppressed();
}
