/*
 * Provides a button row whose command resets every property of the same group on the settings
 * object to its default value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Common.SettingsUi.Views;
using Seldavex.MvvmTools.Commands;

namespace Common.SettingsUi.ViewModels
{
    public class ResetButtonSettingViewModel : BaseSettingViewModel
    {
        private UIElement m_rbView;

        public ResetButtonSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels = true, IList<ResourceManager> resourceManagers = null) : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            ResetCommand = new ManualCommand(Reset);
        }

        private void Reset()
        {
            var properties = m_settings.GetType().GetProperties();

            // Only properties that carry their own GroupAttribute with the same raw name as
            // m_globalGroup are reset; properties marked DoNotShow are skipped.
            foreach (var info in properties.Where(n => !n.IsDefined(typeof(DoNotShowAttribute), true)))
            {
                if (info.IsDefined(typeof(GroupAttribute), true))
                {
                    var attr = info.GetCustomAttribute<GroupAttribute>(true);
                    if (attr.Name == m_globalGroup)
                    {
                        if (info.IsDefined(typeof(DefaultAttribute), true))
                        {
                            var defAttr = info.GetCustomAttribute<DefaultAttribute>();
                            info.SetValue(m_settings, defAttr.Value);
                        }
                        else
                        {
                            // Without a DefaultAttribute, value types get their zero instance and
                            // reference types get null.
                            object def = info.PropertyType.IsValueType ? System.Activator.CreateInstance(info.PropertyType) : null;

                            info.SetValue(m_settings, def);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the factory-built view with a GroupResetView, so the base attribute bindings
        /// for visibility and enabled state are not applied.
        /// </summary>
        public override UIElement View => m_rbView ?? (m_rbView = new GroupResetView(this));
        public ICommand ResetCommand { get; }
    }
}
