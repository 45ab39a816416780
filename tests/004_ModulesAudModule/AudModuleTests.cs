using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Common.Data.Aud.ACT;
using Common.Data.Aud.Common;
using Common.Data.Aud.QuickSin;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Stenger;
using Common.Data.Tinnitus;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.ACT.Models;
using Modules.AudModule.ACT.ViewModels;
using Modules.AudModule.Tinnitus.ViewModels;
using Modules.AudModule.ViewModels.Ablb;
using Modules.AudModule.ViewModels.QuickSin;
using Modules.AudModule.ViewModels.Sisi;
using Modules.AudModule.ViewModels.Stenger;
using Xunit;

namespace Tests.AudModule
{
    /// <summary>
    /// The audiometry module's test screens on the shipped simulated device. Under Mono the tone
    /// audiometry, speech and word recognition screens cannot be built (their audiogram and speech
    /// graph view models take WPF brushes from the running application's resources), and the tone
    /// decay screen cannot activate (it starts from the tone audiometry screen of the module); their
    /// jobs are tested through the data classes they store through.
    /// </summary>
    public class AudModuleTests
    {
        [Fact]
        public void ToneThresholdIsStoredOnTheAudiogramOfTheEarAndFrequencyAndReadBackByTheTests()
        {
            using var fixture = new AudFixture();
            fixture.StoreThreshold(Earside.Left, 2000, 30);
            fixture.StoreThreshold(Earside.Left, 2000, 45);
            fixture.StoreThreshold(Earside.Right, 2000, 10);

            var stenger = new StengerTestViewModel(fixture.Controller, fixture.AudViewModel);
            var left = stenger.GetCommonAudiogram(Earside.Left, null, AudioMode.HL);

            Assert.Equal(45, left.FindLevel(2000));
            Assert.Single(left);
            Assert.Equal(10, stenger.GetCommonAudiogram(Earside.Right, null, AudioMode.HL).FindLevel(2000));
        }

        [Fact]
        public void StengerStoresOnePositiveResultPerFrequencyWithTheLevelsOfBothEars()
        {
            using var fixture = new AudFixture();
            var stenger = new StengerTestViewModel(fixture.Controller, fixture.AudViewModel);
            stenger.Activate(true);

            stenger.Frequency = 1000;
            stenger.Level = 40;
            stenger.Level2 = 50;
            stenger.StoreCommand.Execute(null);
            stenger.Level = 35;
            stenger.StoreCommand.Execute(null);

            var point = Assert.Single(stenger.StengerCurveData);
            Assert.Equal((1000, 35, 50, true), (point.Frequency, point.LevelLeft, point.LevelRight, point.IsPositive));
            Assert.True(stenger.DataSet.IsStengerPositive());
            Assert.Same(stenger.DataSet, fixture.Session.Single(d => d.TestId == TestId.Stenger));
            stenger.Deactivate(true);
        }

        [Fact]
        public void AblbStoresTheBalancedLevelsOfBothEarsAtTheFrequency()
        {
            using var fixture = new AudFixture();
            var ablb = new AblbTestViewModel(fixture.Controller, fixture.AudViewModel);
            ablb.Activate(true);

            ablb.LeftLevel = 60;
            ablb.RightLevel = 45;
            ablb.StoreCommand.Execute(null);

            var point = Assert.Single(ablb.AblbCurveData);
            Assert.Equal((1000, 60, 45), (point.Frequency, point.LevelLeft, point.LevelRight));
            Assert.Same(ablb.AblbCurveData, fixture.Session.OfType<Common.Data.Aud.Ablb.AblbDataSet>().Single().Single());
            ablb.Deactivate(true);
        }

        [Fact]
        public void SisiCountsAResponseToAPresentationOnTheTestedEarAndFrequency()
        {
            using var fixture = new AudFixture();
            var sisi = new SisiTestViewModel(fixture.Controller, fixture.AudViewModel);
            sisi.Activate(true);
            sisi.Frequency = 1000;
            sisi.Level = 30;

            sisi.StartStopAction(true, null);
            // The first increment comes 4 s after the start; the patient answers it at once.
            var deadline = DateTime.Now.AddSeconds(8);
            while (sisi.ControlState != SisiControlState.Present && DateTime.Now < deadline)
                Thread.Sleep(20);
            var response = (SoftPatientResponse)fixture.AudViewModel.PatientResponse;
            response.IsPushed = true;
            response.IsPushed = false;
            sisi.StartStopAction(true, null);

            var point = sisi.RightDataCurve.Single(p => p.Frequency == 1000);
            Assert.Equal((30, 1, 1), (point.Level, point.PresentationCount, point.DetectionCount));
            Assert.All(sisi.LeftDataCurve, p => Assert.Null(p.PresentationCount));
            sisi.Deactivate(true);
        }

