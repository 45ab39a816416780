/*
 * Relays every edit to an audiogram curve as one AudiogramChangedEvent. Assigning CurveData hooks
 * the collection's CollectionChanged and each point's PropertyChanged, and both handlers lead to
 * OnChanged. Points added or removed later are hooked or unhooked in the collection handler, so a
 * point's edits are reported only while it belongs to the current curve.
 */
using System;
using System.Collections.Specialized;

using Seldavex.MvvmTools.Helpers.Implementations;

#region

#endregion

namespace Common.Data.Aud.Audiometry
{
	public class AudiogramObserver : PropertyChangeHelper
	{
		private AudiometryCurveData m_curveData;

		public AudiogramObserver(AudiometryCurveData curveData)
		{
			CurveData = curveData;
		}

		public event AudiogramObserverEvent AudiogramChangedEvent;

		protected virtual void OnChanged()
		{
			AudiogramChangedEvent?.Invoke(this);
		}

		public AudiometryCurveData CurveData
		{
			get => m_curveData;
			set
			{
				// Reassigning the same instance returns early, so handlers are not attached twice
				// and no event fires.
				if(ReferenceEquals(m_curveData, value))
				{
					return;
				}
				// Detaching from the old curve and its points first keeps a replaced curve from
				// still raising events here.
				if(m_curveData != null)
				{
					m_curveData.CollectionChanged -= OnCurveDataCollectionChanged;
					foreach(AudiometryDataPoint j in m_curveData)
					{
						j.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
					}
				}
				m_curveData = value;
				if(m_curveData != null)
				{
					m_curveData.CollectionChanged += OnCurveDataCollectionChanged;
					foreach(AudiometryDataPoint point in m_curveData)
					{
						point.PropertyChanged += OnAudiometryDataPointPropertyChanged;
					}
				}
				// Raised after every real swap, including a swap to null.
				OnChanged();
			}
		}

		void OnAudiometryDataPointPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			OnChanged();
		}

		void OnCurveDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch(args.Action)
			{
				case NotifyCollectionChangedAction.Add:
				{
					foreach(AudiometryDataPoint i in args.NewItems)
					{
						i.PropertyChanged += OnAudiometryDataPointPropertyChanged;
					}
					break;
				}
				case NotifyCollectionChangedAction.Remove:
				{
					if(args.OldItems != null)
					{
						foreach(AudiometryDataPoint i in args.OldItems)
						{
							i.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
						}
					}
					break;
				}
				case NotifyCollectionChangedAction.Replace:
				{
					if(args.OldItems != null)
					{
						foreach(AudiometryDataPoint i in args.OldItems)
						{
							i.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
						}
					}
					if(args.NewItems != null)
					{
						foreach(AudiometryDataPoint i in args.NewItems)
						{
							i.PropertyChanged += OnAudiometryDataPointPropertyChanged;
						}
					}
					break;
				}
				case NotifyCollectionChangedAction.Reset:
				{
					if(args.OldItems != null)
					{
						foreach(AudiometryDataPoint i in args.OldItems)
						{
							i.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
						}
					}
					if(args.NewItems != null)
					{
						foreach(AudiometryDataPoint i in args.NewItems)
						{
							i.PropertyChanged += OnAudiometryDataPointPropertyChanged;
						}
					}
					break;
				}
				// A move keeps the same items in the collection, so no handlers change, but the
				// event is still raised below.
				case NotifyCollectionChangedAction.Move:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			// Raised for every action handled above, after the point handlers are rewired.
			OnChanged();
		}
	}
}
