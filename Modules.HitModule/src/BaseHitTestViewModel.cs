using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Hit;
using Cores.Hit;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels.Common;
using Common.Config.TestSettings;

namespace Modules.HitModule.ViewModels
{
	internal abstract class BaseHitTestViewModel : BaseTestViewModel
	{
		#region Private and protected fields

		/// <summary>
		/// Holds one colour pool per ear. Index 0 is the left ear and 1 is the right, matching
		/// Earside.Index() and the two-entry arrays below.
		/// </summary>
		private readonly ColorPool           m_colorPool = new ColorPool(2);
		private          string              m_informationText;
		private          bool                m_useDualPlot;

		protected readonly HitModuleViewModel                               m_hitModuleViewModel;
		protected readonly IHitTestViewModel                                m_hitTestViewModel;
		protected          bool                                             m_isRunning;
		protected          bool                                             m_autoRun;
		protected readonly TestId                                           m_testId;
		protected          bool                                             m_autoStop;
		protected          int                                              m_level;
		protected          int                                              m_frequency;
		protected          Color?                                           m_liveColor;
		protected readonly IHitCurveData                                    m_liveCurveData;
		protected          IHitCurveViewModel                               m_liveOutputCurve;
		protected readonly IObservableCollection<IHitCurveViewModel>        m_liveHitCurves  = new AsyncObservableCollection<IHitCurveViewModel>();
		/// <summary>
		/// Holds one data set per ear, indexed by Earside.Index(). An entry is null until a curve
		/// is added or the session supplies one.
		/// </summary>
		protected readonly HitDataSet<IHitCurveData>[]                      m_dataSet        = new HitDataSet<IHitCurveData>[2];
		private readonly   ConverterObservableCollection<IHitCurveData, IHitCurveViewModel>[] m_visibleHitCurveConverters;
		protected readonly MergingObservableCollection<IHitCurveViewModel>        m_visibleHitCurves;
		protected readonly ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel>[] m_graphLegendViewModels;

		#endregion /Private and protected fields

		public BaseHitTestViewModel(HitModuleViewModel hitModuleViewModel, IHitTestViewModel hitTestViewModel, TestId testId)
				: base(hitModuleViewModel.ModuleController, testId)
		{
			m_hitModuleViewModel = hitModuleViewModel;
			m_hitTestViewModel = hitTestViewModel;
			m_testId = testId;
			m_name = EnumLocalizationConverter.Convert(m_testId);

			// Each converter turns one ear's data set into curve view models. The base collections
			// are null here, because m_dataSet is still empty at this point. UpdateDataSet or
			// CreateDataSet sets them later.
			m_visibleHitCurveConverters = new[]
			{
				new ConverterObservableCollection<IHitCurveData, IHitCurveViewModel>(GetDataSet(Earside.Left), curveData => CreateCurveViewModel(Earside.Left, curveData)),
				new ConverterObservableCollection<IHitCurveData, IHitCurveViewModel>(GetDataSet(Earside.Right), curveData => CreateCurveViewModel(Earside.Right, curveData))
			};
			m_visibleHitCurves = new MergingObservableCollection<IHitCurveViewModel>(m_visibleHitCurveConverters);
			// The handlers must be attached to the per-ear converters, not to the merged
			// collection. The sender is what tells the handler which ear's colour pool to use.
			m_visibleHitCurveConverters[0].CollectionChanged += OnAllVisibleCurvesCollectionChanged;
			m_visibleHitCurveConverters[1].CollectionChanged += OnAllVisibleCurvesCollectionChanged;
			m_liveHitCurves.CollectionChanged += OnAllVisibleCurvesCollectionChanged;

			m_graphLegendViewModels = new[]
			{
				new ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel>(m_visibleHitCurveConverters[0],
						cvm => new HitLegendViewModel(cvm, new Command(DeleteLegendCurveViewModel))),
				new ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel>(m_visibleHitCurveConverters[1],
						cvm => new HitLegendViewModel(cvm, new Command(DeleteLegendCurveViewModel)))
			};

			// The call order matters, and abstract or virtual members run before any derived
			// constructor body. InitCurveType runs before the live curve view model is created,
			// and PresetTestDefaults reads HitTest, so overrides must not depend on derived fields
			// set in their own constructors.
			InitCurveType();
			m_liveCurveData = CreateLiveCurveData();
			// The cast to object compares the reference only, bypassing any overloaded == on the
			// curve data type.
			if (m_liveCurveData != null)
			{
				CreateLiveCurveViewModels(m_liveCurveData);
			}
			PresetTestDefaults();
		}

