/*
 * Edits a property whose choices come from a given list, with an optional text entry that stands
 * for null and maps to null on write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Common.SettingsUi.Views;
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using System.Windows;

namespace Common.SettingsUi.ViewModels
{
    public class StaticSettingViewModel<T> : BaseSettingViewModel
    {
        private readonly string m_nullString;

        public StaticSettingViewModel(string propertyName, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers = null, IEnumerable<T> values = null, string nullString = null)
            : base(propertyName, source, resourceManagers, canShowLevels)
        {
            // The resulting list is: the null text first, then the given values, then values from
            // AvailableValuesListAttribute or, failing that, the enum members.
            var avail = values == null ? new List<object>() : values.Cast<object>().ToList();



            // Replaces any choices the base constructor derived from the attributes.
            this.m_availableValues = avail;

            if (nullString != null)
                avail.Insert(0, nullString);

            m_nullString = nullString;

            if (m_propertyInfo.IsDefined(typeof(AvailableValuesListAttribute), true))
            {
                foreach (T val in m_propertyInfo.GetCustomAttribute<AvailableValuesListAttribute>(true).GetValues(source))
                {
                    avail.Add(val);
                }
            }
            else
            {
                if (m_propertyInfo.PropertyType.IsEnum)
                {
                    var arr = Enum.GetValues(m_propertyInfo.PropertyType);
                    // Each member is cast to T, so T must match the enum type or the cast throws.
                    foreach (T enumVal in arr)
                    {
                        avail.Add(enumVal);
                    }

                    // Exclusions apply only in the enum branch; values from the list attribute are
                    // not filtered.
                    if (m_propertyInfo.IsDefined(typeof(ExcludedValuesAttribute), true))
                    {
                        foreach (T v in m_propertyInfo.GetCustomAttribute<ExcludedValuesAttribute>().GetValues(m_settings))
                        {
                            avail.Remove(v);
                        }
                    }
                }
            }
        }

        public new object Value
        {
            // A null property value reads as the null text, so the combo box can show it as a
            // choice.
            get => m_propertyInfo.GetValue(m_settings) ?? m_nullString; set
            {
                // Choosing the null text writes null to the property.
                if (Equals(value, m_nullString))
                    value = null;
                if (Equals(value, Value))
                    return;
                m_propertyInfo.SetValue(m_settings, value);
            }
        }
    }
}
