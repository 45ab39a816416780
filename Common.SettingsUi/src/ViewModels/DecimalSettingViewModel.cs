/*
 * Edits a numeric property as a decimal, clamping each written value to a range and snapping it to
 * a step, both taken from AvailableValuesRangeAttribute. Subclasses set m_type to the property's
 * real type; reads convert the stored value to that type, and writes convert the clamped decimal
 * back to it. Change notifications are raised under NumberValue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Common.Config.Attributes;
using Common.Interfaces.Setup;

namespace Common.SettingsUi.ViewModels
{
    public class DecimalSettingViewModel : BaseSettingViewModel
    {
        private readonly decimal m_min;
        private readonly decimal m_max;
        /// <summary>
        /// Stays 0 without the range attribute, which turns off step snapping.
        /// </summary>
        private readonly decimal m_step;

        /// <summary>
        /// Type the stored value is converted to and from; subclasses replace it in their
        /// constructor after this one has run.
        /// </summary>
        protected Type m_type;

        public DecimalSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers = null) : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            m_type = typeof(decimal);

            if (m_propertyInfo.IsDefined(typeof(AvailableValuesRangeAttribute), true))
            {
                var attr = m_propertyInfo.GetCustomAttribute<AvailableValuesRangeAttribute>(true);

                m_min = attr.Min;
                m_max = attr.Max;
                m_step = attr.Step;
            }
            else
            {
                m_min = decimal.MinValue;
                m_max = decimal.MaxValue;
            }

        }

        protected override string ValuePropertyName => nameof(NumberValue);

        public decimal? NumberValue
        {
            get => (decimal?)Value; set
            {
                Value = value;
            }
        }

        protected virtual object GetPropertyValue()
        {
            object value = m_propertyInfo.GetValue(m_settings);

            if (value == null || (value is string && string.IsNullOrEmpty((string)value)))
            {
                // A null or empty stored value reads as zero of m_type.
                return Convert.ChangeType(0, m_type);
            }
            
            return Convert.ChangeType(value, m_type);
        }

        protected virtual void SetPropertyValue(decimal? value)
        {
            m_propertyInfo.SetValue(m_settings, Convert.ChangeType(value, m_type));
        }

        public override object Value
        {
            get => GetPropertyValue(); set
            {
                // Compares against the value converted to m_type, so a boxed value of another
                // numeric type with the same number is not treated as equal and goes on to be
                // written.
                if (Equals(value, Value))
                    return;
                decimal? numberValue;

                if (value == null || (value is string && string.IsNullOrEmpty((string)value)))
                {
                    // Null or an empty string is written as zero, then still clamped.
                    numberValue = 0;
                }
                else
                {
                    numberValue = (decimal)Convert.ChangeType(value, typeof(decimal));
                }


                if (numberValue != null)
                {
                    if (numberValue.Value < m_min)
                        numberValue = m_min;

                    if (numberValue.Value > m_max)
                        numberValue = m_max;

                    if (m_step != 0)
                    {
                        // Clamping comes first, then snapping with Math.Round's default to-even
                        // rounding: min 0, max 10, step 0.5 turns 3.3 into 3.5 (6.6 rounds to 7)
                        // and 3.25 into 3.0 (6.5 rounds to 6).
                        numberValue = Math.Round(numberValue.Value / m_step) * m_step;
                    }

                    SetPropertyValue(numberValue);
                }
            }
        }
    }
}
