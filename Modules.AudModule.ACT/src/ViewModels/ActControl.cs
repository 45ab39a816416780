using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.ACT;
using Common.ElvaNia.Module.ViewModels.Aud.ACT;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Modules.AudModule.ACT.Models;
using Seldavex.MvvmTools.Helpers.Implementations;
using ZALNERO.Common.AudiometerCore.ACT;
using ZALNERO.Common.HardwareControl.Audiometer;

namespace Modules.AudModule.ACT.ViewModels
{
    /// <summary>
    /// Runs the ACT (audible contrast threshold) test: it presents target stimuli at a contrast
    /// level between -4 and 16 dB nCL, stores each response on the ACT curve and moves the contrast
    /// down after a hit and up after a miss (2 dB steps, 1 dB after the second reversal). The score
    /// (nCL) is the contrast where a logistic psychometric function fitted to the responses passes
    /// 50 % correct. The stimulus is shaped for each ear by the audiogram of that ear.
    /// </summary>
    public class ActControl : PropertyChangeHelper, IActTestViewModel
    {
        public const int MinContrastLevel = -4;
        public const int MaxContrastLevel = 16;
        public const int StartContrastLevel = 10;
        public const int MaxReversals = 8;
        public const int MaxTrials = 40;

        private const int FilterOrder = 256;
        private const double MaxSpl = 110;
        private static readonly double[] s_slopes = { 0.5, 1, 1.5, 2, 3, 4 };

        private readonly ActTestViewModel m_testViewModel;
        private readonly ActSignalHandler m_signalHandler = new ActSignalHandler(FilterGenerator.SampleRate);
        private readonly IFilterGenerator m_filterGenerator = new FilterGenerator();
        private bool m_isStarted;
        private int m_index;
        private int m_contrastLevel = StartContrastLevel;
        private bool m_isStimulating;
        private bool m_isStimulusPlaying;
        private double? m_actScore;
        private double m_slope = 1;
        private bool m_isValid;
        private int m_step;
        private int m_reversals;
        private bool? m_lastHeard;

        public ActControl(ActTestViewModel testViewModel)
        {
            m_testViewModel = testViewModel;
            ExternalSignal = new ActAudioStream(m_signalHandler, FilterGenerator.SampleRate);
            m_signalHandler.OnTargetStimulusStarted += level => IsStimulusPlaying = true;
        }

        /// <summary>
        /// The sound of the test, played by both channels.
        /// </summary>
        public IExternalAudioStream ExternalSignal { get; }

        public bool IsStarted
        {
            get => m_isStarted;
            private set => SetProperty(value, ref m_isStarted);
        }

        /// <summary>
        /// Number of trials answered in this run.
        /// </summary>
        public int Index
        {
            get => m_index;
            private set => SetProperty(value, ref m_index);
        }

        public int ContrastLevel
        {
            get => m_contrastLevel;
            set => SetProperty(Math.Max(MinContrastLevel, Math.Min(MaxContrastLevel, value)), ref m_contrastLevel);
        }

        public IPatientResponse PatientResponse => m_testViewModel.PatientResponse;

        public bool IsStimulating
        {
            get => m_isStimulating;
            private set => SetProperty(value, ref m_isStimulating);
        }

        public bool IsStimulusPlaying
        {
            get => m_isStimulusPlaying;
            private set => SetProperty(value, ref m_isStimulusPlaying);
        }

        /// <summary>
        /// The nCL score, null until the responses hold both a hit and a miss.
        /// </summary>
        public double? ActScore
        {
            get => m_actScore;
            private set => SetProperty(value, ref m_actScore);
        }

        /// <summary>
        /// True once the signal filters of both ears are made.
        /// </summary>
        public bool IsValid
        {
            get => m_isValid;
            private set => SetProperty(value, ref m_isValid);
        }

        private ActCurveData Curve => m_testViewModel.ActCurveData;

        public void Activate()
        {
            UpdateFilters();
            m_signalHandler.Start();
        }

        public void Deactivate()
        {
            StopTest();
            m_signalHandler.Stop();
        }

        public void StartTest()
        {
            if (m_testViewModel.ActCurveData == null)
                m_testViewModel.ActCurveData = m_testViewModel.DataSet.CreateCurve();

            Curve.Earside = Earside.Both;
            Curve.TransducerData = m_testViewModel.OutputsViewModel?.CreateTransducerData(Earside.Both);
            Curve.NCL = null;
            Curve.FalseAlarms = 0;

            Index = 0;
            ContrastLevel = StartContrastLevel;
            m_step = 2;
            m_reversals = 0;
            m_lastHeard = null;
            ActScore = null;
            IsStarted = true;
        }

        public void StopTest()
        {
            if (!IsStarted)
                return;

            Stimulate(false, false);
            IsStarted = false;
            UpdateScore();
        }

        /// <summary>
        /// Starts (or stops) a target stimulus at the current contrast level.
        /// </summary>
        public void Stimulate(bool on, bool repeat) => Stimulate(on, ContrastLevel, repeat);

