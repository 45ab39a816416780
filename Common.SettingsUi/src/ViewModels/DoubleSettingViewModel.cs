/*
 * Edits a double or nullable double property through the decimal clamping and snapping of
 * DecimalSettingViewModel, converting to double on read and write.
 */
using Common.Config.Attributes;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Common.Interfaces.Setup;

namespace Common.SettingsUi.ViewModels
{
    public class DoubleSettingViewModel : DecimalSettingViewModel
    {

        public DoubleSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers = null) : base(propertyInfo, source, canShowLevels, resourceManagers)
        {
            m_type = typeof(double);

            if ((propertyInfo.PropertyType != typeof(double) && propertyInfo.PropertyType != typeof(double?)))
                throw new ArgumentException("propertyInfo must have a propertyType that is double");
        }

        /// <summary>
        /// Notifications still come under the name NumberValue, so bindings to this property are
        /// updated.
        /// </summary>
        public new double? NumberValue
        {
            get => (double?)Value; set
            {
                Value = value;
            }
        }
    }
}
