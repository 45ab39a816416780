using System.Windows.Input;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// Groups the commands a view exposes to act on one legend item, including copying it to the
    /// opposite ear.
    /// </summary>
    public interface ILegendCommands
    {
        ICommand DeleteLegendItemCommand { get; }
        ICommand CopyLegendItemToOppositeEarCommand { get; }
        ICommand EditLegendItemDataCommand { get; }
        ICommand EditLegendItemCommentsCommand { get; }
    }
}
