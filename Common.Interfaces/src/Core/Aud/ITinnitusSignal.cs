/*
 * Declares one tinnitus signal. It covers ear side, shape and frequency, per-ear level with a
 * per-ear maximum, and presentation. It also covers noise bands shaped by NoiseShape,
 * tone-to-noise ratio, pulse time, masking type and the resulting response curve. The shape enum
 * and the NoiseShape value type are nested inside it.
 */
using System;
using System.Collections.Generic;

using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using System.Windows;

namespace Common.Interfaces.Core.Aud
{
    public interface ITinnitusSignal : ISuspendUpdate, IDisposable
    {
        Earside Earside { get; set; }
        SignalShapeType SignalShape { get; set; }
        double Frequency { get; set; }

        double GetMaxLevel(Earside earside);
        void SetLevel(Earside earside, double level);
        double GetLevel(Earside earside);
        bool IsPresented { get; set; }

        /// <summary>
        /// side defaults to 2, which ITinnitusControl.BandIndex names Both, and GetNoise reads one
        /// band by the same index.
        /// </summary>
        void SetNoise(NoiseShape noiseShape, int side = 2);
        NoiseShape GetNoise(int side);
        double OrderToAttenuation(int order);
        int AttenuationToOrder(double attenuation);
        double ToneToNoiseRatio { get; set; }
        int PulseTime { get; set; }
        SignalType NoiseSignalType { get; set; }
        SignalType MaskingSignalType { get; set; }
        IList<Point> Response { get; }

        public enum SignalShapeType
        {
            Undefined,
            ToneWithNoise,
            Noise, 
            Broadband,
            SSpeechNoise
        }

        public struct NoiseShape
        {
            public double Bandwidth;
            public double Slope;

            public NoiseShape() => (Bandwidth, Slope) = (0, 0);
            public NoiseShape(double bandwidth, double slope) => (Bandwidth, Slope) = (bandwidth, slope);
            public NoiseShape(NoiseShape noiseShape) => (Bandwidth, Slope) = (noiseShape.Bandwidth, noiseShape.Slope);

            /// <summary>
            /// Returns true only when o is a boxed NoiseShape whose Bandwidth and Slope match
            /// exactly. A field holding NaN never compares equal, so such a shape is unequal even
            /// to itself.
            /// </summary>
            public override bool Equals(object o) 
            {
                if (o is NoiseShape shape) {
                    if (shape.Bandwidth == Bandwidth && shape.Slope == Slope) return true;
                }
                return false;
            }

            public override int GetHashCode() => (Bandwidth, Slope).GetHashCode();
        }
    }
}
