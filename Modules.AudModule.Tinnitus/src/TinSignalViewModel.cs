/*
 * Wraps one ITinnitusSignal for the tinnitus matching screen. It exposes the signal's ear side,
 * frequency, per-ear levels and low/high filter shape as bindable properties that write each edit
 * straight into the signal and announce every dependent value. The owning test view model supplies
 * the data set, settings and audiogram thresholds, and it receives selection, enable, removal and
 * wheel events. Store and Delete methods fill or clear one TinnitusPoint per signal, which
 * FixResult creates on the first store. Restore commands write a stored pitch, threshold or MML
 * back onto the signal, and a right click on them deletes that entry instead.
 */
using System;
using System.Collections.Generic;
using Modules.BaseModule;
using Common.Config.TestSettings.Aud;
using Common.Data.Tinnitus;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Math;

namespace Modules.AudModule.Tinnitus.ViewModels
{
    public class TinSignalViewModel : PropertyChangeHelper
    {
        private readonly TinnitusTestViewModel m_testVm;
        private readonly ITinnitusSignal m_signal;
        private bool m_isSelected;
        /// <summary>
        /// Starts true. While linked, low and high filter edits are written together through index
        /// 2, and the combined Order, Bandwidth and Attenuation properties apply.
        /// </summary>
        private bool m_isLinked = true;
        /// <summary>
        /// The stored result for this signal, or null until something is stored. While it is set,
        /// CanMoveFrequency is false, so the frequency is frozen.
        /// </summary>
        private TinnitusPoint m_result;

        public TinSignalViewModel(TinnitusTestViewModel testVm, ITinnitusSignal signal, TinnitusPoint tinPoint = null)
        {
            m_testVm = testVm;
            m_signal = signal;
            // With a stored point, the ear side, frequency and link state come from it. Frequency
            // is assigned before m_result so that CanMoveFrequency, which is false once a result
            // exists, does not make the setter discard the value. Without a point, the signal
            // counts as linked only when its two noise shapes compare equal.
            if (tinPoint != null)
            {
                Earside = tinPoint.Earside;
                Frequency = tinPoint.Frequency;
                IsLinked = tinPoint.IsLinked;
                m_result = tinPoint;
            }
            else
            {
                m_isLinked = Equals(signal.GetNoise(0), signal.GetNoise(1));
            }

            // The Restore commands receive the triggering event argument as their parameter, which
            // lets them tell a right click from other presses.
            OnMouseDownCommand = new Command(OnMouseDown);
            RestorePitchCommand = new Command(RestorePitch);
            RestoreThresholdCommand = new Command(RestoreThreshold);
            RestoreMmlCommand = new Command(RestoreMml);
            DeletePitchCommand = new Command(DeletePitch);
            DeleteThresholdCommand = new Command(DeleteThreshold);
            DeleteMmlCommand = new Command(DeleteMml);
            OnMouseWheelAction = OnMouseWheel;

            DeleteSignalCommand = new Command(Delete);
        }

        public TinnitusDataSet DataSet => m_testVm.DataSet;

        internal ITinnitusSignal Signal => m_signal;

        /// <summary>
        /// These are the fixed clamp limits used by Adjust: frequency from 125 to 20000, bandwidth
        /// from 0 to 6 and filter order from 0 to 16.
        /// </summary>
        public Tuple<double, double> FrequencyRange => new Tuple<double, double>(125d, 20000d);

        public Tuple<double, double> BandwidthRange => new Tuple<double, double>(0d, 6d);

        public Tuple<int, int> OrderRange => new Tuple<int, int>(0, 16);

        public TinnitusTestViewModel TinnitusTestViewModel => m_testVm;
        public IEarsideController EarsideController => m_testVm.EarsideController;
        public TinnitusSettings TinSettings => m_testVm.TinSettings;
        public IPatientResponse PatientResponse => m_testVm.PatientResponse;

        public bool IsBinaural => Earside.IsBinaural();