        private class WordList : IWordList
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public Earside Earside => Earside.Both;
            public int TrackIndex => 1;
            public bool IsBinaural => false;
            public MaskingFlags MaskingFlags => MaskingFlags.None;
            public SignalType MaskingSignal => SignalType.Undefined;
            public int MaskingLevel => 0;
            public List<IWord> Words { get; } = new List<IWord>();
        }

        private static QuickSinSentenceListViewModel QuickSinList(string name, string type = "")
        {
            var list = new WordList { Name = name, Type = type };
            for (var i = 0; i < 6; i++)
                list.Words.Add(new Common.Playlists.Word($"the &small &dog &ran &to &home{i}", i * 4000, i * 4000 + 3000));
            return new QuickSinSentenceListViewModel(list);
        }

        [Fact]
        public void QuickSinSnrLossIsTwentyFivePointFiveLessTheWordsMarkedRightAveragedForTheEar()
        {
            using var fixture = new AudFixture();
            var dataSet = new QuickSinDataSet();
            foreach (var (name, right) in new[] { ("List 3", 20), ("List 4", 12) })
            {
                var list = QuickSinList(name);
                foreach (var word in list.Sentences.SelectMany(s => s.Words).Where(w => w.IsScoreable).Take(right))
                    word.IsScored = true;
                Assert.Equal(right, list.Score);

                var point = new QuickSinDataPoint { Earside = Earside.Right, ListName = list.ListName, SetNumber = list.SetNumber };
                foreach (var sentence in list.Sentences.Where(s => s.IsScored))
                    point.Sentences.Add(new QuickSinSentenceData(sentence.SentenceData));
                dataSet.Add(point);
            }
            fixture.Session.Add(dataSet);

            var quickSin = new QuickSinTestViewModel(fixture.Controller, fixture.AudViewModel);
            quickSin.UpdateDataSet(fixture.Session);

            Assert.Equal(new[] { 5.5, 13.5 }, dataSet.Select(p => p.SnrLoss));
            Assert.Equal(9.5, quickSin.AverageSnrLoss);
            Assert.Equal(Common.Localization.Properties.Resources.QuickSin_DegreeOfSNRLoss_Moderate, quickSin.AverageSnrLossComment);
        }

        [Fact]
        public void AStoredQuickSinListShowsItsMarksAgainAndClearingUnmarksIt()
        {
            var list = QuickSinList("List 7", "HFE-LP");
            var stored = new QuickSinDataPoint();
            var data = new QuickSinSentenceData(list.Sentences[2].SentenceData.Text);
            data.SetScore(1, true);
            data.SetScore(3, true);
            stored.Sentences.Add(data);

            list.DataPoint = stored;

            Assert.Equal((7, QuickSinListType.HfeLp), (list.SetNumber.Value, list.ListType));
            Assert.Equal(new[] { false, true, false, true, false, false }, list.Sentences[2].Words.Select(w => w.IsScored));
            Assert.Equal(2, list.Score);
            list.Clear();
            Assert.Equal(0, list.Score);
            Assert.DoesNotContain(list.Sentences[2].Words, w => w.IsScored);
        }

        [Fact]
        public void SpeechScoreIsTheShareOfTheWordsMarkedRight()
        {
            // The speech screens store each scored word on the point of the presented level.
            var point = new SpeechDataPoint { Level = 40 };
            foreach (var weight in new[] { 1.0, 0.0, 1.0, 1.0, 0.5 })
                point.Add(new SpeechWord("word", weight));

            Assert.Equal(70, point.Score);
            Assert.Equal(4, point.GetCorrectCount());
        }

