/*
 * Keeps one ear's equalizer in step with an MHA gain curve. Whenever the assigned curve's point
 * list changes, or any point raises a property change, the points are turned into frequency/gain
 * pairs and passed to the wrapped EqualizationCalculator. The calculator's divisor follows the MHA
 * simulation mode and is refreshed when the settings report a "SimulationMode" change. Update
 * re-applies the equalizer without recalculating it.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Simulators.Mha;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Modules.HlsMhaModule.Common;

namespace Modules.HlsMhaModule.ViewModels.Mha
{
	public class MhaEqualizationCalculator
	{
		private readonly EqualizationCalculator m_calculator;
		private MhaGainCurveViewModel m_gainCurveViewModel;
		private CollectionElementPropertyObserver<MhaGainPoint> m_collectionElementObserver;
		private readonly MhaSettings m_mhaSettings;

		public MhaEqualizationCalculator(IPlaybackControl playbackControl, Earside earside, MhaSettings mhaSettings)
		{
			m_mhaSettings = mhaSettings;
			m_mhaSettings.PropertyChanged += OnMhaSettingsPropertyChanged;
			m_calculator = new EqualizationCalculator(EqMode.Mha, playbackControl, earside)
			{
				Divisor = m_mhaSettings.SimulationMode.MhaDivisor()
			};
			// The equalizer is applied once at construction, before any gain curve is assigned.
			m_calculator.SetEqualizer();
		}

		public void Update()
		{
			m_calculator.SetEqualizer();
		}

		private void OnMhaSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "SimulationMode")
			{
				m_calculator.Divisor = m_mhaSettings.SimulationMode.MhaDivisor();
			}
		}

		public MhaGainCurveViewModel GainCurveViewModel
		{
			get => m_gainCurveViewModel;
			set
			{
				// Assigning the same curve again keeps the existing subscriptions and skips
				// recalculation.
				if (m_gainCurveViewModel == value)
					return;

				// Unhooks the old curve's list handler and disposes its element observer, so edits
				// to the old curve no longer trigger recalculation.
				if (m_gainCurveViewModel != null)
				{
					m_gainCurveViewModel.Points.CollectionChanged -= OnGainPointsCollectionChanged;
					m_collectionElementObserver.Dispose();
					m_collectionElementObserver = null;
				}

				m_gainCurveViewModel = value;

				if (m_gainCurveViewModel != null)
				{
					m_gainCurveViewModel.Points.CollectionChanged += OnGainPointsCollectionChanged;
					m_collectionElementObserver = new CollectionElementPropertyObserver<MhaGainPoint>(m_gainCurveViewModel.Points,
					                                                                          OnCollectionElementChanged);
				}

				// Runs on every real change, including a change to null, which leads to
				// Calculate(null).
				CalculateEqualizer();
			}
		}

		public bool IsSimulating
		{
			get => m_calculator.IsSimulating;
			set => m_calculator.IsSimulating = value;
		}

		private void OnGainPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			CalculateEqualizer();
		}

		private void OnCollectionElementChanged(object sender, PropertyChangedEventArgs args)
		{
			CalculateEqualizer();
		}

		private void CalculateEqualizer()
		{
			// A missing curve, a missing point list or an empty list (e.g. 0 points) all pass null
			// rather than an empty array.
			if (m_gainCurveViewModel?.Points == null || m_gainCurveViewModel.Points.Count == 0)
			{
				m_calculator.Calculate(null);
				return;
			}
			// Each point keeps its order and maps Frequency to frequency and Gain to level, e.g.
			// (1000 Hz, 20) becomes GainPoint(1000, 20).
			m_calculator.Calculate(m_gainCurveViewModel?.Points.Select(p => new GainPoint(p.Frequency, p.Gain)).ToArray());
		}
	}
}
