using Seldavex.MvvmTools.Controls;
using SelviTix.VRAClient.Views.Controls;

namespace SelviTix.VRAClient
{
    /// <summary>
    /// The client's dialogs open in its dialog window.
    /// </summary>
    public class DialogOwner : BaseDialogOwner
    {
        public DialogOwner()
            : base(null, null, () => new DialogWindowTemplate())
        {
        }
    }
}
