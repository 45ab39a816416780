/*
 * Supplies this application's view for the shared input box base class, passing null to the base
 * constructor and returning an InputBoxView built around this instance.
 */
using System.Windows;

namespace SelviTix.Studio.ViewModels
{
    public class InputBoxViewModel : Seldavex.MvvmTools.Helpers.Implementations.BaseInputBoxViewModel
    {
        #region Protected Methods

        protected override FrameworkElement GenerateView()
        {
            return new Views.InputBoxView(this);
        }

        #endregion

        #region Constructors

        public InputBoxViewModel() : base(null)
        {
        }

        #endregion
    }
}
