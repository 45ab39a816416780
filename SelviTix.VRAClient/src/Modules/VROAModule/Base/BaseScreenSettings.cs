/*
 * Keeps a list of attached monitors as ScreenInformation entries and gives each a ScreenSide role.
 * The constructor and the Screens setter both build the list from Screen.AllScreens and fall back
 * to AutoAssign. Refresh reconciles a loaded list with the monitors attached now. Each change to
 * the list raises a change notice for Screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;
using Common.Config;
using Common.Config.Attributes;
using Common.Config.Interfaces;
using Common.Config.Menus;
using Common.Dialogs.Views;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.MainConfiguration;
using Newtonsoft.Json;
using System.Windows.Forms;
using Common.Interfaces.Services;
using Seldavex.MvvmTools.Commands;
using Common.Interfaces.Enums;
using Common.Interfaces.Constants;

using Label = Common.Config.Attributes.LabelAttribute;

namespace Modules.VROAModule.Base
{
	[SettingFlags(SettingFlags.ScreenSetup)]
	public class BaseScreenSettings : RootSettings
	{
		/// <summary>
		/// Refresh and the Screens setter end by swapping in a new sorted list rather than keeping
		/// the old instance.
		/// </summary>
		protected IList<ScreenInformation> m_screens;
		#region Settings

		protected bool m_forceSoftwareRendering = true;

		#endregion // Settings

		#region Constructor

		public BaseScreenSettings()
		{
			m_screens = new List<ScreenInformation>();
			foreach (var scr in Screen.AllScreens)
			{
				m_screens.Add(new ScreenInformation(scr));
			}
			AutoAssign();
		}

		#endregion // Constructor

		public void AutoAssign()
		{
			// Roles follow left-to-right order. For example, screens at X = -1920, 0 and 1920
			// become Left, Patient and Right. Screens past the third keep their current side, and
			// an empty list changes nothing.
			var list = m_screens.OrderBy(s => s.Screen.WorkingArea.X).ToList(); // From left to right
			if (list.Count == 1)
			{
				list[0].ScreenSide = ScreenSide.All;
			}
			else if (list.Count == 2)
			{
				list[0].ScreenSide = ScreenSide.Left;
				list[1].ScreenSide = ScreenSide.Right;
			}
			else if (list.Count >= 3)
			{
				list[0].ScreenSide = ScreenSide.Left;
				list[1].ScreenSide = ScreenSide.Patient;
				list[2].ScreenSide = ScreenSide.Right;
			}
		}

		public bool Refresh()
		{
			if (m_screens == null) m_screens = new List<ScreenInformation>();

			// First remove deleted screens
			bool modified = false;
			for (int i = 0; i < m_screens.Count; i++)
			{
				if (!Screen.AllScreens.Any(s => m_screens[i].Equals(s)))
				{
					m_screens.Remove(m_screens[i]);
					// Decrementing i after a removal keeps the loop on the entry that shifted into
					// the freed slot.
					--i;
					modified = true;
				}
			}

			// Add new screens
			foreach (Screen screen in Screen.AllScreens)
			{
				var found = m_screens.Any(s => s.Equals(screen));
				if (!found)
				{
					m_screens.Add(new ScreenInformation(screen));
					modified = true;
				}
			}

			// The list is re-sorted and announced only when an entry was removed or added, and the
			// return value tells the caller whether that happened.
			if (modified)
			{
				m_screens = m_screens.OrderBy(s => s.Index).ToList();
				OnPropertyChanged("Screens");
				return true;
			}

			return false;
		}

		[DoNotShow]
		[Label("ForceSoftwareRendering", typeof(Resources))]
		public bool ForceSoftwareRendering
		{
			get => this.m_forceSoftwareRendering;
			set => SetProperty(value, ref m_forceSoftwareRendering);
		}

		[DoNotShow]
		[JsonProperty(Order = -100)]
		public IList<ScreenInformation> Screens
		{
			get => m_screens;
			set
			{
				if (value == m_screens) return;

				// Incoming entries whose Screen is null are dropped. Then each attached monitor
				// not yet listed is appended, so the list covers every current screen.
				value = value.Where(s => s.Screen != null).ToList();
				foreach (Screen scr in Screen.AllScreens)
				{
					var found = value.Any(s => s.Equals(scr));
					if (!found)
					{
						value.Add(new ScreenInformation(scr));
					}
				}

				m_screens = value.OrderBy(s => s.Index).ToList();
				// Roles are recomputed only when a single screen remains or none is assigned, so a
				// saved multi-monitor assignment is kept.
				if (m_screens.Count == 1 || !m_screens.Any(s => s.IsAssigned()))
				{
					AutoAssign();
				}

				OnPropertyChanged("Screens");
			}
		}
	}
}
