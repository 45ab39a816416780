/*
 * When AlwaysUseTemplate is true, every item, even one that is itself a UIElement, gets a
 * generated container.
 */
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Controls
{
    public class ItemsControlEx : ItemsControl
    {
        public bool AlwaysUseTemplate { get; set; }
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if(AlwaysUseTemplate)
                return false;

            return base.IsItemItsOwnContainerOverride(item);
        }
    }
}
