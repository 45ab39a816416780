/*
 * Runs the audiometry module's tests end to end through AudStudio. Each test builds its own Studio
 * on the demo device with a client, selects a test view model, drives its commands and properties
 * as the UI would, and checks what lands in the client's session. Many tests call Save and then
 * Reopen, which restarts the Studio and picks the client again, so their assertions read stored
 * data rather than the objects the test built. Dialogs are answered by functions placed in
 * Studio.Dialogs.Answer before the command that opens them. Playback and timed steps are awaited
 * with StudioStart.WaitFor or a polling loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Common.Data.Aud.ACT;
using Common.Data.Aud.Ablb;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Sisi;
using Common.Data.Aud.Stenger;
using Common.Data.Aud.ToneDecay;
using Common.Data.Aud.QuickSin;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Helpers.Calc;
using Common.Config.Suite;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram;
using Common.Print.ViewModels.Aud.Audiometry;
using Cores.AudCalibration.ViewModels;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.ACT.ViewModels;
using Modules.AudModule.ViewModels.Ablb;
using Modules.AudModule.ViewModels.QuickSin;
using Modules.AudModule.ViewModels.Sisi;
using Modules.AudModule.ViewModels.SpeechRecognition;
using Modules.AudModule.ViewModels.Stenger;
using Modules.AudModule.ViewModels.ToneDecay;
using Modules.AudModule.ViewModels.Tone;
using Modules.AudModule.ViewModels.WordRecognition;
using Modules.BaseModule.ViewModels.Aud;
using Tests.Noah;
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
            // A fresh Studio per test, so no thresholds from another test are in the session.
            using var aud = new AudStudio();
            var tone = aud.Select<AudiometryTestViewModel>();
            Assert.True(tone.IsTestActionEnabled);

            // The right ear goes first, then the left, so the ear is switched at most once; each
            // tuple becomes one stored Heard point on that ear's curve.
            foreach (var (ear, frequency, level) in new[] { (Earside.Right, 1000, 20), (Earside.Right, 4000, 35), (Earside.Left, 1000, 25), (Earside.Left, 4000, 40) })
            {
                // SwitchEarsideCommand toggles the ear rather than setting it, so it runs only
                // when the current ear differs.
                if (tone.Earside != ear)
                    tone.SwitchEarsideCommand.Execute(null);
                StoreHeard(aud, tone, frequency, level);
            }
            // Save runs before Reopen because Reopen stops the Studio, and unsaved points would be
            // lost.
            aud.Save();

            aud.Reopen();
            // After the reopen, the session is read back from the database, and the test view
            // model must show that same data set rather than a copy.
            var curves = aud.Session.OfType<AudiometryDataSet>().Single();
            Assert.Same(curves, aud.Select<AudiometryTestViewModel>().DataSet);
            // Each ear's curve must hold exactly its two points, in frequency order, with the
            // levels given above.
            Assert.Equal(new[] { (1000, 20.0), (4000, 35.0) }, curves.Single(c => c.Earside == Earside.Right).Select(p => (p.Frequency, p.Level)));
            Assert.Equal(new[] { (1000, 25.0), (4000, 40.0) }, curves.Single(c => c.Earside == Earside.Left).Select(p => (p.Frequency, p.Level)));
        }
    
        /// <summary>
        /// On the word list panel a word is played and scored right; the score plays the next word,
        /// which is scored wrong.
        /// </summary>
        private static SpeechDataPointScore ScoreTwoWords(AudStudio aud, BaseSpeechTestViewModel test)
        {
            // The word player and the speech material are shared by the module's speech tests, so
            // the position in the word list carries over from one test to the next.
            var player = aud.Aud.WordPlayerViewModel;
            var material = aud.Aud.SpeechMaterialViewModel;
            // Index 1 is the word list panel, where scoring a word advances the list.
            test.ActiveSidePanel = test.SidePanels[1];
            var first = material.SelectedWord;
            player.PlayWordCommand.Execute(null);
            // The score is stored only after the played word ends.
            StudioStart.WaitFor(() => !player.IsPlaying);
            // A score of 1.0 marks the word right. The list moves to the next word and, with
            // auto-play on, starts playing it, as the next two assertions check.
            test.StoreScoreCommand.Execute(1.0);
            Assert.Same(material.SelectedWordList.Words[material.SelectedWordList.Words.IndexOf(first) + 1], material.SelectedWord);
            Assert.True(player.IsPlaying);
            StudioStart.WaitFor(() => !player.IsPlaying);
            // 0.0 marks the second word wrong; one right and one wrong give the point a score of
            // 50.
            test.StoreScoreCommand.Execute(0.0);
            // The wrong score also starts the following word, so the method waits for that word to
            // end before reading the point and returns with the player idle.
            StudioStart.WaitFor(() => !player.IsPlaying);
            var point = test.CurrentDataPoint;
            // The level, score and (text, weight) pairs are copied into a snapshot, so later
            // scoring on the same point cannot change the values the caller asserts.
            return new SpeechDataPointScore(point.Level, point.Score, point.Select(w => (w.Text, w.Weight)).ToArray());
        }

        /// <summary>
        /// An immutable snapshot of a speech data point, holding only what the assertions compare.
        /// </summary>
        private sealed class SpeechDataPointScore
        {
            public SpeechDataPointScore(double level, double? score, (string, double)[] words) { Level = level; Score = score; Words = words; }
            public double Level { get; }
            public double? Score { get; }
            public (string, double)[] Words { get; }
        }

        /// <summary>A tone presented at the frequency and level, answered, and stored as heard.</summary>
        private static void StoreHeard(AudStudio aud, AudiometryTestViewModel tone, int frequency, int level)
        {
            // Steps upward until the frequency matches, so the wanted frequency must be above the
            // current one or equal to it, and reachable by those steps.
            while (tone.Frequency != frequency)
                tone.FrequencyUpCommand.Execute(null);
            tone.Level = level;
            // The tone is presented, the patient responds while it sounds, and only then is it
            // taken off and stored as Heard.
            tone.IsSignalPresented = true;
            aud.Respond();
            tone.IsSignalPresented = false;
            tone.StorePointCommand.Execute(AudStatus.Heard);
        }

        /// <summary>
        /// The key map that ships beside the program: in tone audiometry the main window's up arrow
        /// raises the level a step, and the tone sounds while Space is held. The keys go to the main
        /// view model as the window hands them on, the preview first.
        /// </summary>
        [Fact]
        public void TheShippedKeyMapRaisesTheToneLevelAndPresentsTheToneWhileSpaceIsHeld()
        {
            using var aud = new AudStudio();
            var tone = aud.Select<AudiometryTestViewModel>();
            var level = tone.Level;
            // A key counts as handled if the preview handler takes it, and the regular handler
            // runs only when the preview declines, matching the order in which the window passes
            // keys on.
            bool Down(Key key) => aud.Main.KeyPreviewDownFunction(key, false) || aud.Main.KeyDownFunction(key, false);

            Assert.True(Down(Key.Up));
            // One press of the up arrow raises the level by exactly one LevelUnits step.
            Assert.Equal(level + tone.LevelUnits, tone.Level);
            Assert.True(Down(Key.Space));
            Assert.True(tone.IsSignalPresented);
            // Letting go of Space must end the presentation, so the tone sounds only while the key
            // is held.
            Assert.True(aud.Main.KeyPreviewUpFunction(Key.Space) || aud.Main.KeyUpFunction(Key.Space));
            Assert.False(tone.IsSignalPresented);
        }

        [Fact]
        public void WordRecognitionAndSpeechRecognitionScoreTheWordsPlayedOneAfterTheOther()
        {
            using var aud = new AudStudio();
            // Thresholds at the PTA frequencies, a PTA of 40 dB: WR starts at its default, the PTA + 40 dB.
            var tone = aud.Select<AudiometryTestViewModel>();
            // With thresholds of 30, 40 and 50 dB at 500, 1000 and 2000 Hz, the PTA is (30 + 40 +
            // 50) / 3 = 40, and the default start is 40 + 40 = 80.
            foreach (var (frequency, level) in new[] { (500, 30), (1000, 40), (2000, 50) })
                StoreHeard(aud, tone, frequency, level);
            var wordRecognition = aud.Select<WordRecognitionTestViewModel>();
            Assert.Equal(80, wordRecognition.Level);
            var material = aud.Aud.SpeechMaterialViewModel;
            // Picks the fixture's Words material. Its List 1 holds house, tree, boat and car in
            // that order.
            material.SelectedSpeechMaterial = material.SpeechMaterials.Single(m => m.Name == "Words");
            wordRecognition.Level = 50;
            // WR scores house right and tree wrong, which gives 50 % at 50 dB.
            var words = ScoreTwoWords(aud, wordRecognition);
            Assert.Equal((50.0, 50.0), (words.Level, words.Score.Value));
            Assert.Equal(new[] { ("house", 1.0), ("tree", 0.0) }, words.Words);
            // The test's current point must be the object stored in the session's WR data set, not
            // a copy.
            Assert.Contains(wordRecognition.CurrentDataPoint, aud.Session.OfType<WordRecognitionDataSet>().Single().SelectMany(c => c));
            // The curve's score by the default method, the best score: its point, valid.
            var wr = aud.Session.OfType<WordRecognitionDataSet>().Single().Single().WrScore;
            // The single curve's WR score is its best point: 50 % at 50 dB, with status Heard.
            Assert.Equal<(double?, double?, AudStatus?)>((50, 50, AudStatus.Heard), (wr?.Level, wr?.Score, wr?.Status));

            var speechRecognition = aud.Select<SpeechRecognitionTestViewModel>();
            speechRecognition.Level = 40;
            // Auto-play is switched on for SR, so scoring plays the next word just as it did in
            // WR.
            speechRecognition.SpeechRecognitionSettings.AutoPlayNextWord = true;
            // The word list position carries over from WR, so SR continues with boat and car.
            var point = ScoreTwoWords(aud, speechRecognition);
            Assert.Equal((40.0, 50.0), (point.Level, point.Score.Value));
            Assert.Equal(new[] { ("boat", 1.0), ("car", 0.0) }, point.Words);
            Assert.Contains(speechRecognition.CurrentDataPoint, aud.Session.OfType<SpeechRecognitionDataSet>().Single().SelectMany(c => c));
            // Its SRT by the default method: the last point scored.
            Assert.Equal(40.0, aud.Session.OfType<SpeechRecognitionDataSet>().Single().Single().SrtScore?.Level);
        }

        /// <summary>
        /// With auto-play of the next word off, a word scored in WR, then one in SR, moves the word
        /// list on to the next word, which is not played.
        /// </summary>
        [Fact]
        public void WithAutoPlayOffAScoredWordMovesTheWordListOnWithoutPlayingIt()
        {
            using var aud = new AudStudio();
            var player = aud.Aud.WordPlayerViewModel;
            var material = aud.Aud.SpeechMaterialViewModel;
            // The same steps run for WR and then SR. Each Func is a method group that selects its
            // test only when it is called.
            foreach (var select in new Func<BaseSpeechTestViewModel>[] { aud.Select<WordRecognitionTestViewModel>, aud.Select<SpeechRecognitionTestViewModel> })
            {
                var test = select();
                material.SelectedSpeechMaterial = material.SpeechMaterials.Single(m => m.Name == "Words");
                // With auto-play off, scoring must move the selection on but leave the player
                // idle.
                test.SpeechSettings.AutoPlayNextWord = false;
                test.ActiveSidePanel = test.SidePanels[1];
                var words = material.SelectedWordList.Words;
                var first = material.SelectedWord;
                player.PlayWordCommand.Execute(null);
                StudioStart.WaitFor(() => !player.IsPlaying);
                test.StoreScoreCommand.Execute(1.0);
                // The word after the one just played must be selected. The index is taken from the
                // list captured before scoring.
                Assert.Same(words[words.IndexOf(first) + 1], material.SelectedWord);
                Assert.False(player.IsPlaying);
            }
        }

        /// <summary>
        /// Right-ear thresholds at the PTA frequencies give that curve's legend its PTA; with the
        /// tone test on AC2, WR set to "Same as tone" starts on AC2.
        /// </summary>
        [Fact]
        public void TheToneLegendShowsThePtaAndWordRecognitionSameAsToneStartsOnTheTonesOutput()
        {
            using var aud = new AudStudio();
            var tone = aud.Select<AudiometryTestViewModel>();
            // The right ear is needed because the assertion reads the right legend.
            if (tone.Earside != Earside.Right)
                tone.SwitchEarsideCommand.Execute(null);
            foreach (var (frequency, level) in new[] { (500, 30), (1000, 40), (2000, 50) })
                StoreHeard(aud, tone, frequency, level);
            // The thresholds of 30, 40 and 50 dB average to a PTA of 40. The legend text joins the
            // PTA label and the value with a thin space (U+2009).
            Assert.Contains($"{Common.Localization.Properties.Resources.PTA}:\u200940", tone.RightAudiogramLegends.Single().AudiogramLegendItem.Description);

            // The tone test is moved to AC2 before WR is selected.
            tone.OutputsViewModel.SelectedOutputViewModel = tone.OutputsViewModel.AvailableOutputs.Single(o => o.OutputType == OutputType.AC2);
            var wordRecognition = aud.Aud.Tests.OfType<WordRecognitionTestViewModel>().Single();
            // OutputType.Undefined stands for "Same as tone", so selecting WR afterwards takes the
            // tone test's output, AC2.
            wordRecognition.SpeechSettings.DefaultOutputType = OutputType.Undefined;
            aud.Select<WordRecognitionTestViewModel>();
            Assert.Equal(OutputType.AC2, wordRecognition.OutputsViewModel.OutputType);
        }

        /// <summary>
        /// Noah is installed with the suite registered (the configuration's ids), and its user has picked
        /// Jane Doe; the module is opened on a Studio started on Noah.
        /// </summary>
        private static void OnNoah(Action<AudStudio> run)
        {
            // A unique folder under the temp path, so runs do not share host state.
            var host = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NoahHost_" + Guid.NewGuid().ToString("N"))).FullName;
            // The NOAH_HOST variable points the Noah install and patient pick at this folder.
            Environment.SetEnvironmentVariable("NOAH_HOST", host);
            NoahTests.Install(0, 0);
            NoahTests.PickPatient("Jane", "Doe");
            try
            {
                // With the Noah database type, AudStudio creates no client; the client is the
                // patient picked above.
                using var aud = new AudStudio(database: DatabaseType.Noah);
                run(aud);
            }
            finally
            {
                // Runs even when the test body throws, so the variable is cleared and the folder
                // deleted for the next test.
                Environment.SetEnvironmentVariable("NOAH_HOST", null);
                Directory.Delete(host, true);
            }
        }

        [Fact]
        public void ScoresTypedInTheWordRecognitionDataEditorAreSavedToNoahAndReadBack() => OnNoah(aud =>
        {
            var wordRecognition = aud.Select<WordRecognitionTestViewModel>();
            // The data editor is a dialog, so the edits are made inside the answer function, which
            // returns OK to keep them.
            aud.Studio.Dialogs.Answer = dialog =>
            {
                var editor = (WordRecognitionDataEditorViewModel)dialog;
                editor.SelectedEarside = Earside.Left;
                editor.AddCurveCommand.Execute(null);
                // Only the points at 50 and 70 dB get scores; the new curve's other points stay
                // untouched.
                foreach (var (level, score) in new[] { (50, 40.0), (70, 80.0) })
                    editor.SelectedCurveEditorViewModel.Points.Single(p => p.Level == level).Score = score;
                return ButtonType.OK;
            };
            wordRecognition.Actions.Single(a => a.Description == Common.Localization.Properties.Resources.DataEditor).Command.Execute(null);
            aud.Save();
            // An empty message list shows that saving to Noah raised no error dialog.
            Assert.Empty(aud.Studio.Dialogs.Messages);

            aud.Reopen();
            var curve = aud.Session.OfType<WordRecognitionDataSet>().Single().Single(c => c.Earside == Earside.Left);
            // The scores come back unchanged and marked Heard, so typed scores are stored as valid
            // points.
            Assert.Equal(new[] { (50.0, 40.0, AudStatus.Heard), (70.0, 80.0, AudStatus.Heard) }, curve.Select(p => (p.Level, p.Score, p.Status)));
        });

        /// <summary>
        /// Thresholds typed in the tone test's data editor (right ear, 40 dB at 500, 1000 and 2000 Hz)
        /// give the curve a PTA, and are saved to Noah and read back.
        /// </summary>
        [Fact]
        public void ThresholdsTypedInTheToneDataEditorHaveAPtaAndAreSavedToNoahAndReadBack() => OnNoah(aud =>
        {
            var tone = aud.Select<AudiometryTestViewModel>();
            aud.Studio.Dialogs.Answer = dialog =>
            {
                var editor = (AudiometryDataEditorViewModel)dialog;
                editor.SelectedEarside = Earside.Right;
                editor.AddCurveCommand.Execute(null);
                foreach (var frequency in new[] { 500, 1000, 2000 })
                    editor.SelectedCurveEditorViewModel.AllPoints.Single(p => p.Frequency == frequency).Level = 40;
                return ButtonType.OK;
            };
            tone.Actions.Single(a => a.Description == Common.Localization.Properties.Resources.DataEditor).Command.Execute(null);
            // The PTA frequencies come from the module's settings, so the check uses the same
            // frequencies the module uses.
            var pta = aud.Aud.AudSettings.AudiometryGeneralSettings.PTAFrequencies;
            Assert.Equal(40, PTACalculator.Calculate(pta, tone.DataSet.Single(c => c.Earside == Earside.Right)));
            aud.Save();
            Assert.Empty(aud.Studio.Dialogs.Messages);

            aud.Reopen();
            var curve = aud.Session.OfType<AudiometryDataSet>().Single().Single(c => c.Earside == Earside.Right);
            Assert.Equal(new[] { (500, 40.0, AudStatus.Heard), (1000, 40.0, AudStatus.Heard), (2000, 40.0, AudStatus.Heard) },
                         curve.Select(p => (p.Frequency, p.Level, p.Status)));
            // The PTA is calculated again on the reloaded curve and must still be 40.
            Assert.Equal(40, PTACalculator.Calculate(pta, curve));
        });

        /// <summary>
        /// A tone threshold of the right ear (40 dB at 1000 Hz) with two more typed in the tone test's
        /// data editor, which shows the high frequencies (60 dB at 10 kHz, 70 at 12.5 kHz), is printed:
        /// the audiometry table has their columns, and a template's audiogram, given the sessions and
        /// loaded as the print does (PrintingViewModel.InitializeTemplate), draws its axis up to 12.5 kHz.
        /// </summary>
        [Fact]
        public void ThresholdsAt10And12500HzArePrintedInTheAudiometryTableAndOnATemplatesAudiogram()
        {
            using var aud = new AudStudio();
            var tone = aud.Select<AudiometryTestViewModel>();
            if (tone.Earside != Earside.Right)
                tone.SwitchEarsideCommand.Execute(null);
            // A heard point at 1000 Hz creates the right curve, which the editor then opens as its
            // selected curve.
            StoreHeard(aud, tone, 1000, 40);
            aud.Studio.Dialogs.Answer = dialog =>
            {
                var editor = (AudiometryDataEditorViewModel)dialog;
                // The editor lists 10000 and 12500 Hz among its points, which is how it shows the
                // high frequencies.
                foreach (var (frequency, level) in new[] { (10000, 60), (12500, 70) })
                    editor.SelectedCurveEditorViewModel.AllPoints.Single(p => p.Frequency == frequency).Level = level;
                return ButtonType.OK;
            };
            tone.Actions.Single(a => a.Description == Common.Localization.Properties.Resources.DataEditor).Command.Execute(null);

            var table = new PrintAudiometryTableViewModel { Earside = Earside.Right };
            table.Sessions = aud.Main.Sessions;
            table.Load(true);
            // Pairs each table column's frequency with the single line's level and keeps only the
            // filled cells, which must be exactly the three stored thresholds.
            Assert.Equal(new[] { (1000, (int?)40), (10000, 60), (12500, 70) }, table.Frequencies.Zip(table.TableLines.Single().Points, (f, p) => (f, p?.Level)).Where(c => c.Item2 != null));

            var audiogram = new PrintAudiogramViewModel { Earside = Earside.Right };
            audiogram.Sessions = aud.Main.Sessions;
            audiogram.Load(true);
            // The audiogram's content is a view whose DataContext is the graph view model. A stop
            // frequency of 12500 means the axis runs up to the highest point stored.
            Assert.Equal(12500, ((AudiogramGraphViewModel)((AudiogramGraphView)audiogram.Content).DataContext).StopFrequency);
        }

        /// <summary>
        /// A WR curve of the right ear is copied to the left ear by the Copy of the right legend
        /// (its command, with its curve as WordRecognitionLegendView passes it).
        /// </summary>
        [Fact]
        public void TheWordRecognitionLegendsCopyPutsTheCurveOnTheOppositeEar()
        {
            using var aud = new AudStudio();
            var wordRecognition = aud.Select<WordRecognitionTestViewModel>();
            if (wordRecognition.Earside != Earside.Right)
                wordRecognition.SwitchEarsideCommand.Execute(null);
            wordRecognition.Level = 50;
            // One score of 1.0 at 50 dB makes a one-point curve. No word is played first.
            wordRecognition.StoreScoreCommand.Execute(1.0);
            var legend = wordRecognition.RightLegends.Single();
            // The command takes the curve as its parameter, as the legend view passes it.
            legend.CopyToOppositeEarCommand.Execute(legend.WordRecognitionCurveData);

            var left = aud.Session.OfType<WordRecognitionDataSet>().Single().Single(c => c.Earside == Earside.Left);
            // The left curve holds the single point, stored as 50 dB and 100 %.
            Assert.Equal(new[] { (50.0, 100.0) }, left.Select(p => (p.Level, p.Score)));
            Assert.Equal(legend.WordRecognitionCurveData.Select(p => (p.Level, p.Score)), left.Select(p => (p.Level, p.Score)));
            // Copied again, it asks first (answered OK) and replaces the left curve.
            legend.CopyToOppositeEarCommand.Execute(legend.WordRecognitionCurveData);
            // The second copy finds a left curve already there and asks first. The message lands
            // in the dialog shim's list.
            Assert.Contains(Common.Localization.Properties.Resources.DataAlreadyExists, aud.Studio.Dialogs.Messages);
            // The left curve is replaced by a new object rather than updated in place.
            Assert.NotSame(left, aud.Session.OfType<WordRecognitionDataSet>().Single().Single(c => c.Earside == Earside.Left));
        }

        [Fact]
        public void ThePlaylistPlayerOfASpeechTestPlaysTheChosenTrackToItsEnd()
        {
            using var aud = new AudStudio();
            var speech = aud.Select<WordRecognitionTestViewModel>();
            // Wave makes the speech test use the playlist's file player.
            speech.SignalType = SignalType.Wave;
            var player = aud.Aud.FilePlayerViewModel;
            player.Playlist = aud.Aud.PlaylistManager.Playlists.Single(p => p.Name == "Words");
            // Index 1 is words.wav, the one-second silent track the fixture writes, so the length
            // is 1000.
            player.SelectedTrack = player.Playlist.AudioTracks[1];
            Assert.Equal(1000, player.Length);
            Assert.True(player.PlayCommand.CanExecute(null));

            player.PlayCommand.Execute(null);
            StudioStart.WaitFor(() => player.MediaPlayer.IsPlaying);
            StudioStart.WaitFor(() => !player.MediaPlayer.IsPlaying);
            // After playing to the end, the position equals the track length.
            Assert.Equal(1000, player.MediaPlayer.Position);

            // Played again, and another playlist chosen while it plays (its setter stops the player, then hands it the tracks).
            player.SelectedTrack = player.Playlist.AudioTracks[0];
            // The other track is selected and then track 1 again before the second play.
            player.SelectedTrack = player.Playlist.AudioTracks[1];
            player.PlayCommand.Execute(null);
            StudioStart.WaitFor(() => player.MediaPlayer.IsPlaying);
            // The playlist is changed while the player is still playing.
            player.Playlist = aud.Aud.PlaylistManager.Playlists.Single(p => p.Name == "QuickSin");
            // Play must still be available after the playlist is changed during playback.
            Assert.True(player.PlayCommand.CanExecute(null));
        }

        [Fact]
        public void QuickSinAfterASpeechTestPlaysTheSentencesAndStoresTheSnrLossOfTheWordsRepeated()
        {
            using var aud = new AudStudio();
            var speech = aud.Select<WordRecognitionTestViewModel>();
            // Speech masking offers white, speech and pink noise in that order, with speech noise
            // chosen.
            Assert.Equal(new[] { SignalType.WhiteNoise, SignalType.SpeechNoise, SignalType.PinkNoise }, speech.MaskingSignalsViewModel.MaskingSignals.Select(m => m.SignalType).ToArray());
            Assert.Equal(SignalType.SpeechNoise, speech.MaskingSignalType);
            var quickSin = aud.Select<QuickSinTestViewModel>();
            var player = aud.Aud.WordPlayerViewModel;
            // The fixture's QuickSin material has one list, named List 3.
            Assert.Equal("List 3", quickSin.SelectedList.ListName);

            for (var sentence = 0; sentence < 6; sentence++)
            {
                (sentence == 0 ? quickSin.PlayCommand : quickSin.NextCommand).Execute(null);
                Assert.True(player.IsPlaying);
                StudioStart.WaitFor(() => !player.IsPlaying);
                // Marks 5 words in the first sentence and 3 in each of the other five: 5 + 5 × 3 =
                // 20 words repeated.
                foreach (var word in quickSin.CurrentSentence.Words.Where(w => w.IsScoreable).Take(sentence == 0 ? 5 : 3))
                    word.IsScored = true;
            }
            quickSin.FinishCommand.Execute(null);

            var point = aud.Session.OfType<QuickSinDataSet>().Single().Single();
            // The SNR loss is 25.5 minus the words repeated, 25.5 - 20 = 5.5. The set number is
            // that of List 3.
            Assert.Equal((3, 25.5 - 20), (point.SetNumber, point.SnrLoss));
            // With one point, the average equals that point's SNR loss.
            Assert.Equal(5.5, quickSin.AverageSnrLoss);
        }

        /// <summary>
        /// A QuickSIN list finished, a word's mark then taken back and the list finished again: the
        /// data set keeps the one point, with the new SNR loss.
        /// </summary>
        [Fact]
        public void QuickSinFinishedAgainAfterACorrectionKeepsOnePoint()
        {
            using var aud = new AudStudio();
            var quickSin = aud.Select<QuickSinTestViewModel>();
            var player = aud.Aud.WordPlayerViewModel;
            quickSin.PlayCommand.Execute(null);
            StudioStart.WaitFor(() => !player.IsPlaying);
            // The scoreable words of the first sentence: the five marked with & in the fixture's
            // material.
            var words = quickSin.CurrentSentence.Words.Where(w => w.IsScoreable).ToList();
            foreach (var word in words)
                word.IsScored = true;
            // Finishing with all five marked gives 25.5 - 5.
            quickSin.FinishCommand.Execute(null);

            // Taking one mark back leaves 4 words, so finishing again must give 25.5 - 4 = 21.5.
            words[0].IsScored = false;
            quickSin.FinishCommand.Execute(null);

            // Single shows that the second Finish replaced the point instead of adding another
            // one.
            var point = aud.Session.OfType<QuickSinDataSet>().Single().Single();
            Assert.Equal(25.5 - 4, point.SnrLoss);
            Assert.Equal(25.5 - 4, quickSin.AverageSnrLoss);
        }
    
        private static void At2kHz(BaseToneTestViewModel test)
        {
            // Steps upward until 2000 Hz, so the test's frequency must start at or below 2000 Hz.
            while (test.Frequency != 2000)
                test.FrequencyUpCommand.Execute(null);
        }

        [Fact]
        public void SisiCountsTheResponseToAnIncrementAt2kHz()
        {
            using var aud = new AudStudio();
            var sisi = aud.Select<SisiTestViewModel>();
            At2kHz(sisi);
            sisi.Level = 30;
            // The tone is 1 dB (SisiLevel) above its base gain of -5 only while an increment is presented.
            var channel = aud.Aud.Hardware.Device.GetInterface<IAudiometer>().Channels[0];
            var gains = new List<(bool, double)>();
            // Each gain change is recorded along with whether an increment was being presented at
            // that moment.
            channel.PropertyChanged += (s, e) => { if (e.PropertyName == "InputGain") gains.Add((sisi.SisiIsPresented, channel.InputGain)); };

            // Starting the test sets the base gain of -5 at once.
            sisi.StartStopAction(true, null);
            Assert.Equal(-5, channel.InputGain);
            // The first increment comes 4 s after the start; the patient answers it at once.
            var deadline = DateTime.Now.AddSeconds(8);
            while (sisi.ControlState != SisiControlState.Present && DateTime.Now < deadline)
                System.Threading.Thread.Sleep(20);
            aud.Respond();
            // The second StartStopAction stops the test and stores the point.
            sisi.StartStopAction(true, null);

            var point = sisi.RightDataCurve.Single(p => p.Frequency == 2000);
            // One increment was presented and one detected at 30 dB.
            Assert.Equal((30, 1, 1), (point.Level, point.PresentationCount, point.DetectionCount));
            // Distinct leaves exactly two states: -4 (that is, -5 + 1) while presented, and -5
            // otherwise.
            Assert.Equal(new[] { (true, -4.0), (false, -5.0) }, gains.Distinct());
            Assert.Contains(sisi.RightDataCurve, aud.Session.OfType<SisiDataSet>().Single());
        }

        [Fact]
        public void AblbStoresTheBalancedLevelsOfBothEarsAt2kHz()
        {
            using var aud = new AudStudio();
            var ablb = aud.Select<AblbTestViewModel>();
            At2kHz(ablb);
            ablb.LeftLevel = 60;
            ablb.RightLevel = 45;
            ablb.StoreCommand.Execute(null);

            // One store gives one point, holding the left and right levels as they were set.
            var point = Assert.Single(ablb.AblbCurveData);
            Assert.Equal((2000, 60, 45), (point.Frequency, point.LevelLeft, point.LevelRight));
            // The test's curve must be the object stored in the session.
            Assert.Same(ablb.AblbCurveData, aud.Session.OfType<AblbDataSet>().Single().Single());
        }

        [Fact]
        public void StengerStoresAPositiveResultAt2kHzWithTheLevelsOfBothEars()
        {
            using var aud = new AudStudio();
            var stenger = aud.Select<StengerTestViewModel>();
            At2kHz(stenger);
            stenger.Level = 40;
            stenger.Level2 = 50;
            // Storing the point with the given levels yields a positive result, as the next
            // assertion shows.
            stenger.StoreCommand.Execute(null);

            var point = Assert.Single(stenger.StengerCurveData);
            Assert.Equal((2000, 40, 50, true), (point.Frequency, point.LevelLeft, point.LevelRight, point.IsPositive));
            Assert.Same(stenger.DataSet, aud.Session.OfType<StengerDataSet>().Single());
        }

        [Fact]
        public void StengerShowsNoAudiogramForASessionWithoutOneAfterASessionWithOne()
        {
            using var aud = new AudStudio();
            var stenger = aud.Select<StengerTestViewModel>();
            var tone = new AudiometryDataSet();
            // A tone data set with one empty curve makes a session that has an audiogram.
            tone.Add(tone.CreateCurve());
            var withAudiogram = new Common.Data.Common.SimpleSession(ModuleId.Aud, Earside.Both);
            withAudiogram.Add(tone);

            // The first session gives one audiogram curve view model.
            stenger.UpdateDataSet(withAudiogram);
            Assert.Single(stenger.AudiogramCurveViewModels);
            // A session without any tone data must clear it, not leave the earlier curve shown.
            stenger.UpdateDataSet(new Common.Data.Common.SimpleSession(ModuleId.Aud, Earside.Both));
            Assert.Empty(stenger.AudiogramCurveViewModels);
        }

        [Fact]
        public void ToneDecayAt2kHzRecordsThePatientsHoldAndIsSavedWithTheSession()
        {
            using var aud = new AudStudio();
            var decay = aud.Select<ToneDecayTestViewModel>();
            At2kHz(decay);
            decay.Level = 40;

            // Start, one response, then stop; the recording covers the span between start and
            // stop.
            decay.StartStopAction(true, null);
            aud.Respond();
            decay.StartStopAction(true, null);
            aud.Save();

            aud.Reopen();
            var point = aud.Session.OfType<ToneDecayDataSet>().Single().Single(c => c.Earside == Earside.Right).Single(p => p.Frequency == 2000);
            // The recorded samples read back in order: five at 40 dB, then two at 45 dB.
            Assert.Equal(new[] { 40, 40, 40, 40, 40, 45, 45 }, point.Select(t => (int)t.Level));
            // Two samples are flagged with the button held down.
            Assert.Equal(2, point.Count(t => t.IsButtonDown));
        }
    
        [Fact]
        public void ActScoresTheContrastWhereTheResponsesTurnAndIsSaved()
        {
            using var aud = new AudStudio();
            var act = aud.Select<ActTestViewModel>();
            // Starts the test; each loop pass then presents one stimulus.
            act.StartStopAction(true, null);
            foreach (var heard in new[] { true, true, false })
            {
                // A new stimulus can be presented only after the previous one was answered or
                // timed out.
                Assert.True(act.IsTestActionEnabled);
                act.TestAction(true, null);
                if (heard)
                    aud.Respond();
                // A stimulus not answered within its response time is missed.
                StudioStart.WaitFor(() => act.IsTestActionEnabled);
            }
            act.StartStopAction(true, null);
            var score = act.ActControl.ActScore;
            // The score lies between the last contrast heard, 8, and the first one missed, 6.
            Assert.InRange(score.Value, 6, 8);
            aud.Save();

            aud.Reopen();
            var curve = aud.Session.OfType<ActDataSet>().Single().Single();
            // The stimuli were stored at contrasts 10, 8 and 6, with only the last one missed.
            Assert.Equal(new[] { (10, true), (8, true), (6, false) }, curve.Select(p => (p.ContrastLevel, p.Heard)));
            Assert.Equal(score, curve.NCL);
        }
    
        /// <summary>
        /// The calibration dialogs as the calibrator answers them: the transducer selection's
        /// Calibrate, then the level of the tone at the frequency on the ear, first out of the
        /// standard's limits (OK is refused), then within them.
        /// </summary>
        private static Func<IDialogViewModel, ButtonType> Calibrate(Earside earside, int frequency, double offset, List<string> transducers)
        {
            // A single answer function handles both the transducer selection and the calibration
            // dialog. Any other dialog is cancelled.
            return dialog =>
            {
                switch (dialog)
                {
                    case TransducerSelectViewModel select:
                        // The ear is set before the transducer id is recorded and the Refresh
                        // button's command runs.
                        select.Earside = earside;
                        // Records the selected transducer's id so the test can look up its
                        // calibration later.
                        transducers.Add(select.Transducer.Id);
                        select.Buttons.Single(b => b.ButtonType == ButtonType.Refresh).Command.Execute(null);
                        return ButtonType.Close;
                    case CalibrationViewModel calibration:
                        var point = calibration.Points.Single(p => p.Signal == SignalType.Tone && p.Frequency == frequency);
                        // 30 above the standard is out of the limits, so Close(OK) must leave the
                        // dialog open.
                        point.Level = point.Standard + 30;
                        calibration.Close(ButtonType.OK);
                        Assert.True(calibration.IsShown);
                        // Sets the level within the limits at the standard plus the given offset,
                        // which the returned OK then accepts.
                        point.Level = point.Standard + offset;
                        return ButtonType.OK;
                }
                return ButtonType.Cancel;
            };
        }

        /// <summary>
        /// Looks the transducer up by id in the core's transducer manager and returns its
        /// calibration.
        /// </summary>
        private static ITransducerCalibration Calibration(string transducer) =>
            SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager.Transducers.Single(t => t.Id == transducer).Calibration;

        [Fact]
        public void CalibrationsFromTheModulesActionAndTheCommandLineAreKeptWhenTheDeviceIsOpenedAgain()
        {
            using var aud = new AudStudio();
            // The calibrating technician's account, as the user setup makes it, and the room's conditions.
            aud.Main.AccessManager.CreateUser("Cal", null, "", AccessLevel.Calibrator, AccessLevel.Calibrator);
            // Calibration actions need the calibrator access level, so the test switches to the
            // new account.
            Assert.True(aud.Main.AccessManager.ChangeUser("Cal", ""));
            var room = aud.Studio.Configuration.SettingsManager.GetSetting<EnvironmentSettings>();
            (room.Temperature, room.Humidity, room.Pressure) = (23, 45, 101.3);
            var transducers = new List<string>();

            // The right ear at 1000 Hz, 2 above the standard.
            aud.Studio.Dialogs.Answer = Calibrate(Earside.Right, 1000, 2, transducers);
            aud.Aud.ExtraActions.Single(a => a.Description == Common.Localization.Properties.Resources.OpenCalibration).Command.Execute(null);
            // Read while still in the first run, so it can be compared with the value stored after
            // restarts.
            var right = Calibration(transducers[0]).TryGetLevel(Earside.Right, SignalType.Tone, 1000);

            // The command-line parameter opens the module and starts a calibration.
            aud.Reopen("calibrate Aud");
            // Set after Reopen, which installs its own client-selector answer; the calibration
            // dialogs are answered later.
            aud.Studio.Dialogs.Answer = Calibrate(Earside.Left, 2000, -1, transducers);
            // Waits until the second selection has recorded its transducer, so the command-line
            // calibration has reached its dialogs.
            StudioStart.WaitFor(() => transducers.Count == 2);
            var left = Calibration(transducers[1]).TryGetLevel(Earside.Left, SignalType.Tone, 2000);
            // The restart keeps the calibrated transducer on the output in use: the command line calibrates it again.
            var ac1 = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager.GetTransducer(OutputType.AC1);
            Assert.Equal((transducers[0], true), (ac1.Id, ac1.Calibration.IsCalibrated(Earside.Right)));

            // A plain reopen reads both calibrations back from storage.
            aud.Reopen();
            var stored = Calibration(transducers[0]);
            Assert.Equal(right, stored.TryGetLevel(Earside.Right, SignalType.Tone, 1000));
            // The calibration time is stored along with the level, and dated today.
            Assert.Equal(DateTime.Today, stored.GetTime(Earside.Right).Date);
            var environment = stored.GetEnvironment(Earside.Right, false);
            Assert.Equal((23.0, 0.45, 101.3), (environment.Temperature.Value, environment.Humidity.Value, environment.Pressure.Value));
            Assert.Equal(left, Calibration(transducers[1]).TryGetLevel(Earside.Left, SignalType.Tone, 2000));
            // The offsets of +2 and -1 make the two levels different, so the equal checks cannot
            // pass by accident.
            Assert.NotEqual(right, left);
        }
    

        [Fact]
        public void ACommentTypedIntoAToneCurvesLegendIsStoredWithTheCurve()
        {
            using var aud = new AudStudio();
            var tone = aud.Select<AudiometryTestViewModel>();
            if (tone.Earside != Earside.Right)
                tone.SwitchEarsideCommand.Execute(null);
            // Storing a point creates the right curve and its legend.
            StoreHeard(aud, tone, 1000, 20);
            // As the legend popup's TextBox writes it.
            tone.RightAudiogramLegends.Single().CurveViewModel.Comment = "masked";
            aud.Save();

            aud.Reopen();
            Assert.Equal("masked", aud.Session.OfType<AudiometryDataSet>().Single().Single(c => c.Earside == Earside.Right).Comment);
        }

        [Fact]
        public void WithASecondClientChosenTheSrtDataEditorsAddPutsTheCurveIntoThatClientsDataSet()
        {
            using var aud = new AudStudio();
            var editor = aud.Select<SpeechRecognitionTestViewModel>().Actions.Single(a => a.Description == Common.Localization.Properties.Resources.DataEditor).Command;
            // The first run opens the editor under whatever answer is current. That first client's
            // session is kept to compare later.
            editor.Execute(null);
            var first = aud.Session;

            // Selecting a new client changes the session the module works on.
            aud.Studio.NewClient();
            aud.Studio.Dialogs.Answer = dialog =>
            {
                ((SpeechRecognitionDataEditorViewModel)dialog).AddCurveCommand.Execute(null);
                return ButtonType.OK;
            };
            editor.Execute(null);

            // The editor's curve goes to the current client's session, and the first session gets
            // none.
            Assert.NotSame(first, aud.Session);
            Assert.Single(aud.Session.OfType<SpeechRecognitionDataSet>().Single());
            Assert.Empty(first.OfType<SpeechRecognitionDataSet>().SelectMany(c => c));
        }

        [Fact]
        public void DD45ChosenInTheMaintenanceTabOfTheModulesSettingsIsWhatTheMaintenanceTestingChecks()
        {
            using var aud = new AudStudio();
            // DD45, the earphone on AC1, calibrated by the calibrating technician.
            aud.Main.AccessManager.CreateUser("Cal", null, "", AccessLevel.Calibrator, AccessLevel.Calibrator);
            Assert.True(aud.Main.AccessManager.ChangeUser("Cal", ""));
            var transducers = new List<string>();
            // An offset of 0 calibrates at exactly the standard level.
            aud.Studio.Dialogs.Answer = Calibrate(Earside.Right, 1000, 0, transducers);
            aud.Aud.ExtraActions.Single(a => a.Description == Common.Localization.Properties.Resources.OpenCalibration).Command.Execute(null);
            // Exactly one transducer was selected during calibration, and it is the one checked
            // below in the maintenance tab.
            Assert.Equal(new[] { "DD45" }, transducers);

            var settings = aud.Aud.CommonActions.Single(a => a.Description == Common.Localization.Properties.Resources.Show_settings).Command;
            // Running the settings command again after the check is set applies the choice before
            // maintenance testing starts.
            settings.Execute(null);
            var tab = aud.Aud.Setups.SelectMany(s => s.SetupTabs).OfType<MaintenanceSetupTabViewModel>().Single();
            // Among the transducers offered for AC1, the one with that id is checked.
            tab.Outputs.Single(o => o.OutputType == OutputType.AC1).Values.Single(v => ((ITransducer)v.Value).Id == "DD45").IsChecked = true;
            settings.Execute(null);

            MaintenanceViewModel check = null;
            // The dialog is captured and cancelled, so its table can be inspected without running
            // the test.
            aud.Studio.Dialogs.Answer = dialog =>
            {
                check = (MaintenanceViewModel)dialog;
                return ButtonType.Cancel;
            };
            aud.Aud.ExtraActions.Single(a => a.Description == Common.Localization.Properties.Resources.MaintenanceTesting_Title).Command.Execute(null);
            Assert.NotEmpty(check.TableLines);
            // Every line of the maintenance table must name the chosen transducer.
            Assert.All(check.TableLines, line => Assert.Equal("DD45", line.TransducerId));
        }
    }
}
