using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Common.Interfaces.Setup;

namespace Common.SettingsUi.ViewModels
{
    public class ExternalSettingViewModel : BaseSettingViewModel
    {
        private readonly Func<object, object> m_converter;
        private readonly string m_displayPath;

        public ExternalSettingViewModel(string propertyName, ISettings source, IList<ResourceManager> resourceManagers = null, Func<object, object> converter = null, List<object> values = null, string displayPath = null, bool canShowLevels = true)
            : this(source.GetType().GetProperty(propertyName), source, resourceManagers, converter, values, displayPath, canShowLevels) { }

        public ExternalSettingViewModel(PropertyInfo propertyInfo, ISettings source, IList<ResourceManager> resourceManagers = null, Func<object, object> converter = null, IList<object> values = null, string displayPath = null, bool canShowLevels = true)
            : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            // The caller's list becomes the available values as given, and may be null.
            m_availableValues = values;
            m_displayPath = displayPath;
            m_converter = converter;
        }

        public object Value
        {
            get => m_converter == null
                       ? m_propertyInfo.GetValue(m_settings, null)
                       : m_converter(m_propertyInfo.GetValue(m_settings, null));
            set
            {
                // The incoming value is compared with the converted current value. The write is
                // skipped when they are equal, so an unchanged selection does not call the
                // property setter.
                if (!Equals(value, Value))
                {
                    // The same converter is applied on the way in, so it must map in both
                    // directions.
                    m_propertyInfo.SetValue(m_settings,
                                            m_converter == null
                                                ? value
                                                : m_converter(value),
                                            null);
                }
            }
        }

        public string DisplayPath => m_displayPath;
    }
}
