/*
 * Offers a numeric range as combo box choices, built from ViewAttribute parameters; without at
 * least two parameters the base class's choices are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Common.Config.Attributes;
using Common.Interfaces.Setup;

namespace Common.SettingsUi.ViewModels
{
    public class ComboBoxSettingViewModel : BaseSettingViewModel
    {
        private readonly IList<object> m_comboValues;


        public ComboBoxSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers) : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            if (m_propertyInfo.IsDefined(typeof(ViewAttribute), true))
            {
                var attr = m_propertyInfo.GetCustomAttribute<ViewAttribute>(true);
                if (attr.Parameters.Count > 1)
                {
                    // Parameters are from, to and an optional step defaulting to 1: from 1, to 3,
                    // step 0.5 yields 1, 1.5, 2, 2.5, 3.
                    var from = Convert.ToDouble(attr.Parameters[0]);
                    var to = Convert.ToDouble(attr.Parameters[1]);
                    var step = 1d;

                    if (attr.Parameters.Count > 2)
                        step = Convert.ToDouble(attr.Parameters[2]);

                    m_comboValues = new List<object>();
                    // Values are built by repeated decimal addition and stored as doubles, so a
                    // step such as 0.1 over from 0 to 1 keeps the last value 1.
                    for (decimal i = (decimal)from; i <= (decimal)to; i += (decimal)step)
                    {
                        m_comboValues.Add((double)i);
                    }
                }
            }
        }

        public override IEnumerable<object> AvailableValues => m_comboValues ?? base.AvailableValues;
    }
}
