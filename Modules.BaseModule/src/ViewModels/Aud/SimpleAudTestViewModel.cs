/*
 * Backs a simple tone-audiometry screen: clicks on the left, right or combined audiogram plots are
 * snapped to a listed frequency and a 5 dB level step, then stored as points on one curve in the
 * Aud session's tone-audiometry data set. The active data set feeds a chain of observable
 * collections (filtered curves, curve view models, then per-ear legend entries), so edits to the
 * set reach AudiogramCurveViewModels and the legends through that chain. The CurveType and the
 * selected ear decide which curve StorePoint, CanDeletePoint and DeletePoint work on, and that
 * curve is created on demand. Session and data-set change events re-point the DataSet property,
 * whose setter rewires the curve filter and the overlay controller.
 */
#region

using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Tinnitus;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Icons;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.Views.Aud;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Modules.BaseModule.ViewModels.Aud
{
    public class SimpleAudTestViewModel :
        BaseTestViewModel,
        global::Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram.IAudiometryDataViewModel,
        global::Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram.IAudiometryStoreViewModel,
        ILegendCommands
    {
        #region Private Static

        /// <summary>
        /// Candidate frequencies for RoundFrequency. A click always snaps to one of these, and the
        /// earliest entry wins a tie.
        /// </summary>
        private static readonly int[] m_frequencies = AudConstants.Frequencies;

        #endregion

        #region Private

        private          AudiometryDataSet                                                                                    m_dataSet;
        private readonly FilteredObservableCollection<AudiometryCurveData>                                                    m_filteredAudiogramCurveData;
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>                          m_audiogramCurveViewModels;
        private readonly AudSettings                                                                                          m_audSettings;
        /// <summary>
        /// Indexed by ear number 0, 1 and 2, exposed below as LeftAudiogram, RightAudiogram and
        /// BothAudiogram.
        /// </summary>
        private readonly AudiogramGraphViewModel[]                                                                            m_audiogramGraphViewModels = new AudiogramGraphViewModel[3];
        private readonly ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[]                   m_audiogramLegends         = new ConverterObservableCollection < AudiogramCurveViewModel, AudiogramLegendViewModel>[NumberOfSides];
        private readonly AudiometrySessionOverlayController                                                                   m_sessionOverlayController;
        /// <summary>
        /// Transducer given to newly created AC curves. It stays null until Activate picks one from
        /// existing AC curves or from the transducer manager.
        /// </summary>
        private          ITransducer                                                                                          m_acTransducer;
        /// <summary>
        /// Selects which curve GetCurrentAudiometryCurve looks up or creates, so it decides where
        /// plotted points go.
        /// </summary>
        private          CurveType                                                                                            m_curveType = CurveType.Ac;
        private readonly GeneralSettings m_generalSettings;
        private readonly ITransducerManager m_transducerManager;

        #endregion

        #region Constructor

        public SimpleAudTestViewModel(IModuleController moduleController)
            : base(moduleController, TestId.ToneAudiometry, Resources.Aud)
        {
            m_generalSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();
            m_audSettings     = moduleController.SettingsManager.GetSetting<AudSettings>();

            m_sessionOverlayController     = new AudiometrySessionOverlayController(moduleController);

            // m_dataSet is still null here. The DataSet setter later assigns the real base
            // collection. Only curves with an AC or BC transducer, or with a threshold type that
            // passes IsMclUcl, reach the graphs and legends.
            m_filteredAudiogramCurveData = new FilteredObservableCollection<AudiometryCurveData>(m_dataSet,
                                                                                                 curve => curve != null && (curve.TransducerData?.Transducer?.Type == TransducerType.AC || curve.TransducerData?.Transducer?.Type == TransducerType.BC || curve.ThresholdType.IsMclUcl()));
            // Each curve that passes the filter is wrapped in a view model bound to the shared
            // AudSettings.
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(m_filteredAudiogramCurveData,
                                                                                                                        curve => new AudiogramCurveViewModel(curve, m_audSettings));

            for (var earsideNumber = 0; earsideNumber < m_audiogramGraphViewModels.Length; earsideNumber++)
            {
                // The view model passes itself twice, so each graph reads curves from it and sends
                // clicks to StorePoint and DeletePoint.
                m_audiogramGraphViewModels[earsideNumber] = new AudiogramGraphViewModel(earsideNumber.ToEarside(), this, null, this);
            }

            DeleteLegendItemCommand = new GenericManualCommand<AudiometryCurveData>(DeleteCurve);
            EditLegendItemDataCommand = new GenericCommand<ICurveData>(c => { ShowDataEditor(c); });
            CopyLegendItemToOppositeEarCommand = new GenericManualCommand<AudiometryCurveData>(CopyToOppositeEar);

            // Left becomes Right. Any other ear, including Both, becomes Left.
            SwitchEarsideCommand = new ManualCommand(() => Earside = Earside == Earside.Left ? Earside.Right : Earside.Left);

            for (var earsideNumber = 0; earsideNumber < m_audiogramLegends.Length; earsideNumber++)
            {
                var earside = earsideNumber.ToEarside();
                // Each ear gets its own filtered view of the curve view models, keyed on the
                // curve's Earside. Each entry in that view is then wrapped as a legend item, so
                // legend lists follow curve additions and removals.
                m_audiogramLegends[earsideNumber] = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>(new FilteredObservableCollection<AudiogramCurveViewModel>(m_audiogramCurveViewModels, curve => curve.AudiometryCurveData.Earside == earside),
                                                                                                                                          curve => new AudiogramLegendViewModel(curve, this));
            }

            // Catches Aud sessions that are added or replaced later, so the data set can be
            // re-resolved from them.
            m_moduleController.Sessions.CollectionChanged += OnCurrentSessionsCollectionChanged;

            // First throws if there is no Aud session, so one must exist before this view model is
            // built. Only this session's data-set changes are watched.
            m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).CollectionChanged += OnAudSessionsDataSetsChanged;

            m_transducerManager = SuiteProps.Resolve<IAudCore>().TransducerManager;

            // Passing null opens the data editor with no curve preselected.
            m_actions.Add(new BaseAction(Resources.DataEditor, new ManualCommand(() => ShowDataEditor(null)), new EditIconLight()));

            UpdateDataSet();
        }

        private void UpdateDataSet()
        {
            // Becomes null when the first Aud session has no tone-audiometry set. The explicit
            // cast throws if that entry is some other IDataSet type.
            DataSet = (AudiometryDataSet) m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);
        }

        public AudiogramGraphViewModel LeftAudiogram  => m_audiogramGraphViewModels[0];
        public AudiogramGraphViewModel RightAudiogram => m_audiogramGraphViewModels[1];
        public AudiogramGraphViewModel BothAudiogram  => m_audiogramGraphViewModels[2];

        /// <summary>
        /// Snaps the click to the nearest listed frequency and to a 5 dB level. That value then
        /// replaces any point at the same frequency on the current curve, so each curve keeps at
        /// most one point per frequency. A click on the combined graph (Earside.Both) goes to the
        /// currently selected ear. Read-only curves are left unchanged.
        /// </summary>
        public void StorePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            var frequency = RoundFrequency(point.X);
            var level     = RoundLevel(point.Y);

            var audiometryCurveData = GetCurrentAudiometryCurve(earside == Earside.Both ? Earside : earside);
            if (audiometryCurveData.IsReadOnly) return;

            var audiometryDataPoint = audiometryCurveData.FirstOrDefault(n => n.Frequency == frequency);
            if (audiometryDataPoint == null)
            {
                audiometryDataPoint = new AudiometryDataPoint
                {
                    Frequency = frequency,
                    Level     = level,
                    Status    = AudStatus.Heard
                };
                audiometryCurveData.Add(audiometryDataPoint);
            }
            else
            {
                audiometryDataPoint.Level  = level;
                audiometryDataPoint.Status = AudStatus.Heard;
            }
        }

        /// <summary>
        /// Only Add, Remove, Replace and Reset are handled. On Add, the first new tone-audiometry
        /// set becomes DataSet directly. On Remove or Replace, DataSet is re-resolved only when a
        /// tone-audiometry set was among the old items. On Reset, it is always re-resolved.
        /// </summary>
        private void OnAudSessionsDataSetsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (args.NewItems?.Cast<IDataSet>().FirstOrDefault(x => x.TestId == TestId.ToneAudiometry) is AudiometryDataSet)
                    {
                        DataSet = args.NewItems?.Cast<IDataSet>().FirstOrDefault(x => x.TestId == TestId.ToneAudiometry) as AudiometryDataSet;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    if ((args.OldItems?.Cast<IDataSet>().FirstOrDefault(x => x.TestId == TestId.ToneAudiometry)) is AudiometryDataSet)
                    {
                        UpdateDataSet();
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    UpdateDataSet();
                    break;
            }
        }

        /// <summary>
        /// Only Add and Replace are handled. Each incoming Aud session is passed to
        /// UpdateDataSet(ISession), which may add a new empty data set to it.
        /// </summary>
        private void OnCurrentSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ISession newItem in args.NewItems.Cast<ISession>().Where(newItem => newItem.ModuleId == ModuleId.Aud))
                    {
                        UpdateDataSet(newItem);
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (ISession newItem in args.NewItems.Cast<ISession>().Where(newItem => newItem.ModuleId == ModuleId.Aud))
                    {
                        UpdateDataSet(newItem);
                    }

                    break;
            }
        }

        /// <summary>
        /// A null session falls back to the first Aud session. If that session has no
        /// tone-audiometry set, a new empty set is assigned to DataSet first and then added to the
        /// session, so DataSet never stays null on this path.
        /// </summary>
        public override void UpdateDataSet(ISession session)
        {
            session ??= m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
            var audiogramDataSet = (AudiometryDataSet) session?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);
            if (audiogramDataSet is not null)
            {
                DataSet = audiogramDataSet;
                return;
            }

            DataSet = new AudiometryDataSet();
            session.Add(m_dataSet);
        }

        public AudiometryDataSet DataSet
        {
            get => m_dataSet;
            set
            {
                // The rewiring runs only when SetProperty reports a change. Assigning the same set
                // again leaves the filter and overlay untouched.
                if (SetProperty(value, ref m_dataSet))
                {
                    m_filteredAudiogramCurveData.BaseObservableCollection = m_dataSet;
                    m_sessionOverlayController.DataSet                    = m_dataSet;
                }
            }
        }

        /// <summary>
        /// Does nothing when a data set already exists. Otherwise the new set goes into the first
        /// Aud session before it becomes DataSet.
        /// </summary>
        private void CreateDataSet()
        {
            if (m_dataSet is null)
            {
                var dataSet = new AudiometryDataSet();
                m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud).Add(dataSet);
                DataSet = dataSet;
            }
        }

        /// <summary>
        /// Looks up the first curve for the ear that fits the current CurveType. AC and BC curves
        /// must also have the Threshold type and a matching transducer type. MCL and UCL curves
        /// match on threshold type alone. With create true, a missing curve is made and added to
        /// the set. AC curves take m_acTransducer, and every other type asks the transducer
        /// manager. MCL and UCL keep the AC default, so they get the manager's AC transducer.
        /// </summary>
        public AudiometryCurveData GetCurrentAudiometryCurve(Earside earside, bool create = true)
        {
            AudiometryCurveData audiometryCurveData = null;
            var thresholdType = ThresholdType.Threshold;
            var transducerType = TransducerType.AC;
            switch (m_curveType)
            {
                case CurveType.Ac:
                    audiometryCurveData = m_dataSet?.FirstOrDefault(d => d != null && d.Earside == earside && d.TransducerData?.Transducer?.Type == TransducerType.AC && d.ThresholdType == ThresholdType.Threshold);
                    break;
                case CurveType.Bc:
                    audiometryCurveData = m_dataSet?.FirstOrDefault(d => d != null && d.Earside == earside && d.TransducerData?.Transducer?.Type == TransducerType.BC && d.ThresholdType == ThresholdType.Threshold);
                    transducerType      = TransducerType.BC;
                    break;
                case CurveType.Mcl:
                    audiometryCurveData = m_dataSet?.FirstOrDefault(d => d != null && d.Earside == earside && d.ThresholdType == ThresholdType.MCL);
                    thresholdType       = ThresholdType.MCL;
                    break;
                case CurveType.Ucl:
                    audiometryCurveData = m_dataSet?.FirstOrDefault(d => d != null && d.Earside == earside && d.ThresholdType == ThresholdType.UCL);
                    thresholdType       = ThresholdType.UCL;
                    break;
            }

            if (audiometryCurveData is null && create)
            {
                if (m_dataSet == null)
                {
                    CreateDataSet();
                }

                // CreateDataSet above guarantees m_dataSet is non-null here.
                audiometryCurveData = m_dataSet.CreateCurve();
                audiometryCurveData.ThresholdType = thresholdType;
                audiometryCurveData.TransducerData = new TransducerData(m_curveType == CurveType.Ac ? m_acTransducer : m_transducerManager.GetTransducer(transducerType));
                audiometryCurveData.Earside        = earside;
                m_dataSet.Add(audiometryCurveData);
            }

            return audiometryCurveData;
        }

        /// <summary>
        /// Rounds to a whole number, clamps to -10..120 and then snaps to a multiple of 5. For
        /// example, 12.4 becomes 12, which has remainder 2 and snaps down to 10. 13 has remainder 3
        /// and goes up to 15.
        /// </summary>
        internal int RoundLevel(double dblValue)
        {
            var intValue = (int) Math.Round(dblValue);

            if (intValue < -10) intValue = -10;
            if (intValue > 120) intValue = 120;

            if (intValue % 5 < 2.5)
            {
                intValue -= intValue % 5;
            }
            else
            {
                intValue = intValue - intValue % 5 + 5;
            }

            return intValue;
        }

        /// <summary>
        /// The input is clamped to 125..8000 and compared in log space. Suppose the list holds 500
        /// and 1000: for 740, ln(740/500)≈0.392 and ln(1000/740)≈0.301, so 1000 is chosen, although
        /// 740 is linearly closer to 500. An empty list returns 0.
        /// </summary>
        internal int RoundFrequency(double dblValue)
        {
            var intValue = (int) Math.Round(dblValue);

            if (intValue < 125) intValue = 125;
            if (intValue > 8000) intValue = 8000;

            var frequency = 0;
            var difference = double.MaxValue;
            
            // We want to find the closest frequency value. But we want it based on 
            // distance on the plot, so we need to use the logs
            var dblLogValue = Math.Log(intValue);
                      
            foreach (var frequencyValue in m_frequencies)
            {
                var diff = Math.Abs(dblLogValue - Math.Log(frequencyValue));

                if (diff < difference)
                {
                    difference = diff;
                    frequency = frequencyValue;

                    // Only an exact match stops the scan early. Otherwise every entry is checked.
                    if (diff == 0) //(if diff is 0, then it is the closest possible match)
                    {
                        break;
                    }
                }
            }

            return frequency;
        }

        /// <summary>
        /// True only when a point exists at exactly the snapped frequency and the snapped level.
        /// With create left at true, the lookup adds an empty curve of the current type if none
        /// exists yet.
        /// </summary>
        public bool CanDeletePoint(Point point, Earside earside)
        {
            var frequency = RoundFrequency(point.X);
            var level     = RoundLevel(point.Y);

            var audiometryCurveData = GetCurrentAudiometryCurve(earside == Earside.Both ? Earside : earside);
            if (audiometryCurveData.IsReadOnly) return false;
            return audiometryCurveData.FirstOrDefault(n => n.Frequency == frequency && n.Level == level) != null;
        }

        public void DeletePoint(Point point, Earside earside, bool needControlToBeDown = false)
        {
            var deleteFrequency = RoundFrequency(point.X);
            var deleteLevel    = RoundLevel(point.Y);

            // As in StorePoint and CanDeletePoint, Earside.Both maps to the currently selected ear.
            var audiometryCurveData = GetCurrentAudiometryCurve(earside == Earside.Both ? Earside : earside);

            // The level must match too, so a click at the right frequency but at a different 5 dB
            // step deletes nothing.
            var audiometryDataPoint = audiometryCurveData?.FirstOrDefault(n => n.Frequency == deleteFrequency && n.Level == deleteLevel);

            if (audiometryDataPoint is not null) audiometryCurveData?.Remove(audiometryDataPoint);
            // A curve left with no points is removed from the data set. This includes an empty
            // curve that the lookup above has just created.
            if (audiometryCurveData?.Count == 0) DeleteCurve(audiometryCurveData);
        }

        internal void DeleteCurve(AudiometryCurveData audiometryCurveData)
        {
            DataSet?.Remove(audiometryCurveData);
        }

        /// <summary>
        /// An existing curve on the other ear with the same threshold type and the same transducer
        /// is replaced only after the user answers Yes. Answering No leaves both ears unchanged.
        /// The copy is a clone with its ear flipped, so later edits to one curve do not affect the
        /// other.
        /// </summary>
        private void CopyToOppositeEar(AudiometryCurveData audiometryCurveData)
        {
            var existingCurve = m_dataSet.FirstOrDefault(d => d != null && d.Earside == audiometryCurveData.Earside.Opposite() && d.ThresholdType == audiometryCurveData.ThresholdType && d.TransducerData?.Transducer == audiometryCurveData.TransducerData?.Transducer);
            if (existingCurve is not null)
            {
                if (SuiteProps.QuestionMessageBox("The ear already has a curve. Overwrite?", null, MessageBoxButton.YesNo))
                {
                    m_dataSet.Remove(existingCurve);
                    var curveToCopy = (AudiometryCurveData) audiometryCurveData.Clone();
                    curveToCopy.Earside = curveToCopy.Earside.Opposite();
                    m_dataSet.Add(curveToCopy);
                }
            }
            else
            {
                var curveToCopy = (AudiometryCurveData) audiometryCurveData.Clone();
                curveToCopy.Earside = curveToCopy.Earside.Opposite();
                m_dataSet.Add(curveToCopy);
            }
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels  => m_audiogramCurveViewModels;
        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_sessionOverlayController.OverlayAudiogramCurveViewModels;
        public IObservableCollection<TinnitusPoint>          TinnitusPoints              { get; private set; }

        public AudSettings AudSettings => m_audSettings;

        public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

        public AudiometryGeneralSettings AudiometryGeneralSettings => m_audSettings.AudiometryGeneralSettings;

        public ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel> LeftAudiogramLegends  => m_audiogramLegends[0];
        public ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel> RightAudiogramLegends => m_audiogramLegends[1];

        public CurveType CurveType
        {
            get => m_curveType;
            set => SetProperty(value, ref m_curveType);
        }

        public GeneralSettings GeneralSettings => m_generalSettings;

        #endregion
        #region IOpmScreenViewModel Members

        public override void Activate(bool loadDefaults = true)
        {
            // Relies on enum order: Both and any later value fall back to the configured default
            // ear, so point storage always has a single ear to target.
            if (Earside >= Earside.Both)
            { Earside = m_generalSettings.DefaultEarside; }

            base.Activate(loadDefaults);

            // The transducer of the first AC curve in the set is reused for new AC curves. Only
            // when no AC curve exists is the manager's default AC transducer used.
            var audiometryCurveData = m_dataSet?.Where(n => n.TransducerData?.Transducer?.Type == TransducerType.AC).OrderBy(n => n.TransducerData?.Transducer?.Type).FirstOrDefault();

            m_acTransducer = audiometryCurveData != null ? audiometryCurveData.TransducerData?.Transducer : m_transducerManager.GetTransducer(TransducerType.AC);

                // Re-resolves the data set from the first Aud session, creating and attaching an
                // empty one if that session has none.
                UpdateDataSet(null);
            m_filteredAudiogramCurveData.Update();
            // Side panels are built on the first activation only, so repeated activations do not
            // stack duplicate panels.
            if (SidePanels.Count == 0)
            {
                SidePanels.Add(new BaseSidePanel(new ControlsIcon(), new SimpleAudSidePanel(this)));
                SidePanels.Add(new BaseSidePanel(new Eye(), new ToneAudiometryOverlaysSidePanel(m_sessionOverlayController)));

                // The first panel, the simple-audiometry controls, is shown by default.
                ActiveSidePanel = m_sidePanels[0];
            }
        }

        #endregion
        #region Overridden Methods

        /// <summary>
        /// Removes the curves from the current set but keeps the set itself attached to its
        /// session.
        /// </summary>
        public override void ClearData()
        {
            m_dataSet?.Clear();
        }

        /// <summary>
        /// Curves that are not AudiometryCurveData reach the editor as null. The editor starts on
        /// the ear currently selected here.
        /// </summary>
        private void ShowDataEditor(ICurveData curveData = null)
        {
            var audiometryDataEditor = new AudiometryDataEditorViewModel(m_dataSet, curveData as AudiometryCurveData);
            audiometryDataEditor.SelectedEarside = Earside;
            SuiteProps.Dialog.ShowDialog(audiometryDataEditor);
        }
        
        public ICommand DeleteLegendItemCommand { get; }
        public ICommand CopyLegendItemToOppositeEarCommand { get; }
        public ICommand EditLegendItemDataCommand { get; }
        public ICommand EditLegendItemCommentsCommand { get; }

        /// <summary>
        /// Bound to the toggle in SwitchEarsideCommand's constructor lambda. Changing Earside
        /// changes which curve later clicks on the combined graph edit.
        /// </summary>
        public ManualCommand SwitchEarsideCommand { get; }

        protected override FrameworkElement GenerateView() => new SimpleAudTestView(this);

        #endregion
    }
}
