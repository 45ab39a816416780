/*
 * Reads the selected client and its audiogram through the data service that the started Studio
 * hosts. The test takes that service from the Studio's private server field and calls it directly.
 * It first checks that a database is connected and that no client is selected yet. It then creates
 * and selects a client, saves an Aud session holding a left-ear threshold curve, and checks the
 * client fields and audiogram points the service returns.
 */
using System;
using System.Linq;
using System.Reflection;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using Api = StudioDataApi;
using Tests.Shims;
using Xunit;

namespace Tests.StudioDataApi
{
    /// <summary>
    /// The data API of the running Studio, whose start opens the server: the service reads the
    /// client selected in the Studio and the audiogram of its sessions. The service is the instance
    /// that the started Studio's server hosts, asked directly: Mono's WCF makes no net.pipe client channel.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class StudioDataServiceTests : IDisposable
    {
        /// <summary>
        /// With no folder given, the start uses a fresh temporary data folder and deletes it on
        /// Dispose.
        /// </summary>
        private readonly StudioStart m_studio = new StudioStart();

        /// <summary>
        /// Stop restores the process state that the start replaced.
        /// </summary>
        public void Dispose() => m_studio.Dispose();

        [Fact]
        public void TheSelectedClientAndItsAudiogramAreRead()
        {
            // Starting with no hardware Ids leaves the hardware selection unanswered apart from
            // Close.
            var main = m_studio.Start();
            var server = typeof(MainViewModel).GetField("m_studioDataServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
            // The service instance is taken from the server by reflection.
            var service = (Api.IStudioDataService)typeof(Api.StudioDataServer).GetField("m_dataService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            Assert.True(service.HaveDatabase);
            Assert.Null(service.Client);

            // The new-patient command shows the client selector. The selector's create command
            // opens the edit dialog, the filled-in client is confirmed, and a save-session
            // question is answered Yes. Any other dialog is cancelled.
            m_studio.Dialogs.Answer = dialog =>
            {
                switch (dialog)
                {
                    case ClientSelectorViewModel selector:
                        selector.CreateClientCommand.Execute(null);
                        return ButtonType.OK;
                    case EditClientViewModel edit:
                        (edit.Client.FirstName, edit.Client.LastName, edit.Client.Gender, edit.Client.DateOfBirth, edit.Client.City) =
                            ("Ada", "Byron", Gender.Female, new DateTime(1990, 5, 1), "Bern");
                        return ButtonType.OK;
                    case SaveSessionDialogViewModel _:
                        return ButtonType.Yes;
                }
                return ButtonType.Cancel;
            };
            main.SelectNewPatientCommand.Execute(null);
            // Builds one left air-conduction threshold curve in HL with two points.
            var dataSet = new AudiometryDataSet();
            var curve = dataSet.CreateCurve();
            (curve.Earside, curve.ThresholdType, curve.AudioMode, curve.TransducerData) = (Earside.Left, ThresholdType.Threshold, AudioMode.HL, new TransducerData { Type = TransducerType.AC });
            curve.Add(new AudiometryDataPoint(1000, 35));
            curve.Add(new AudiometryDataPoint(2000, 50));
            dataSet.Add(curve);
            // Single requires exactly one Aud session on the main view model.
            main.Sessions.Single(s => s.ModuleId == ModuleId.Aud).Add(dataSet);
            main.SaveSessionCommand.Execute(null);

            var client = service.Client;
            // The edit dialog's DateOfBirth and City come back as BirthDate and AddressCity.
            Assert.Equal(("Ada", "Byron", Gender.Female, new DateTime(1990, 5, 1), "Bern"), (client.FirstName, client.LastName, client.Gender, client.BirthDate, client.AddressCity));
            // The left-ear points come back in the order they were added, with levels as doubles:
            // 35 becomes 35.0.
            Assert.Equal(new[] { (1000, 35.0), (2000, 50.0) }, service.GetAudiogram(Api.Earside.Left).Select(p => (p.Frequency, p.Level)));
            Assert.Equal(1000, service.GetAudDataPoint().Frequency);
            // The right ear has no curve, so its audiogram is empty.
            Assert.Empty(service.GetAudiogram(Api.Earside.Right));
        }
    }
}
