using System.Windows.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// The sign-in and user dialog: the user's name, the password (twice for a new one), the
    /// access levels and the hidden flag. The password boxes are handed to the view model through
    /// PasswordHelper, which also tells it of each change.
    /// </summary>
    public partial class UserLoginView : UserControl
    {
        public UserLoginView(object context)
        {
            DataContext = context;
            InitializeComponent();
            if (context is IPasswordConsumer consumer)
                PasswordHelper.SetPasswordConsumer(Password, consumer);
            if (context is IPasswordConsumer2 consumer2)
                PasswordHelper.SetPasswordConsumer2(Password2, consumer2);
        }
    }
}
