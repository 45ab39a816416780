/*
 * Turns a source curve supplied by a subclass through GetLength, GetX and GetY into the public X
 * and Y arrays, optionally adding the gain of a base curve read through GetBaseLength, GetBaseX
 * and GetBaseY. Calculate runs CalculateX and then CalculateY. X is either a copy of the source
 * frequencies or, when interpolation applies, a new log-spaced grid with
 * m_interpolationBandsPerOctave points per octave. Y then comes from the first path that applies:
 * a moving-average smooth on the source grid, resampling through the interpolator onto the new
 * grid, or a plain copy. Each path adds the base gain, which CalculateBaseGain aligns to the
 * current X, before raising a change for Y.
 */
using System;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Math;

namespace Common.ElvaNia.Module.ViewModels.Common
{
    public abstract class BaseCurveProcessor : PropertyChangeHelper, IDisposable
    {
        protected InterpolationMethod m_interpolation;
        protected IInterpolator m_interpolator;
        protected int m_smoothIndex;
        protected double[] m_x;
        protected double[] m_y;
        /// <summary>
        /// Base curve values aligned to m_x, one per X point, or null when there is no base curve;
        /// AddBaseGain adds them element by element to m_y.
        /// </summary>
        protected double[] m_baseGain;
        /// <summary>
        /// Copies of the source X and Y handed to the interpolator; InternalCalculateX nulls both
        /// whenever it builds a new grid, so Interpolate refills them.
        /// </summary>
        private double[] m_ipX;
        private double[] m_ipY;
        protected int m_interpolationBandsPerOctave = 24;
        protected abstract int GetLength();
        protected abstract double GetX(int index);
        protected abstract double GetY(int index);

        /// <summary>
        /// The interpolator is created from m_interpolation before m_smoothIndex is set; nothing is
        /// calculated here, so X and Y stay null until Calculate runs.
        /// </summary>
        public BaseCurveProcessor(InterpolationMethod interpolate = InterpolationMethod.Linear, int smoothIndex = 0)
        {
            m_interpolation = interpolate;
            CreateInterpolator();
            m_smoothIndex = smoothIndex;
        }

        /// <summary>
        /// Copies only the interpolation method and smoothing index, not the other processor's
        /// data.
        /// </summary>
        public BaseCurveProcessor(BaseCurveProcessor baseProcessor)
            : this(baseProcessor.Interpolation, baseProcessor.SmoothIndex)
        {
        }

        /// <summary>
        /// Cubic and Spline share the cubic spline interpolator; any other method, including the
        /// default Linear, leaves it null, which makes CanInterpolate false so Y is copied or
        /// smoothed instead.
        /// </summary>
        private void CreateInterpolator()
        {
            switch (m_interpolation)
            {
                case InterpolationMethod.Cosine:
                    m_interpolator = new CosineInterpolator();
                    break;

                case InterpolationMethod.Cubic:
                case InterpolationMethod.Spline:
                    m_interpolator = new CubicSplineInterpolator();
                    break;

                default:
                    m_interpolator = null;
                    break;
            }
        }

        /// <summary>
        /// A subclass without a base curve keeps these defaults, and a zero base length turns base
        /// gain off in CalculateBaseGain.
        /// </summary>
        protected virtual int GetBaseLength()
        {
            return 0;
        }

        protected virtual double GetBaseX(int index)
        {
            return 0;
        }

        protected virtual double GetBaseY(int index)
        {
            return 0;
        }

        public virtual InterpolationMethod Interpolation
        {
            get { return m_interpolation; }
            set
            {
                // The interpolator is recreated before recalculating, and only when the value
                // actually changed.
                if (SetProperty(value, ref m_interpolation))
                {
                    CreateInterpolator();
                    Calculate();
                }
            }
        }

        public int SmoothIndex
        {
            get { return m_smoothIndex; }
            set
            {
                if (SetProperty(value, ref m_smoothIndex))
                {
                    Calculate();
                }
            }
        }

        public virtual void Calculate()
        {
            CalculateX();
            CalculateY();
        }

        public virtual double[] X
        {
            get { return m_x; }
            protected set { SetProperty(value, ref m_x); }
        }

        public virtual double[] Y
        {
            get { return m_y; }
            protected set { SetProperty(value, ref m_y); }
        }

