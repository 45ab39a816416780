using System.Windows.Input;
using Common.Data.Tinnitus;

namespace Modules.AudModule.Tinnitus.ViewModels
{
    /// <summary>
    /// Legend entry of one stored tinnitus point; its delete command is handed the entry itself.
    /// </summary>
    public class TinLegendViewModel
    {
        public TinLegendViewModel(TinnitusPoint tinPoint, ICommand deleteCommand)
        {
            TinPoint = tinPoint;
            DeleteCommand = deleteCommand;
        }

        public TinnitusPoint TinPoint { get; }

        public ICommand DeleteCommand { get; }
    }
}
