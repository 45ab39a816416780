/*
 * Edits an int or nullable int property through DecimalSettingViewModel, so written values are
 * clamped and snapped as decimals and then converted back to int.
 */
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace Common.SettingsUi.ViewModels
{
    public class IntSettingViewModel : DecimalSettingViewModel
    {

        public IntSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers = null) : base(propertyInfo, source, canShowLevels, resourceManagers)
        {
            m_type = typeof(int);

            if ((propertyInfo.PropertyType != typeof(int) && propertyInfo.PropertyType != typeof(int?)))
                throw new ArgumentException("propertyInfo must have a propertyType that is Int32");
        }

        /// <summary>
        /// Shares the notification name NumberValue, so bindings to this int view of the value
        /// update.
        /// </summary>
        public new int? NumberValue
        {
            get => (int?)Value; set
            {
                Value = value;
            }
        }
    }
}