        protected int BandsPerOctave => CommonCalc.BandsPerOctave(GetLength(), GetX(0), GetX(GetLength() - 1));
        /// <summary>
        /// Window width 2n+1 for smoothing index n, so index 3 gives 7.
        /// </summary>
        private int SmoothWindow => m_smoothIndex << 1 | 1;
        /// <summary>
        /// Condition order matters: the length checks run before BandsPerOctave, which reads
        /// GetX(0) and the last X, so an empty curve never reaches it.
        /// </summary>
        protected virtual bool CanSmooth => m_smoothIndex > 0 && GetLength() > SmoothWindow && BandsPerOctave >= 12;
        /// <summary>
        /// Smoothing takes priority; interpolation needs more than two points and a source sparser
        /// than the target density, for example 12 bands per octave against 24.
        /// </summary>
        protected virtual bool CanInterpolate => !CanSmooth && m_interpolation.CanInterpolate() && m_interpolator != null && GetLength() > 2 && BandsPerOctave < m_interpolationBandsPerOctave;

        protected virtual void CalculateX()
        {
            InternalCalculateX();
            CalculateBaseGain();
        }

        /// <summary>
        /// Rebuilds m_x without going through the X setter and raises the X change itself; the
        /// early returns keep an existing array of the expected length and raise nothing.
        /// </summary>
        protected void InternalCalculateX()
        {
            if (GetLength() == 0)
            {
                X = null;
                m_ipY = m_ipX = null;
                return;
            }
            var interpolate = false;
            if (CanInterpolate)
            {
                // Point count of a grid at the target density between the first and last source
                // frequency; resampling happens only when this exceeds the source length.
                var newLength = CommonCalc.NumberOfFrequencies(GetX(0), GetX(GetLength() - 1), m_interpolationBandsPerOctave);
                if (GetLength() < newLength)
                {
                    if (m_x != null && m_x.Length == newLength)
                    {
                        return;
                    }
                    var newX = new double[newLength];
                    var freq = GetX(0);
                    var j = 0;
                    while (freq < GetX(GetLength() - 1))
                    {
                        // Splits one octave evenly in log space, log10(2)/24 at 24 bands, so
                        // starting from 100 the next point is 100·2^(1/24) ≈ 102.9 before
                        // CommonCalc.RoundI.
                        var step = (Math.Log10(freq * 2) - Math.Log10(freq)) / m_interpolationBandsPerOctave;
                        // j stops at newLength - 1 so the last slot stays free for the exact end
                        // frequency written after the loop.
                        for (var i = 0; i < m_interpolationBandsPerOctave && j < newLength - 1; i++)
                        {
                            newX[j++] = CommonCalc.RoundI(Math.Pow(10, Math.Log10(freq) + step * i));
                        }
                        freq *= 2;
                    }
                    newX[j] = GetX(GetLength() - 1);
                    m_x = newX;
                    // Dropping the cached source copies makes Interpolate rebuild them for the new
                    // grid.
                    m_ipY = m_ipX = null;
                    interpolate = true;
                }
            }

            if (!interpolate)
            {
                // An array of matching length is kept as it is, so its values are not copied
                // again.
                if (m_x != null && m_x.Length == GetLength())
                {
                    return;
                }
                m_x = new double[GetLength()];
                for (var i = 0; i < m_x.Length; i++)
                {
                    m_x[i] = GetX(i);
                }
            }
            OnPropertyChanged(nameof(X));
        }

        protected virtual void CalculateY()
        {
            if (GetLength() == 0)
            {
                Y = null;
                return;
            }
            if (m_x == null)
            {
                CalculateX();
            }
            // Smooth runs first; Interpolate runs only when smoothing did not apply, and the plain
            // copy below only when neither did.
            if (Smooth() || Interpolate())
            {
                return;
            }
            // m_x may still hold an interpolated grid from an earlier pass, which would not match
            // the source length copied below.
            if (m_x.Length != GetLength())
            {
                CalculateX();
            }
            if (m_y == null || m_y.Length != GetLength())
            {
                m_y = new double[GetLength()];
            }
            for (var i = 0; i < m_y.Length; i++)
            {
                m_y[i] = GetY(i);
            }
            AddBaseGain();
            OnPropertyChanged(nameof(Y));
        }

        /// <summary>
        /// Relies on m_baseGain having m_y's length; CalculateBaseGain sizes it to m_x, and each Y
        /// path makes m_y match m_x before calling this.
        /// </summary>
        protected virtual void AddBaseGain()
        {
            if (m_baseGain == null)
            {
                return;
            }
            for (var i = 0; i < m_y.Length; i++)
            {
                m_y[i] += m_baseGain[i];
            }
        }

