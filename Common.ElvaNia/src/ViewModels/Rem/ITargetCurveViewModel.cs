/*
 * Extends a Rem curve with target data: a calculator, a fitting curve type, a settable input
 * level, speech-o-gram options, the speech range and status flags. MakePoints returns a list of
 * gain points.
 */
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Targets;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public interface ITargetCurveViewModel : IRemCurveViewModel
    {
        ITargetCalculator TargetCalculator { get; }
        FittingCurveType FittingCurveType { get; }
        int InputLevel { get; set; }

        bool IsSpeechOGram { get; set; }
        double DefaultSpeechOGramOffset { get; }

        RangePoint[] SpeechRange { get; }
        bool IsCalculated { get; }
        bool IsCurrentLevel { get; }

        IList<GainPoint> MakePoints();
        bool IsSuppressed { get; set; }
    }
}