		#region Abstract members

		/// <summary>
		/// The HIT test core of this view model.
		/// </summary>
		public abstract IHitTest HitTest { get; }

		/// <summary>
		/// Creates the live curve data.
		/// </summary>
		/// <returns> The live curve data, or null if not used. </returns>
		protected abstract IHitCurveData CreateLiveCurveData();

		/// <summary>
		/// Creates a curve view model for the given curve data.
		/// </summary>
		/// <param name="earside">   Earside of the curve. </param>
		/// <param name="curveData"> Curve data. </param>
		/// <returns> The curve view model. </returns>
		protected abstract IHitCurveViewModel CreateCurveViewModel(Earside earside, IHitCurveData curveData);

		/// <summary>
		/// The graph view models.
		/// </summary>
		public abstract IList<IHitGraphViewModel> GraphViewModels { get; }

		///////////////////////////////////////////////////////////////////////////////////////////
		#endregion /Abstract members

		#region Properties

		/// <inheritdoc />
		public override IEarsideController EarsideController => m_hitModuleViewModel.EarsideController;

		/// <summary>
		/// HIT module view model.
		/// </summary>
		public HitModuleViewModel HitModuleViewModel => m_hitModuleViewModel;

		/// <summary>
		/// HIT control.
		/// </summary>
		protected HitControl HitControl => m_hitModuleViewModel.HitControl;

		/// <summary>
		/// HIT core.
		/// </summary>
		protected IHitCore HitCore => HitControl.HitCore;

		/// <summary>
		/// Gets the HIT target view model.
		/// </summary>
		protected virtual IHitTargetViewModel HitTargetViewModel => null;

		/// <summary>
		/// Initializes the curve type.
		/// </summary>
		protected virtual void InitCurveType()
		{}

		/// <summary>
		/// Toggles between the audiogram/live output curve types.
		/// </summary>
		public virtual void ToggleCurveType()
		{}

		/// <summary>
		/// The graph view model to use.
		/// </summary>
		public IHitGraphViewModel GraphViewModel => GraphViewModels[SupportDualGraph ? (int)Earside : 0];

		/// <summary>
		/// True to support dual graphs.
		/// </summary>
		public virtual bool SupportDualGraph => GraphViewModels.Count > 1;

		/// <summary>
		/// Gets or set whether to use dual-plot for the live output curves.
		/// </summary>
		public virtual bool UseDualPlot
		{
			get => m_useDualPlot;
			set => SetProperty(value, ref m_useDualPlot);
		}

		/// <summary>
		/// Graph legend view models.
		/// </summary>
		public virtual ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel> GraphLegendViewModels => m_graphLegendViewModels[Earside.Index()];

		/// <summary>
		/// Left graph legend view models.
		/// </summary>
		public ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel> LeftGraphLegendViewModels => m_graphLegendViewModels[0];

		/// <summary>
		/// Right graph legend view models.
		/// </summary>
		public ConverterObservableCollection<IHitCurveViewModel, HitLegendViewModel> RightGraphLegendViewModels => m_graphLegendViewModels[1];

		/// <summary>
		/// HIT settings.
		/// </summary>
		protected HitSettings HitSettings => m_hitModuleViewModel.HitSettings;

		/// <summary>
		/// HIT test settings.
		/// </summary>
		protected HitTestSettings HitTestSettings => HitSettings.HitTestSettings;

		/// <summary>
		/// General HIT settings.
		/// </summary>
		protected GeneralHitSettings GeneralHitSettings => m_hitModuleViewModel.GeneralHitSettings;

