/*
 * Test for the impedance hardware manager as it builds its source list from the *.imp.dll files
 * found beside the program. The manager sets itself as the static Current instance while it exists
 * and clears it when disposed, and it picks its selected source from the device name in its
 * settings.
 */
using System;
using System.IO;
using Hardware.Impedance.ImpCommon;
using Tests.CommonConfig;
using Tests.Shims;
using Xunit;

namespace Tests.HardwareImpedanceImpCommon
{
    public class ImpHardwareManagerTests : TempFolderTests
    {
        public ImpHardwareManagerTests() : base("ImpHardware_") { }

        // The sources come from the *.imp.dll files of the program folder: EasyTymp.imp (a creator),
        // NORRINIX.imp (a creator) and VelraVel.imp (an enumerator of three).
        [Fact]
        public void SourcesOfTheImpDllsAreListedAndTheSetDeviceIsSelected()
        {
            // Current is only checked after the using block, so disposal is what clears it.
            using (var manager = new ImpHardwareManager(new TestConfiguration(m_root)))
            {
                Assert.Contains("EasyTymp", manager.AvailableImps);
                Assert.Contains("GSI39", manager.AvailableImps);
                Assert.Contains("Lorvenia 102C", manager.AvailableImps);
                Assert.Same(manager, ImpHardwareManager.Current);
                Assert.Null(manager.SelectedImp);

                // Writing the device name into the settings is enough to change the selection. No
                // separate select call is made.
                manager.ImpSettings.Device = "GSI39";

                Assert.Equal("GSI39", manager.SelectedImp.Name);
                Assert.Same(manager.SelectedImp, manager.GetImp("GSI39"));
                // An unknown name gives null and does not throw.
                Assert.Null(manager.GetImp("NoSuchTymp"));
            }
            Assert.Null(ImpHardwareManager.Current);
        }
    }
}
