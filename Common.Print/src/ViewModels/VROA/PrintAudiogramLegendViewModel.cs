using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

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
using Common.Print.ViewModels.Aud.Audiometry;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Audiometry;
using Common.Print.Views.Standard;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

using Newtonsoft.Json;

using ImageSource = System.Windows.Media.ImageSource;

namespace Common.Print.ViewModels.VROA
{
	/// <summary>
	/// A legend of how to read a Visual Reinforcement Audiogram.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintVROAAudiogramLegendViewModel : PrintAudiogramLegendViewModel
	{
		#region Fields

		private ISession m_vroaSession;

		#endregion

		#region Constructor

		public PrintVROAAudiogramLegendViewModel()
		{
			Name = PrintModuleResources.VRAAudiogramLegendHeader;
			GroupId = PrintElementGroupId.VROA;
			StatusText = Name;
		}

		#endregion

		#region Private Methods

		private VROADataSet GetDataSet()
		{
			// Picks the first data set of either VRA test type that holds data; the "and" binds
			// tighter than "or", so HasData is checked only for the traditional type, and a VROA
			// set without data can still be returned.
			var dataSet = m_vroaSession
				?.FirstOrDefault(d => d.TestId is
					TestId.VROA or
					TestId.TraditionalVRA &&
					d.HasData);
			// Any other data set type yields null, so callers bail out rather than cast-fail.
			return dataSet as VROADataSet;
		}
#endregion

        #region Overwrittens

        /// <summary>
        /// Reloads the legend lines from the curves of the VROA data set that match
        /// the current earside and audio mode.
        /// </summary>
        public override void UpdateLines()
	    {
            // Sessions, settings or lines may not be set yet; leaving early keeps the previous
            // lines untouched.
            if (m_vroaSession == null || SettingsManager == null || Lines == null)
            {
                return;
            }

            // Lines are cleared before the data lookup, so a missing data set leaves an empty
            // legend rather than stale lines.
            Lines.Clear();
            VROADataSet vroaDataSet = GetDataSet();
            if (vroaDataSet == null)
            {
                return;
            }
            AudSettings audSettings = SettingsManager.GetSetting<AudSettings>();
            // Both means every ear's curves; in addition only curves drawn in the current audio
            // mode get a legend line.
            foreach (AudiometryCurveData curveData in vroaDataSet.Where(n => (n.Earside == m_earside || (m_earside == Earside.Both)) && n.AudioMode == AudioMode))
            {
                Lines.Add(CreateLegendItemViewModel(curveData, audSettings));
            }
            // Ear availability is derived from Lines, so it is raised only after they are rebuilt.
            OnPropertyChanged(nameof(RightEarDataAvailable));
            OnPropertyChanged(nameof(LeftEarDataAvailable));
        }
        
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                // A null list keeps the previously found VROA session.
                if (value != null)
                {
                    // Only the first session of the VROA module is used; any others are ignored.
                    m_vroaSession = value.FirstOrDefault(n => n.ModuleId == ModuleId.VROA);
                }

                OnPropertyChanged(nameof(Sessions));
            }
        }

        #endregion
    }

	/// <summary>
	/// ViewModel for the Traditional VRA Audiogram Legend
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintTradVRAAudiogramLegendViewModel : PrintVROAAudiogramLegendViewModel
	{
		#region Constructor

		public PrintTradVRAAudiogramLegendViewModel()
		{
		}
		#endregion
		
	}
}
