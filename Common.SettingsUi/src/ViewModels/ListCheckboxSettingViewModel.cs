/*
 * Shows a collection-valued setting as one checkbox per available value. PopulateValues wraps each
 * value in a ListCheckboxViewModel that is bound to the property's own collection. That wrapper
 * adds required values, ignores changes for them, and listens to the collection so every checkbox
 * updates when any of them changes it. The wrappers are rebuilt whenever AvailableValues changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SettingsUi.ViewModels
{
    public class ListCheckboxSettingViewModel : BaseSettingViewModel
    {
        private List<object> m_values;

        public ListCheckboxSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers)
            : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            PopulateValues();
        }

        private void PopulateValues()
        {
            m_values = new List<object>();
            var attr = (RequiredValuesAttribute) m_propertyInfo.GetCustomAttribute(typeof(RequiredValuesAttribute));
            var colType = m_propertyInfo.PropertyType;
            // Single() throws unless the property type has exactly one generic argument.
            var innerType = colType.GetGenericArguments().Single();
            // MakeGenericType throws if the property type does not implement IObservableCollection
            // of its element type.
            var type = typeof(ListCheckboxViewModel<,>).MakeGenericType(new [] { colType, innerType});

            // Every wrapper receives the same collection instance, taken from Value, so checking
            // one box changes the list that the others observe.
            foreach (var value in AvailableValues) { m_values.Add(Activator.CreateInstance(type, Value, value, attr != null && attr.Values.Contains(value))); }
        }

        public List<object> Values => m_values;

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(AvailableValues))
            {
                PopulateValues();
                // Raised after rebuilding so that bindings pick up the new wrapper list.
                OnPropertyChanged(nameof(Values));
            }
        }
    }

    public class ListCheckboxViewModel<T1, T2> : PropertyChangeHelper
        where T1 : IObservableCollection<T2>
    {
        private readonly T1 m_list;
        private readonly T2 m_value;
        private readonly bool m_isRequired;
        /// <summary>
        /// True by default. When set to false, unchecking is refused if it would leave the list
        /// empty.
        /// </summary>
        private bool m_canBeEmpty = true;

        public ListCheckboxViewModel(T1 list, T2 value, bool isRequired = false)
        {
            m_list = list;
            m_value = value;
            m_isRequired = isRequired;
            
            // A required value missing from the list is added as soon as its checkbox is built,
            // which changes the setting itself.
            if(!m_list.Contains(value) && m_isRequired) { m_list.Add(value); }

            m_list.CollectionChanged += OnListCollectionChanged;
        }

        /// <summary>
        /// Any change to the shared list, including one made by another checkbox, refreshes this
        /// box.
        /// </summary>
        private void OnListCollectionChanged(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs args) { OnPropertyChanged(nameof(IsChecked)); }
        public object Value => m_value;

        public bool IsChecked
        {
            get => m_list.Contains(m_value);
            set
            {
                // The change is refused when the value is required, when the state is unchanged,
                // or when it would empty a list that may not be empty. For example, with the list
                // {A} and CanBeEmpty false, unchecking A hits Count 1 <= 1 and returns.
                if (m_isRequired || value.Equals(IsChecked) || (!m_canBeEmpty && !value && m_list.Count <= 1))
                {
                    return;
                }

                if (value)
                {
                    if (!m_list.Contains(m_value))
                    {
                        m_list.Add(m_value);
                    }
                }
                else
                {
                    m_list.Remove(m_value);
                }
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public bool CanBeEmpty
        {
            get => m_canBeEmpty;
            set => m_canBeEmpty = value;
        }
    }
}
