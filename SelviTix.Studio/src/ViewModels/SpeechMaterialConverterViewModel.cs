/*
 * Dialog view model with no members of its own; all behavior comes from BaseDialogViewModel.
 */
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.ViewModels
{
	internal class SpeechMaterialConverterViewModel : BaseDialogViewModel
	{

		#region Constructor

		public SpeechMaterialConverterViewModel()
		{

		}

		#endregion Constructor

	}
}