		/// <summary>
		/// General settings, common to all modules.
		/// </summary>
		public GeneralSettings GeneralSettings => m_hitModuleViewModel.GeneralSettings;

		///////////////////////////////////////////////////////////////////////////////////////////
		#endregion /Properties

		#region Event handlers

		/// <summary>
		/// Called when a HIT curve is added or removed.
		/// </summary>
		/// <param name="sender"> From the underlying collection (live curves or visible curves). </param>
		/// <param name="args">   Args. </param>
		private void OnAllVisibleCurvesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			bool isLive = (sender == m_liveHitCurves);
			// Curves from the session data sets take the pool of their own converter: index 1 for
			// the right converter, otherwise 0. Live curves take the pool of the current earside
			// instead.
			int poolIndex = isLive ? Earside.Index() : ((sender == m_visibleHitCurveConverters[1]) ? 1 : 0);
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddCurveViewModels(null);
					return;

				case NotifyCollectionChangedAction.Remove:
					ReleaseCurveViewModels();
					return;

				case NotifyCollectionChangedAction.Replace:
					ReleaseCurveViewModels();
					AddCurveViewModels(null);
					return;

				case NotifyCollectionChangedAction.Reset:
					ReleaseCurveViewModels();
					// A Reset carries no NewItems, so the sender collection itself is walked to
					// re-colour every current item. The live collection is not cast here on
					// purpose, since its curves are skipped once a live colour is set.
					AddCurveViewModels(sender as IObservableCollection<IHitCurveViewModel>);
					return;

					// args.Action is Move -> no change.
			}

			/// <summary>
			/// Add HIT curve view models for newly added HIT curves.
			/// </summary>
			void AddCurveViewModels(IEnumerable newItems)
			{
				if (newItems is null)
				{
					newItems = args.NewItems;
				}
				if (newItems is null)
				{
					return;
				}

				foreach (var o in newItems)
				{
					if (o is not IHitCurveViewModel cvm)
					{
						continue;
					}
					
					if (isLive)
					{
						// Only the first live curve after a stop takes a colour. Stop resets
						// m_liveColor to null, so the next run peeks a fresh colour from the pool.
						if (!m_liveColor.HasValue)
						{
							// Provide an initial color to the live out put curve by peeking into the color pool.
							// Reserve it once the curve is added to the graph.
							// This way, a new live curve will re-use the color of the old, non-complete curve, while keeping it.
							m_liveColor = GetLiveCurveColor();
							cvm.Color = m_liveColor;
						}
						// This returns from the whole method after the first live curve view
						// model. Later items in the same batch get no colour here, and live curves
						// never lock a colour in the pool.
						return;
					}

					// A curve that already has a colour locks it, so the pool will not hand that
					// colour to another curve on the same ear.
					if (cvm.Color is not null)
					{
						m_colorPool.LockColor(poolIndex, (Color)cvm.Color, cvm, sender);
					}
					else if (m_liveColor is not null)
					{
						// Use the color from the current live curve
						m_colorPool.LockColor(poolIndex, (Color)m_liveColor, cvm, sender);
						cvm.Color = m_liveColor;
					}
					else
					{
						// Provide a color from the color pool the view model doesn't have one
						cvm.Color = m_colorPool.GetColor(poolIndex, cvm, sender);
					}
				}
			}

