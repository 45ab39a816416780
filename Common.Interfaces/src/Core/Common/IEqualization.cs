/*
 * Describes an output equalization as equalization points, biquad points, input and output gains
 * and compressor data, cloneable and observable; the calculator pairs one with its computed gain
 * response.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Common.Interfaces.Core.Common
{
    public interface IEqualization: INotifyPropertyChanged, System.ICloneable
    {
        /// <summary>
        /// Json.NET omits this property from serialized output when it is null, as it does for
        /// BiquadPoints and CompressorData.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        EqPoint[] EqualizationPoints { set; get; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        BiquadPoint[] BiquadPoints { set; get; }

        double InputGain { set; get; }
        double OutputGain { set; get; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        CompressorData CompressorData { set; get; }
    }

    public interface IEqualizationCalculator
    {
        IEqualization Equalization { get; set; }
        GainPoint[] Response { get; }
    }
}
