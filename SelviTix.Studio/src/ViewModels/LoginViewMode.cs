/*
 * Lists the modes in which the login view can be shown.
 */
namespace SelviTix.Studio.ViewModels;

public enum LoginViewMode
{
    Login,
    SwitchUser,
    Elevate,
    NewUser,
    EditUser,
    NoahUser
}
