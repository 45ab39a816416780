/*
 * Builds the list of choices for one setting and maps values between the stored property and the
 * UI. In the constructor, the choices come from one of three sources, in this order of precedence:
 * values from an AvailableValuesListAttribute, then every member of the property's enum type minus
 * those named by ExcludedValuesAttribute, and otherwise the caller's collection. When nullString
 * is given, that string stands for null in the non-attribute, non-enum choices and in Value. Value
 * applies the optional ValueConverter in both directions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.SettingsUi.ViewModels
{
    public class DynamicSettingViewModel<T> : BaseSettingViewModel
        where T : class
    {
        /// <summary>
        /// Typed as object so that the nullString entry can sit beside T values in one collection.
        /// </summary>
        protected readonly IObservableCollection<object> m_availableValues;
        private readonly string m_nullString;

        public DynamicSettingViewModel(string propertyName, ISettings propertySource, bool canShowAccessLevels, IList<ResourceManager> resourceManagers = null, IObservableCollection<T> values = null, string nullString = null)
            : base(propertyName, propertySource, resourceManagers, canShowAccessLevels)
        {
            m_nullString = nullString;

            // if the available values attribute is defined
            if (m_propertyInfo.IsDefined(typeof(AvailableValuesListAttribute), true))
            {
                m_availableValues = new ObservableCollection<object>();
                var attribute = m_propertyInfo.GetCustomAttribute<AvailableValuesListAttribute>(true);

                // Each item is cast to T during enumeration, so the attribute must yield T
                // instances.
                foreach (T value in attribute.GetValues(propertySource)) { m_availableValues.Add(value); }
            }
            // otherwise use the default implementation
            else
            {
                // When nullString is set, it is placed first in a merged view over the caller's
                // values. The cast view is built over values even when it is null.
                m_availableValues = nullString == null
                                        ? new CastObservableCollection<T, object>(values)
                                        : new MergingObservableCollection<object>(new ObservableCollection<object> { nullString }, new CastObservableCollection<T, object>(values), false);

                // if the value is an enum, then the values are automatically determined
                if (m_propertyInfo.PropertyType.IsEnum)
                {
                    var enumValues = System.Enum.GetValues(m_propertyInfo.PropertyType);
                    // This replaces the collection assigned above, so enum properties never show
                    // the caller's values or the nullString entry.
                    m_availableValues = new ObservableCollection<object>();

                    foreach (T enumValue in enumValues) { m_availableValues.Add(enumValue); }

                    // check excluded values
                    if (m_propertyInfo.IsDefined(typeof(ExcludedValuesAttribute), true))
                    {
                        var excludedValues = (IList) m_propertyInfo.GetCustomAttribute<ExcludedValuesAttribute>().GetValues(m_settings);

                        // Removal uses Equals, so an excluded value that is not an enum member is
                        // simply not found.
                        foreach (T excludeValue in excludedValues) { m_availableValues.Remove(excludeValue); }
                    }
                }
            }
        }

        public IValueConverter<T> ValueConverter { get; set; }

        public override object Value
        {
            get
            {
                var storedValue = base.Value;                
                // A stored null is shown as m_nullString, which is itself null when none was
                // given.
                if (storedValue == null) { return m_nullString;}

                return ValueConverter == null
                           ? storedValue
                           : ValueConverter.ToValue(storedValue);
            }
            set
            {
                // Picking the null entry in the UI maps back to null before any conversion.
                // FromValue then receives null as T.
                if (Equals(value, m_nullString)) { value = null; }

                base.Value = ValueConverter == null
                                 ? value
                                 : ValueConverter.FromValue((T)value);
            }
        }

        public override IEnumerable<object> AvailableValues => m_availableValues;
    }
}