        private sealed class Button : IPatientResponse
        {
            private bool m_isPushed;
            public event PropertyChangedEventHandler PropertyChanged;
            public bool IsEnabled { get; set; } = true;
            public bool IsPushed
            {
                get => m_isPushed;
                set { m_isPushed = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPushed))); }
            }
        }

        [Fact]
        public void ActStepsTheContrastByTheResponsesAndScoresWhereTheyTurnFromMissedToHeard()
        {
            using var fixture = new AudFixture();
            var act = new ActTestViewModel(fixture.Controller, fixture.AudViewModel);
            act.UpdateDataSet(fixture.Session);
            // Not handed to the screen: its command updates (Seldavex Command.Update) need a running
            // WPF application's dispatcher.
            var control = new ActControl(act);
            var button = new Button();
            var responses = new ActResponseControl(control, button);
            responses.Start();
            control.StartTest();

            button.IsPushed = true;
            button.IsPushed = false;
            foreach (var heard in new[] { true, true, false, true, false, true })
            {
                control.Stimulate(true, false);
                Assert.True(responses.IsWaitingForResponse);
                if (heard)
                {
                    button.IsPushed = true;
                    button.IsPushed = false;
                }
                else
                    responses.OnResponseTimeElapsed();
            }

            var curve = act.ActCurveData;
            Assert.Equal(new[] { (10, true), (8, true), (6, false), (8, true), (7, false), (8, true) },
                curve.Select(p => (p.ContrastLevel, p.Heard)));
            Assert.Equal(1, curve.FalseAlarms);
            Assert.Equal(7, control.ContrastLevel);
            Assert.InRange(control.ActScore.Value, 7, 8);
            Assert.Equal(control.ActScore, curve.NCL);
            Assert.Equal(new[] { (6.0, 0.0), (7.0, 0.0), (8.0, 100.0), (10.0, 100.0) }, control.GetResponses());
            Assert.Same(curve, fixture.Session.OfType<ActDataSet>().Single().Single());
        }

        private sealed class TinnitusSignal : ITinnitusSignal
        {
            private readonly Dictionary<Earside, double> m_levels = new Dictionary<Earside, double>();
            private readonly ITinnitusSignal.NoiseShape[] m_noise = new ITinnitusSignal.NoiseShape[2];
            public Earside Earside { get; set; }
            public ITinnitusSignal.SignalShapeType SignalShape { get; set; } = ITinnitusSignal.SignalShapeType.ToneWithNoise;
            public double Frequency { get; set; }
            public double GetMaxLevel(Earside earside) => 100;
            public void SetLevel(Earside earside, double level)
            {
                foreach (var side in earside == Earside.Both ? new[] { Earside.Left, Earside.Right } : new[] { earside })
                    m_levels[side] = level;
            }
            public double GetLevel(Earside earside) => m_levels.TryGetValue(earside, out var level) ? level : 0;
            public bool IsPresented { get; set; }
            public void SetNoise(ITinnitusSignal.NoiseShape noiseShape, int side = 2) { if (side != 1) m_noise[0] = noiseShape; if (side != 0) m_noise[1] = noiseShape; }
            public ITinnitusSignal.NoiseShape GetNoise(int side) => m_noise[side];
            public double OrderToAttenuation(int order) => order * 6;
            public int AttenuationToOrder(double attenuation) => (int)(attenuation / 6);
            public double ToneToNoiseRatio { get; set; }
            public int PulseTime { get; set; }
            public SignalType NoiseSignalType { get; set; }
            public SignalType MaskingSignalType { get; set; }
            public IList<Point> Response { get; } = new List<Point>();
            public void SuspendUpdate() { }
            public void ResumeUpdate(bool doUpdate = true) { }
            public bool IsUpdateSuspended => false;
            public void Dispose() { }
        }

        [Fact]
        public void TinnitusPitchAndThresholdAreStoredOnOnePointOfTheSignalsEarAndFrequency()
        {
            using var fixture = new AudFixture();
            var tinnitus = new TinnitusTestViewModel(fixture.Controller, fixture.AudViewModel)
            {
                DataSet = new TinnitusDataSet(),
                OutputsViewModel = new OutputsViewModel(new Seldavex.MvvmTools.Collections.ObservableCollection<OutputType> { OutputType.AC1 },
                    fixture.AudViewModel, fixture.AudSettings.GeneralAudSettings.TransducerSettings)
            };
            var signal = new TinSignalViewModel(tinnitus, new TinnitusSignal()) { Earside = Earside.Right, Frequency = 4000, Level = 35 };

            signal.StorePitch();
            signal.Level = 20;
            signal.StoreThreshold();

            var point = Assert.Single(tinnitus.DataSet);
            Assert.Same(point, signal.Result);
            Assert.Equal((Earside.Right, 4000.0, 35.0, 20.0), (point.Earside, point.Frequency, point.RightLevel.Value, point.RightThreshold.Value));
            Assert.Null(point.Threshold.LeftLevel);

            tinnitus.RemovePoint(point);
            Assert.Empty(tinnitus.DataSet);
        }

        [Fact]
        public void TheSimulatedDeviceOffersItsTransducersOutputsAndKeepsTheCalibrationsItSaves()
        {
            using var fixture = new AudFixture();
            var device = fixture.Hardware.Device;
            Assert.Equal(new[] { OutputType.AC1, OutputType.AC2, OutputType.BC, OutputType.FF, OutputType.FFAmp }, device.Outputs);

            // The core's transducer manager has put the simulated transducers into the storage.
            var storage = device.GetInterface<IAudiometerCalibrationStorage>();
            var dd45 = storage.Calibrations.Single(c => c.TransducerId == "DD45");
            storage.Remove("DD45");
            Assert.Equal(new[] { "IP30", "BC71", "FF", "FFAmp" }, storage.Calibrations.Select(c => c.TransducerId));
            storage.Add(dd45);
            storage.Remove("FFAmp");
            Assert.True(storage.Save());

            device.Close();
            var reloaded = device.GetInterface<IAudiometerCalibrationStorage>();
            Assert.NotSame(storage, reloaded);
            Assert.True(reloaded.Load());
            Assert.True(reloaded.Load());
            Assert.Equal(new[] { "IP30", "BC71", "FF", "DD45" }, reloaded.Calibrations.Select(c => c.TransducerId));
        }
    }
}
