/*
 * Wraps one speech data point for binding. Level, MaskingLevel, IsMasked and Status are read live
 * from the point and announced again whenever the point reports them changed. Total, Correct and
 * Score are cached copies, recomputed from the point's counts and score. The constructor attaches
 * to the point's property and collection events and Dispose detaches them; until Dispose is
 * called, the point keeps this view model referenced. A null point is accepted and yields default
 * values throughout.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Common.Data.Aud.Speech;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Aud.Speech
{
	public class SpeechDataPointViewModel: PropertyChangeHelper, IDisposable
	{
		#region Fields

		private int m_total;
		private int m_score;
		private int m_correct;

		private readonly SpeechDataPoint m_dataPoint;

		#endregion Fields

		#region Constructors

		public SpeechDataPointViewModel(SpeechDataPoint dataPoint)
		{
			m_dataPoint = dataPoint;

			if (m_dataPoint != null)
			{
				m_dataPoint.PropertyChanged += OnDataPointOnPropertyChanged;
				m_dataPoint.CollectionChanged += OnDataPointOnCollectionChanged;
			}

			// Runs only when there is a data point; without one, total, correct and score stay
			// at zero.
			if (m_dataPoint != null)
				UpdateScoreAndTotal();
		}

		#endregion Constructors

		#region Private Methods

		/// <summary>
		/// Any add, remove or reset of the point's collection recomputes all three cached values.
		/// </summary>
		private void OnDataPointOnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs args)
		{
			UpdateScoreAndTotal();
		}

		private void OnDataPointOnPropertyChanged(Object sender, PropertyChangedEventArgs args)
		{
			// ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
			switch (args.PropertyName)
			{
				case nameof(SpeechDataPoint.Level):
					OnPropertyChanged(nameof(Level));
					break;

				case nameof(SpeechDataPoint.MaskingLevel):
					OnPropertyChanged(nameof(MaskingLevel));
					break;

				case nameof(SpeechDataPoint.IsMasked):
					OnPropertyChanged(nameof(IsMasked));
					break;

				// Either fixed value triggers a recompute of Total, Correct and Score instead of
				// being forwarded by name.
				case nameof(SpeechDataPoint.FixedScore):
				case nameof(SpeechDataPoint.FixedWordCount):
					UpdateScoreAndTotal();
					break;

				case nameof(SpeechDataPoint.Status):
					OnPropertyChanged(nameof(Status));
					break;
			}
		}

		/// <summary>
		/// Needs a non-null point. It is reached only from the guarded constructor call or from
		/// handlers that are attached only when a point exists. Score uses Math.Round's default
		/// round-to-even rule, so 72.5 gives 72 and 73.5 gives 74.
		/// </summary>
		private void UpdateScoreAndTotal()
		{
			Total = m_dataPoint.GetCount();
			Correct = m_dataPoint.GetCorrectCount();
			Score = (Int32)Math.Round(m_dataPoint.GetScore());
		}

		#endregion Private Methods

		#region Properties

		public SpeechDataPoint DataPoint
		{
			get { return m_dataPoint; }
		}

		/// <summary>
		/// With no point these properties fall back to NotTested, 0 and false, and MaskingLevel
		/// stays null.
		/// </summary>
		public AudStatus Status => m_dataPoint?.Status ?? AudStatus.NotTested;

		public Double Level => m_dataPoint?.Level ?? 0;

		public Boolean IsMasked => m_dataPoint?.IsMasked ?? false;

		public Double? MaskingLevel => m_dataPoint?.MaskingLevel;

		public Int32 Total
		{
			get { return m_total; }
			private set { SetProperty(value, ref m_total); }
		}

		public Int32 Correct
		{
			get { return m_correct; }
			private set { SetProperty(value, ref m_correct); }
		}

		public Int32 Score
		{
			get { return m_score; }
			private set { SetProperty(value, ref m_score); }
		}

		#endregion

		#region Implementation of IDisposable

		public void Dispose()
		{
			if (m_dataPoint != null)
			{
				m_dataPoint.PropertyChanged -= OnDataPointOnPropertyChanged;
				m_dataPoint.CollectionChanged -= OnDataPointOnCollectionChanged;
			}
		}

		#endregion Implementation of IDisposable
	}
}
