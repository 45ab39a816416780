using System.Collections.Generic;

namespace Common.ElvaNia.Module.ViewModels.Aud.ACT
{
    /// <summary>
    /// What the psychometric graph draws: the S-curve samples, the nCL value marked on it and the
    /// scored responses, each as (dB nCL, % correct).
    /// </summary>
    public class ActPsychoCurveData
    {
        public IEnumerable<(double NCL, double PercentCorrect)> SCurve { get; set; }

        public double nCL { get; set; }

        public IEnumerable<(double NCL, double PercentCorrect)> Responses { get; set; }
    }
}
