/*
 * Drives the fitting side panel. It lists the prescriptions the target calculator offers for the
 * current test and lets the user pick one. It also edits the target levels and the selected
 * hearing aid's crossover frequencies. Prescription state lives in TargetCalculatorManager and is
 * read per TestId, so changing TestId rebuilds the list and re-announces the selection. Target
 * levels come from ITargetLevelControl and are shown through a converting collection wrapped in a
 * sorted one, with the highest level first. Change events from the manager, the hearing-aid view
 * model and the level control are relayed as this object's own notifications, and the Add commands
 * are re-evaluated by hand after each edit that can change their state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.TargetCalculator;
using JetBrains.Annotations;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.Views.RemCommon;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using System.Windows.Input;
using Common.Config.TestSettings.Common;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers;
using Common.Config.TestSettings.Rem.Fitting;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class FittingSidePanelViewModel : BaseSidePanel, ISidePanel
    {
        private readonly BaseModuleViewModel m_moduleViewModel;
        private readonly ITargetLevelControl m_targetLevelControl;

        public TargetCalculatorManager TargetManager { get; }

        public FittingSettings FittingSettings => TargetManager.FittingSettings;

        public HearingAidManager HearingAidManager => FittingSettings.HearingAidManager;

        /// <summary>
        /// Defaults to REIG. The constructor replaces it only when a test other than Undefined is
        /// passed.
        /// </summary>
        private TestId m_testId = TestId.REIG;

        /// <summary>
        /// The same collection instance is cleared and refilled in place, so bindings to
        /// FittingPrescriptions keep pointing at a live list across test changes.
        /// </summary>
        private readonly ObservableCollection<string> m_fittingPrescriptions =
            new ObservableCollection<string>();

        /// <summary>
        /// Notifications are held off while the list is cleared and refilled, and are re-enabled as
        /// the last step. If GetPrescriptions returns null, the list is left empty. The selection
        /// and availability properties are raised in between because they depend on the same test
        /// id.
        /// </summary>
        private void UpdateFittingPrescriptions()
        {
            m_fittingPrescriptions.SuppressNotifications(true, true);
            m_fittingPrescriptions.Clear();
            IList<string> prescriptionNames = TargetManager.GetPrescriptions(m_testId);
            if (prescriptionNames != null)
                m_fittingPrescriptions.AddRange(prescriptionNames);
            OnPropertyChanged("FittingPrescription");
            OnFittingPropertyChanged();
            m_fittingPrescriptions.SuppressNotifications(false, true);
        }

        private void OnFittingPropertyChanged()
        {
            // Every availability flag below is derived from FittingPrescriptionType, so all of
            // them are raised together with it.
            OnPropertyChanged("FittingPrescriptionType");
            OnPropertyChanged("IsClientSetupAvailable");
            OnPropertyChanged("IsGeneralSetupAvailable");
            OnPropertyChanged("IsHearingAidSetupAvailable");
            OnPropertyChanged("IsTargetListAvailable");
        }

        public TestId TestId
        {
            get { return m_testId; }
            set
            {
                // Assigning the current test again does nothing. Otherwise the prescription list
                // is rebuilt before TestId and FittingPrescription are announced.
                if (value == m_testId)
                    return;
                m_testId = value;
                UpdateFittingPrescriptions();

                OnPropertyChanged("TestId");
                OnPropertyChanged("FittingPrescription");
            }
        }

        public IList<string> FittingPrescriptions => m_fittingPrescriptions;

        public string FittingPrescription
        {
            // Reads and writes both go through the manager keyed by the current test id, so the
            // value shown changes with TestId.
            get { return TargetManager.GetSelectedPrescription(m_testId); }
            set
            {
                // When the manager refuses the choice by returning false, nothing is raised.
                if (TargetManager.SelectPrescription(m_testId, value) == false)
                    return;

                OnPropertyChanged("FittingPrescription");
                OnFittingPropertyChanged();
            }
        }

        public FittingPrescriptionType FittingPrescriptionType
        { 
            get { return TargetManager.GetSelectedPrescriptionType(m_testId); } 
        }

        public ICommand ToggleEarsideCommand { get; }

        public ManualCommand AddCrossoverFrequencyCommand { get; }

        public IManualCommand RemoveTargetCommand { get; }

        public ManualCommand AddTargetCommand { get; }

        public IManualCommand RemoveCrossoverFrequencyCommand { get; }

        public ICommand HearingAidSetupCommand { get; }

        public ICommand LoadHearingAidCommand => m_hearingAidViewModel.LoadHearingAidCommand;

        /// <summary>
        /// Accepts either a plain int or a TargetLevel from the view and removes every entry whose
        /// Level matches. Any other argument removes nothing but still refreshes the Add command.
        /// </summary>
        private void RemoveTarget(object level)
        {
            if (level is int)
            {
                int intLevel = (int) level;
                m_targetLevelControl.TargetLevels.RemoveAll((tl) => tl.Level == intLevel);
            }
            else if (level is TargetLevel targetLevel)
            {
                m_targetLevelControl.TargetLevels.RemoveAll((tl) => tl.Level == targetLevel.Level);
            }

            AddTargetCommand.Update();
        }

        /// <summary>Called when a property on an object has its value changed.</summary>
        /// <param name="sender">The object whose property has changed.</param>
        /// <param name="args">
        /// Contains property name and other related event arguments.
        /// </param>
        private void OnTargetLevelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A new Level on the control may or may not already be in the list, so Add is
            // re-evaluated. A replaced TargetLevels list is handed to the converting collection so
            // the displayed view models follow it.
            switch (args.PropertyName)
            {
                case "Level":
                    AddTargetCommand.Update();
                    break;

                case "TargetLevels":
                    m_targetLevelViewModels.BaseCollection = m_targetLevelControl.TargetLevels;
                    break;
            }
        }

        private void AddTarget()
        {
            // Adds an entry at the control's current level. Duplicates are kept out by the
            // AddTargetCommand check, not by this method.
            m_targetLevelControl.TargetLevels.Add(new TargetLevel(m_targetLevelControl.Level));
            AddTargetCommand.Update();
        }

        private void RemoveCrossOverFrequency(int frequency)
        {
            CrossoverFrequencies.Remove(frequency);
        }

        private void AddCrossoverFrequency()
        {
            CrossoverFrequencies.Add(m_newCrossOverFrequency);
            NewCrossOverFrequencyString = ""; // we need to reset the edit box, so that there is no invalid value in it on the screen
        }

        /// <summary>
        /// Accepts 1 to 7999 only when the value is not already in the list. For example, 1500
        /// passes, but 0, 8000 or a second 1500 are refused.
        /// </summary>
        private bool CanAddCrossoverFrequency()
        {
            return m_newCrossOverFrequency > 0 && m_newCrossOverFrequency < 8000 && CrossoverFrequencies.Contains(m_newCrossOverFrequency) == false;
        }

        private string m_newCrossOverFrequencyString;
        private int m_newCrossOverFrequency;

        public string NewCrossOverFrequencyString
        {
            get { return m_newCrossOverFrequencyString; }
            set
            {
                if (value == m_newCrossOverFrequencyString)
                    return;
                m_newCrossOverFrequencyString = value;
                // A failed parse stores -1, which CanAddCrossoverFrequency always refuses. The
                // command is refreshed on every text change so its enabled state tracks the edit
                // box.
                if (!int.TryParse(m_newCrossOverFrequencyString, out m_newCrossOverFrequency))
                {
                    m_newCrossOverFrequency = -1;
                }

                AddCrossoverFrequencyCommand.Update();
                OnPropertyChanged("NewCrossOverFrequencyString");
            }
        }

        public IObservableCollection<int> CrossoverFrequencies
        {
            // Read through the currently selected hearing aid on each access, so it follows a
            // change of selection. SelectedHearingAid must be non-null when this is read.
            get { return SelectedHearingAid.CrossoverFrequencies; }
        }

        public IEarsideController EarsideController => m_hearingAidViewModel.EarsideController;

        public HearingAidSettings SelectedHearingAid => m_hearingAidViewModel.SelectedHearingAid;

        public ITargetLevelControl TargetControl
        {
            get { return m_targetLevelControl; }
        }

        private readonly System.Windows.UIElement m_icon;

        /// <summary>
        /// Created on first Panel access and reused afterwards.
        /// </summary>
        private System.Windows.UIElement m_panel;

        private readonly HearingAidViewModel m_hearingAidViewModel;

        private readonly ConverterObservableCollection<TargetLevel, TargetLevelViewModel> m_targetLevelViewModels;

        private readonly SortedObservableCollection<TargetLevelViewModel> m_sortedTargetViewModels;

        /// <summary>
        /// Order matters here. The test id is set before the first prescription list is built. The
        /// level control's handler is attached last, after the collection and command it updates
        /// exist.
        /// </summary>
        public FittingSidePanelViewModel([NotNull] BaseModuleViewModel moduleViewModel, [NotNull] TargetCalculatorManager targetManager, [NotNull] ITargetLevelControl targetLevelControl, TestId testId = TestId.Undefined)
        {
            m_moduleViewModel = moduleViewModel;
            TargetManager = targetManager;
            TargetManager.PropertyChanged += OnTargetManagerPropertyChanged;

            m_hearingAidViewModel = new HearingAidViewModel();
            m_hearingAidViewModel.PropertyChanged += OnHearingAidViewModelPropertyChanged;
            m_targetLevelControl = targetLevelControl;
            // TestId.Undefined means no test was given, and the REIG default stays.
            if (testId != TestId.Undefined)
                m_testId = testId;

            m_icon = new TargetIcon();

            UpdateFittingPrescriptions();

            // Each TargetLevel is wrapped in a view model that also receives the control's left
            // and right target sets.
            m_targetLevelViewModels = new ConverterObservableCollection<TargetLevel, TargetLevelViewModel>(m_targetLevelControl.TargetLevels, level => new TargetLevelViewModel(level, m_targetLevelControl.LeftTargets, m_targetLevelControl.RightTargets), false);
            // The comparer computes y minus x, so higher levels sort first. For example, 80
            // compared with 65 gives -15, which places 80 ahead.
            m_sortedTargetViewModels = new SortedObservableCollection<TargetLevelViewModel>(m_targetLevelViewModels, (x, y) => (int)y.Level - (int)x.Level);

            AddCrossoverFrequencyCommand = new ManualCommand(AddCrossoverFrequency, CanAddCrossoverFrequency);
            RemoveCrossoverFrequencyCommand = new GenericManualCommand<int>(RemoveCrossOverFrequency);

            // Enabled only when a list exists and no entry, cast to int, equals the control's
            // current level.
            AddTargetCommand = new ManualCommand(AddTarget, () => m_targetLevelControl.TargetLevels != null && m_targetLevelControl.TargetLevels.Any((l) => (int)l == m_targetLevelControl.Level) == false);
            RemoveTargetCommand = new GenericManualCommand<object>(RemoveTarget);

            // Opens the module's setup page with the manager's FittingSettings.
            HearingAidSetupCommand = new Command(() => m_moduleViewModel.ShowSetup(FittingSettings));

            m_targetLevelControl.PropertyChanged += OnTargetLevelPropertyChanged;
        }

        /// <summary>
        /// REIG and REAR changes return early when the current test is of another kind. A coupler
        /// change for a non-coupler test, or any other property name, falls through with nothing
        /// raised.
        /// </summary>
        private void OnTargetManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            bool fittingPropertyChanged = false;
            switch (args.PropertyName)
            {
                case "ReigPrescription":
                    if (m_testId.IsFittingREIG() == false)
                        return;
                    fittingPropertyChanged = true;
                    break;

                case "RearPrescription":
                    if (m_testId.IsFittingREAR() == false)
                        return;
                    fittingPropertyChanged = true;
                    break;

                case "CouplerPrescription":
                    if (m_testId.IsFittingCoupler())
                        fittingPropertyChanged = true;
                    break;
            }

            if (fittingPropertyChanged)
            {
                OnPropertyChanged("FittingPrescriptionType");
                OnPropertyChanged("FittingPrescription");
            }
        }

        /// <summary>
        /// Only a change of the selected hearing aid is forwarded. This also matters for
        /// CrossoverFrequencies, which reads through it.
        /// </summary>
        private void OnHearingAidViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedHearingAid")
            {
                OnPropertyChanged("SelectedHearingAid");
            }
        }

        public bool IsClientSetupAvailable
        {
            // The three setup flags share one rule: the prescription type must be dynamic and not
            // custom. The target list needs only dynamic, so a custom dynamic type shows targets
            // but hides setup.
            get { return FittingPrescriptionType.IsDynamic() && !FittingPrescriptionType.IsCustom(); }
        }

        public bool IsGeneralSetupAvailable
        {
            get { return FittingPrescriptionType.IsDynamic() && !FittingPrescriptionType.IsCustom(); }
        }

        public bool IsHearingAidSetupAvailable
        {
            get { return FittingPrescriptionType.IsDynamic() && !FittingPrescriptionType.IsCustom(); }
        }

        public bool IsTargetListAvailable
        {
            get { return FittingPrescriptionType.IsDynamic(); }
        }

        public IObservableCollection<TargetLevelViewModel> TargetLevelViewModels
        {
            get { return m_sortedTargetViewModels; }
        }

        public override System.Windows.UIElement Icon
        {
            get
            {
                return m_icon;
            }
        }

        public override System.Windows.UIElement Panel
        {
            get
            {
                return m_panel ?? (m_panel = new FittingSidePanel(this));
            }
        }

        public override bool NeedsKeyboardInput
        {
            get 
            { 
                return true;
            }
        }
    }
}
