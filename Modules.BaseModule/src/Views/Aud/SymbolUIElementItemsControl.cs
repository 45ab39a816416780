/*
 * Makes the items control wrap every item in a generated container, even items that are already UI
 * elements.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
    public class SymbolUIElementItemsControl : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
    }
}
