/*
 * Builds one row of the maintenance table: a transducer with its output type at one level. Each
 * row holds one point per frequency, or two (Left and Right) when the line is not BC. The first
 * constructor starts a fresh test and takes the enabled frequencies from the parent's BC or AC
 * set. The second rebuilds the row from a saved result and a caller-given list of enabled
 * frequencies. The skip and clear commands hand the row to the parent's SkipTableLine and
 * ClearLine. The points also get the row and the parent, so skipping a frequency can reach sibling
 * points.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Modules.AudBaseModule.ViewModels
{
	public class MaintenanceTableLineViewModel : PropertyChangeHelper
	{
		private readonly int m_level;
		private readonly MaintenanceViewModel m_parent;
		/// <summary>
		/// Filled only by the first constructor.
		/// </summary>
		private readonly ObservableCollection<int> m_frequencies = new ObservableCollection<int>();
		/// <summary>
		/// Ordered by frequency; for non-BC lines the Left point comes right before the Right point
		/// of the same frequency.
		/// </summary>
		private readonly List<MaintenancePointViewModel> m_points = new List<MaintenancePointViewModel>();
		private int m_lineIndex;
		private bool m_skipBtnState;
		private bool m_skipEnabled;

		/// <summary>
		/// Item1 is the output type and Item2 the transducer; Name and TransducerId dereference
		/// Item2, and IsBC reads Item1.
		/// </summary>
		public(OutputType, ITransducer) TransducerMap { get; set; }

		public int LineIndex
		{
			get => m_lineIndex;
			set => SetProperty(value, ref m_lineIndex, nameof(LineIndex));
		}

		public string Name => TransducerMap.Item2.LocalName;
		public string OutputType => TransducerMap.Item1.ToString();
		/// <summary>
		/// True only for an AC line when the parent's map also holds at least one BC entry.
		/// </summary>
		public bool ShowOutputType => TransducerMap.Item1.IsAC() && m_parent.TransducerMapping.TreansducerMap.Any(x => x.Item1 == Common.Interfaces.Enums.OutputType.BC);
		public bool IsBC => TransducerMap.Item1.IsBC();
		public int Level => m_level;
		public List<MaintenancePointViewModel> Points => m_points;

		public bool SkipBtnState
		{
			get => m_skipBtnState;
			set => SetProperty(value, ref m_skipBtnState, nameof(SkipBtnState));
		}

		public bool SkipEnabled
		{
			get => m_skipEnabled;
			set => SetProperty(value, ref m_skipEnabled, nameof(SkipEnabled));
		}

		public string TransducerId => TransducerMap.Item2.Id;

		public ManualCommand ClearCurrentTest { get; }
		public ManualCommand SkipCurrentTest { get; }

		public MaintenanceTableLineViewModel(MaintenanceViewModel parent, int lineIndex, (OutputType, ITransducer) transducerMap, int level, IEnumerable<int> frequencies)
		{
			m_parent = parent;
			LineIndex = lineIndex;
			TransducerMap = transducerMap;
			m_level = level;
			m_frequencies.AddRange(frequencies);
			foreach(var frequency in m_frequencies)
			{
				// A frequency missing from the enabled set of this line's kind starts as skipped
				// with no skip button. For example, a BC line whose frequency 8000 is not in the
				// enabled BC set gets SkipFrequency true and ShowSkipButton false.
				var ignoreFrequency = IsBC ? !m_parent.m_enabledBCFrequencies.Contains(frequency) : !m_parent.m_enabledACFrequencies.Contains(frequency);
				m_points.Add(new MaintenancePointViewModel(this, parent)
				{
					Frequency = frequency,
					Level = level,
					Earside = Common.Interfaces.Enums.Earside.Left,
					SkipFrequency = ignoreFrequency,
					IgnoreFrequency = ignoreFrequency,
					Status = false,
					IsNoResponse = false,
					IsDistorted = false,
					ShowSkipButton = !ignoreFrequency
				});

				// BC lines keep a single Left point per frequency.
				if(!IsBC)
				{
					m_points.Add(new MaintenancePointViewModel(this, parent)
					{
						Frequency = frequency,
						Level = level,
						Earside = Common.Interfaces.Enums.Earside.Right,
						SkipFrequency = ignoreFrequency,
						IgnoreFrequency = ignoreFrequency,
						Status = false,
						IsNoResponse = false,
						IsDistorted = false,
						ShowSkipButton = !ignoreFrequency
					});
				}
			}
			SkipEnabled = true;
			SkipBtnState = true;
			SkipCurrentTest = new ManualCommand(() =>
			{
				m_parent.SkipTableLine(this);
			});
			ClearCurrentTest = new ManualCommand(() =>
			{
				m_parent.ClearLine(this);
			});
		}

		/// <summary>
		/// Should be used on saved points
		/// </summary>
		/// <param name="savedPoint">Saved maintenance point</param>
		public MaintenanceTableLineViewModel(MaintenanceViewModel parent, Common.Data.External.MaintenanceTestResult savedPoint, IList<int> frequencies, IList<int> enabledFrequencies)
		{
			// TransducerMap must be set before the loop, because InitializeFrequencyPoints reads
			// IsBC; LineIndex stays 0 on this path.
			TransducerMap = savedPoint.TransducerMap;
			m_skipBtnState = true;
			m_parent = parent;
			m_level = savedPoint.Level;
			m_skipEnabled = true;
			foreach(var frequency in frequencies)
			{
				var ignoreFrequency = false;
				if(!enabledFrequencies.Contains(frequency))
				{
					ignoreFrequency = true;
				}

				// Saved data for a disabled frequency is not used; fresh points marked as ignored
				// take its place.
				if(ignoreFrequency)
				{
					InitializeFrequencyPoints(parent, frequency, ignoreFrequency);
					continue;
				}

				var points = savedPoint.Points.Where(f => f.Frequency == frequency).ToList();
				// An enabled frequency with no saved entries gets fresh, unskipped default points.
				if(points.Count == 0)
				{
					InitializeFrequencyPoints(parent, frequency, false);
					continue;
				}

				// One point per saved entry, so the number of ears follows the saved data and not
				// IsBC. Here ignoreFrequency is always false. So Status is true only for an entry
				// that is neither skipped nor failed. An entry that is skipped but not failed gets
				// Status false and ShowSkipButton true.
				foreach(var p in points)
				{
					m_points.Add(new MaintenancePointViewModel(this, parent)
					{
						Frequency = p.Frequency,
						IgnoreFrequency = ignoreFrequency,
						SkipFrequency = ignoreFrequency,
						Earside = p.Earside,
						Level = m_level,
						Status = !p.Skipped && !p.Failed && !ignoreFrequency,
						ShowSkipButton = p.Skipped && !p.Failed,
						IsNoResponse = p.NoResponse,
						IsDistorted = p.Distorted
					});
				}
			}
			SkipCurrentTest = new ManualCommand(() =>
			{
				m_parent.SkipTableLine(this);
			});
			ClearCurrentTest = new ManualCommand(() =>
			{
				m_parent.ClearLine(this);
			});
		}

		/// <summary>
		/// Builds the same default points as the first constructor, but takes the level from
		/// m_level.
		/// </summary>
		private void InitializeFrequencyPoints(MaintenanceViewModel parent, int frequency, bool ignoreFrequency)
		{
			m_points.Add(new MaintenancePointViewModel(this, parent)
			{
				Earside = Earside.Left,
				Frequency = frequency,
				IgnoreFrequency = ignoreFrequency,
				IsNoResponse = false,
				IsDistorted = false,
				Level = m_level,
				ShowSkipButton = !ignoreFrequency,
				SkipFrequency = ignoreFrequency,
				Status = false
			});
			if(!IsBC)
			{
				m_points.Add(new MaintenancePointViewModel(this, parent)
				{
					Earside = Earside.Right,
					Frequency = frequency,
					IgnoreFrequency = ignoreFrequency,
					IsNoResponse = false,
					IsDistorted = false,
					Level = m_level,
					ShowSkipButton = !ignoreFrequency,
					SkipFrequency = ignoreFrequency,
					Status = false
				});
			}
		}
	}
}
