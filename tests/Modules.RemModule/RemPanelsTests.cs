using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.ReXr.Sidepanels;
using Tests.Shims;
using Xunit;

namespace Tests.RemModule
{
    public partial class RemModuleTests
    {
        [Fact]
        public void TheRearOffersItsControlsFittingAndOverlayPanelsAndTheModulesFittingSettingsPrescriptionRedrawsItsTarget()
        {
            using var studio = new StudioStart();
            var rem = OpenRem(studio);
            var rear = Target(rem, TestId.REAR, FittingPrescriptionType.NalNl2);

            // The panels that the frame's side panel selector reads on the selected test (its SidePanels path).
            var panels = TypeDescriptor.GetProperties(rem.SelectedTest)["SidePanels"]?.GetValue(rem.SelectedTest) as IEnumerable<ISidePanel> ?? Enumerable.Empty<ISidePanel>();
            Assert.Contains(panels, p => p.Panel is Controls);
            Assert.Contains(rem.FittingSidePanelViewModel, panels);
            Assert.Contains(rem.OverlaySidePanelViewModel, panels);

            // The settings opened by the module's Show settings button, on the REAR's Fitting tab.
            rem.CommonActions.Single(a => a.Description == Resources.Show_settings).Command.Execute(null);
            var fitting = rem.SelectedSetup.SetupTabs.OfType<FittingSetupViewModel>().Single();
            Assert.NotNull(fitting.REIGFittingTypeViewModel);
            Assert.Equal(FittingPrescriptionType.NalNl2, fitting.REARFittingTypeViewModel.Value);

            // Another prescription chosen on the Fitting panel redraws the REAR target; the picker shows it.
            var nal = RightTarget(rear).Levels;
            panels.OfType<FittingSidePanelViewModel>().Single().FittingPrescription = nameof(FittingPrescriptionType.Dsl);
            Assert.True(RightTarget(rear).IsCalculated);
            Assert.NotEqual(nal, RightTarget(rear).Levels);
            Assert.Equal(FittingPrescriptionType.Dsl, fitting.REARFittingTypeViewModel.Value);
        }
    }
}
