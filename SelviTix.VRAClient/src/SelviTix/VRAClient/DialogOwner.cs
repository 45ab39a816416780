using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.VRAClient.Views.Controls;

namespace SelviTix.VRAClient
{
    /// <summary>
    /// The client's dialogs open in its dialog window; its message boxes are the system's.
    /// </summary>
    public class DialogOwner : BaseDialogOwner
    {
        public DialogOwner()
            : base(null, null, () => new DialogWindowTemplate())
        {
        }
    }
}
