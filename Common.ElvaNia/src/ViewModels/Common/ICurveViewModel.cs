/*
 * Common bindable surface for any drawn curve: its data, comment and description, display state
 * such as shown, highlighted or faded, line thickness, two nullable colours, and flags that
 * control which user actions apply.
 */
using System.ComponentModel;
using System.Windows.Media;
using Common.Interfaces.Data;

namespace Common.ElvaNia.Module.ViewModels.Common
{
    public interface ICurveViewModel : INotifyPropertyChanged
    {
        ICurveData CurveData { get; }
        string Comment { get; set; }
        string Description { get; }
        bool IsShown { get; set; }
        bool IsHighlighted { get; set; } 
        bool IsFaded { get; set; } 
        double LineThickness { get; set; }
        Color? Color { get; set; } 
        Color? OverrideColor { get; set; } 
        bool CanDelete { get; set; }
        bool CanHide { get; set; }
        bool CanShowComment { get; }
        bool CanEditComment { get; }
    }
}
