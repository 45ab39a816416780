/*
 * Builds the printable VRA audiogram from two parts: a graph view created for printing, and a list
 * of curve view models taken from the VROA session's data set. Assigning Sessions picks the VROA
 * module session and rebuilds the curve list. Changes to AudioMode or the earside rebuild the
 * curve list and also recreate the graph. The curve list stays empty while Content is null, so
 * curves only appear once a graph view has been installed. The Traditional VRA subclass reuses all
 * of this unchanged.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Tinnitus;
using Common.Data.VROA;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Audiometry;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

using Newtonsoft.Json;

namespace Common.Print.ViewModels.VROA
{
	/// <summary>
	/// A Print ViewModel to display the VROA data
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintVROAAudiogramViewModel : PrintElementEarsideViewModel, IAudiometryDataViewModel
	{
		#region Fields

		/// <summary>
		/// Filled lazily by the AudSettings getter and loaded again on every Load.
		/// </summary>
		private AudSettings m_audSettings;
		private AudiogramGraphView m_audiogramView;

		private ISession m_vroaSession;

		private readonly IObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();
		private readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels =	new AsyncObservableCollection<AudiogramCurveViewModel>();

		protected AudioMode m_audioMode = AudioMode.HL;
		#endregion

		#region Constructor

		public PrintVROAAudiogramViewModel()
		{
			Name = PrintModuleResources.VRAAudiogramHeader;
			GroupId = PrintElementGroupId.VROA;
			StatusText = Name;

		}
		#endregion

		#region Overwrittens

		public override double? DefaultWidth => DefaultHalfPageWidth;

		public override double? DefaultHeight => 430;

		/// <summary>
		/// Gets the AudiogramCurveViewModels.
		/// </summary>
		public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

		/// <summary> 
		/// Gets the OverlayAudiogramCurveViewModels.
		/// </summary>
		public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_overlayAudiogramCurveViewModels;

		/// <summary>
		/// Gets the AudSettings needed to draw the AudiogramCurveViewModels
		/// </summary>
		public AudSettings AudSettings => m_audSettings ?? (m_audSettings = SettingsManager.GetSetting<AudSettings>());

		/// <summary>
		/// Gets the AudiometryViewSettings.
		/// </summary>
		public AudiometryViewSettings AudiometryViewSettings => AudSettings?.AudiometryViewSettings;

		public override IList<ISession> Sessions
		{
			get => base.Sessions;
			set
			{
				base.Sessions = value;

				if (Sessions != null)
				{
					m_vroaSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.VROA);
				}

				// If Load has not yet created the graph, Content is null and this call leaves the
				// curve list empty. Load rebuilds the list afterwards.
				UpdateAudiogramCurves();
			}
		}

		[JsonProperty]
		public AudioMode AudioMode
		{
			get => m_audioMode;
			set
			{
				// The curves and graph below are rebuilt even when the mode is unchanged, because
				// the refresh runs after SetProperty whatever its outcome.
				SetProperty(value, ref m_audioMode);
				UpdateAudiogramCurves();
                // The replacement graph is built with the new AudioMode. The curves were rebuilt
                // first against the old graph, which is still non-null here.
                UpdateGraphView();
            }
		}

		protected override void OnEarsideChanged()
		{
            UpdateAudiogramCurves();
            UpdateGraphView();
        }

		public override bool Load(bool printing)
        {
            base.Load(printing);

            // Reads the settings again, so each Load uses the current AudSettings rather than a
            // value cached by the lazy getter.
            m_audSettings = SettingsManager.GetSetting<AudSettings>();

            // The graph has to exist first, because UpdateAudiogramCurves returns without adding
            // curves while Content is null.
            UpdateGraphView();
            UpdateAudiogramCurves();

            // The settings editor is created only when not printing.
            if (!printing)
			{
				SettingsView = new PrintAudiogramGraphSettingsView(this);
			}

			return true;
		}
        #endregion
        #region Privates
        //Creating an audiogram for the print independent of the module audiogram
        private void UpdateGraphView()
        {
            // Each call builds a new AudiogramGraphView with IsPrinting set and the current
            // earside and AudioMode, passes this view model to the graph's view model, and
            // replaces Content with the new view.
            m_audiogramView = new AudiogramGraphView(new AudiogramGraphViewModel(m_earside, this, null, null, false) { AudioMode = AudioMode, IsPrinting = true });
            Content = m_audiogramView;
        }

        private VROADataSet GetDataSet()
		{
			var dataSet = m_vroaSession
				?.FirstOrDefault(d => d.TestId is
					TestId.VROA or
					TestId.TraditionalVRA &&
					d.HasData);
			// Yields null when there is no VROA session, when no set matches, or when the match is
			// not a VROADataSet.
			return dataSet as VROADataSet;
		}

		private void UpdateAudiogramCurves()
		{
			// The list is cleared before any early return, so a missing graph, session or data set
			// leaves no curves from an earlier build.
			m_audiogramCurveViewModels.Clear();
			if (Content == null)
			{
                return;
		    }
            if (m_vroaSession == null)
            {
				return;
			}
			
			VROADataSet vroaDataSet = GetDataSet();
			if (vroaDataSet == null)
			{
				return;
			}
             //AddCurves for this presentation
            
           
            foreach (AudiometryCurveData curveData in vroaDataSet.Where(n=>n.Earside == m_earside || (m_earside == Earside.Both)))
            {
                // A single earside keeps only the curves for that ear, while Both adds every curve
                // in the set. Each curve view model is built with the shared AudSettings.
                m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(curveData, AudSettings));
            }
           
        }
		#endregion

		public IObservableCollection<TinnitusPoint> TinnitusPoints => null;
	}

	/// <summary>
	/// ViewModel for the Traditional VRA Print Audiogram
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintTraditionalVRAAudiogramViewModel : PrintVROAAudiogramViewModel
	{
		#region Constructor
		public PrintTraditionalVRAAudiogramViewModel()
		{
		}
		#endregion
	}
}