        public Earside Earside
        {
            get { return m_signal.Earside; }

            set
            {
                // A new ear side changes which channels Level and Level2 write and which maximum
                // levels apply, so all level-related properties are announced again.
                if (SetProperty(value, Earside, () => m_signal.Earside = value))
                {
                    OnPropertyChanged("MaxLevel");
                    OnPropertyChanged("MaxLevel2");
                    OnPropertyChanged("Level");
                    OnPropertyChanged("Level2");
                    OnPropertyChanged("CommonLevel");
                    OnPropertyChanged("IsBinaural");
                    OnPropertyChanged("Response");
                }
            }
        }

        /// <summary>
        /// Frequency is fixed once a result is stored, and a speech-noise shape has no movable
        /// centre frequency.
        /// </summary>
        public bool CanMoveFrequency => (m_result == null) && (SignalShapeType != ITinnitusSignal.SignalShapeType.SSpeechNoise);

        public bool CanMoveBandwidth => SignalShapeType != ITinnitusSignal.SignalShapeType.SSpeechNoise;

        public double Frequency
        {
            get => m_signal.Frequency;
            set
            {
                if (!CanMoveFrequency)
                {
                    return;
                }

                // The value is clamped before it is compared, so 30000 becomes 20000 and 50
                // becomes 125. A value equal to the current one changes nothing.
                value = Adjust(value, FrequencyRange);
                if (SetProperty(value, Frequency, () => m_signal.Frequency = value, "Frequency"))
                {
                    // Levels follow the audiogram before the band edges and levels are announced,
                    // so the view sees the adjusted levels.
                    MoveLevels();
                    OnPropertyChanged("FrequencyLo");
                    OnPropertyChanged("FrequencyHi");
                    OnPropertyChanged("MaxLevel");
                    OnPropertyChanged("MaxLevel2");
                    OnPropertyChanged("Level");
                    OnPropertyChanged("Level2");
                    OnPropertyChanged("Response");

                    if (m_result != null)
                    {
                        m_result.Frequency = Frequency;
                    }
                }
            }
        }

        /// <summary>
        /// The getter reads the left channel. When binaural, only the left channel is written;
        /// otherwise Earside.Both is passed.
        /// </summary>
        public double Level
        {
            get { return m_signal.GetLevel(Earside.Left); }
            set
            {
                if (SetProperty(value, Level, () => m_signal.SetLevel(Earside.IsBinaural() ? Earside.Left : Earside.Both, value)))
                {
                    OnPropertyChanged("CommonLevel");
                    OnPropertyChanged("Response");
                }
            }
        }

        /// <summary>
        /// This is the right-ear counterpart of Level: it writes only the right channel when
        /// binaural and passes Earside.Both otherwise.
        /// </summary>
        public double Level2
        {
            get { return m_signal.GetLevel(Earside.Right); }
            set
            {
                if (SetProperty(value, Level2, () => m_signal.SetLevel(Earside.IsBinaural() ? Earside.Right : Earside.Both, value)))
                {
                    OnPropertyChanged("CommonLevel");
                    OnPropertyChanged("Response");
                }
            }
        }

        /// <summary>
        /// When FollowAudiogram is on, each ear covered by Earside is set to its audiogram
        /// threshold at the current frequency plus ThresholdOffset, passed through FixLevel with
        /// channel 0 for left and 1 for right. For example, a threshold of 30 and an offset of 10
        /// gives FixLevel(40, 0). An ear without a threshold keeps its level.
        /// </summary>
        private void MoveLevels()
        {
            if (!m_testVm.FollowAudiogram || !CanMoveFrequency)
            {
                return;
            }

            double? threshold;
            if (Earside.IsIntersected(Earside.Left))
            {
                threshold = m_testVm.FindThreshold(Earside.Left, Frequency);
                if (threshold != null)
                {
                    Level = m_testVm.FixLevel((double)threshold + TinSettings.ThresholdOffset, 0);
                }
            }

            if (Earside.IsIntersected(Earside.Right))
            {
                threshold = m_testVm.FindThreshold(Earside.Right, Frequency);
                if (threshold != null)
                {
                    Level2 = m_testVm.FixLevel((double)threshold + TinSettings.ThresholdOffset, 1);
                }
            }
        }

        /// <summary>
        /// Binaural signals report the louder ear, so 40 and 55 give 55. A right-only signal
        /// reports Level2, and every other side reports Level.
        /// </summary>
        public double CommonLevel => IsBinaural ? Math.Max(Level, Level2) : Earside == Earside.Right ? Level2 : Level;

