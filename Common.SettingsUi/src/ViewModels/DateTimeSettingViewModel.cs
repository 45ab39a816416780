/*
 * Edits a DateTime or nullable DateTime property, with optional bounds read from
 * DateTimeValuesAttribute; Value replaces the base member with a typed DateTime? view of the
 * property.
 */
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace Common.SettingsUi.ViewModels
{
    public class DateTimeSettingViewModel : BaseSettingViewModel
    {
        private DateTime? m_min;
        private DateTime? m_max;

        public DateTimeSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers = null) : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            // Checked after the base constructor has already read the attributes and subscribed to
            // the settings object.
            if ((propertyInfo.PropertyType != typeof(DateTime) && propertyInfo.PropertyType != typeof(DateTime?)))
                throw new ArgumentException("propertyInfo must have a propertyType that is DateTime");

            if (m_propertyInfo.IsDefined(typeof(DateTimeValuesAttribute), true))
            {
                var attr = m_propertyInfo.GetCustomAttribute<DateTimeValuesAttribute>(true);

                // Without the attribute both bounds stay null; the setters below change only this
                // view model, not the settings object.
                m_min = attr.Min;
                m_max = attr.Max;
            }
        }

        public new DateTime? Value
        {
            get => (DateTime?)m_propertyInfo.GetValue(m_settings); set
            {
                // Comparison uses nullable semantics, so null against null ends here with no
                // write.
                if (value == Value)
                    return;

                //Make sure that no NULLs get set to not nullable properties
                if (value == null && m_propertyInfo.PropertyType == typeof(DateTime))
                {
                    value = default(DateTime);
                }
                m_propertyInfo.SetValue(m_settings, value);
            }
        }

        public DateTime? Min
        {
            get => this.m_min; set => this.m_min = value;
        }

        public DateTime? Max
        {
            get => this.m_max; set => this.m_max = value;
        }
    }
}
