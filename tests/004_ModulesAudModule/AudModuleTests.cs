using System;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Modules.AudModule.ViewModels.Tone;
using Tests.Shims;
using Xunit;

namespace Tests.AudModule
{
    /// <summary>
    /// The audiometry module's tests as a user runs them in the Studio, on the demo device.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class AudModuleTests
    {
        [Fact]
        public void ThresholdsOfBothEarsAtTwoFrequenciesAreStoredSavedAndReadBack()
        {
            using var aud = new AudStudio();
            var tone = aud.Select<AudiometryTestViewModel>();
            Assert.True(tone.IsTestActionEnabled);

            foreach (var (ear, frequency, level) in new[] { (Earside.Right, 1000, 20), (Earside.Right, 4000, 35), (Earside.Left, 1000, 25), (Earside.Left, 4000, 40) })
            {
                if (tone.Earside != ear)
                    tone.SwitchEarsideCommand.Execute(null);
                while (tone.Frequency != frequency)
                    tone.FrequencyUpCommand.Execute(null);
                tone.Level = level;
                tone.IsSignalPresented = true;
                aud.Respond();
                tone.IsSignalPresented = false;
                tone.StorePointCommand.Execute(AudStatus.Heard);
            }
            aud.Save();

            aud.Reopen();
            var curves = aud.Session.OfType<AudiometryDataSet>().Single();
            Assert.Same(curves, aud.Select<AudiometryTestViewModel>().DataSet);
            Assert.Equal(new[] { (1000, 20.0), (4000, 35.0) }, curves.Single(c => c.Earside == Earside.Right).Select(p => (p.Frequency, p.Level)));
            Assert.Equal(new[] { (1000, 25.0), (4000, 40.0) }, curves.Single(c => c.Earside == Earside.Left).Select(p => (p.Frequency, p.Level)));
        }
    }
}