			/// <summary>
			/// Remove HIT curve view models of removed HIT curves.
			/// </summary>
			void ReleaseCurveViewModels()
			{
				if (isLive)
				{
					// Do not release the live output curve
					return;
				}
							
				if (args.OldItems is null)
				{
					// Without OldItems, as after a Reset, the whole pool of this ear is released
					// before the curves are re-added and re-locked.
					m_colorPool.ReleaseColor(poolIndex);
					return;
				}
				
				foreach (var o in args.OldItems)
				{
					var cvm = o as IHitCurveViewModel;
					if (cvm is null)
					{
						continue;
					}

					m_colorPool.ReleaseColor(poolIndex, cvm);
				}
			}
		}

		/// <summary>
		/// Deletes the HIT curve associated with the given legend item.
		/// </summary>
		/// <param name="o"> Either HitCurveViewModel or LegendItemViewModel. </param>
		private void DeleteLegendCurveViewModel(object o)
		{
			var cvm = o as IHitCurveViewModel;
			if (cvm is not null)
			{
				DeleteCurve(cvm);
				return;
			}

			var vm = o as LegendItemViewModel;
			if (vm is null)
			{
				return;
			}
			
			if (vm.CurveViewModel is IHitCurveViewModel hitCurveVm)
			{
				DeleteCurve(hitCurveVm);
			}
		}

		/// <summary>
		/// Called from HIT test VM when a property changes.
		/// </summary>
		/// <param name="sender"> Event sender. </param>
		/// <param name="args">   Event args. </param>
		private void OnHitTestViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(m_hitTestViewModel.Level):
					OnLevelChanged(m_hitTestViewModel.Level);
					break;

				case nameof(m_hitTestViewModel.Frequency):
					OnFrequencyChanged(m_hitTestViewModel.Frequency);
					break;

				case nameof(m_hitTestViewModel.HitSignalType):
					OnSignalTypeChanged(m_hitTestViewModel.HitSignalType);
					break;
			}
		}

		/// <summary>
		/// Called from test core when a property changes.
		/// </summary>
		/// <param name="sender"> Event sender. </param>
		/// <param name="args">   Event args. </param>
		private void OnTestPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (!IsActive)
			{
				return;
			}

			switch (args.PropertyName)
			{
				// When the core stops on its own, the view model is stopped too. Stop returns at
				// once if it is already stopped, so a Stop started here does not repeat the work.
				case nameof(HitTest.IsRunning):
					if (!HitTest.IsRunning)
					{
						// Stopped when finished
						Stop();
					}
					return;

				case nameof(HitTest.TestState):

					// The result is saved before the state change is announced, so listeners
					// reacting to Complete already find the saved data.
					if (TestState == HitTestState.Complete)
					{
						SaveTestResult();
					}

					OnPropertyChanged(nameof(TestState));
					OnPropertyChanged(nameof(TestStatusText));
					switch (TestState)
					{
						case HitTestState.CannotReachLevel:
							InformationText = global::Common.Localization.Properties.Resources.CannotReachLevel;
							break;

						case HitTestState.TooMuchNoise:
							InformationText = global::Common.Localization.Properties.Resources.TooMuchNoise;
							break;
					}
					break;

				case nameof(HitTest.TestProgress):
					OnPropertyChanged(nameof(TestProgress));
					break;
			}
		}

		/// <summary>
		/// Called from HIT module VM when a property changes.
		/// </summary>
		/// <param name="sender"> Event sender. </param>
		/// <param name="args">   Event args. </param>
		private void OnHitModuleViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(m_hitModuleViewModel.Earside):
					Stop();
					// On a single graph the one graph follows the earside and its data set is
					// reloaded. Dual graphs already show both ears, so only the running test is
					// stopped.
					if (!SupportDualGraph)
					{
						GraphViewModel.Earside = m_hitModuleViewModel.Earside;
						UpdateDataSet();
					}
					break;

				case nameof(m_hitModuleViewModel.HitCore):
					// This event is not relevant for this module
					break;
			}
		}
		
		///////////////////////////////////////////////////////////////////////////////////////////
		#endregion /Event handlers
		
		#region Collection of HIT curves

		/// <summary>
		/// The collection of all visible curves in the current graph - used for auto level calculation.
		/// </summary>
		public virtual IObservableCollection<IHitCurveViewModel> VisibleHitCurves => m_visibleHitCurves;

		/// <summary>
		/// All the live curves. May consist of multiple curves.
		/// </summary>
		public virtual IObservableCollection<IHitCurveViewModel> LiveHitCurves => m_liveHitCurves;
		
		///////////////////////////////////////////////////////////////////////////////////////////
		#endregion /Collection of HIT curves
		#region Methods

		protected virtual void CreateLiveCurveViewModels(IHitCurveData liveCurveData)
		{
			if (liveCurveData is not null)
			{
				m_liveOutputCurve = CreateCurveViewModel(Earside, liveCurveData);
			}
		}
		
		/// <summary>
		/// Gets the HitDataSet of the testId and Earside from the session.
		/// </summary>
		/// <param name="testId">  TestId to look up. </param>
		/// <param name="earside"> Earside to use. Null to use the current. </param>
		/// <returns> The HitDataSet of the testId and Earside from the session. </returns>
		protected HitDataSet<IHitCurveData> GetDataSet(TestId testId, Earside? earside = null)
			=> (HitDataSet<IHitCurveData>)m_hitModuleViewModel.Session[(earside ?? Earside).Index()].FirstOrDefault(n => n.TestId == testId);

		/// <summary>
		/// Gets the local HitDataSet of the given earside.
		/// </summary>
		/// <param name="earside"> Earside to get. </param>
		/// <returns> The local HitDataSet of the given earside. </returns>
		protected HitDataSet<IHitCurveData> GetDataSet(Earside earside)
			=> m_dataSet[earside.Index()];

		/// <summary>
		/// The HitDataSet that is used by this module.
		/// </summary>
		protected HitDataSet<IHitCurveData> DataSet => m_dataSet[Earside.Index()];

		/// <summary>
		/// Updates the active earside from the session.
		/// </summary>
		private void UpdateDataSet(Earside earside, TestId? testId)
		{
			var earsideIndex = earside.Index(); 
			// A missing session for this ear clears the local set. The converter then gets a null
			// base collection, and that ear's curves disappear.
			if (m_hitModuleViewModel.Session[earsideIndex] is null)
			{
				m_dataSet[earsideIndex] = null;
			}
			else
			{
				m_dataSet[earsideIndex] = (HitDataSet<IHitCurveData>)m_hitModuleViewModel.Session[earsideIndex].FirstOrDefault(n => n.TestId == (testId ?? TestId));
			}

			// Swapping the base collection raises the converter's change events, and these
			// re-colour the curves through the handler.
			m_visibleHitCurveConverters[earsideIndex].BaseCollection = m_dataSet[earsideIndex];

			if (SupportDualGraph)
			{
				// With dual graphs each ear has its own legend property. Otherwise the single
				// GraphLegendViewModels property, which follows Earside, is refreshed.
				OnPropertyChanged(earside.IsLeft() ? nameof(LeftGraphLegendViewModels) : nameof(RightGraphLegendViewModels));
				return;
			}

			OnPropertyChanged(nameof(GraphLegendViewModels));
		}
		/// <summary>
		/// Updates both earsides from the session.
		/// </summary>
		protected virtual void UpdateDataSet(TestId? testId = null)
		{
			if (SupportDualGraph)
			{
				UpdateDataSet(Earside.Left, testId);
				UpdateDataSet(Earside.Right, testId);
			}
			else
			{
				UpdateDataSet(Earside, testId);
			}
		}

		/// <summary>
		/// Creates the local HitDataSet if required (and adds it to the session).
		/// </summary>
		/// <param name="earside"> Earside to use. Null to use the current. </param>
		protected virtual void CreateDataSet(Earside? earside = null)
		{
			int earsideIndex = (earside ?? Earside).Index();
			// The data set is created lazily and only once per ear. It is added to the session and
			// wired to the converter in the same step, so all three stay in step.
			if (m_dataSet[earsideIndex] is null)
			{
				m_dataSet[earsideIndex] = new HitDataSet<IHitCurveData>(TestId)
				{
					HitCalibrationConditions = CreateCalibrationConditions()
				};
				// This assumes a session list exists for this ear. UpdateDataSet allows it to be
				// null, but this path does not check.
				m_hitModuleViewModel.Session[earsideIndex].Add(m_dataSet[earsideIndex]);
				m_visibleHitCurveConverters[earsideIndex].BaseCollection = m_dataSet[earsideIndex];
			}
		}
		
		///<inheritdoc />
		public override bool CanClearData => m_dataSet.Any(d => d?.HasData == true);

		/// <inheritdoc />
		public override void ClearData()
		{
			for (int i = 0; i < 2; ++i)
			{
				if (m_dataSet[i] is not null)
				{
					// The set is removed from its session before it is cleared, so the session no
					// longer holds the set. Clearing raises the converter events that release the
					// pool colours.
					m_dataSet[i].Session?.Remove(m_dataSet[i]);
					m_dataSet[i].Clear();
					m_dataSet[i] = null;
				}
			}
		}

		/// <summary>
		/// Creates the calibration conditions from the HIT core.
		/// </summary>
		protected HitCalibrationConditions CreateCalibrationConditions()
			=> new HitCalibrationConditions
			{
				DeviceSerial = HitCore.HitCalibration.GetDeviceSerial(),
				CalibrationTime = HitCore.HitCalibration.GetCalibrationTime()
			};

		/// <summary>
		/// Add the given curve to the local HitDataSet.
		/// </summary>
		/// <param name="curve"> Curve to add. </param>
		protected virtual void AddCurve(IHitCurveViewModel curve)
		{
			if (curve is null)
			{
				return;
			}

			// A curve's data goes into the data set of the curve's own ear, which may differ from
			// the current Earside.
			if (GetDataSet(curve.Earside) is null)
			{
				CreateDataSet(curve.Earside);
			}
			GetDataSet(curve.Earside).Add(curve.HitCurveData);
		}

		/// <summary>
		/// Removes the given curve from the local HitDataSet.
		/// </summary>
		/// <param name="curve"> Curve to delete. </param>
		protected virtual void DeleteCurve(IHitCurveViewModel curve)
		{
			if (curve is null)
			{
				return;
			}

			curve.IsHighlighted = false;
			// Holding Ctrl removes every curve of that ear instead of only the chosen one.
			if (KeyboardHelper.IsCtrlDown)
			{
				// This assumes the ear's data set exists. A legend curve can only come from an
				// existing set.
				GetDataSet(curve.Earside).Clear();
			}
			else
			{
				GetDataSet(curve.Earside).Remove(curve.HitCurveData);
			}
		}

		protected virtual void PresetTestDefaults()
		{
			if (HitTest is IHitTestFrequency ftVm)
			{
				m_frequency = ftVm.Frequency;
			}
			int? defaultLevel = DefaultLevel;
			if (defaultLevel is not null)
			{
				m_level = defaultLevel.Value;
			}
		}

		/// <summary>
		/// The curve type a test starts with.
		/// </summary>
		protected virtual HitCurveType DefaultCurveType => default;

		/// <summary>
		/// Stamps the standard, signal, level, frequency (of a test that has one) and hearing aid of
		/// the run into the conditions of a curve.
		/// </summary>
		protected virtual void SetDataConditions(HitDataConditions conditions)
		{
			conditions.Standard = GeneralHitSettings.Standard;
			conditions.SignalType = m_hitTestViewModel.HitSignalType;
			conditions.Level = m_level;
			conditions.Frequency = IsFixedFrequency ? null : m_frequency;
			conditions.HearingAidInfo = (HearingAidInfo)m_hitModuleViewModel.HearingAidInfo?.Clone();
		}

		protected virtual int? DefaultLevel
		{
			get
			{
				if (HitTest is not IHitTestLevel vm)
				{
					return null;
				}
				// The core level is fractional. It is rounded to the nearest integer with halves
				// away from zero, so 42.5 gives 43 and -42.5 gives -43.
				return (int)Math.Round(vm.Level, MidpointRounding.AwayFromZero);
			}
		}

		public virtual bool CanStart => true;

		/// <summary>
		/// Prepares for start of test.
		/// </summary>
		/// <param name="autoStop"> False to start a manual test. </param>
		/// <returns> True if it's OK to start. </returns>
		protected virtual bool PrepareStart(bool autoStop)
		{
			if (HitTest is IHitTestSignal vm)
			{
				vm.SignalType = m_hitTestViewModel.HitSignalType;
			}

			// The live data handler is attached only when not already running, so a repeated Start
			// does not subscribe twice. Stop detaches it.
			if (!IsRunning)
			{
				// Start live data subscription
				if (HitTest is IHitTestLiveData ldVm)
				{
					ldVm.LiveDataReady += OnLiveDataReady;
				}
			}

			// If there is another live output curve showing, clear it
			if (m_liveOutputCurve is not null)
			{
				// Clearing the colour lets the old live output curve be drawn without the pool
				// colour of the previous run.
				m_liveOutputCurve.Color = null;
			}

			return true;
		}

		/// <inheritdoc />
		public virtual bool Start(bool autoStop = true)
		{
			// PrepareStart always runs, even when the test is already running, so the signal type
			// is pushed to the core on every Start.
			InformationText = null;
			if (!PrepareStart(autoStop))
			{
				return false;
			}

			if (m_isRunning)
			{
				return true;
			}
			IsRunning = true;

			// The current level and frequency are stamped into the live curve conditions when a
			// run starts.
			if (m_liveCurveData is not null)
			{
				SetDataConditions(m_liveCurveData.Conditions);
			}
			return true;
		}
		
		/// <inheritdoc />
		public virtual void Stop()
		{
			if (!m_isRunning)
			{
				return;
			}

			IsRunning = false;

			// Stop live data subscription
			if (HitTest is IHitTestLiveData lmVm)
			{
				lmVm.LiveDataReady -= OnLiveDataReady;
			}

			OnStopped();

			// The live curves are cleared after OnStopped has cleared the contents of each one.
			// The live colour is reset so the next run peeks again.
			m_liveHitCurves.Clear();
			m_liveColor = null;
		}

		/// <inheritdoc />
		public bool AutoRun
		{
			get => m_autoRun;
			set => SetProperty(value, ref m_autoRun);
		}

		/// <summary>
		/// Called when the test has been stopped.
		/// </summary>
		protected virtual void OnStopped()
		{
			foreach (var cvm in m_liveHitCurves)
			{
				cvm.Clear();
			}
		}

		/// <summary>
		/// Initiates the VM for usage. Called when selected.
		/// </summary>
		/// <param name="loadDefaults"> True to load default settings. </param>
		public override void Activate(bool loadDefaults = false)
		{
			if (m_isActive)
			{
				return;
			}

			InformationText = null;

			base.Activate(loadDefaults);

			// Unsubscribing before subscribing keeps each handler attached only once, even if a
			// call pairs up wrongly.
			m_hitModuleViewModel.PropertyChanged -= OnHitModuleViewModelPropertyChanged;
			m_hitModuleViewModel.PropertyChanged += OnHitModuleViewModelPropertyChanged;
			m_hitTestViewModel.PropertyChanged -= OnHitTestViewModelPropertyChanged;
			m_hitTestViewModel.PropertyChanged += OnHitTestViewModelPropertyChanged;

			UpdateDataSet();
			// Subscribe to test core events
			HitControl.TestPropertyChanged += OnTestPropertyChanged;
		}

		/// <summary>
		/// Unregisters to changes.
		/// </summary>
		public override void Deactivate(bool resetTest = true)
		{
			// Stop must run while the view model is still active, before base.Deactivate.
			if (!IsActive)
			{
				return;
			}

			Stop();
			base.Deactivate(resetTest);

			m_hitModuleViewModel.PropertyChanged -= OnHitModuleViewModelPropertyChanged;
			m_hitTestViewModel.PropertyChanged -= OnHitTestViewModelPropertyChanged;

			// Unsubscribe from test core events
			HitControl.TestPropertyChanged -= OnTestPropertyChanged;
		}

		/// <summary>
		/// Aborts the test and resets the test counter.
		/// </summary>
		public virtual void Reset()
		{
			HitCore.Reset();
			UpdateProgress();
		}

		/// <summary>
		/// True when the test can be saved to the session.
		/// </summary>
		protected virtual bool CanSave()
			=> HitCore.ResultData?.Points?.Length > 0;
		
		/// <summary>
		/// Saves the result data.
		/// </summary>
		protected virtual void SaveTestResult()
		{}

		/// <summary>
		/// Updates the progress bar.
		/// </summary>
		protected void UpdateProgress()
		{
			OnPropertyChanged(nameof(TestProgress));
		}

		public IPrecalibrationControl Precalibrator => (HitTest as IHitTestPrecalibrator)?.Precalibrator;

		/// <inheritdoc />
		public bool IsPrecalibrationSupported => (Precalibrator is not null);

		/// <inheritdoc />
		public virtual bool IsLevelFixed => (HitTest is not IHitTestLevel);

		/// <inheritdoc />
		public virtual bool IsSignalFixed => (HitTest is not IHitTestSignal);

		/// <inheritdoc />
		public virtual bool IsFixedFrequency => (HitTest is not IHitTestFrequency);

		/// <summary>
		/// True to support MSC.
		/// </summary>
		public bool SupportMsc => HitTest is IHitTestMsc;

		/// <summary>
		/// Test state.
		/// </summary>
		public HitTestState TestState
		{
			// Both the getter and the setter go straight to the core, so the view model keeps no
			// copy of the state.
			get => HitTest.TestState;
			set
			{
				if (HitTest.TestState == value)
				{
					return;
				}

				HitTest.TestState = value;
				OnPropertyChanged(nameof(TestStatusText));
			}
			
		}

		/// <summary>
		/// Gets the test status text.
		/// </summary>
		public string TestStatusText
			=> TestState switch
			{
				HitTestState.Ready => (HitCore.Hardware?.Device?.IsSimulated ?? true) ? global::Common.Localization.Properties.Resources.DisconnectedString : global::Common.Localization.Properties.Resources.ReadyToTest,
				HitTestState.CalibratingLevel => global::Common.Localization.Properties.Resources.AdjustingLevel,
				HitTestState.Measuring => global::Common.Localization.Properties.Resources.Measuring,
				HitTestState.Complete => string.Empty,
				_ => string.Empty
			};

		/// <summary>
		/// Information text.
		/// </summary>
		public string InformationText
		{
			get => m_informationText;
			set => SetProperty(value, ref m_informationText);
		}

		///<inheritdoc />
		public virtual bool IsRunning
		{
			get => m_isRunning;
			set => SetProperty(value, ref m_isRunning);
		}

		/// <inheritdoc />
		public bool IsAutoStop
		{
			get => m_autoStop;
			set => SetProperty(value, ref m_autoStop);
		}

		/// <inheritdoc />
		public double TestProgress => HitTest.TestProgress;

		/// <inheritdoc />
		public virtual int MinLevel => 0;

		/// <inheritdoc />
		public virtual int MaxLevel => 90;

		/// <inheritdoc />
		public virtual int Level
		{
			get => m_level;
			set => SetProperty(value, ref m_level);
		}

		/// <inheritdoc />
		public virtual int Frequency
		{
			get => m_frequency;
			set => SetProperty(value, ref m_frequency);
		}

		protected virtual void OnLevelChanged(int level)
		{
			// The field is set directly to avoid raising Level again. The value is then pushed to
			// the core and the live conditions.
			m_level = level;

			if (HitTest is IHitTestLevel vm)
			{
				vm.Level = m_level;
			}

			if (m_liveCurveData is not null)
			{
				m_liveCurveData.Conditions.Level = m_level;
			}
		}

		protected virtual void OnFrequencyChanged(int frequency)
		{
			m_frequency = frequency;
			if (m_liveCurveData is not null)
			{
				m_liveCurveData.Conditions.Frequency = frequency;
			}
		}

		protected virtual void OnSignalTypeChanged(HitSignalType signalType)
		{}

		/// <summary>
		/// Called when live data has been received.
		/// </summary>
		/// <param name="points"> New live data. </param>
		protected virtual void OnLiveDataReady(ProbePoint[] points)
		{
			// Live points are stored only when the live data is probe curve data. Any other type
			// ignores them here.
			if (m_liveCurveData is HitProbeCurveData lcd)
			{
				lcd.Points = points;
			}
		}

		/// <summary>
		/// Gets the color to use for the live curve.
		/// </summary>
		/// <returns> The color to use for the live curve. </returns>
		protected virtual Color GetLiveCurveColor()
			=> m_colorPool.PeekColor(Earside.Index());

		#endregion /Methods
	}
}
