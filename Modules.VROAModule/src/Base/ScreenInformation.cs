/*
 * Describes one monitor and the side on which the remote screen appears there. Screen and
 * ScreenName stay in step: setting the name looks up the matching device, and setting the screen
 * writes its device name back. Only ScreenSide and ScreenName are serialized, so Screen is rebuilt
 * from the name on load. Changing ScreenSide recomputes Color and raises a change for
 * FriendlyScreenName. The Equals overloads match entries by screen object or by device name
 * ignoring case.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows.Media;

namespace Modules.VROAModule.Base
{
	[JsonObject]
	public class ScreenInformation : PropertyChangeHelper
	{
		#region Member Variables
		ScreenSide m_screenSide;
		System.Windows.Forms.Screen m_screen;
		string m_screenName;
		bool m_isAvailable = true;
		#endregion Member Variables

		#region .Ctor()
		public ScreenInformation() : base()
		{

		}
		/// <summary>
		/// The name defaults to the side's enum text, and the ScreenName setter looks that up as a
		/// device name, so Screen stays null unless a device has that name.
		/// </summary>
		public ScreenInformation(ScreenSide side, string name = null) : this()
		{
			ScreenSide = side;
			ScreenName = name ?? side.ToString();
		}
		public ScreenInformation(int index) : this()
		{
			// An index at or beyond the monitor count leaves Screen null.
			if (index < System.Windows.Forms.Screen.AllScreens.Length)
				Screen = System.Windows.Forms.Screen.AllScreens[index];
		}
		public ScreenInformation(System.Windows.Forms.Screen screen) : this()
		{
			Screen = screen;
		}

		#endregion .Ctor()
		#region Properties
		/// <summary>
		/// The Side <see cref="ScreenSide"/> the remote screen can appear on
		/// </summary>
		public ScreenSide ScreenSide
		{
			get => m_screenSide;
			set
			{
				// Color and FriendlyScreenName are updated only when the side actually changes.
				if (SetProperty(value, ref m_screenSide))
				{
					SetColor();
					OnPropertyChanged(nameof(FriendlyScreenName));
				}
			}
		}

		/// <summary>
		/// FriendlyName
		/// </summary>
		[DoNotShow, JsonIgnore]
		public string FriendlyScreenName
		{
			get
			{
				switch(ScreenSide)

				{
					case ScreenSide.Left:
                        return Resources.Left;
						case ScreenSide.Right:
                        return Resources.Right;
						// The combined Left|Right flag value gets its own joined text, such as
						// "Left+Right".
						case ScreenSide.Left| ScreenSide.Right:
						return Resources.Left + "+" + Resources.Right;
					case ScreenSide.Center:
                        return Resources.Center;
					case ScreenSide.All:
                        return Resources.All;
					default: return ScreenSide.ToString();
				}
			}
		}

		/// <summary>
		/// The device name of the screen in <see cref="System.Windows.Forms.Screen.AllScreens"/>
		/// </summary>
		[DoNotShow]
		public string ScreenName
		{
			get => m_screenName;

			set
			{
				if (SetProperty(value, ref m_screenName))
				{
					if (!string.IsNullOrEmpty(m_screenName))
						Screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName.Equals(m_screenName));
					else
						Screen = null;
				}
			}
		}
		[DoNotShow, JsonIgnore]
		public System.Windows.Forms.Screen Screen
		{
			get => m_screen;
			set
			{
				if (SetProperty(value, ref m_screen))
				{
					// Writes the field rather than the ScreenName property, so the device lookup
					// does not run again; the change is then raised by hand.
					m_screenName = m_screen?.DeviceName;
					OnPropertyChanged(nameof(ScreenName));
				}
			}
		}

		[DoNotShow, JsonIgnore]
		public int Index => Array.IndexOf(System.Windows.Forms.Screen.AllScreens, m_screen);

		[DoNotShow, JsonIgnore]
		public int FriendlyIndex => Index + 1;


		[DoNotShow, JsonIgnore]
		public Brush Color { get; private set; }

		[DoNotShow, JsonIgnore]
		public bool IsAvailable
		{
			get => m_isAvailable;
			set => SetProperty(value, ref m_isAvailable);
		}
		#endregion Properties
		#region Methods
		public bool IsAssigned() =>
			Screen != null && ScreenSide.IsAssigned();

		void SetColor()
		{
			switch (ScreenSide)
			{
				case ScreenSide.Left:
					Color = Brushes.Blue;
					break;
				case ScreenSide.Right:
					Color = Brushes.Red;
					break;
				case ScreenSide.Left | ScreenSide.Right:
					Color = Brushes.DarkGreen;
					break;
				case ScreenSide.Center:
					Color = Brushes.DarkCyan;
					break;
				case ScreenSide.All:
					Color = Brushes.Green;
					break;
				default:
					Color = Brushes.Black;
					break;
			}

		}

		#endregion Methods
		/// <summary>
		/// Two entries match if they are the same object, share the Screen object, or have names
		/// equal ignoring case; two entries with null names also match.
		/// </summary>
		public bool Equals(ScreenInformation info) =>
			this == info ||
			(info != null && (Screen == info.Screen ||
			string.Equals(ScreenName, info.ScreenName, StringComparison.InvariantCultureIgnoreCase)));
		public bool Equals(System.Windows.Forms.Screen screen) =>
			Screen == screen ||
			(screen != null && (Screen == screen ||
			string.Equals(ScreenName, screen.DeviceName, StringComparison.InvariantCultureIgnoreCase)));
	}
}