        public double MaxLevel => m_signal.GetMaxLevel(Earside.Left);
        public double MaxLevel2 => m_signal.GetMaxLevel(Earside.Right);

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                SetProperty(value, ref m_isSelected);
            }
        }

        public bool IsLinked
        {
            get { return m_isLinked; }
            set
            {
                if (SetProperty(value, ref m_isLinked))
                {
                    // Linking copies the low (index 0) shape onto index 1 so both sides match,
                    // then announces the combined properties. Unlinking announces the separate low
                    // and high properties instead.
                    if (IsLinked) // Sync the right with the left when linking
                    {
                        m_signal.SetNoise(m_signal.GetNoise(0), 1);
                        OnPropertyChanged("Order");
                        OnPropertyChanged("Attenuation");
                        OnPropertyChanged("Bandwidth");
                        OnPropertyChanged("FrequencyLo");
                        OnPropertyChanged("FrequencyHi");
                        OnPropertyChanged("Response");
                    }
                    else
                    {
                        OnPropertyChanged("OrderLo");
                        OnPropertyChanged("AttenuationLo");
                        OnPropertyChanged("BandwidthLo");
                        OnPropertyChanged("FrequencyLo");
                        OnPropertyChanged("OrderHi");
                        OnPropertyChanged("AttenuationHi");
                        OnPropertyChanged("BandwidthHi");
                        OnPropertyChanged("FrequencyHi");
                    }
                }
            }
        }

        /// <summary>
        /// Clamps the value into [Item1, Item2]. Min runs before Max, so a value below Item1 ends
        /// at Item1.
        /// </summary>
        private double Adjust(double value, Tuple<double, double> range)
        {
            return Math.Max(Math.Min(value, range.Item2), range.Item1);
        }

        private int Adjust(int value, Tuple<int, int> range)
        {
            return Math.Max(Math.Min(value, range.Item2), range.Item1);
        }

        /// <summary>
        /// The combined filter order is read from the low side. The setter clamps the order to
        /// 0..16, converts it to a slope with OrderToAttenuation and writes it with index 2, and
        /// UpdateSignal then announces the order of both sides.
        /// </summary>
        public int Order
        {
            get { return m_signal.AttenuationToOrder(m_signal.GetNoise(0).Slope); }
            set
            {
                if (Order == value)
                {
                    return;
                }

                var v = m_signal.OrderToAttenuation(Adjust(value, OrderRange));
                var n = m_signal.GetNoise(0);
                n.Slope = v;
                m_signal.SetNoise(n, 2);
                UpdateSignal(n, 2, 2);
            }
        }

        /// <summary>
        /// When linked, the setter writes index 2 so both sides change together; otherwise it
        /// writes only index 0.
        /// </summary>
        public int OrderLo
        {
            get { return m_signal.AttenuationToOrder(m_signal.GetNoise(0).Slope); }
            set
            {
                if (OrderLo == value)
                {
                    return;
                }

                var v = m_signal.OrderToAttenuation(Adjust(value, OrderRange));
                var n = m_signal.GetNoise(0);
                n.Slope = v;
                m_signal.SetNoise(n, IsLinked ? 2 : 0);
                UpdateSignal(n, 0, 2);
            }
        }

        /// <summary>
        /// The write is left to UpdateSignal, which uses index 1 when unlinked and index 2 when
        /// linked.
        /// </summary>
        public int OrderHi
        {
            get { return m_signal.AttenuationToOrder(m_signal.GetNoise(1).Slope); }
            set
            {
                if (value == OrderHi)
                {
                    return;
                }

                var v = m_signal.OrderToAttenuation(Adjust(value, OrderRange));
                var n = m_signal.GetNoise(1);
                n.Slope = v;
                UpdateSignal(n, 1, 2);
            }
        }

        /// <summary>
        /// These values round-trip the stored slope through AttenuationToOrder and
        /// OrderToAttenuation instead of returning the slope directly.
        /// </summary>
        public double Attenuation => m_signal.OrderToAttenuation(Order);
        public double AttenuationLo => m_signal.OrderToAttenuation(OrderLo);
        public double AttenuationHi => m_signal.OrderToAttenuation(OrderHi);

        /// <summary>
        /// The value is clamped to 0..6, then written to the low side and then the high side. Each
        /// side's setter skips itself when its value already matches.
        /// </summary>
        public double Bandwidth
        {
            get { return m_signal.GetNoise(0).Bandwidth; }
            set
            {
                value = Adjust(value, BandwidthRange);
                if (value == Bandwidth)
                {
                    return;
                }

                BandwidthLo = value;
                BandwidthHi = value;
            }
        }

        public double BandwidthLo
        {
            get { return m_signal.GetNoise(0).Bandwidth; }
            set
            {
                value = Adjust(value, BandwidthRange);
                if (value == BandwidthLo)
                {
                    return;
                }

                var n = m_signal.GetNoise(0);
                n.Bandwidth = value;
                UpdateSignal(n, 0, 1);
            }
        }

        public double BandwidthHi
        {
            get { return m_signal.GetNoise(1).Bandwidth; }
            set
            {
                value = Adjust(value, BandwidthRange);
                if (value == BandwidthHi)
                {
                    return;
                }

                var n = m_signal.GetNoise(1);
                n.Bandwidth = value;
                UpdateSignal(n, 1, 1);
            }
        }

        /// <summary>
        /// The lower band edge is derived from the centre frequency and both bandwidths via
        /// CommonCalc. The setter caps the edge at Frequency, so 1200 with a centre of 1000 becomes
        /// 1000. It then converts the edge back into BandwidthLo, which applies the 0..6 clamp.
        /// </summary>
        public double FrequencyLo
        {
            get { return CommonCalc.BandwidthToFrequency(Frequency, (BandwidthLo, BandwidthHi)).Item1; }
            set
            {
                if (value > Frequency)
                {
                    value = Frequency;
                }

                if (value == FrequencyLo)
                {
                    return;
                }

                BandwidthLo = CommonCalc.FrequencyToBandwidth(Frequency, (value, FrequencyHi)).Item1;
            }
        }

        /// <summary>
        /// The upper edge is raised to at least Frequency before it is converted into BandwidthHi,
        /// which clamps it like the low side.
        /// </summary>
        public double FrequencyHi
        {
            get { return CommonCalc.BandwidthToFrequency(Frequency, (BandwidthLo, BandwidthHi)).Item2; }
            set
            {
                if (value < Frequency)
                {
                    value = Frequency;
                }

                if (value == FrequencyHi)
                {
                    return;
                }

                BandwidthHi = CommonCalc.FrequencyToBandwidth(Frequency, (FrequencyLo, value)).Item2;
            }
        }

        public double ToneToNoiseRatio
        {
            // Falls back to 0.5 when no signal is held.
            get => m_signal?.ToneToNoiseRatio ?? .5;
            set => SetProperty(value, ToneToNoiseRatio, () => m_signal.ToneToNoiseRatio = value);
        }

        public double PulseTime => m_testVm.PulseTime;

        /// <summary>
        /// Writes the shape (index 2 when linked, otherwise the given channel) and raises
        /// notifications. Bit 1 of what stands for bandwidth and bit 2 for order. channel + 1 acts
        /// as a side mask: channel 0 gives 1 (low only), channel 1 gives 2 (high only) and channel
        /// 2 gives 3 (both). Linked signals announce both sides plus the combined property, and
        /// Response is announced every time.
        /// </summary>
        private void UpdateSignal(ITinnitusSignal.NoiseShape noise, int channel, int what)
        {
            m_signal.SetNoise(noise, IsLinked ? 2 : channel);
            if ((what & 1) != 0)
            {
                if (IsLinked || ((channel + 1) & 1) != 0)
                {
                    OnPropertyChanged("BandwidthLo");
                    OnPropertyChanged("FrequencyLo");
                }

                if (IsLinked || ((channel + 1) & 2) != 0)
                {
                    OnPropertyChanged("BandwidthHi");
                    OnPropertyChanged("FrequencyHi");
                }

                if (IsLinked)
                {
                    OnPropertyChanged("Bandwidth");
                }
            }

            if ((what & 2) != 0)
            {
                if (IsLinked || ((channel + 1) & 1) != 0)
                {
                    OnPropertyChanged("OrderLo");
                    OnPropertyChanged("AttenuationLo");
                }

                if (IsLinked || ((channel + 1) & 2) != 0)
                {
                    OnPropertyChanged("OrderHi");
                    OnPropertyChanged("AttenuationHi");
                }

                if (IsLinked)
                {
                    OnPropertyChanged("Order");
                    OnPropertyChanged("Attenuation");
                }
            }

            OnPropertyChanged("Response");
        }

        public bool IsEnabled
        {
            get { return m_signal.IsPresented; }
            set
            {
                // Toggling presentation announces IsPlaying again and lets the test view model
                // update its enabled state for this signal.
                if (SetProperty(value, IsEnabled, () => m_signal.IsPresented = value))
                {
                    OnPropertyChanged("IsPlaying");
                    m_testVm.UpdateEnabled(this);
                }
            }
        }

        public bool IsPlaying
        {
            // Playing needs both this signal presented and the test presenting signals. The setter
            // ignores its value and only announces the property again.
            get { return m_signal.IsPresented && m_testVm.IsSignalPresented; }
            set { OnPropertyChanged("IsPlaying"); }
        }

        public IList<System.Windows.Point> Response => m_signal?.Response;

        public void SetTinnitusType(TinnitusType type)
        {
            // Linking first makes the type's bandwidth apply to both sides. The frequency is
            // dropped if CanMoveFrequency is false.
            IsLinked = true;

            var (frequency, bandwidth) = type.Filter();
            Frequency = frequency;
            Bandwidth = bandwidth;
        }

        public ITinnitusSignal.SignalShapeType SignalShapeType
        {
            get { return m_signal.SignalShape; }
            set
            {
                // A shape change alters the maximum levels, the response, and whether frequency
                // and bandwidth may move.
                if (SetProperty(value, SignalShapeType, () => m_signal.SignalShape = value))
                {
                    OnPropertyChanged("MaxLevel");
                    OnPropertyChanged("MaxLevel2");
                    OnPropertyChanged("Response");
                    OnPropertyChanged("CanMoveFrequency");
                    OnPropertyChanged("CanMoveBandwidth");
                }
            }
        }

        /// <summary>
        /// Makes sure m_result exists before a store. A new point takes the current ear side,
        /// frequency, audio mode and transducer data for both ears, and is added to the data set.
        /// An existing point whose ear side differs is cleared and retargeted, which drops the
        /// values stored for the old side.
        /// </summary>
        private void FixResult()
        {
            if (m_result == null)
            {
                m_result = new TinnitusPoint()
                {
                    Earside = Earside,
                    Frequency = Frequency,
                    AudioMode = m_testVm.AudioMode,
                    TransducerData = m_testVm.OutputsViewModel.CreateTransducerData(Earside.Both)
                };
                DataSet.Add(m_result);
            }
            else
            {
                if (Earside != m_result.Earside)
                {
                    m_result.Clear();
                    m_result.Earside = Earside;
                    m_result.Frequency = Frequency;
                }
            }
        }

        /// <summary>
        /// Returns one entry for a linked filter and two (low, high) when unlinked.
        /// RestoreNoiseShape uses this length to restore the link state.
        /// </summary>
        private ITinnitusSignal.NoiseShape[] MakeNoiseShape()
        {
            if (!IsLinked)
            {
                return new[]
                {
                    new ITinnitusSignal.NoiseShape
                    {
                        Bandwidth = BandwidthLo, Slope = m_signal.OrderToAttenuation(OrderLo)
                    },
                    new ITinnitusSignal.NoiseShape
                    {
                        Bandwidth = BandwidthHi, Slope = m_signal.OrderToAttenuation(OrderHi)
                    }
                };
            }

            return new[] { new ITinnitusSignal.NoiseShape { Bandwidth = BandwidthLo, Slope = m_signal.OrderToAttenuation(OrderLo) } };
        }

        /// <summary>
        /// Records the levels, filter shape, pulse time and signal shape under the current ear
        /// side.
        /// </summary>
        public void StorePitch()
        {
            FixResult();

            m_result.SetLevel(Earside, Level, Level2);
            m_result.PitchNoiseShape = MakeNoiseShape();
            m_result.PulseTime = PulseTime;
            m_result.PitchSignalType = SignalShapeType;

            UpdateStored();
        }

        public void DeletePitch()
        {
            // Without a result there is nothing to clear. Otherwise the pitch levels, shape and
            // pulse time are reset for the current ear side.
            if (m_result == null)
            {
                return;
            }

            m_result.SetLevel(Earside, null, null);
            m_result.PitchNoiseShape = null;
            m_result.PulseTime = null;

            UpdateStored();
        }

        public void StoreThreshold()
        {
            FixResult();

            m_result.SetThreshold(Earside, Level, Level2);
            // A speech-noise signal stores no filter shape.
            m_result.ThresholdNoiseShape = SignalShapeType == ITinnitusSignal.SignalShapeType.SSpeechNoise ? null : MakeNoiseShape();
            m_result.ThresholdSignalType = SignalShapeType;
            UpdateStored();
        }

        public void DeleteThreshold()
        {
            if (m_result == null)
            {
                return;
            }

            m_result.SetThreshold(Earside, null, null);
            UpdateStored();
        }

        public void StoreMml()
        {
            FixResult();
            m_result.SetMml(Earside, Level, Level2);
            m_result.MmlNoiseShape = SignalShapeType == ITinnitusSignal.SignalShapeType.SSpeechNoise ? null : MakeNoiseShape();
            m_result.MmlSignalType = SignalShapeType;

            UpdateStored();
        }

        public void DeleteMml()
        {
            if (m_result == null)
            {
                return;
            }

            m_result.SetMml(Earside, null, null);
            m_result.MmlNoiseShape = null;
            UpdateStored();
        }

        public void DeleteAll()
        {
            // Each delete calls UpdateStored, so the point can be removed from the test as soon as
            // its last data is gone.
            DeletePitch();
            DeleteThreshold();
            DeleteMml();
        }

        private void Delete()
        {
            m_testVm.RemoveSignal(this);
        }

        public TinnitusPoint Result
        {
            get => m_result;
            set
            {
                if (SetProperty(value, ref m_result))
                {
                    UpdateStored();
                }
            }
        }

        /// <summary>
        /// Runs after every change to the result. It announces the stored flags and movability
        /// again and marks the data set modified. It then either asks the test to remove a point
        /// that no longer holds data or flags the data set as having new data.
        /// </summary>
        private void UpdateStored()
        {
            OnPropertyChanged("Result");
            DataSet.IsModified = true;
            OnPropertyChanged("IsPitchStored");
            OnPropertyChanged("IsThresholdStored");
            OnPropertyChanged("IsMmlStored");
            OnPropertyChanged("CanMoveFrequency");
            OnPropertyChanged("CanMoveBandwidth");

            if ((m_result != null) && !m_result.HasData)
            {
                m_testVm.RemovePoint(m_result);
            }
            else
            {
                DataSet.HasNewData = true;
            }
        }

        /// <summary>
        /// Each stored flag is true when either ear has a value, and false when there is no result.
        /// </summary>
        public bool IsPitchStored => m_result?.LeftLevel != null || m_result?.RightLevel != null;

        public bool IsThresholdStored => m_result?.LeftThreshold != null || m_result?.RightThreshold != null;

        public bool IsMmlStored => m_result?.LeftMml != null || m_result?.RightMml != null;

        private void OnMouseDown()
        {
            m_testVm.SelectedSignal = this;
        }

        /// <summary>
        /// A null shape leaves the current filter as it is. One entry restores a linked filter, and
        /// two entries restore the low and high sides separately after unlinking.
        /// </summary>
        private void RestoreNoiseShape(ITinnitusSignal.NoiseShape[] noiseShape)
        {
            if (noiseShape == null)
            {
                return;
            }

            if (noiseShape.Length == 1)
            {
                // IsLinked is set before bandwidth and order so that those writes go to both
                // sides, or to one side, as intended.
                IsLinked = true;
                Bandwidth = noiseShape[0].Bandwidth;
                Order = m_signal.AttenuationToOrder(noiseShape[0].Slope);
            }
            else
            {
                IsLinked = false;
                BandwidthLo = noiseShape[0].Bandwidth;
                OrderLo = m_signal.AttenuationToOrder(noiseShape[0].Slope);
                BandwidthHi = noiseShape[1].Bandwidth;
                OrderHi = m_signal.AttenuationToOrder(noiseShape[1].Slope);
            }
        }

        public void Restore()
        {
            RestorePitch();
        }

        /// <summary>
        /// The signal is selected first, even when there is no result. A right-button
        /// MouseButtonEventArgs deletes the stored pitch instead of restoring it. The ear side is
        /// restored before the levels because Level and Level2 pick their target channels from
        /// Earside, and a missing ear level keeps the current value.
        /// </summary>
        private void RestorePitch(object param = null)
        {
            m_testVm.SelectedSignal = this;
            if (m_result == null)
            {
                return;
            }

            if (param is System.Windows.Input.MouseButtonEventArgs args && (args.ChangedButton == System.Windows.Input.MouseButton.Right))
            {
                DeletePitch();
                return;
            }

            Earside = m_result.Earside;
            if (m_result.LeftLevel != null)
            {
                Level = (double)m_result.LeftLevel;
            }

            if (m_result.RightLevel != null)
            {
                Level2 = (double)m_result.RightLevel;
            }

            RestoreNoiseShape(m_result.PitchNoiseShape);
            SignalShapeType = m_result.PitchSignalType;
        }

        /// <summary>
        /// This is the threshold counterpart of RestorePitch, with the same right-click delete and
        /// the same restore order.
        /// </summary>
        private void RestoreThreshold(object param = null)
        {
            m_testVm.SelectedSignal = this;
            if (m_result == null)
            {
                return;
            }

            if (param is System.Windows.Input.MouseButtonEventArgs args && (args.ChangedButton == System.Windows.Input.MouseButton.Right))
            {
                DeleteThreshold();
                return;
            }

            Earside = m_result.Earside;
            if (m_result.LeftThreshold != null)
            {
                Level = (double)m_result.LeftThreshold;
            }

            if (m_result.RightThreshold != null)
            {
                Level2 = (double)m_result.RightThreshold;
            }

            RestoreNoiseShape(m_result.ThresholdNoiseShape);
            SignalShapeType = m_result.ThresholdSignalType;
        }

        /// <summary>
        /// This is the MML counterpart of RestorePitch, with the same right-click delete and the
        /// same restore order.
        /// </summary>
        private void RestoreMml(object param = null)
        {
            m_testVm.SelectedSignal = this;
            if (m_result == null)
            {
                return;
            }

            if (param is System.Windows.Input.MouseButtonEventArgs args && (args.ChangedButton == System.Windows.Input.MouseButton.Right))
            {
                DeleteMml();
                return;
            }

            Earside = m_result.Earside;
            if (m_result.LeftMml != null)
            {
                Level = (double)m_result.LeftMml;
            }

            if (m_result.RightMml != null)
            {
                Level2 = (double)m_result.RightMml;
            }

            RestoreNoiseShape(m_result.MmlNoiseShape);
            SignalShapeType = m_result.MmlSignalType;
        }

        public TinnitusMatchingSuccess MatchingSuccess
        {
            // Without a result, the getter reads NoResponse and writes are ignored.
            get => m_result?.MatchingSuccess ?? TinnitusMatchingSuccess.NoResponse;
            set
            {
                if (m_result != null)
                {
                    SetProperty(value, MatchingSuccess, () => m_result.MatchingSuccess = value);
                }
            }
        }

        private void OnMouseWheel(int delta)
        {
            // Forwards wheel deltas to the test view model, passing this signal along with the
            // delta.
            m_testVm?.OnMouseWheel(this, delta);
        }

        public Command OnMouseDownCommand { get; private set; }

        public Action<int> OnMouseWheelAction { get; }

        public Command DeleteSignalCommand { get; }

        public Command RestorePitchCommand { get; private set; }

        public Command RestoreThresholdCommand { get; private set; }

        public Command RestoreMmlCommand { get; private set; }

        public Command DeletePitchCommand { get; private set; }

        public Command DeleteThresholdCommand { get; private set; }
        public Command DeleteMmlCommand { get; private set; }

        public override string ToString()
        {
            return $"Signal {Frequency}";
        }
    }
}