        public void Stimulate(bool on, int contrastLevel, bool repeat)
        {
            if (on)
            {
                IsStimulating = true;
                m_signalHandler.Stimulate(contrastLevel, repeat);
            }
            else
            {
                m_signalHandler.StopStimulate();
                IsStimulating = false;
                IsStimulusPlaying = false;
            }
        }

        /// <summary>
        /// Stores the response to the last stimulus and moves the contrast level for the next one;
        /// a false alarm is only counted. The test stops after the last reversal or trial.
        /// </summary>
        public void Record(ACTResponse response)
        {
            if (!IsStarted || Curve == null)
                return;

            if (response == ACTResponse.FalseAlarm)
            {
                Curve.FalseAlarms = (Curve.FalseAlarms ?? 0) + 1;
                return;
            }

            var heard = response == ACTResponse.Hit;
            IsStimulating = false;
            IsStimulusPlaying = false;
            Curve.Add(new ActDataPoint(ContrastLevel, heard));
            Index++;

            if (m_lastHeard != null && m_lastHeard != heard && ++m_reversals >= 2)
                m_step = 1;
            m_lastHeard = heard;
            ContrastLevel += heard ? -m_step : m_step;

            UpdateScore();

            if (m_reversals >= MaxReversals || Index >= MaxTrials)
                m_testViewModel.StopTest();
        }

        /// <summary>
        /// Fits p(c) = 1 / (1 + exp(-(c - nCL) / s)) to the responses by maximum likelihood over a
        /// grid of nCL (0.1 dB steps) and slopes.
        /// </summary>
        private void UpdateScore()
        {
            var points = Curve?.ToList() ?? new List<ActDataPoint>();
            if (!points.Any(p => p.Heard) || !points.Any(p => !p.Heard))
            {
                ActScore = null;
                if (Curve != null)
                    Curve.NCL = null;
                return;
            }

            double bestLikelihood = double.NegativeInfinity, bestScore = 0, bestSlope = 1;
            for (var score = (double)MinContrastLevel; score <= MaxContrastLevel + 1e-9; score += 0.1)
            {
                foreach (var slope in s_slopes)
                {
                    double likelihood = 0;
                    foreach (var point in points)
                    {
                        var p = Math.Min(0.99, Math.Max(0.01, Probability(point.ContrastLevel, score, slope)));
                        likelihood += Math.Log(point.Heard ? p : 1 - p);
                    }

                    if (likelihood > bestLikelihood)
                    {
                        bestLikelihood = likelihood;
                        bestScore = score;
                        bestSlope = slope;
                    }
                }
            }

            m_slope = bestSlope;
            ActScore = Math.Round(bestScore, 1);
            Curve.NCL = ActScore;
            Curve.SetScoredContrastLevel((int)Math.Round(bestScore, MidpointRounding.AwayFromZero));
        }

        private static double Probability(double contrastLevel, double score, double slope) =>
            1 / (1 + Math.Exp(-(contrastLevel - score) / slope));

        /// <summary>
        /// The fitted psychometric function, in % correct, across the contrast range.
        /// </summary>
        public IEnumerable<(double NCL, double PercentCorrect)> GetSCurve()
        {
            if (ActScore == null)
                yield break;

            for (double x = MinContrastLevel; x <= MaxContrastLevel; x += 0.25)
                yield return (x, 100 * Probability(x, ActScore.Value, m_slope));
        }

        /// <summary>
        /// The share of hits at each contrast level presented.
        /// </summary>
        public IEnumerable<(double NCL, double PercentCorrect)> GetResponses() =>
            (Curve ?? Enumerable.Empty<ActDataPoint>())
                .GroupBy(p => p.ContrastLevel)
                .OrderBy(g => g.Key)
                .Select(g => ((double)g.Key, 100.0 * g.Count(p => p.Heard) / g.Count()))
                .ToList();

        /// <summary>
        /// Shapes the stimulus of each ear by that ear's audiogram (air conduction thresholds in
        /// dB HL) and the reference levels of the transducer.
        /// </summary>
        public void UpdateFilters()
        {
            var transducer = m_testViewModel.OutputsViewModel?.Transducer;
            m_signalHandler.SetSignalFilters(CreateFilter(Earside.Left, transducer), CreateFilter(Earside.Right, transducer));
            IsValid = true;
        }

        private ISignalFilter CreateFilter(Earside earside, ITransducer transducer)
        {
            var audiogram = new Dictionary<int, double>();
            var curve = m_testViewModel.GetCommonAudiogram(earside, null, AudioMode.HL);
            if (curve != null)
            {
                foreach (var point in curve)
                    audiogram[point.Frequency] = point.Level;
            }

            var retSpl = new Dictionary<int, double>();
            if (transducer != null)
            {
                foreach (var frequency in audiogram.Keys)
                    retSpl[frequency] = transducer.GetRETSPL(SignalType.Tone, frequency);
            }

            return m_filterGenerator.GenerateSignalFilter(audiogram, FilterOrder, retSpl, MaxSpl);
        }
    }
}
