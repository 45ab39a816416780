/*
 * Runs the video otoscopy test. A capture device draws its live picture into a hosted window. A
 * picture is taken by copying that window's area of the screen, either on a call or when the
 * device reports one of its capture or button events. Each picture is stored in the Vo data set of
 * one ear's Vo session. The image list is rebuilt or patched from change events of the
 * controller's session list, of each ear's session and of each data set. OpenCamera hands the
 * device the host that GenerateView built on the view's placeholder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings.Vo;
using Common.Data.Common;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.VoModule.ViewModels.AI;
using Modules.VoModule.Views;
using WDM;

namespace Modules.VoModule.ViewModels
{
    /// <summary>
    /// The video otoscopy test: shows the live picture of a camera, takes still pictures of it into
    /// the Vo session of an ear, and lists the pictures of both ears. When an analysis service is
    /// set up, each ear picture is queued to it.
    /// </summary>
    public class VoTestViewModel : BaseTestViewModel
    {
        private readonly VoModuleViewModel m_voModuleViewModel;
        private readonly ObservableCollection<VoImageViewModel> m_images = new ObservableCollection<VoImageViewModel>();
        /// <summary>
        /// One slot per ear, indexed through Index and ToEarside; a slot stays null while the
        /// controller has no Vo session for that ear.
        /// </summary>
        private readonly ISession[] m_sessions = new ISession[2];
        /// <summary>
        /// The first VoDataSet of each ear's session, with its CollectionChanged hooked;
        /// UpdateImages refreshes both slots.
        /// </summary>
        private readonly VoDataSet[] m_dataSets = new VoDataSet[2];
        private VoImageViewModel m_selectedImage;
        /// <summary>
        /// Created when the first picture is sent for analysis, then reused.
        /// </summary>
        private DrumBeatViewModel m_drumBeatViewModel;

        /// <summary>
        /// Refilled by each OpenCamera; left empty when no device is found or the capture library
        /// fails to load.
        /// </summary>
        private IList<WdmDevice.WdmDeviceEnum> m_cameras = new List<WdmDevice.WdmDeviceEnum>();
        /// <summary>
        /// Index into m_cameras, 0 or 1; OpenCamera resets it to 0 when it points past the end of
        /// the list.
        /// </summary>
        private int m_cameraIndex;
        private WdmDevice m_device;
        private WdmHwndHost m_hwndHost;
        private bool m_pauseCamera;

        public VoTestViewModel(IModuleController moduleController, VoModuleViewModel voModuleViewModel)
            : base(moduleController, TestId.VideoOtoscopy)
        {
            m_voModuleViewModel = voModuleViewModel;
            ToggleCamerasCommand = new ManualCommand(ToggleCameras);
            // Enabled only while IsValidCamera is true; OpenCamera calls Update so the command
            // checks again after the device changes.
            ShowWdmPropsCommand = new ManualCommand(ShowWdmProps, () => IsValidCamera);
        }

        public ICommand ToggleCamerasCommand { get; }

        public ICommand ShowWdmPropsCommand { get; }

        /// <summary>
        /// The module keeps its own single-side controller; the pictures follow it.
        /// </summary>
        public override IEarsideController EarsideController => m_voModuleViewModel?.EarsideController ?? base.EarsideController;

        public VoSettings Settings => m_moduleController.SettingsManager.GetSetting<VoSettings>();

        public ObservableCollection<VoImageViewModel> Images => m_images;

        public VoImageViewModel SelectedImage
        {
            get => m_selectedImage;
            set => SetProperty(value, ref m_selectedImage);
        }

        #region Camera

        public bool IsValidCamera => m_device?.IsValid() == true;

        /// <summary>
        /// With two cameras, the button of the camera not in use is offered.
        /// </summary>
        public bool CanToggleCamera1 => m_cameras.Count > 1 && m_cameraIndex != 0;

        /// <summary>
        /// While camera 0 is in use only the second camera's button is offered; with one camera or
        /// none, neither button is offered.
        /// </summary>
        public bool CanToggleCamera2 => m_cameras.Count > 1 && m_cameraIndex == 0;

        /// <summary>
        /// A paused camera holds its last picture.
        /// </summary>
        public bool PauseCamera
        {
            get => m_pauseCamera;
            set
            {
                // The device is stopped or started only when SetProperty returns true and a valid
                // device is open; otherwise only the stored flag changes.
                if (!SetProperty(value, ref m_pauseCamera) || !IsValidCamera)
                {
                    return;
                }

                if (m_pauseCamera)
                {
                    m_device.Stop();
                }
                else
                {
                    m_device.Start();
                }
            }
        }

        private void ToggleCameras()
        {
            // Flips between the first two cameras; with a single camera, OpenCamera brings the
            // index back to 0 and the same camera reopens.
            m_cameraIndex = m_cameraIndex == 0 ? 1 : 0;
            OpenCamera();
        }

        private void ShowWdmProps()
        {
            // Shows the device's video adjustment property pages; does nothing without a device.
            m_device?.ShowProperties(WdmDevice.PropPages.propVideoAdjust);
        }

        /// <summary>
        /// Opens the chosen camera into the view's video window and starts its picture. A computer
        /// without the capture driver has no camera.
        /// </summary>
        private void OpenCamera()
        {
            // The previous device is released before a new one is opened.
            CloseCamera();
            try
            {
                m_cameras = WdmDevice.EnumerateDevices();
                // For example, the second camera was in use and is now unplugged: Count is 1, so
                // index 1 is out of range and drops to 0.
                if (m_cameraIndex >= m_cameras.Count)
                {
                    m_cameraIndex = 0;
                }

                if (m_cameras.Count > 0)
                {
                    m_device = new WdmDevice();
                    // Hooked here and unhooked only in CloseCamera.
                    m_device.EStatusEvent += OnDeviceStatus;
                    if (m_device.Open(m_cameras[m_cameraIndex], m_hwndHost, null, null))
                    {
                        m_device.Start();
                    }
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException)
            {
                // These exceptions come from loading the native capture code; the test then runs
                // with no camera instead of failing.
                m_cameras = new List<WdmDevice.WdmDeviceEnum>();
            }

            // Written to the field, not the property, so no Stop or Start reaches the device just
            // started; the notifications below refresh the view.
            m_pauseCamera = false;
            OnPropertyChanged(nameof(IsValidCamera), nameof(CanToggleCamera1), nameof(CanToggleCamera2), nameof(PauseCamera));
            (ShowWdmPropsCommand as ManualCommand)?.Update();
        }

        private void CloseCamera()
        {
            if (m_device == null)
            {
                return;
            }

            // Unhooked before Dispose, so status events from this device stop reaching
            // CaptureImage.
            m_device.EStatusEvent -= OnDeviceStatus;
            m_device.Dispose();
            m_device = null;
        }

        /// <summary>
        /// The camera's own buttons take a picture, of the ear they name or else of the current ear.
        /// </summary>
        private void OnDeviceStatus(WdmDevice device, WdmDevice.Status status, string text)
        {
            // Plain Capture and Button events use the current ear; the Left and Right variants
            // name the ear; any other status is ignored.
            switch (status)
            {
                case WdmDevice.Status.Capture:
                case WdmDevice.Status.Button:
                    CaptureImage();
                    break;
                case WdmDevice.Status.CaptureLeft:
                case WdmDevice.Status.ButtonLeft:
                    CaptureImageEx(Earside.Left);
                    break;
                case WdmDevice.Status.CaptureRight:
                case WdmDevice.Status.ButtonRight:
                    CaptureImageEx(Earside.Right);
                    break;
            }
        }

        /// <summary>
        /// The device draws into a window of its own, so the picture is read from the screen where
        /// the video window lies.
        /// </summary>
        private Bitmap GrabFrame()
        {
            // Both corners are converted to screen pixels; for example, a host at screen 100,50
            // whose far corner maps to 740,530 yields a 640 by 480 bitmap.
            var topLeft = m_hwndHost.PointToScreen(new System.Windows.Point(0, 0));
            var bottomRight = m_hwndHost.PointToScreen(new System.Windows.Point(m_hwndHost.ActualWidth, m_hwndHost.ActualHeight));
            var size = new System.Drawing.Size((int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y));
            var bitmap = new Bitmap(size.Width, size.Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen((int)topLeft.X, (int)topLeft.Y, 0, 0, size);
            }

            // The caller owns the bitmap; CaptureImageEx disposes it through using.
            return bitmap;
        }

        #endregion Camera

        #region Pictures

        public void CaptureImage()
        {
            CaptureImageEx(Earside);
        }

        public void CaptureImageEx(Earside earside)
        {
            // Without a valid device there is nothing on screen to copy, so no picture is added.
            if (!IsValidCamera)
            {
                return;
            }

            using (var bitmap = GrabFrame())
            {
                AddImage(bitmap, earside);
            }
        }

        /// <summary>
        /// A picture given without a single ear goes to the current ear.
        /// </summary>
        public void LoadPicture(string fileName, Earside earside)
        {
            // The loaded bitmap is disposed once AddImage has encoded it to bytes.
            using (var bitmap = BitmapHelper.LoadBitmapUnlocked(fileName))
            {
                AddImage(bitmap, earside);
            }
        }

        /// <summary>
        /// Saves the selected picture in the format its file extension names.
        /// </summary>
        public void SavePicture(string fileName)
        {
            // Needs a selected picture; its stored bytes are turned back into a bitmap, which is
            // then saved.
            using (var bitmap = SelectedImage.DataImage.GetBitmap())
            {
                bitmap.Save(fileName, BitmapHelper.ImageFormatFromFileExtension(Path.GetExtension(fileName)));
            }
        }

        public void DeleteImage()
        {
            // Without a selection nothing is removed.
            var dataImage = SelectedImage?.DataImage;
            if (dataImage == null)
            {
                return;
            }

            // The list entry goes through OnDataSetCollectionChanged when the set reports the
            // removal, which also clears the selection; the last remaining picture is then
            // selected.
            GetVoDataSet(dataImage.Earside)?.Remove(dataImage);
            SelectedImage = m_images.LastOrDefault();
        }

        private void AddImage(Bitmap bitmap, Earside earside)
        {
            // A picture for both ears or for no ear goes to the current ear.
            if (!earside.IsSingleSide())
            {
                earside = Earside;
            }

            var dataSet = GetVoDataSet(earside);
            // With no session for that ear, the picture is dropped.
            if (dataSet == null)
            {
                return;
            }

            // Labelled by ear and number, e.g. "L1" for the first picture of the left ear.
            var dataImage = new VoDataImage
            {
                Earside = earside,
                Label = $"{earside.ToString()[0]}{dataSet.Count + 1}",
                Image = BitmapHelper.BitmapToBytes(bitmap, VoDataImage.DefaultImageFormat, Settings.JpeqQuality)
            };
            // When the set reports the Add, OnDataSetCollectionChanged appends a view model, and
            // the next line looks it up. With two right-ear pictures already stored, the new label
            // is R3.
            dataSet.Add(dataImage);
            SelectedImage = m_images.First(n => n.DataImage == dataImage);
            SendToAnalysis(SelectedImage);
        }

        private void SendToAnalysis(VoImageViewModel image)
        {
            // Only inside-ear pictures are sent, and only when an analysis URL is set.
            if (string.IsNullOrEmpty(Settings.DrumBeatSettings?.URL) || image.DataImage.VOType != VoDataType.InsideEar)
            {
                return;
            }

            var client = DatabaseManager.SelectedClient;
            // The client's id and age are passed as strings, or as null when no client is
            // selected.
            m_drumBeatViewModel ??= new DrumBeatViewModel(m_voModuleViewModel);
            m_drumBeatViewModel.SendDrumBeatImage(image, client?.Guid.ToString(), client?.GetAgeYears()?.ToString());
        }

        /// <summary>
        /// The picture set in the Vo session of the ear; a session without one gets an empty set.
        /// Null without a session of that ear.
        /// </summary>
        public VoDataSet GetVoDataSet(Earside earside)
        {
            // An ear value that is not a single side has no set.
            if (!earside.IsSingleSide())
            {
                return null;
            }

            var session = m_sessions[earside.Index()];
            // A session without a data set gets one. The value returned is read from m_dataSets,
            // which UpdateImages fills when the session reports the change through
            // OnSessionCollectionChanged.
            if (session != null && !session.OfType<VoDataSet>().Any())
            {
                session.Add(new VoDataSet());
            }

            return m_dataSets[earside.Index()];
        }

        #endregion Pictures

        #region Sessions

        /// <summary>
        /// Follows the Vo sessions of the module controller and the picture sets in them.
        /// </summary>
        public override void UpdateDataSet(ISession session = null)
        {
            for (int i = 0; i < m_sessions.Length; i++)
            {
                if (m_sessions[i] != null)
                {
                    // The handler moves from the old session to the current one, so no session is
                    // watched twice or after it was replaced.
                    m_sessions[i].CollectionChanged -= OnSessionCollectionChanged;
                }

                var earside = i.ToEarside();
                // The first Vo session of each ear is taken; without a session list, both slots
                // become null.
                m_sessions[i] = m_moduleController.Sessions?.FirstOrDefault(s => s.ModuleId == ModuleId.Vo && s.Earside == earside);
                if (m_sessions[i] != null)
                {
                    m_sessions[i].CollectionChanged += OnSessionCollectionChanged;
                }
            }

            UpdateImages();
        }

        private void UpdateImages()
        {
            for (int i = 0; i < m_dataSets.Length; i++)
            {
                if (m_dataSets[i] != null)
                {
                    // The same handler swap as for sessions, applied to each session's first
                    // VoDataSet.
                    m_dataSets[i].CollectionChanged -= OnDataSetCollectionChanged;
                }

                m_dataSets[i] = m_sessions[i]?.OfType<VoDataSet>().FirstOrDefault();
                if (m_dataSets[i] != null)
                {
                    m_dataSets[i].CollectionChanged += OnDataSetCollectionChanged;
                }
            }

            // The view models of pictures still present are kept, so an analysis under way goes on
            // showing its status.
            var images = m_dataSets.Where(d => d != null).SelectMany(d => d).OrderBy(d => d.Created)
                .Select(d => m_images.FirstOrDefault(n => n.DataImage == d) ?? new VoImageViewModel(d, this)).ToList();
            // View models that were not reused are disposed; for example, with A and B shown and
            // only B still in a set, A is disposed and B is kept.
            foreach (var image in m_images.Except(images))
            {
                image.Dispose();
            }

            // Refilled in Created order across both ears.
            m_images.Clear();
            foreach (var image in images)
            {
                m_images.Add(image);
            }

            // The selection is kept while its picture is still listed; otherwise the last picture
            // in Created order is selected, or null when none is left.
            if (!m_images.Contains(m_selectedImage))
            {
                SelectedImage = m_images.LastOrDefault();
            }
        }

        private void OnSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateDataSet();

        private void OnSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateImages();

        private void OnDataSetCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace, Move and Reset rebuild the whole list; Add and Remove are patched in place.
            if (e.Action != NotifyCollectionChangedAction.Add && e.Action != NotifyCollectionChangedAction.Remove)
            {
                UpdateImages();
                return;
            }

            // ToList copies the matches, so m_images can be changed inside the loop.
            foreach (var image in m_images.Where(n => e.OldItems?.Contains(n.DataImage) == true).ToList())
            {
                if (image == m_selectedImage)
                {
                    // Cleared first, so the selection does not keep a disposed view model.
                    SelectedImage = null;
                }

                m_images.Remove(image);
                image.Dispose();
            }

            // New pictures are appended at the end of the list rather than placed by Created as
            // UpdateImages does.
            foreach (VoDataImage dataImage in e.NewItems ?? new VoDataImage[0])
            {
                m_images.Add(new VoImageViewModel(dataImage, this));
            }
        }

        #endregion Sessions

        #region Test

        public override void Activate(bool resetTest = true)
        {
            base.Activate(resetTest);
            if (m_moduleController.Sessions != null)
            {
                // The session list is watched only while the test is active; Deactivate removes
                // the handler.
                m_moduleController.Sessions.CollectionChanged += OnSessionsCollectionChanged;
            }

            UpdateDataSet();
            OpenCamera();
        }

        public override void Deactivate(bool resetTest = true)
        {
            CloseCamera();
            if (m_moduleController.Sessions != null)
            {
                m_moduleController.Sessions.CollectionChanged -= OnSessionsCollectionChanged;
            }

            base.Deactivate(resetTest);
            // IsValidCamera is now false because the device is gone; the toggle flags still read
            // the last camera list.
            OnPropertyChanged(nameof(IsValidCamera), nameof(CanToggleCamera1), nameof(CanToggleCamera2));
        }

        public override void ClearData()
        {
            foreach (var dataSet in m_dataSets)
            {
                // The sets are emptied but stay in their sessions.
                dataSet?.Clear();
            }
        }

        /// <summary>
        /// The camera's picture is shown in the view's placeholder.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            var view = new VoTestView(this);
            // OpenCamera hands this host to the device, which draws through it into the view's
            // placeholder; GrabFrame copies the screen area it covers.
            m_hwndHost = new WdmHwndHost(view.VoHwndHostPlaceholder);
            return view;
        }

        #endregion Test
    }
}
