/*
 * Sets up a slider for a numeric setting, with range, step, ticks and snapping read from the
 * ViewAttribute parameters. Ticks come from an AvailableValuesListAttribute when present, or else
 * are spaced evenly from Min to Max. Value is read as a double, and a value written to an int
 * property is rounded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Media;
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Math = System.Math;


namespace Common.SettingsUi.ViewModels
{
    public class SliderSettingViewModel : BaseSettingViewModel
    {
        /// <summary>
        /// Replaced in the constructor when a second ViewAttribute parameter exists.
        /// </summary>
        public double Max { get; } = 100.0;

        /// <summary>
        /// The step for SmallChange and LargeChange. Only a numeric third parameter sets it.
        /// </summary>
        private readonly double m_interval = 1.0;

        public DoubleCollection Ticks { get; } = new DoubleCollection();

        public SliderSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers)
            : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            // The tick spacing. It starts equal to the step, but a numeric fourth parameter can
            // change it alone.
            var interval = 1.0;
            if (m_propertyInfo.IsDefined(typeof(ViewAttribute), true))
            {
                var viewAttribute = m_propertyInfo.GetCustomAttribute<ViewAttribute>(true);
                if (viewAttribute.Parameters.Count > 0) { Min = Convert.ToDouble(viewAttribute.Parameters[0]); }
                if (viewAttribute.Parameters.Count > 1) { Max = Convert.ToDouble(viewAttribute.Parameters[1]); }
                // Parameters 2 to 4 are read by type: a bool sets SnapToTicks, and a number sets a
                // spacing. For example, (0, 10, 2.0, 5.0) gives a step of 2 and ticks at 0, 5 and
                // 10. (0, 10, true) keeps a step of 1 and enables snapping.
                if (viewAttribute.Parameters.Count > 2)
                {
                    if (viewAttribute.Parameters[2].GetType() == typeof(bool)) { SnapToTicks = Convert.ToBoolean(viewAttribute.Parameters[2]); }
                    else { m_interval = interval = Convert.ToDouble(viewAttribute.Parameters[2]); }
                }

                if (viewAttribute.Parameters.Count > 3)
                {
                    if (viewAttribute.Parameters[3].GetType() == typeof(bool)) { SnapToTicks = Convert.ToBoolean(viewAttribute.Parameters[3]); }
                    else { interval = Convert.ToDouble(viewAttribute.Parameters[3]); }
                }
                if (viewAttribute.Parameters.Count > 4 && viewAttribute.Parameters[4].GetType() == typeof(bool))
                {
                    SnapToTicks = Convert.ToBoolean(viewAttribute.Parameters[4]);
                }
            }

            //we also have to check how this property get populated
            if(propertyInfo.IsDefined(typeof(AvailableValuesListAttribute), true))
            {
                var availableValuesAttribute = m_propertyInfo.GetCustomAttribute<AvailableValuesListAttribute>(true);
                // Each value is unboxed to int before widening, so the attribute must yield boxed
                // ints.
                availableValuesAttribute.GetValues(source).Select(n => (int)n).Select(n => (double)n).ToList().ForEach(n => Ticks.Add(n));
            }
            else
            {
                // Adds ticks by repeated addition, so Max is included only when it lies exactly on
                // a step.
                for (var i = Min; i <= Max; i += interval)
                {
                    Ticks.Add(i);
                }
            }
        }

        public override object Value
        {
            // Reads the property directly, so int, double or other convertible types all reach the
            // slider as a double.
            get => Convert.ToDouble(m_propertyInfo.GetValue(m_settings, null));
            set
            {
                if (m_propertyInfo.PropertyType == typeof(int) || m_propertyInfo.PropertyType == typeof(int?))
                {
                    // Math.Round uses banker's rounding by default, so 2.5 is stored as 2 and 3.5
                    // as 4.
                    base.Value = (int)Math.Round(Convert.ToDouble(value));
                }
                else
                {
                    base.Value = value;
                }
            }
        }

        /// <summary>
        /// Stays 0 unless the first ViewAttribute parameter sets it.
        /// </summary>
        public double Min { get; }
        public double SmallChange => m_interval;
        public double LargeChange => m_interval;
        public bool SnapToTicks { get; }
    }
}
