/*
 * Edits a setting that holds a list of ints. The user types a number into NewValueString, and
 * AddValueCommand inserts it in order if it lies within a range and is not already present. The
 * range defaults to 0..100 and can be overridden by the first two ViewAttribute parameters. Both
 * commands work on the property's live list, taken from Value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Commands;

namespace Common.SettingsUi.ViewModels
{
    public class IntListSettingViewModel : BaseSettingViewModel
    {
        /// <summary>
        /// m_min is left at its default of 0.
        /// </summary>
        private readonly double m_max = 100.0;
        private readonly double m_min;

        private string m_newValueString;
        /// <summary>
        /// Holds -1 whenever the text does not parse. With the default minimum of 0, this blocks
        /// adding.
        /// </summary>
        private int m_newValue;

        public IntListSettingViewModel(PropertyInfo propertyInfo, ISettings source, bool canShowLevels, IList<ResourceManager> resourceManagers)
            : base(propertyInfo, source, resourceManagers, canShowLevels)
        {
            if (m_propertyInfo.IsDefined(typeof(ViewAttribute), true))
            {
                var viewAttribute = m_propertyInfo.GetCustomAttribute<ViewAttribute>(true);
                if (viewAttribute.Parameters.Count > 0) { m_min = Convert.ToDouble(viewAttribute.Parameters[0]); }
                if (viewAttribute.Parameters.Count > 1) { m_max = Convert.ToDouble(viewAttribute.Parameters[1]); }
            }

            AddValueCommand = new ManualCommand(AddValue, CanAddValue);
            RemoveValueCommand = new GenericManualCommand<int>(RemoveValue);
        }

        /// <summary>
        /// Casts the stored value on every access, so the property must hold an IList&lt;int&gt;.
        /// </summary>
        private IList<int> List => (IList<int>) Value;

        private void RemoveValue(int value)
        {
            List.Remove(value);
            // Removing an entry may make the typed value addable again, so the command's state is
            // refreshed.
            AddValueCommand.Update();
        }

        private bool CanAddValue()
        {
            return m_newValue >= m_min && m_newValue <= m_max &&
                   !List.Contains(m_newValue);
        }

        private void AddValue()
        {
            var i = 0;
            // Finds the first element not less than the new value, which keeps an ascending list
            // ascending. For example, [2,5,9] with 6 stops at i=2 and gives [2,5,6,9].
            while (i<List.Count && List[i] < m_newValue) { ++i; }
            
            List.Insert(i, m_newValue);
            m_newValue = -1;
            // Clearing the text goes through the setter, which re-parses it to -1 and refreshes
            // the command.
            NewValueString = "";
        }

        public string NewValueString
        {
            get => m_newValueString;
            set
            {
                if (value == m_newValueString) { return; }
                m_newValueString = value;
                if (!int.TryParse(m_newValueString, out m_newValue)) { m_newValue = -1; }
                AddValueCommand.Update();
                OnPropertyChanged(nameof(NewValueString));
            }
        }

        public ManualCommand AddValueCommand { get; private set; }
        public GenericManualCommand<int> RemoveValueCommand { get; private set; }
    }
}