        protected virtual void CalculateBaseGain()
        {
            // When there is no base curve, no base gain is applied.
            if (GetBaseLength() == 0)
            {
                m_baseGain = null;
                return;
            }
            // Base gain is aligned to X, so it cannot be built before X exists.
            if (m_x == null)
            {
                m_baseGain = null;
                return;
            }

            m_baseGain = new double[m_x.Length];
            // Equal lengths are taken as the same grid and copied index by index; otherwise each X
            // is looked up on the base curve through LogInterpolator.
            if (m_x.Length == GetBaseLength())
            {
                for (var i = 0; i < m_x.Length; i++)
                {
                    m_baseGain[i] = GetBaseY(i);
                }
                return;
            }
            // index is passed by reference to every call, so state left by one X lookup carries
            // over to the next.
            int index = 0;
            for (var i = 0; i < m_x.Length; i++)
            {
                m_baseGain[i] = LogInterpolator.CalculateY(m_x[i], GetBaseLength, ix => GetBaseX(ix), iy => GetBaseY(iy), ref index);
            }
        }

        /// <summary>
        /// Moving average of the source Y over 2h+1 points, with h = (round(2·index·length/145) |
        /// 1) &gt;&gt; 1. For index 3 and 290 points, 6·290/145 = 12, made odd to 13, so h = 6 and
        /// each output averages 13 points. For index 1 and 50 points the value rounds to 1, h = 0
        /// and smoothing is skipped.
        /// </summary>
        private bool Smooth()
        {
            var smoothHalf = 0;
            if (CanSmooth)
            {
                smoothHalf = (int)Math.Round(((m_smoothIndex << 1) * GetLength()) / 145.0);
                smoothHalf |= 1;
                if (GetLength() < smoothHalf)
                {
                    return false;
                }
                smoothHalf >>= 1;
            }
            if (smoothHalf == 0)
            {
                return false;
            }
            if (m_y == null || m_y.Length != GetLength())
            {
                m_y = new double[GetLength()];
            }

            // Smoothed output lies on the source grid, so X must have the source length.
            if (m_x.Length != GetLength())
            {
                CalculateX();
            }
            // Seeds the running sum for output 0, counting the samples before the start as copies
            // of Y[0], so the ends are padded with their edge values.
            var avg = GetY(0) * (smoothHalf + 1);
            for (var i = 1; i <= smoothHalf; i++)
            {
                avg += GetY(i);
            }
            var divider = (smoothHalf << 1) + 1;
            var smoothStart = -smoothHalf;
            var smoothEnd = 1 + smoothHalf;
            var end = GetLength();
            for (var i = 0; i < GetLength(); i++)
            {
                m_y[i] = avg / divider;
                // Drops the sample leaving the window and adds the one entering, clamping both to
                // the first and last sample, so each step costs constant work.
                avg -= smoothStart <= 0 ? GetY(0) : GetY(smoothStart);
                avg += smoothEnd >= end ? GetY(end - 1) : GetY(smoothEnd);
                smoothStart++;
                smoothEnd++;
            }
            AddBaseGain();
            OnPropertyChanged(nameof(Y));
            return true;
        }

        /// <summary>
        /// Fits the interpolator to the source points and evaluates it at every point of the
        /// resampled m_x, so Y gets the grid's length rather than the source length.
        /// </summary>
        private bool Interpolate()
        {
            if (!CanInterpolate)
            {
                return false;
            }
            // The source X copy is rebuilt only when it is missing or its count changed; the Y
            // copy is refilled on every call.
            if (m_ipX == null || m_ipX.Length != GetLength())
            {
                m_ipX = new double[GetLength()];
                for (int i = 0; i < m_ipX.Length; i++)
                {
                    m_ipX[i] = GetX(i);
                }
            }
            if (m_ipY == null || m_ipY.Length != m_ipX.Length)
            {
                m_ipY = new double[m_ipX.Length];
            }
            for (int i = 0; i < m_ipY.Length; i++)
            {
                m_ipY[i] = GetY(i);
            }

            if (m_interpolator == null)
            {
                return false;
            }
            m_interpolator.Init(m_ipX, m_ipY);
            if (m_y == null || m_y.Length != m_x.Length)
            {
                m_y = new double[m_x.Length];
            }
            for (int i = 0; i < m_x.Length; i++)
            {
                m_y[i] = m_interpolator.CalculateY(m_x[i]);
            }
            AddBaseGain();
            OnPropertyChanged(nameof(Y));
            return true;
        }

        /// <summary>
        /// Drops the computed arrays but keeps the base gain and interpolator; a later Calculate
        /// rebuilds them.
        /// </summary>
        public virtual void Clear()
        {
            m_x = m_y = null;
            m_ipX = m_ipY = null;
        }

        public virtual void Dispose()
        {
            Clear();
            m_interpolator = null;
            m_baseGain = null;
        }
    }
}
