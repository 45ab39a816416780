/*
 * Checks that each designer resource class finds its neutral strings by property name. It also
 * checks that a German UI culture still gets the neutral text, restoring the thread's culture
 * afterwards.
 */
using System.Globalization;
using System.Threading;
using Common.Localization.Properties;
using Xunit;

namespace Tests.CommonLocalizationProperties
{
    public class LocalizationResourcesTests
    {
        [Fact]
        public void EachDesignerClassFindsItsStringsByName()
        {
            Assert.Equal("Software already running", Resources.SoftwareAlreadyRunning);
            Assert.Equal("HL", EnumResources.Common_Interfaces_Enums_AudioMode_HL);
            Assert.Equal("Show 5 dB levels desc", SettingsResources.Show5dBLevels_Desc);
            Assert.Equal("Print editor title", PrintModuleResources.PrintEditorTitle);
            Assert.Equal("VRA playlist setup", VRAResources.VRAPlaylistSetup);
        }

        [Fact]
        public void OtherCultureFallsBackToNeutralResources()
        {
            var thread = Thread.CurrentThread;
            var saved = thread.CurrentUICulture;
            try
            {
                // The resource classes look up strings by the thread's UI culture, so restoring it
                // in finally keeps later tests on this thread unaffected.
                thread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("Software already running", Resources.SoftwareAlreadyRunning);
            }
            finally
            {
                thread.CurrentUICulture = saved;
            }
        }
    }
}
