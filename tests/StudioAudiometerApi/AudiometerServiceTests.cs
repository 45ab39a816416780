/*
 * Calibrates transducers in the Studio on the machine's data folder, then checks that the
 * audiometer API, opened afterwards on that same folder, offers the calibrated transducer and
 * plays a tone through it. The calibration must come first because the API offers only calibrated
 * transducers. The same folder links the two steps: the Studio run writes the calibration there,
 * and the API reads it from there. Dispose cleans up the process-wide registrations and removes
 * the data folder only if this test created it.
 */
using System;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Cores.AudCalibration.ViewModels;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Tests.AudModule;
using Tests.Shims;
using Api = global::StudioAudiometerApi;
using Xunit;

namespace Tests.StudioAudiometerApi
{
    /// <summary>
    /// An outside program's use of the audiometer API, which makes its own configuration (in the
    /// machine's data folder) and finds the shipped demo device beside the program. The API offers
    /// only calibrated transducers: a calibrator calibrates one before in the Studio on that data folder.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class AudiometerServiceTests : IDisposable
    {
        /// <summary>
        /// This is the company data path of a default configuration, so it is the same folder the
        /// API's own configuration reads from.
        /// </summary>
        private readonly string m_data = new ConfigurationNS.Configuration().CompanyDataPath;
        private readonly bool m_hadData;

        /// <summary>
        /// Recording whether the folder already existed lets Dispose delete only a folder this test
        /// made.
        /// </summary>
        public AudiometerServiceTests() => m_hadData = Directory.Exists(m_data);

        public void Dispose()
        {
            // Clears the configuration and hardware manager left registered by this run, so later
            // tests in the process resolve their own.
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            SeldavexServiceProvider.UnRegister<IHardwareManager>();
            SuiteProps.Configuration = null;
            // Data that was on the machine before the test is kept.
            if (!m_hadData && Directory.Exists(m_data))
                Directory.Delete(m_data, true);
        }

        [Fact]
        public void AnOutsideProgramActivatesTheAudiometerAndPlaysAToneOnAChannel()
        {
            // Holds the Id of the transducer calibrated on the last pass; the API lookup below
            // matches against it.
            var calibrated = "";
            using (var aud = new AudStudio(m_data))
            {
                // Creates a calibrator-level user with an empty password and switches to it, so
                // the calibration below runs as that user; ChangeUser returns true on success.
                aud.Main.AccessManager.CreateUser("Cal", null, "", AccessLevel.Calibrator, AccessLevel.Calibrator);
                Assert.True(aud.Main.AccessManager.ChangeUser("Cal", ""));
                foreach (var earside in new[] { Earside.Left, Earside.Right })
                {
                    // The transducer selection's Calibrate on the ear, then every level at the standard's value.
                    aud.Studio.Dialogs.Answer = dialog =>
                    {
                        // The transducer selection is answered first: the loop's ear is set, the
                        // transducer's Id is recorded, and its Refresh button starts the
                        // calibration. Any later dialog is cast to CalibrationViewModel, and that
                        // cast throws on anything else.
                        if (dialog is TransducerSelectViewModel select)
                        {
                            (select.Earside, calibrated) = (earside, select.Transducer.Id);
                            select.Buttons.Single(b => b.ButtonType == ButtonType.Refresh).Command.Execute(null);
                            return ButtonType.Close;
                        }
                        // Every point is set to its standard level, or to 0 where the point has no
                        // standard.
                        foreach (var point in ((CalibrationViewModel)dialog).Points)
                            point.Level = point.Standard ?? 0;
                        return ButtonType.OK;
                    };
                    // The calibration is opened through the module's extra action, found by its
                    // localized description; Single throws unless exactly one action matches.
                    aud.Aud.ExtraActions.Single(a => a.Description == Common.Localization.Properties.Resources.OpenCalibration).Command.Execute(null);
                }
            }
            // Disposing the API at the end of the block releases what it opened.
            using (var api = new Api.AudiometerApi())
            {
                Assert.True(api.IsHardwareAvailable);
                Assert.Equal("Demo", api.HardwareName);

                var service = api.CreateAudiometerService();
                // The service must be active before its signals, channels and transducers are
                // read.
                service.IsActive = true;

                Assert.True(service.IsActive);
                Assert.DoesNotContain(Api.SignalType.Undefined, service.Signals);
                Assert.Contains(Api.SignalType.Tone, service.Signals);
                var channel = service.Channels.First();
                // SetTransducer returns true only for an offered transducer, so the calibrated one
                // must be among AllTransducers.
                Assert.True(service.SetTransducer(channel.Output, service.AllTransducers.Single(t => t.Id == calibrated)));
                // With the transducer set, the first channel starts on a tone at 1000 Hz.
                Assert.Equal((Api.SignalType.Tone, 1000), (channel.Signal, channel.Frequency));
                // Playback is stopped before the service is deactivated.
                channel.Level = 40;
                channel.IsPlaying = true;
                Assert.True(channel.IsPlaying);
                channel.IsPlaying = false;
                service.IsActive = false;
            }
        }
    }
}
