/*
 * Shows the live picture of the monitor camera named in the VRA common settings inside the
 * window's placeholder. The camera opens only once Activate has run and the window has handed over
 * its placeholder, in either order, because both calls try OpenCamera. Deactivate stops and
 * disposes the device and forgets the host and placeholder, so the window must hand over a
 * placeholder again before video returns. When no device has that name, or opening it fails,
 * IsNoCameraMessageShown is set instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.SuiteTools;
using Modules.VROAModule.Views;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using WDM;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// The window that shows the child through the monitor camera chosen in the VRA setup.
    /// </summary>
    public class VRAVideoViewModel : BaseViewModel, IWindowViewModel
    {
        private readonly VROAViewModel m_vroaViewModel;
        /// <summary>
        /// Null until the window loads, after Deactivate, or when the element passed in is not a
        /// Decorator; OpenCamera does nothing while it is null.
        /// </summary>
        private Decorator m_placeholder;
        private WdmHwndHost m_hwndHost;
        private WdmDevice m_device;
        private bool m_isActive;
        private bool m_isNoCameraMessageShown;

        public VRAVideoViewModel(VROAViewModel vroaViewModel)
        {
            m_vroaViewModel = vroaViewModel;
        }

        public Type WindowsType => typeof(VRAVideoView);

        /// <summary>
        /// Shown when no camera is chosen or the chosen one is not connected.
        /// </summary>
        public bool IsNoCameraMessageShown
        {
            get => m_isNoCameraMessageShown;
            set => SetProperty(value, ref m_isNoCameraMessageShown);
        }

        /// <summary>
        /// The video is drawn into the window's placeholder once the window has loaded.
        /// </summary>
        public void OnWindowLoaded(FrameworkElement placeholder)
        {
            m_placeholder = placeholder as Decorator;
            OpenCamera();
        }

        public void Activate()
        {
            m_isActive = true;
            OpenCamera();
        }

        public void Deactivate()
        {
            m_isActive = false;
            m_device?.Stop();
            m_device?.Dispose();
            m_device = null;
            m_hwndHost = null;
            m_placeholder = null;
        }

        private void OpenCamera()
        {
            // Opens at most one device: the method returns at once while inactive, before the
            // window has loaded, or while a device is still held.
            if (!m_isActive || m_placeholder == null || m_device != null)
            {
                return;
            }

            var camera = m_vroaViewModel.VRACommonSettings.MonitorCamera;
            // The device is found by an exact name match among the enumerated devices; an empty
            // name skips enumeration and counts as no camera.
            var device = string.IsNullOrEmpty(camera) ? null : WdmDevice.EnumerateDevices().FirstOrDefault(d => d.Name == camera);
            IsNoCameraMessageShown = device == null;
            if (device == null)
            {
                return;
            }

            // The host is reused across calls until Deactivate clears it.
            m_hwndHost = m_hwndHost ?? new WdmHwndHost(m_placeholder);
            m_device = new WdmDevice();
            var configuration = SuiteProps.Configuration;
            if (m_device.Open(device, m_hwndHost, configuration.CompanyName, configuration.ProgramKey))
            {
                m_device.Start();
            }
            else
            {
                IsNoCameraMessageShown = true;
            }
        }
    }
}
