using System.Windows.Controls;

namespace SelviTix.UiElements
{
    // The main window parts the VRA client places by name (xmlns mui = SelviTix.UiElements;assembly=ElvaNia):
    // the user information bar, the action menu and the status bar. Their layouts and view models are
    // not in the first commit, so each is a plain empty view over its DataContext.
    public class UserInfoView : UserControl { }
    public class VerticalActionMenuView : UserControl { }
    public class StatusbarView : UserControl { }
}
