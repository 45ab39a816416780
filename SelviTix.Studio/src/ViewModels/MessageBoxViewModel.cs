/*
 * Supplies the message box dialog's view; the base message box view model handles everything else.
 */
using System.Windows;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.ViewModels
{
    public class MessageBoxViewModel : BaseMessageBoxViewModel
    {
        protected override FrameworkElement GenerateView()
        {
            return new MessageBoxView(this);
        }
    }
}
