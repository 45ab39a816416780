/*
 * Keeps the list of connected monitors, each as a ScreenInformation with a ScreenSide, for the
 * settings system. The constructor builds the list from Screen.AllScreens and calls AutoAssign.
 * Refresh later brings that list in line with the monitors now attached. The Screens setter takes
 * a loaded list, drops entries whose monitor is gone, adds new monitors, sorts by system index,
 * and auto-assigns when nothing usable was assigned. Every change to the list raises
 * PropertyChanged for Screens.
 */
using Common.Config;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modules.VROAModule.Base
{
    [SettingFlags(SettingFlags.NoHistory)]
    public class BaseScreenSettings : RootSettings
    {
        #region Member Variables
        /// <summary>
        /// Shared by the constructor, AutoAssign, Refresh and the Screens property; after Refresh
        /// or the setter it is ordered by the monitor's position in AllScreens.
        /// </summary>
        protected IList<ScreenInformation> m_screens;

        protected bool m_forceSoftwareRendering = true;
        #endregion Member Variables

        #region .Ctor()
        ///<inheritdoc />
        public BaseScreenSettings() : base()
        {
            m_screens = new List<ScreenInformation>();

            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                m_screens.Add(new ScreenInformation(screen));
            }
            AutoAssign();
        }

        #endregion .Ctor()

        #region Methods
        /// <summary>
        /// Sides follow the physical left-to-right order of working areas, not the system index;
        /// with zero monitors nothing is assigned.
        /// </summary>
        public void AutoAssign()
        {
            // Example: working areas at X = 1920, -1920 and 0 sort to -1920, 0, 1920, which become
            // Left, Center and Right.
            var list = m_screens.OrderBy(s => s.Screen.WorkingArea.X).ToList();

            if (list.Count == 1)
                list[0].ScreenSide = ScreenSide.All;
            else if (list.Count == 2)
            {
                list[0].ScreenSide = ScreenSide.Left;
                list[1].ScreenSide = ScreenSide.Right;
            }
            else if (list.Count >= 3)
            {
                // Typically center is hidden, and the other two appear larger
                list[0].ScreenSide = ScreenSide.Left;
                // With four or more monitors, only the first three by X get a side; the rest keep
                // whatever side they had.
                list[1].ScreenSide = ScreenSide.Center;
                list[2].ScreenSide = ScreenSide.Right;
            }
        }

        /// <summary>
        /// Returns true only when a monitor was removed or added; new entries are not auto-assigned
        /// here, so existing assignments stay.
        /// </summary>
        public bool Refresh()
        {
            if (m_screens == null)
                m_screens = new List<ScreenInformation>();

            var hasChanged = false;
            for (var i = 0; i < m_screens.Count; i++)
            {
                // An entry survives if it matches a current monitor, either by object or by device
                // name ignoring case.
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => m_screens[i].Equals(s)))
                {
                    m_screens.Remove(m_screens[i]);
                    // Steps back so the element that shifted into slot i after the removal is
                    // checked too.
                    i--;
                    hasChanged = true;
                }
            }
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (!m_screens.Any(s => s.Equals(screen)))
                {
                    m_screens.Add(new ScreenInformation(screen));
                    hasChanged = true;
                }
            }
            if (hasChanged)
            {
                // Restores system index order, since added monitors were appended at the end.
                m_screens = m_screens.OrderBy(s => s.Index).ToList();

                OnPropertyChanged(nameof(Screens));
                return true;
            }

            return false;
        }

        #endregion Methods

        #region Properties

        [DoNotShow]
        [Common.Config.Attributes.Label(nameof(Resources.ForceSoftwareRendering), typeof(Resources))]
        public bool ForceSoftwareRendering
        {
            get => m_forceSoftwareRendering;
            set => SetProperty(value, ref m_forceSoftwareRendering);
        }

        [DoNotShow]
        [JsonProperty(Order = -100)]
        public IList<ScreenInformation> Screens
        {
            get => m_screens;
            set
            {
                // Assigning the same list instance is ignored, so no re-filtering or notification
                // happens.
                if (value == m_screens)
                    return;
                // ToList makes a new list, so the caller's list is not changed; entries whose name
                // matched no current monitor are dropped.
                value = value.Where(s => s.Screen != null).ToList();

                foreach(var screen in System.Windows.Forms.Screen.AllScreens)
                {
                    if (!value.Any(s => s.Equals(screen)))
                        value.Add(new ScreenInformation(screen));
                }

                m_screens = value.OrderBy(s => s.Index).ToList();
                // A saved layout is kept when at least one entry is assigned; with a single
                // monitor it is always reset to All.
                if (m_screens.Count == 1 || !m_screens.Any(s => s.IsAssigned()))
                    AutoAssign();

                OnPropertyChanged(nameof(Screens));
            }
        }

        #endregion Properties
    }
}
