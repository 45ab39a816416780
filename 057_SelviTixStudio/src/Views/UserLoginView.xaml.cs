using System.Windows.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// The sign-in and user dialog: the user's name, the password (twice for a new one) and the
    /// access level. The password boxes are handed to the view model as readers.
    /// </summary>
    public partial class UserLoginView : UserControl
    {
        public UserLoginView(object context)
        {
            DataContext = context;
            InitializeComponent();
            if (context is IPasswordConsumer consumer)
            {
                Password.Password = consumer.InitialPassword;
                consumer.GetPassword = () => Password.Password;
                consumer.ResetPassword += () => Password.Password = consumer.InitialPassword;
            }
            if (context is IPasswordConsumer2 consumer2)
            {
                Password2.Password = consumer2.InitialPassword2;
                consumer2.GetPassword2 = () => Password2.Password;
                consumer2.ResetPassword2 += () => Password2.Password = consumer2.InitialPassword2;
            }
        }
    }
}
