/*
 * Wraps equalizer point edits so the equalizer response is recomputed once, after the outermost
 * suspension on the current audiometer ends. EqPointViewModel adds selection and disabled flags
 * kept out of JSON. It hides Filter, Q, Bandwidth and Order so each change runs inside such a
 * suspension. For high-order filter types, Q holds an integer order clamped to 1..48.
 */
using System;

using Newtonsoft.Json;

using Common.Interfaces.Core.Common;

namespace Cores.AudCalibration.ViewModels
{
    internal class EqSuspendUpdate : SuspendUpdate
    {
        /// <summary>
        /// Binds to whatever audiometer the current equalizer view model holds at construction
        /// time.
        /// </summary>
        public EqSuspendUpdate() : base(CalibrateEqualizerViewModel.Current.Audiometer)
        { }

        public override void ResumeUpdate()
        {
            // The base lets go of the audiometer when it resumes, so whether this call resumes is
            // read before, and whether an outer suspension remains is asked of the audiometer.
            var resuming = IsUpdateSuspended;
            base.ResumeUpdate();
            if (resuming && !CalibrateEqualizerViewModel.Current.Audiometer.IsUpdateSuspended)
            {
                CalibrateEqualizerViewModel.Current.UpdateResponse();
            }
        }
    }

    public class EqPointViewModel : EqPoint, IComparable<EqPointViewModel>
    {
        const int MaxOrder = 48;

        bool m_isSelected;
        bool m_isDisabled;

        public EqPointViewModel() : base()
        { }

        public EqPointViewModel(EqPoint p) : base(p)
        { }

        [JsonIgnore]
        public bool IsSelected
        {
            get => m_isSelected;
            set => SetProperty(value, ref m_isSelected);
        }

        [JsonIgnore]
        public bool IsDisabled
        {
            get => m_isDisabled;
            set => SetProperty(value, ref m_isDisabled);
        }

        public int CompareTo(EqPointViewModel eqPoint)
        {
            // Sorts points by ascending frequency: a positive result means this point lies higher.
            return Frequency - eqPoint.Frequency;
        }

        public new EqPoint.FilterType Filter
        {
            get => base.Filter;
            set
            {
                if (value == Filter)
                    return;
                using (new EqSuspendUpdate())
                {
                    base.Filter = value;
                    // Switching to a high-order type turns the current Q into an order. For
                    // example, Q 0.7071 rounds to 1, so base.Q becomes 1.
                    if (value.IsHighOrder())
                    {
                        base.Q = Order;
                    }
                    OnPropertyChanged("IsOrder");
                }
            }
        }

        [JsonIgnore]
        public bool IsOrder => Filter.IsHighOrder();

        /// <summary>
        /// Math.Round uses banker's rounding, so 2.5 gives 2; values below 1 become 1, and anything
        /// above 48 becomes 48.
        /// </summary>
        int GetOrder(double value) => (int)Math.Min(Math.Max(1, Math.Round(value)), MaxOrder);

        public new double Q
        {
            // Falls back to a Q derived from the stored bandwidth, then to 0.7071, when no Q has been stored.
            get => base.Q ?? (base.Bandwidth.HasValue ? CalcQ(base.Bandwidth.Value) : 0.7071);
            set
            {
                // For order filters the value is always rounded and clamped, with no early return.
                // For other filters an unchanged Q exits before suspending, and negative values
                // are raised to 0.
                if (IsOrder)
                    value = GetOrder(value);
                else if (base.Q == value)
                    return;
                if (value < 0)
                    value = 0;
                using (new EqSuspendUpdate())
                {
                    base.Q = value;
                    if (IsOrder)
                    {
                        OnPropertyChanged("Order");
                    }
                    else
                    {
                        OnPropertyChanged("Bandwidth");
                    }
                }
            }
        }

        public new double Bandwidth
        {
            get => CalcBandwidth(Q);
            set
            {
                // A bandwidth is accepted only for a point with no stored Q and a non-order
                // filter; it is converted to Q and stored through the Q setter.
                if (base.Q.HasValue || IsOrder)
                    return;
                Q = CalcQ(value);
            }
        }

        public int Order
        {
            get => GetOrder(Q);
            set
            {
                // The requested order is clamped before comparison, so setting 60 when the order
                // is already 48 does nothing.
                var q = GetOrder(value);
                if (Order == q)
                    return;
                using (new EqSuspendUpdate())
                {
                    Q = q;
                    OnPropertyChanged("Order");
                }
            }
        }

        /// <summary>
        /// Newtonsoft.Json calls these ShouldSerialize methods, so order filters write only Order,
        /// while other filters write Q and Bandwidth.
        /// </summary>
        public new bool ShouldSerializeOrder() => IsOrder;

        public new bool ShouldSerializeQ() => !IsOrder;

        public new bool ShouldSerializeBandwidth() => !IsOrder;
    }
}
