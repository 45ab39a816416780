using System.Windows.Data;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;
using Modules.AudModule.Tinnitus.ViewModels;

namespace Modules.AudModule.Tinnitus.Views
{
    /// <summary>
    /// Overlay of the tinnitus graph: the points stored by the tinnitus test.
    /// </summary>
    public class TinnitusGraphExtension : TinnitusCurve
    {
        public TinnitusGraphExtension(TinnitusTestViewModel testViewModel)
        {
            SetBinding(TinnitusPointsProperty, new Binding(nameof(TinnitusTestViewModel.DataSet)) { Source = testViewModel });
        }
    }
}
