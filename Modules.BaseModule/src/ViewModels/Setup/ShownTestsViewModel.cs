/*
 * Provides the setup tab that lists one ShownTestViewModel row per given test, all writing to the
 * same ShownTestSettings. The tab watches the settings' TestsToShow collection. Whenever a removal
 * or reset leaves the list empty, it queues work on the UI dispatcher that re-checks a test, so at
 * least one test stays shown. The rows change the settings directly, and this view model reacts
 * afterwards through that collection's change events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Common;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Seldavex.MvvmTools.Collections;

namespace Modules.BaseModule.ViewModels.Setup
{
    public class ShownTestsViewModel : BaseSetupTabViewModel
    {
        #region Members

        private readonly ShownTestSettings m_settings;
        private readonly List<ShownTestViewModel> m_testViewModels = new List<ShownTestViewModel>();

        #endregion

        #region C'tor

        public ShownTestsViewModel(ShownTestSettings settings, IEnumerable<TestId> testIds)
            : base(SettingsResources.ShownTests_Group, "ShownTests", null)
        {
            m_settings = settings;

            // The handler is attached before the rows are built, so it sees every change the rows
            // make.
            m_settings.TestsToShow.AddWeakCollectionChangeHandler(OnTestsToShowCollectionChanged);

            foreach (var testId in testIds)
            {
                // Every row shares the same settings instance, so toggling a row edits the list
                // this view model watches.
                m_testViewModels.Add(new ShownTestViewModel(testId, settings));
            }
        }
        #endregion

        #region BaseSetupTabViewModel

        protected override ISettings Settings => m_settings;

        protected override UIElement CreateIcon() => new ModuleIcon();

        protected override UIElement CreateView() => new Views.ShownTestView(this);

        #endregion

        #region View Bindings

        public List<ShownTestViewModel> TestViewModels => m_testViewModels;

        #endregion

        private void OnTestsToShowCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    // Acts only when this removal left no test to show.
                    if (!m_settings.TestsToShow.Any())
                    {
                        // The re-check is queued rather than run inside the collection's own
                        // change notification. Without a current application or dispatcher,
                        // nothing is queued and the list stays empty.
                        Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            // Picks the first row whose test was not the one just removed. For
                            // example, with rows A, B and C and only A shown, unchecking A empties
                            // the list and B is re-checked. With a single row, nothing qualifies
                            // and the list stays empty.
                            var first = TestViewModels.FirstOrDefault(t => args.OldItems?.Contains(t.TestId) != true);
                            if (first != null)
                            {
                                first.IsShown = true;
                            }
                        }));
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    if (!m_settings.TestsToShow.Any())
                    {
                        Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            // Rows are first brought in line with the emptied list, so none keeps a stale tick.
                            foreach (var test in TestViewModels)
                            {
                                test.IsShown = m_settings.TestsToShow.Contains(test.TestId);
                            }
                            // After the sync, every row is unchecked, and the first row is
                            // checked, which adds its test back to the list.
                            var first = TestViewModels.FirstOrDefault();
                            if (first != null)
                            {
                                first.IsShown = true;
                            }
                        }));
                    }

                    break;
            }
            
        }
    }
}
