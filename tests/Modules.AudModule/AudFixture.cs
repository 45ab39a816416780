using System;
using System.IO;
using System.Linq;
using System.Text;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.ViewModels;
using Modules.BaseModule;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using Tests.Shims;

namespace Tests.AudModule
{
    /// <summary>
    /// The audiometry module as the Studio opens it: the Studio's start with the demo device chosen
    /// in the hardware selection, a client created in the client selector, the module opened by its
    /// button. Its audio tracks folder holds a speech material (Words.cdf: a calibration track and a
    /// track of two word lists) and a QuickSIN material (QuickSin.qscdf: one list of six
    /// sentences), their tracks silent WAV files of one second. The session's save question is
    /// answered Save. The data folder is a fresh one unless given.
    /// </summary>
    internal sealed class AudStudio : IDisposable
    {
        public AudStudio(string root = null, DatabaseType database = DatabaseType.SQLite)
        {
            Studio = new StudioStart(root) { Database = database };
            var tracks = ConfigurationNS.Configuration.CreateConfiguration(null, "Studio");
            tracks.CompanyDataPath = Studio.Root;
            WriteMaterials(tracks.AudioTracksPath);
            Start();
            // On Noah the client is the patient that the host's user picked.
            if (database != DatabaseType.Noah)
                Studio.NewClient();
            Open();
        }

        public StudioStart Studio { get; }
        public MainViewModel Main { get; private set; }
        public AudViewModel Aud { get; private set; }

        /// <summary>The module's audiometry session of the client.</summary>
        public ISession Session => Main.Sessions.Single(s => s.ModuleId == ModuleId.Aud);

        private void Start() => Main = Studio.Start("Demo");

        private void Open()
        {
            var module = Studio.SelectModule(ModuleId.Aud) ?? throw new InvalidOperationException(string.Join("\n", Studio.Dialogs.Messages));
            Aud = (AudViewModel)((Module)module).ViewModel;
        }

        /// <summary>Picks the test in the module's test list.</summary>
        public T Select<T>() where T : ITest
        {
            var test = Aud.Tests.OfType<T>().Single();
            Aud.SelectTestCommand.Execute(test);
            return test;
        }

        /// <summary>The patient pushes and lets go of the module's response button.</summary>
        public void Respond()
        {
            var button = (SoftPatientResponse)Aud.PatientResponse;
            button.IsPushed = true;
            button.IsPushed = false;
        }

        /// <summary>Saves the sessions as the main window's save button does, the question answered Save.</summary>
        public void Save()
        {
            var answer = Studio.Dialogs.Answer;
            Studio.Dialogs.Answer = dialog => dialog is SaveSessionDialogViewModel ? ButtonType.Yes : answer(dialog);
            Main.SaveSessionCommand.Execute(null);
            Studio.Dialogs.Answer = answer;
        }

        /// <summary>
        /// Closes the Studio, starts it again, picks the client in the client selector and opens the
        /// module (with the parameters the command line gives it, as the start selects it).
        /// </summary>
        public void Reopen(object parameters = null)
        {
            Studio.Stop();
            Start();
            Studio.Dialogs.Answer = dialog =>
            {
                var selector = (ClientSelectorViewModel)dialog;
                selector.FilterText = "doe";
                StudioStart.WaitFor(() => selector.Clients.Count == 1);
                selector.SelectedClient = selector.Clients.Single();
                return ButtonType.OK;
            };
            if (Studio.Database != DatabaseType.Noah)
                Main.SelectNewPatientCommand.Execute(null);
            if (parameters == null)
                Open();
            else
            {
                Main.SelectModule(Main.Modules.Single(m => m.ModuleId == ModuleId.Aud), parameters);
                Aud = (AudViewModel)((Module)Main.SelectedModule).ViewModel;
            }
        }

        public void Dispose() => Studio.Dispose();

        private static void WriteMaterials(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Words"));
            Directory.CreateDirectory(Path.Combine(folder, "QuickSin"));
            foreach (var file in new[] { "Words/cal.wav", "Words/words.wav", "QuickSin/cal.wav", "QuickSin/list1.wav" })
                WriteSilence(Path.Combine(folder, file), file.EndsWith("cal.wav") ? 200 : 1000);
            File.WriteAllText(Path.Combine(folder, "Words", "Words.m3u"), "cal.wav\nwords.wav\n");
            File.WriteAllText(Path.Combine(folder, "QuickSin", "QuickSin.m3u"), "cal.wav\nlist1.wav\n");
            File.WriteAllText(Path.Combine(folder, "Words.cdf"), @"cd{
  name=Words
  filepath=Words/Words.m3u
  track{
    type=Calibration
  }
  track{
    channel{
      name=List 1
      wordlist{
        house=0.100,0.200
        tree=0.300,0.400
        boat=0.500,0.600
        car=0.700,0.800
      }
    }
    channel{
      name=List 2
      wordlist{
        dog=0.100,0.200
      }
    }
  }
}
");
            var sentences = string.Join("\n", Enumerable.Range(0, 6).Select(i =>
                $"        the &small &dog &ran &to &home{i}=0.{100 + i * 120},0.{200 + i * 120}"));
            File.WriteAllText(Path.Combine(folder, "QuickSin.qscdf"), $@"cd{{
  name=QuickSin
  filepath=QuickSin/QuickSin.m3u
  track{{
    type=Calibration
  }}
  track{{
    name=List 3
    wordlist{{
{sentences}
    }}
  }}
}}
");
        }

        /// <summary>A PCM WAV file (8 kHz, 16 bit, mono) of the given length, all silence.</summary>
        private static void WriteSilence(string path, int milliseconds)
        {
            const int rate = 8000;
            var size = rate * 2 * milliseconds / 1000;
            using var writer = new BinaryWriter(File.Create(path), Encoding.ASCII);
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + size);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(rate);
            writer.Write(rate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(size);
            writer.Write(new byte[size]);
        }
    }
}
