/*
 * Holds the state shared by target calculators and turns change notifications into target updates.
 * Assigning Settings subscribes to the fitting settings and to its client and output settings,
 * then picks the hearing-aid settings for the current ear; changing Earside picks them again. By
 * default, settings, client and hearing-aid changes all end in UpdateTargets, which does nothing
 * here, while InvokeTargetsUpdated raises TargetsUpdated for listeners. Subclasses read thresholds
 * through GetCommonAudiogram and can fill missing ones with EnsureRequiredThresholds. Dispose
 * removes the subscriptions made through Settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Math;

namespace Common.TargetCalculator
{
    public abstract class  BaseTargetCalculator : PropertyChangeHelper, ITargetCalculator
    {
        private FittingSettings m_settings;
        private HearingAidSettings m_hearingAidSettings;
        private Earside m_earside;
        private IList<FittingCurveType> m_supportedCurveTypes;
        /// <summary>
        /// Null when DataSet is given anything other than an AudiometryDataSet, and
        /// GetCommonAudiogram then returns null.
        /// </summary>
        protected AudiometryDataSet m_dataSet;

		public abstract IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel = 0);

        public virtual FittingPrescriptionType FittingType { get; protected set; }

        public virtual string Name => EnumLocalizationConverter.Convert(FittingType);

        public BaseTargetCalculator(IList<FittingCurveType> supportedCurveTypes)
        {
			m_supportedCurveTypes = supportedCurveTypes;
        }

		public virtual ISettings Settings
		{
			get
			{
				return m_settings;
			}
			set
			{
				// Setting the same instance again returns early, so the handlers are not attached
				// twice.
				if (m_settings == value)
					return;

				if (m_settings != null)
				{
					m_settings.PropertyChanged -= OnSettingsPropertyChanged;
					m_settings.FittingClientSettings.PropertyChanged -= OnFittingClientSettingsPropertyChanged;
					m_settings.FittingOutputSettings.PropertyChanged -= OnFittingOutputSettingsPropertyChanged;
				}

				// Explicit cast: a value that is not a FittingSettings throws
				// InvalidCastException, while null is accepted and leaves no subscriptions.
				m_settings = (FittingSettings)value;

				if (m_settings != null)
				{
					m_settings.PropertyChanged += OnSettingsPropertyChanged;
					m_settings.FittingClientSettings.PropertyChanged += OnFittingClientSettingsPropertyChanged;
					m_settings.FittingOutputSettings.PropertyChanged += OnFittingOutputSettingsPropertyChanged;
				}

				// Runs even for null, in which case FittingSettings?. hands null to
				// ReplaceProperty.
				UpdateHearingAidSetting();
			}
		}

        public FittingSettings FittingSettings
        {
            get
            {
                return m_settings;
            }
            set
            {
                Settings = value;
            }
        }

		protected HearingAidSettings HearingAidSettings
		{
			get
			{
				return m_hearingAidSettings;
			}
		}

		public virtual IDataSet DataSet
		{
			get
			{
				return m_dataSet;
			}
			set
			{
				m_dataSet = value as AudiometryDataSet;
			}
		}

		public virtual ITransducer Transducer
		{
			get; set;
		}

		public virtual Earside Earside
		{
			get
			{
				return m_earside;
			}
			set
			{
				if (m_earside == value)
					return;

				m_earside = value;
				
                // The hearing-aid settings are per ear, so switching ears reads them again from
                // FittingSettings.
                UpdateHearingAidSetting();
			}
		}

        public virtual IList<GainPoint> Reug { get; set; }

        public virtual IList<GainPoint> Recd { get; set; }

        protected AudiometryCurveData GetCommonAudiogram(Earside earside)
        {
            return m_dataSet?.GetCommonAudiogram(earside, Transducer, ThresholdType.Threshold, AudioMode.HL);
        }

		protected AudiometryCurveData GetCommonAudiogram(Earside earside, ITransducer transducer)
		{
			return m_dataSet?.GetCommonAudiogram(earside, transducer, ThresholdType.Threshold, AudioMode.HL);
		}

		protected virtual AudiometryCurveData CommonAudiogram
		{
			get
			{
				return GetCommonAudiogram(Earside, Transducer);
			}
		}

		/// <summary>
		/// Returns a curve with a usable point at every required frequency, or null. Example:
		/// usable points at 250, 500, 2000 and 4000 with 1000 required give a clone with an
		/// interpolated point added at 1000.
		/// </summary>
		protected AudiometryCurveData EnsureRequiredThresholds(AudiometryCurveData curveData, int[] requiredFreqs)
        {
	        if (curveData == null)
		        return null;
	        
	        var validCurveData = curveData.Where(p => p.Status.CanUseForFitting()).ToList();

	        // When every required frequency already has a usable point, the original object is
	        // returned unchanged and nothing is cloned.
	        if (!requiredFreqs.Any(f => !validCurveData.Any(p => p.Frequency == f)))
		        return curveData;
			
			if (validCurveData.Count < 3)
				return null;

	        // The interpolator is built only from usable points, so unusable thresholds never feed
	        // the estimate.
	        var interpolation = new LogInterpolator(validCurveData.Select(p => (double)p.Frequency).ToArray(),
								validCurveData.Select(p => p.Level).ToArray());

	        curveData = (AudiometryCurveData) curveData.Clone();
			
	        foreach (var f in requiredFreqs)
	        {
		        // A required frequency that already has a point, even an unusable one, gets no
		        // interpolated point, and the final check then returns null for it.
		        var point = curveData.FirstOrDefault(p => p.Frequency == f);

		        if (point == null)
		        {
			        curveData.Add(new AudiometryDataPoint(f, interpolation[f]));
		        }
	        }

	        // Checks the clone again; the result is null when any required frequency still lacks a
	        // usable point.
	        if (requiredFreqs.Any(f => !curveData.Any(p => p.Frequency == f && p.Status.CanUseForFitting())))
		        return null;

	        return curveData;
        }

		public virtual IList<FittingCurveType> SupportedCurveTypes
		{
			get
			{
				return m_supportedCurveTypes;
			}
			protected set
			{
				m_supportedCurveTypes = value;
			}
		}

		/// <summary>
		/// Interpolates the gain at freq across list, which is read through lambdas for count,
		/// frequency and gain.
		/// </summary>
		protected double GetLevel(IList<GainPoint> list, int freq)
        {
            return LogInterpolator.CalculateY(freq,
                                    () => list.Count,
                                    i => list[i].Frequency,
                                    i => list[i].Gain);
        }

		protected virtual void UpdateTargets(List<FittingCurveType> changedCurves = null)
		{
		}

		private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only the two per-ear hearing-aid properties set side; for any other property it
			// stays at -1 cast to Earside before the comparison below.
			var side = (Earside) (-1);
			
			switch (args.PropertyName)
			{
				case nameof(FittingSettings.LeftHearingAidSettings):
					side = Earside.Left;
					break;
				
				case nameof(FittingSettings.RightHearingAidSettings):
					side = Earside.Right;
					break;
			}

			// Changes to the other ear's hearing-aid settings are ignored; for this ear the
			// settings object is read again before targets update.
			if (Earside == side)
			{
				UpdateHearingAidSetting();
				OnSettingsChanged();
			}
		}

		private void OnFittingOutputSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			OnSettingsChanged();
		}

		protected virtual void OnSettingsChanged()
		{
			UpdateTargets();
		}

		protected virtual void OnClientChanged()
		{
            UpdateTargets();
		}

        protected virtual void OnHearingAidSettingsChanged(string propertyName)
        {
            UpdateTargets();
        }

		private void OnFittingClientSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			OnClientChanged();
		}

        private void OnFittingHearingAidSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            OnHearingAidSettingsChanged(args.PropertyName);
        }

        protected virtual void UpdateHearingAidSetting()
        {
            ReplaceProperty(FittingSettings?.GetHearingAidSettings(Earside), ref m_hearingAidSettings, OnFittingHearingAidSettingsPropertyChanged);
        }
        
        public event Action<Earside, IList<FittingCurveType>> TargetsUpdated;
        
        protected bool CanInvokeTargetsUpdated => TargetsUpdated != null;

        protected void InvokeTargetsUpdated(Earside earside, IList<FittingCurveType> curves)
        {
			TargetsUpdated?.Invoke(earside, curves);
        }

		/// <summary>
		/// The hearing-aid settings subscription made by ReplaceProperty is removed here too.
		/// </summary>
		public virtual void Dispose()
		{
			ReplaceProperty(null, ref m_hearingAidSettings, OnFittingHearingAidSettingsPropertyChanged);
			// The three Settings subscriptions are removed, but m_settings is not cleared, so
			// Settings still returns it after Dispose.
			if (m_settings != null)
			{
				m_settings.PropertyChanged -= OnSettingsPropertyChanged;
				m_settings.FittingClientSettings.PropertyChanged -= OnFittingClientSettingsPropertyChanged;
				m_settings.FittingOutputSettings.PropertyChanged -= OnFittingOutputSettingsPropertyChanged;
			}
		}
	}
}
