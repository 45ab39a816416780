/*
 * Checks that an ear picture waiting on its analysis reply keeps its state when a picture for the
 * other ear is loaded. The test opens the VO module through the Studio start and points its
 * DrumBeat URL at an HttpListener on a free loopback port. That listener accepts one request and
 * holds its reply until the test releases it. The left picture therefore stays in Sending while
 * the right picture arrives. Once released, the reply's two labels must end up, joined by a line
 * break, as the left picture's status text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Interfaces.Enums;
using Modules.VoModule.ViewModels;
using Tests.ImpModule;
using Tests.Shims;
using Xunit;

namespace Tests.VoModule
{
    /// <summary>
    /// The VO module as the Studio opens it, its pictures analysed by the service its settings name
    /// (a service of the test's on this computer).
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class VoAnalysisTests
    {
        [Fact]
        public void APictureUnderAnalysisKeepsItsStatusWhenTheOtherEarsFirstPictureArrives()
        {
            using var studio = new StudioStart();
            ImpModuleTests.NewClient(studio);
            var vo = (VoModuleViewModel)((Modules.BaseModule.Module)studio.SelectModule(ModuleId.Vo)).ViewModel;
            var test = vo.VoTestViewModel;

            // Binding to port 0 makes the system choose a free port; the listener is stopped again
            // so the HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var service = new HttpListener();
            service.Prefixes.Add($"http://localhost:{port}/");
            service.Start();
            vo.Settings.DrumBeatSettings.URL = $"http://localhost:{port}/";
            var answer = new ManualResetEventSlim();
            // The service task takes exactly one request and waits on the event for up to 10
            // seconds before replying, so the first picture's request stays unanswered while the
            // second picture is loaded.
            var answered = Task.Run(() =>
            {
                var context = service.GetContext();
                answer.Wait(TimeSpan.FromSeconds(10));
                var reply = Encoding.UTF8.GetBytes("{\"DrumBeat.ai\": [\"Normal\", \"eardrum\"]}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            });

            var file = Path.Combine(studio.Root, "ear.png");
            using (var bitmap = new Bitmap(32, 24))
                bitmap.Save(file, ImageFormat.Png);
            test.LoadPicture(file, Earside.Left);
            var left = test.Images.Single();
            Assert.Equal(AIDataStatus.Sending, left.AIDataStatus);

            test.LoadPicture(file, Earside.Right);
            // The left ear's entry must still be the same object, not one rebuilt when the right
            // picture is added.
            Assert.Same(left, test.Images.Single(i => i.Earside == Earside.Left));
            Assert.Equal(AIDataStatus.Sending, left.AIDataStatus);

            // Releasing the reply only now lets the left picture go from Sending to Completed.
            answer.Set();
            StudioStart.WaitFor(() => left.AIDataStatus == AIDataStatus.Completed);
            Assert.Equal("Normal\r\neardrum", left.AIStatusText);
            // Confirms the service task finished, so its one request was handled.
            Assert.True(answered.Wait(TimeSpan.FromSeconds(5)));
        }
    }
}
