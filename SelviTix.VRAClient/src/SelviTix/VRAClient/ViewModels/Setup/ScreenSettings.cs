using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Modules.VROAModule.Base;
using Newtonsoft.Json;

namespace SelviTix.VRAClient.ViewModels.Setup
{
	[SettingFlags(SettingFlags.AlwaysSave)]
	public class ScreenSettings : BaseScreenSettings
	{
		/// <summary>
		/// These properties let older files, which held three separate screens, load straight into
		/// the list entries in place.
		/// </summary>
		[DoNotShow]
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
		private ScreenInformation Screen1 => m_screens[0];

		[DoNotShow]
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
		private ScreenInformation Screen2 => (m_screens.Count > 1) ? m_screens[1] : null;

		[DoNotShow]
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
		private ScreenInformation Screen3 => (m_screens.Count > 2) ? m_screens[2] : null;

		/// <summary>In prior version screens were not a list, serializing screens causes duplicates, so just skip it.</summary>
		// ReSharper disable once UnusedMember.Global
		public bool ShouldSerializeScreen1() { return false; }
		/// <summary>In prior version screens were not a list, serializing screens causes duplicates, so just skip it.</summary>
		// ReSharper disable once UnusedMember.Global
		public bool ShouldSerializeScreen2() { return false; }
		/// <summary>In prior version screens were not a list, serializing screens causes duplicates, so just skip it.</summary>
		// ReSharper disable once UnusedMember.Global
		public bool ShouldSerializeScreen3() { return false; }
	}
}
