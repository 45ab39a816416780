/*
 * Impedance-module settings: the selected device, which tests are shown and the tympanometry view
 * options. ShownTestSettings and TympSettings are created on first read if absent, so callers
 * never get null from either. After deserialization an empty shown-tests list is refilled with
 * Tymp and Reflex. GetConverters supplies the JSON converter for the TestId collection.
 */
using System.Linq;
using System.Runtime.Serialization;
using Common.Config.Attributes;
using Common.Config.Helpers;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Impedance
{
	[SettingFlags(ModuleId.Imp, global::Common.Interfaces.Setup.SettingFlags.IncludeLegacy)]
	[UserSpecific]
	public class ImpSettings : RootSettings
	{
		#region Fields
		private string m_device;
		private ShownTestSettings m_shownTestSettings;
		private TympSettings m_tympSettings;
		private JsonConverter[] m_converters;
		#endregion Fields

		#region Properties
		[Group("Hardware_Group")]
		[Label("TympDevice_Desc")]
		[View(ViewType.ComboBox)]
		[DoNotShow]
		public string Device
		{
			get
			{
				return m_device;
			}
			set
			{
				SetProperty(value, ref m_device);
			}
		}
		[DoNotShow]
		public ShownTestSettings ShownTestSettings
		{ 
			get
			{
				// When nothing was assigned or loaded, the first read builds the settings from
				// GetDefaultTests, i.e. Tymp and Reflex.
				return m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests()));
			}
			set
			{
				m_shownTestSettings = value;
			}
		}
		[DoNotShow]
		public TympSettings TympSettings
		{ 
			get
			{
				return m_tympSettings ?? (m_tympSettings = new TympSettings());
			}
			set
			{
				m_tympSettings = value;
			}
		}

		internal TestId[] GetDefaultTests()
		{
			return new TestId[] { TestId.Tymp, TestId.Reflex };
		}
		[OnDeserialized]
		internal void OnDeserialized(StreamingContext context)
		{
			// Reading ShownTestSettings here also creates it if deserialization left it null. An
			// empty saved list falls back to the two defaults.
			if (!ShownTestSettings.TestsToShow.Any())
			{
				ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
			}
		}

		public override JsonConverter[] GetConverters()
		{
			// Built once per instance and reused on later calls. The converter pairs the
			// IObservableCollection<TestId> interface with the concrete
			// ObservableCollection<TestId>.
			if (m_converters == null)
			{
				m_converters = new JsonConverter[]
				{
					new JsonGenericTypeConverter<IObservableCollection<TestId>, ObservableCollection<TestId>>()
				};
			}
			return m_converters;
		}
		#endregion Properties
	}
}
