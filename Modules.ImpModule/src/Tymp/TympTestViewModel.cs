/*
 * Shows tympanometry curves for both ears by tying each ear's session data to a chain of view
 * collections. Each ear has a Tymp data set, which is converted into curve view models, which in
 * turn are converted into legend entries. A graph view model is kept for each ear, and one merged
 * collection exposes both ears' curves. UpdateDataSet finds or creates the Tymp entry in each
 * ear's session and points that ear's curve collection at it, or unbinds it when the session is
 * missing. Activate subscribes to session changes, binds both ears and reads each ear's starting
 * result type from its first curve. The per-ear result-type setters write the chosen type into
 * every curve's data.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings.Impedance;
using Common.Config.TestSettings;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Impedance.Tymp;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.ImpModule.Views.Tymp;

namespace Modules.ImpModule.ViewModels.Tymp
{
    public class TympTestViewModel : BaseTestViewModel, ITympDataViewModel, ILegendCommands
    {
        private readonly ImpViewModel m_impViewModel;
        private readonly TympSettings m_tympSettings;
        private readonly TympGraphViewModel[] m_graphViewModel = new TympGraphViewModel[NumberOfSides];
        /// <summary>
        /// Both ears' curve collections are placed into this one by SetCollection, and it is
        /// exposed as TympCurveViewModels.
        /// </summary>
        private readonly MergingObservableCollection<TympCurveViewModel> m_mergedTympCurveViewModels = new MergingObservableCollection<TympCurveViewModel>(false);
        private readonly IObservableCollection<TympCurveViewModel> m_overlayCurveViewModels = new Seldavex.MvvmTools.Collections.ObservableCollection<TympCurveViewModel>();
        /// <summary>
        /// Each collection starts with no base collection. UpdateDataSet later sets the ear's data
        /// set as its base, and each TympCurveData is wrapped in a TympCurveViewModel.
        /// </summary>
        private readonly ConverterObservableCollection<TympCurveData, TympCurveViewModel>[] m_tympCurveViewModels = new ConverterObservableCollection<TympCurveData, TympCurveViewModel>[NumberOfSides];
        /// <summary>
        /// This color pool is shared by the curve view models created for both ears. ClearData
        /// resets it.
        /// </summary>
        private readonly ColorPool m_colorPool = new ColorPool(NumberOfSides);
        private readonly TympDataSet[] m_dataSet = new TympDataSet[NumberOfSides];
        private readonly ConverterObservableCollection<TympCurveViewModel, BaseLegendViewModel>[] m_tympLegends = new ConverterObservableCollection<TympCurveViewModel, BaseLegendViewModel>[NumberOfSides];
        /// <summary>
        /// Slot 0 is the left ear and slot 1 is the right ear. Activate writes these fields
        /// directly, without going through the property setters.
        /// </summary>
        private readonly TympResultType[] m_tympResultType = new TympResultType[NumberOfSides];

        public TympTestViewModel(IModuleController moduleController, ImpViewModel impViewModel)
            : base(moduleController, TestId.Tymp, null, null)
        {
            m_impViewModel = impViewModel;
            m_tympSettings = m_impViewModel.ImpSettings.TympSettings;

            for (var i = 0; i < NumberOfSides; i++)
            {
                // The side is copied into a per-iteration local so that each converter lambda
                // keeps its own ear. Capturing i itself would give every lambda the value from the
                // end of the loop.
                var side = i.ToEarside();
                m_tympCurveViewModels[i] = new ConverterObservableCollection<TympCurveData, TympCurveViewModel>(null, n => new TympCurveViewModel(n, side, m_colorPool));
                m_mergedTympCurveViewModels.SetCollection(i, m_tympCurveViewModels[i]);
                m_graphViewModel[i] = new TympGraphViewModel(side, this, m_tympSettings);
                // Legends are built from the curve view models rather than from the raw data, so
                // each legend entry wraps the same curve object that the graph shows.
                m_tympLegends[i] = new ConverterObservableCollection<TympCurveViewModel, BaseLegendViewModel>(m_tympCurveViewModels[i], n => new BaseLegendViewModel(n, this), false);
            }

            // The parameter may be a curve view model or a legend item wrapping one. Anything else
            // is ignored.
            DeleteLegendItemCommand = new GenericManualCommand<object>(o =>
                {
                    if (o is TympCurveViewModel curveViewModel)
                    {
                        DeleteCurve(curveViewModel);
                    }
                    else
                    {
                        if (o is LegendItemViewModel legendItemViewModel && legendItemViewModel.CurveViewModel is TympCurveViewModel tympCurveViewModel)
                        {
                            DeleteCurve(tympCurveViewModel);
                        }
                    }
                });
        }

        /// <summary>
        /// This returns false when there is no curve, when the user declines, or when the ear has
        /// no set. Otherwise it returns the result of removing the curve's data from the ear's set.
        /// </summary>
        private bool DeleteCurve(TympCurveViewModel curveViewModel)
        {
            if (curveViewModel == null || !CanDeleteCurve(curveViewModel) || m_dataSet[curveViewModel.Earside.Index()] == null)
            {
                return false;
            }

            return m_dataSet[curveViewModel.Earside.Index()].Remove(curveViewModel.TympCurveData);
        }

        protected bool CanDeleteCurve(TympCurveViewModel curve)
        {
            // Holding Shift deletes without asking. Otherwise the question names the ear and the
            // curve description.
            return KeyboardHelper.IsShiftDown || SuiteProps.QuestionMessageBox($"{Resources.DeleteCurve}: {curve.Earside}, {curve.Description}" + "\n\n" + Resources.Continue_Question);
        }

        /// <summary>
        /// The ear's session must exist. If it does not, UpdateDataSet leaves the slot null and Add
        /// has no set to append to.
        /// </summary>
        public TympDataSet NewDataAvailable(Earside earside, TympCurveData data)
        {
            if (m_dataSet[earside.Index()] == null)
            {
                UpdateDataSet(earside);
            }
            m_dataSet[earside.Index()].Add(data);

            return m_dataSet[earside.Index()];
        }

        public ImpViewModel ImpViewModel => m_impViewModel;

        public TympGraphViewModel LeftGraphViewModel => m_graphViewModel[0];

        public TympGraphViewModel RightGraphViewModel => m_graphViewModel[1];

        public IObservableCollection<TympCurveViewModel> TympCurveViewModels => m_mergedTympCurveViewModels;

        public IObservableCollection<TympCurveViewModel> OverlayCurveViewModels => m_overlayCurveViewModels;

        public IObservableCollection<BaseLegendViewModel> LeftLegendViewModels => m_tympLegends[0];

        public IObservableCollection<BaseLegendViewModel> RightLegendViewModels => m_tympLegends[1];

        public IObservableCollection<TympCurveViewModel> LeftTympCurveViewModels => m_tympCurveViewModels[0];

        public IObservableCollection<TympCurveViewModel> RightTympCurveViewModels => m_tympCurveViewModels[1];

        public TympResultType RightTympResultType
        {
            get => m_tympResultType[1];
            // The loop and the notification run even when SetProperty finds the value unchanged.
            // As a result, every right curve's data ends up with the chosen type.
            set
            {
                SetProperty(value, ref m_tympResultType[1]);
                if (RightTympCurveViewModels != null)
                {
                    foreach (var curveViewModel in RightTympCurveViewModels)
                    {
                        if (curveViewModel.TympCurveData != null)
                        {
                            curveViewModel.TympCurveData.TympResultType = RightTympResultType;
                        }
                    }
                }
                // This notifies on the collection property so that bindings re-read the curves
                // whose data just changed.
                OnPropertyChanged(nameof(RightTympCurveViewModels));
            }
        }

        public TympResultType LeftTympResultType
        {
            get => m_tympResultType[0];
            // The left-ear counterpart of RightTympResultType's setter uses the same steps.
            set
            {
                SetProperty(value, ref m_tympResultType[0]);
                if (LeftTympCurveViewModels != null)
                {
                    foreach (var curveViewModel in LeftTympCurveViewModels)
                    {
                        if (curveViewModel.TympCurveData != null)
                        {
                            curveViewModel.TympCurveData.TympResultType = LeftTympResultType;
                        }
                    }
                }
                OnPropertyChanged(nameof(LeftTympCurveViewModels));
            }
        }

        private void OnImpViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ImpViewModel.LeftSession):
                    // The slot is nulled first so that UpdateDataSet looks up the Tymp entry in
                    // the new session instead of moving the old set into it.
                    m_dataSet[Earside.Left.Index()] = null;
                    UpdateDataSet(Earside.Left);

                    break;
                case nameof(ImpViewModel.RightSession):
                    m_dataSet[Earside.Right.Index()] = null;
                    UpdateDataSet(Earside.Right);

                    break;
            }
        }

        /// <summary>
        /// A null session refreshes both ears; otherwise only that session's ear is refreshed.
        /// </summary>
        public override void UpdateDataSet(ISession session = null)
        {
            if (session == null)
            {
                UpdateDataSet(Earside.Both);
            }
            else
            {
                UpdateDataSet(session.Earside);
            }
        }

        private void UpdateDataSet(Earside earside)
        {
            if (earside.IsLikeDualSide())
            {
                UpdateDataSet(Earside.Left);
                UpdateDataSet(Earside.Right);
            }
            else
            {
                var index = earside.Index();
                var session = m_impViewModel.Session?[index];
                if (session == null)
                {
                    m_dataSet[index] = null;
                    // Unbinding the converter here keeps the ear's curve list from pointing at a
                    // set that belongs to a session that is gone.
                    m_tympCurveViewModels[index].BaseCollection = null;
                }
                else
                {
                    // A cached set is reused, and it is re-added if the session does not contain
                    // it. Only when the session has no Tymp entry is a new empty set created and
                    // added.
                    if (m_dataSet[index] == null)
                    {
                        m_dataSet[index] = (TympDataSet)session.FirstOrDefault(n => n.TestId == TestId.Tymp);
                        if (m_dataSet[index] == null)
                        {
                            m_dataSet[index] = new TympDataSet();
                            session.Add(m_dataSet[index]);
                        }
                        else if (!session.Contains(m_dataSet[index]))
                            session.Add(m_dataSet[index]);
                    }
                    else if (!session.Contains(m_dataSet[index]))
                        session.Add(m_dataSet[index]);

                    // Rebinding happens on every path where the session exists, so the curves
                    // always reflect the set now in the slot.
                    m_tympCurveViewModels[index].BaseCollection = m_dataSet[index];
                }
            }
        }

        protected override IList<(string key, object value)> TelemetryMetrics
        {
            get
            {
                // No metrics are reported without a source. Otherwise a single pair is returned,
                // keyed "Tymp", with the source's name.
                if (m_impViewModel.ImpSource == null)
                {
                    return null;
                }
                else
                {
                    return new List<(string key, object value)>(1) { ("Tymp", m_impViewModel.ImpSource.Name) };
                }
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            // Returning early skips the base activation, a second subscription and the re-reading
            // of result types.
            if (IsActive)
            {
                return;
            }
            base.Activate(loadDefaults);

            m_impViewModel.PropertyChanged += OnImpViewModelPropertyChanged;
            UpdateDataSet(Earside.Both);

            // For example, with no left curves this gives Normal. With three curves it takes the
            // first curve's stored type. The field is written directly, so the other curves' data
            // is not rewritten and no property change is raised.
            m_tympResultType[0] = LeftTympCurveViewModels == null || LeftTympCurveViewModels.Count == 0 ? TympResultType.Normal : LeftTympCurveViewModels.FirstOrDefault().TympCurveData.TympResultType;
            m_tympResultType[1] = RightTympCurveViewModels == null || RightTympCurveViewModels.Count == 0 ? TympResultType.Normal : RightTympCurveViewModels.FirstOrDefault().TympCurveData.TympResultType;
        }

        public override void ClearData()
        {
            // These are the same set instances the sessions hold. After the slots are nulled,
            // UpdateDataSet fetches the now-empty sets again and rebinds the curve lists.
            m_dataSet[0]?.Clear();
            m_dataSet[1]?.Clear();
            m_dataSet[0] = m_dataSet[1] = null;

            UpdateDataSet(Earside.Both);

            // Colors are returned to the pool only after both ears' curves are gone.
            m_colorPool.Reset();
        }

        public ICommand DeleteLegendItemCommand { get; }

        public ICommand CopyLegendItemToOppositeEarCommand { get; }

        public ICommand EditLegendItemDataCommand { get; }

        public ICommand EditLegendItemCommentsCommand { get; }

        public GeneralSettings GeneralSettings => m_impViewModel.GeneralSettings;

        protected override ISetup GenerateSetup()
        {
            // The setup is built from the impedance module's tympanometry settings, which the
            // constructor captures once.
            return new BaseSetupViewModel(m_tympSettings, TestId.Tymp);
        }

        protected override FrameworkElement GenerateView()
        {
            return new TympView(this);
        }
    }
}
