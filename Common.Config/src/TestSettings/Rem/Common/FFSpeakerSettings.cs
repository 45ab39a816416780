/*
 * Free-field speaker output settings for REM. The available outputs are worked out live from
 * hardware found through the resolved IHardwareManager. PreferAudiometerOutput chooses between a
 * separate audiometer and the REM device, and that choice drives AvailableFFOutputs, OutputType
 * and IsAmplifiedFFAvailable. A separate calibration id is kept for plain and amplified free
 * field. On a non-clone serialization the effective OutputType is also written to a registry value
 * under the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Core.RemHit;
using Common.SuiteTools;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Common
{
	public class FFSpeakerSettings : Settings
	{
		#region Fields
		/// <summary>
		/// The stored choice can differ from what OutputType returns, because the getter falls back
		/// to FF when the current hardware lacks this output.
		/// </summary>
		private OutputType m_outputType = OutputType.FF;
		private Guid? m_speakerCalibrationId;
		private Guid? m_ampSpeakerCalibrationId;
		private bool m_useInlineSpeakerCalibration = true;
		private bool m_preferAudiometerOutput = false;
		private int m_defaultLevel = 65;
		#endregion

		#region Properties

		[Group("Output_Group")]
		[VisibilityBinding("IsAudiometerOutputAvailable")]
		[Label("PreferAudiometerOutput_Desc")]
		public bool PreferAudiometerOutput
		{
			get
			{
				return m_preferAudiometerOutput;
			}
			set
			{
				// Runs only when SetProperty reports a change. The REM output hardware is then
				// picked again, and the three properties computed from it are announced as
				// changed.
				if (SetProperty(value, ref m_preferAudiometerOutput))
				{
					AvailableOutputsHelper.Hardware[ModuleId.Rem] = GetOutputHardware();
					OnPropertyChanged("OutputType");
					OnPropertyChanged("IsAmplifiedFFAvailable");
					OnPropertyChanged("AvailableFFOutputs");
				}
			}
		}

		[Group("Output_Group")]
		[VisibilityBinding("IsAmplifiedFFAvailable")]
		[AvailableValuesProperty("AvailableFFOutputs")]
		[View(ViewType.ListRadioButton)]
		[Label("Output_Desc")]
		public OutputType OutputType
		{
			get
			{
				// Example: FFAmp is stored but the device lists only FF, so FF is returned. The
				// stored FFAmp is kept and comes back once an amplified output is listed again.
				if (!AvailableFFOutputs.Any(o => (OutputType)o == m_outputType))
				{
					return OutputType.FF;
				}
				return m_outputType;

			}
			set
			{
				// Audiometer is never stored; it is saved as FF.
				if (value == OutputType.Audiometer)
				{
					value = OutputType.FF;
				}
				SetProperty(value, ref m_outputType);
			}
		}

		[Group("Output_Group")]
		[Label("DefaultLevel_Desc")]
		[View(ViewType.ComboBox)]
		[AvailableValuesList(50, 55, 60, 65, 70, 75, 80)]
		public int DefaultLevel
		{
			get
			{
				return m_defaultLevel;
			}
			set
			{
				SetProperty(value, ref m_defaultLevel);
			}
		}

		/// <summary>
		/// Returns null unless a manager exists, Aud hardware exists and is a different object from
		/// the REM hardware, and its device exposes IOutputControl.
		/// </summary>
		private IHardware GetAudiometerHardware()
		{
			IHardwareManager hwManager = SuiteProps.Resolve<IHardwareManager>();
			if (hwManager == null)
			{
				return null;
			}
			IHardware audiometer = hwManager.GetHardware(ModuleId.Aud, false);
			// The same instance serving both modules means there is no separate audiometer.
			if (audiometer == null || audiometer == hwManager.GetHardware(ModuleId.Rem, false))
			{
				return null;
			}
			if (audiometer.Device.GetInterface<IOutputControl>() == null)
			{
				return null;
			}
			return audiometer;
		}

		/// <summary>
		/// Uses the audiometer when it is preferred and usable, and otherwise the REM hardware. It
		/// returns null only when no hardware manager resolves.
		/// </summary>
		private IHardware GetOutputHardware()
		{
			IHardware hw = null;
			if (PreferAudiometerOutput)
			{
				hw = GetAudiometerHardware();
			}
			if (hw == null)
			{
				IHardwareManager hwManager = SuiteProps.Resolve<IHardwareManager>();
				if (hwManager == null)
				{
					return null;
				}
				hw = hwManager.GetHardware(ModuleId.Rem, true);
			}
			return hw;
		}

		[JsonIgnore]
		[DoNotShow]
		public bool IsAudiometerOutputAvailable
		{
			get
			{
				return GetAudiometerHardware() != null;
			}
		}

		[JsonIgnore]
		[DoNotShow]
		public IList<object> AvailableFFOutputs
		{
			get
			{
				// The free-field outputs are boxed to object for the bound list. Without hardware
				// the list is just FF, but a device with no FF outputs yields an empty list.
				var vals = GetOutputHardware()?.Device.Outputs
					.Where(o => o.IsFF()).Cast<object>().ToList();
				if (vals == null)
				{
					vals = new List<object>
					{
						OutputType.FF
					};
				}
				return vals;
			}
		}



		[JsonIgnore]
		[DoNotShow]
		public bool IsAmplifiedFFAvailable
		{
			get
			{
				return AvailableFFOutputs.Any(o => (OutputType)o == OutputType.FFAmp);
			}
		}

		[DoNotShow]
		[Group("Output_Group")]
		[Label("FFSpeakerEqu_Desc")]
		[View(ViewType.ComboBox)]
		public Guid? SpeakerCalibrationId
		{
			get
			{
				return m_speakerCalibrationId;
			}
			set
			{
				SetProperty(value, ref m_speakerCalibrationId);
			}
		}

		[DoNotShow]
		[Group("Output_Group")]
		[Label("FFAmpSpeakerEqu_Desc")]
		[View(ViewType.ComboBox)]
		public Guid? AmplifiedSpeakerCalibrationId
		{
			get
			{
				return m_ampSpeakerCalibrationId;
			}
			set
			{
				SetProperty(value, ref m_ampSpeakerCalibrationId);
			}
		}

		[Group("Output_Group")]
		[Label("UseInlineSpeakerEqualization")]
		[AccessLevel(AccessLevel.Technician)]
		public bool UseInlineSpeakerCalibration
		{
			get
			{
				return m_useInlineSpeakerCalibration;
			}
			set
			{
				SetProperty(value, ref m_useInlineSpeakerCalibration);
			}
		}

		/// <summary>
		/// The argument is normalised by Output() before the check. Anything other than FFAmp reads
		/// the plain speaker id.
		/// </summary>
		public Guid? GetSpeakerCalibrationId(OutputType outputType)
		{
			if (outputType.Output() == OutputType.FFAmp)
			{
				return m_ampSpeakerCalibrationId;
			}
			return m_speakerCalibrationId;
		}

		/// <summary>
		/// Only exactly FFAmp or FF is stored; any other output type is ignored.
		/// </summary>
		public void SetSpeakerCalibrationId(OutputType outputType, Guid? guid)
		{
			if (outputType == OutputType.FFAmp)
			{
				AmplifiedSpeakerCalibrationId = guid;
			}
			else if (outputType == OutputType.FF)
			{
				SpeakerCalibrationId = guid;
			}
		}

		#endregion Properties

		#region Exit Handling
		[OnSerialized]
		internal void OnSerialized(StreamingContext context)
		{
			// Cloning serializes too, so the registry is not written for clones.
			if ((context.State & StreamingContextStates.Clone) != 0)
			{
				return;
			}
			try
			{
				// CreateSubKey opens the key or creates it. The effective OutputType name goes to
				// RemFFType, and any failure is swallowed so serialization still completes.
				using (var key = Registry.CurrentUser.CreateSubKey("Software\\SelviTix\\" + SuiteProps.Configuration.ProgramKey + "\\Var", true))
				{
					key?.SetValue("RemFFType", OutputType.ToString());
				}
			}
			catch
			{ }
		}
		#endregion Exit Handling
	}
}
