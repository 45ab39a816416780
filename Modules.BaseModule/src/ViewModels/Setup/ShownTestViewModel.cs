/*
 * Represents one row in the shown-tests list: a test id, its short localized name and a checkbox.
 * The checkbox starts from the settings and writes each change back into the settings' TestsToShow
 * list.
 */
using System.Collections.Generic;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Setup
{
    public class ShownTestViewModel : PropertyChangeHelper
    {
        private readonly string m_name;
        private readonly TestId m_testId;
        private readonly ShownTestSettings m_settings;
        private bool m_isShown;

        public ShownTestViewModel(TestId testId, ShownTestSettings settings)
        {
            m_testId = testId;
            m_settings = settings;
            m_name = EnumLocalizationConverter.Convert(testId, "short");
            // The initial state is read once; later changes to the settings made elsewhere are not
            // re-read here.
            m_isShown = m_settings.IsShown(m_testId);
        }

        public TestId TestId => m_testId;

        public string Name => m_name;

        public bool IsShown
        {
            get => m_isShown;
            set
            {
                if (value == m_isShown)
                {
                    return;
                }

                m_isShown = value;
                if (m_isShown)
                {
                    // The Contains check keeps a test from appearing twice in TestsToShow.
                    if (!m_settings.TestsToShow.Contains(m_testId))
                    {
                        m_settings.TestsToShow.Add(m_testId);
                    }
                }
                else
                {
                    // This removal is what ShownTestsViewModel watches. If it empties the list,
                    // that view model re-checks another row.
                    m_settings.TestsToShow.Remove(m_testId);
                }

                OnPropertyChanged(nameof(IsShown));
            }
        }

        /// <summary>
        /// Always null.
        /// </summary>
        public IDictionary<object, string> AvailableValueNames => null;
    }
}
