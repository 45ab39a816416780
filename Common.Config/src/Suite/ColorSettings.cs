/*
 * Holds the user's chosen color theme name and builds the list of theme names the user can pick
 * from. The constructor fills that list once from the .theme files in the protected data folder,
 * so files added later do not appear until a new instance is created. FilePath turns the selected
 * name back into a path in the same folder.
 */
using System.IO;
using System.Linq;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using Common.Localization.Properties;

namespace Common.Config.Suite
{
	[AccessLevel(AccessLevel.User, false)]
	[SettingFlags(SettingFlags.Common)]
	public class ColorSettings : RootSettings
	{
		private string m_colorTheme;
		private const string c_extension = ".theme";

		private readonly IObservableCollection<string> m_availableThemes = new ObservableCollection<string>();

		public ColorSettings()
		{
			if (Directory.Exists(Dir))
			{
				// Names are the file names without the .theme extension, sorted with the default
				// string comparer.
				foreach (var theme in Directory.EnumerateFiles(Dir, $"*{c_extension}").Select(Path.GetFileNameWithoutExtension).OrderBy(s => s))
				{
					m_availableThemes.Add(theme);
				}
			}
			// Resources.Default is inserted after sorting, so it always comes first, and the list
			// still holds it when the folder is missing.
			m_availableThemes.Insert(0, Resources.Default);
		}

		[Label("CurrentTheme")]
		[AccessLevel(AccessLevel.User, false)]
		public string ThemeName
		{
			get { return m_colorTheme; }
			set { SetProperty(value, ref m_colorTheme); }
		}

		[DoNotShow] public bool IsOEM { get; set; }

		[JsonIgnore] public string LocalizedThemeName => ThemeName;

		/// <summary>
		/// List of available theme names
		/// </summary>
		[JsonIgnore] public IObservableCollection<string> AvailableThemes => m_availableThemes;

		/// <summary>
		/// Folder holding the theme files
		/// </summary>
		[JsonIgnore]
		private string Dir => Path.Combine(SuiteProps.Configuration.ProtectedDataPath, "ColorThemes");

		[JsonIgnore]
		public string FilePath => Path.Combine(Dir, ThemeName + c_extension);
	}
}
