/*
 * Holds the optional commands that BaseLegendViewModel reads for deleting, copying to the opposite
 * ear, and editing a legend item's data or comments.
 */
using System.Windows.Input;

namespace Modules.BaseModule.ViewModels.Common
{
    public class LegendCommands : ILegendCommands
    {
        public ICommand DeleteLegendItemCommand { get; set; }
        public ICommand CopyLegendItemToOppositeEarCommand { get; set; }
        public ICommand EditLegendItemDataCommand { get; set; }
        public ICommand EditLegendItemCommentsCommand { get; set; }

        /// <summary>
        /// Any command left null stays null in the legend view model, except comment editing, which
        /// then falls back to the legend's own edit-comment command.
        /// </summary>
        public LegendCommands(ICommand delete = null, ICommand copyToOppositeEar = null, ICommand editData = null, ICommand editComments = null)
        {
            DeleteLegendItemCommand = delete;
            CopyLegendItemToOppositeEarCommand = copyToOppositeEar;
            EditLegendItemDataCommand = editData;
            EditLegendItemCommentsCommand = editComments;
        }
    }
}
