/*
 * Backs the overlay side panel, where the user picks a target level and adds it to or removes it
 * from the current test's target list. The level starts from the test view model's Level and
 * follows its later changes. The target commands exist only when the test is a
 * BaseRemTargetTestViewModel and stay null otherwise. The displayed list is the fitting side
 * panel's sorted target view models. It is visible only when both this panel's own flag and the
 * fitting panel's IsTargetListAvailable are true, and the fitting panel's changes to that flag are
 * relayed here.
 */
using Modules.BaseModule.ViewModels.Common;
using Common.Interfaces.ModuleInterface;
using Common.Icons;
using Modules.RemModule.Views.RemCommon;
using Seldavex.MvvmTools.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// View model for the overlay side panel and its target levels.
    /// </summary>
    public class OverlaySidePanelViewModel : BaseSidePanel, ISidePanel
    {
        private readonly BaseRemTestViewModel m_testViewModel;

        /// <summary>
        /// Fixed level choices offered in the panel, shared by every instance.
        /// </summary>
        private static readonly IList<int> m_availableLevels = new List<int> { 50, 55, 60, 65, 70, 75, 80, 85, 90 };

        public BaseRemTestViewModel TestViewModel
        {
            get { return m_testViewModel; }
        }

        private readonly UIElement m_icon;

        private UIElement m_panel;

        private int m_targetLevel;

        private bool m_isTargetListAvailable = true;

        private readonly FittingSidePanelViewModel m_fittingSidePanelViewModel;

        public OverlaySidePanelViewModel(BaseRemTestViewModel testViewModel, FittingSidePanelViewModel fittingSidePanel)
        {
            m_testViewModel = testViewModel;

            m_testViewModel.PropertyChanged += OnTestViewModelPropertyChanged;

            m_fittingSidePanelViewModel = fittingSidePanel;
            m_fittingSidePanelViewModel.PropertyChanged += OnFittingSidePanelPropertyChanged;

            m_targetLevel = m_testViewModel.Level;
            // The test type is checked once here. For any other test, AddTargetCommand and
            // RemoveTargetCommand remain null.
            if (RemTargetTestViewModel != null)
            {
                // Enabled unless the list already holds an entry at TargetLevel. A null list makes
                // the expression null, which is not true, so Add is enabled.
                AddTargetCommand = new ManualCommand(AddTarget, () => RemTargetTestViewModel.TargetLevels?.Any(tl => tl.Level == TargetLevel) != true);
                RemoveTargetCommand = new GenericManualCommand<object>(RemoveTarget);
            }

            m_icon = new Eye();
        }

        private BaseRemTargetTestViewModel RemTargetTestViewModel => m_testViewModel as BaseRemTargetTestViewModel;

        /// <summary>
        /// Accepts an int or a TargetLevel and removes every entry at that level, then refreshes
        /// Add.
        /// </summary>
        private void RemoveTarget(object level)
        {
            if (level is int)
            {
                int intLevel = (int) level;
                RemTargetTestViewModel?.TargetLevels.RemoveAll((tl) => tl.Level == intLevel);
            }
            else if (level is TargetLevel targetLevel)
            {
                RemTargetTestViewModel?.TargetLevels.RemoveAll((tl) => tl.Level == targetLevel.Level);
            }

            AddTargetCommand.Update();
        }

        private void OnTestViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Level")
            {
                // Assigning through the property rather than the field raises the change and
                // refreshes Add.
                TargetLevel = m_testViewModel.Level;
            }
        }

        private void OnFittingSidePanelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsTargetListAvailable")
            {
                OnPropertyChanged("IsTargetListAvailable");
            }
        }

        public bool IsTargetListAvailable
        {
            // Both flags must be true. The setter only changes the local one.
            get { return m_isTargetListAvailable && m_fittingSidePanelViewModel.IsTargetListAvailable; }
            set { SetProperty(value, ref m_isTargetListAvailable, "IsTargetListAvailable"); }
        }
        
        public IList<int> AvailableLevels => m_availableLevels;

        public string TargetLevelText
        {
            get { return m_targetLevel.ToString(); }
            set
            {
                // Text that does not parse, equals the current level, or is zero or negative is
                // ignored. For example, "abc", "0" and "-5" are dropped, while "70" becomes the
                // new level.
                if (int.TryParse(value, out int level))
                {
                    if (m_targetLevel == level)
                        return;
                    if (level <= 0)
                        return;
                    TargetLevel = level;
                    OnPropertyChanged("TargetLevelText");
                }
            }
        }

        public int TargetLevel
        {
            get { return m_targetLevel; }
            set
            {
                if (SetProperty(value, ref m_targetLevel, "TargetLevel"))
                {
                    // The null check is needed because the command is null when the test keeps no
                    // target list.
                    AddTargetCommand?.Update();
                    OnPropertyChanged("TargetLevelText");
                }
            }
        }

        private void AddTarget()
        {
            // Adds an entry at the panel's current level rather than the test's own level, and
            // then refreshes the command.
            RemTargetTestViewModel?.TargetLevels.Add(new TargetLevel(TargetLevel));
            AddTargetCommand.Update();
        }

        public override UIElement Icon
        {
            get
            {
                return m_icon;
            }
        }

        public override UIElement Panel
        {
            get
            {
                return m_panel ?? (m_panel = new Overlays(this));
            }
        }

        public override bool NeedsKeyboardInput
        {
            get
            {
                return false;
            }
        }

        public IObservableCollection<TargetLevelViewModel> TargetViewModels
        {
            // Returns the fitting panel's own sorted collection, so both panels show the same
            // target view models.
            get { return m_fittingSidePanelViewModel.TargetLevelViewModels; }
        }

        public ManualCommand AddTargetCommand { get; }

        public IManualCommand RemoveTargetCommand { get; }
    }
}
