using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Win32 interop for monitors, display modes and DPI. When a native call fails, the wrapper
    /// methods return defaults instead of throwing: 96 DPI, a scale of 1.0, a zero Rect, or a 0x0
    /// size.
    /// </summary>
    public class WindowsScreenHelper
    {
        [DllImport("Shcore.dll", SetLastError = false)]
        public static extern int GetProcessDpiAwareness(IntPtr hprocess, out PROCESS_DPI_AWARENESS value);

        public enum PROCESS_DPI_AWARENESS : uint
        {
            PROCESS_DPI_UNAWARE = 0,
            PROCESS_SYSTEM_DPI_AWARE = 1,
            PROCESS_PER_MONITOR_DPI_AWARE = 2
        }

        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(
            string lpszDeviceName,// display device
            int iModeNum,// graphics mode
            ref DEVMODE lpDevMode// graphics mode settings
        );

        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        };

        // Get monitor info

        [DllImport("User32.dll")]
        public static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags = MONITOR_DEFAULTTONEAREST);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow([In] IntPtr hwnd, [In] uint dwFlags = MONITOR_DEFAULTTONEAREST);

        [DllImport("Shcore.dll")]
        public static extern UInt32 GetDpiForMonitor([In] IntPtr hMonitor, [In] MONITOR_DPI_TYPE dpiType, out UInt32 dpiX, out UInt32 dpiY);

        [DllImport("User32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFOEX lpmi);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags);

        // Callback for EnumDisplayMonitors
        public delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, IntPtr lprcMonitor, IntPtr dwData);

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            /// <summary>
            /// If the calling thread and the thread that owns the window are attached to different input queues, 
            /// the system posts the request to the thread that owns the window. This prevents the calling thread from blocking its execution while other threads process the request.
            /// </summary>
            AsyncWindowPositioning = 0x4000,
            /// <summary>
            /// Prevents generation of the WM_SYNCPAINT message.
            /// </summary>
            DeferErase = 0x2000,
            /// <summary>
            /// Draws a frame (defined in the window's class description) around the window.
            /// </summary>
            DrawFrame = 0x0020,
            /// <summary>
            /// Applies new frame styles set using the SetWindowLong function. Sends a WM_NCCALCSIZE message to the window, even if the window's size is not being changed. If this flag is not specified, WM_NCCALCSIZE is sent only when the window's size is being changed.
            /// </summary>
            FrameChanged = DrawFrame,
            /// <summary>
            /// Hides the window.
            /// </summary>
            HideWindow = 0x0080,
            /// <summary>
            /// Does not activate the window. If this flag is not set, the window is activated and moved to the top of either the topmost or non-topmost group (depending on the setting of the hWndInsertAfter parameter).
            /// </summary>
            NoActivate = 0x0010,
            /// <summary>
            /// Discards the entire contents of the client area. If this flag is not specified, the valid contents of the client area are saved and copied back into the client area after the window is sized or positioned.
            /// </summary>
            NoCopyBits = 0x0100,
            /// <summary>
            /// Retains the current position (ignores X and Y parameters).
            /// </summary>
            NoMove = 0x0002,
            /// <summary>
            /// Does not change the owner window's position in the Z order.
            /// </summary>
            NoOwnerZOrder = 0x0200,
            /// <summary>
            /// Does not redraw changes. If this flag is set, no repainting of any kind occurs. This applies to the client area, the nonclient area (including the title bar and scroll bars), and any part of the parent window uncovered as a result of the window being moved. When this flag is set, the application must explicitly invalidate or redraw any parts of the window and parent window that need redrawing.
            /// </summary>
            NoRedraw = 0x0008,
            /// <summary>
            /// Same as the SWP_NOOWNERZORDER flag.
            /// </summary>
            NoReposition = NoOwnerZOrder,
            /// <summary>
            /// Prevents the window from receiving the WM_WINDOWPOSCHANGING message.
            /// </summary>
            NoSendChanging = 0x0400,
            /// <summary>
            /// Retains the current size (ignores the cx and cy parameters).
            /// </summary>
            NoSize = 0x0001,
            /// <summary>
            /// Retains the current Z order (ignores the hWndInsertAfter parameter).
            /// </summary>
            NoZOrder = 0x0004,
            /// <summary>
            /// Displays the window.
            /// </summary>
            ShowWindow = 0x0040,
        }


        public enum MONITOR_DPI_TYPE : int
        {
            MDT_EFFECTIVE_DPI = 0,
            MDT_ANGULAR_DPI = 1,
            MDT_RAW_DPI = 2,
        }

        private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;

        [Flags]
        private enum MonitorFlags : uint
        {
            MONITOR_DEFAULTTONULL = 0x00000000,
            MONITOR_DEFAULTTOPRIMARY = 0x00000001,
            MONITOR_DEFAULTTONEAREST = 0x00000002
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDpiAwarenessContext(IntPtr hwnd);

        [DllImport("shcore.dll")]
        public static extern int GetDpiForMonitor(IntPtr hMonitor, int dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// These are the per-monitor and per-monitor v2 awareness contexts. Context values are
        /// compared with AreDpiAwarenessContextsEqual, not with ==, because a context returned for
        /// a window need not have the same pointer value as these constants.
        /// </summary>
        private static readonly IntPtr DpiAwarenessContextPerMonitor = new IntPtr(-3);
        private static readonly IntPtr DpiAwarenessContextPerMonitorV2 = new IntPtr(-4);

        [DllImport("user32.dll")]
        public static extern bool AreDpiAwarenessContextsEqual(IntPtr a, IntPtr b);

        // Verificare dacă aplicația rulează corect în mediu multi-monitor
        public static bool IsPerMonitorDPIAware() => IsPerMonitorDPIAware(IntPtr.Zero);

        /// <summary>
        /// The process-wide awareness is checked first. The window's own context is consulted only
        /// when that check does not report per-monitor awareness and a window handle is given. An
        /// exception in the process query also falls through to the window check.
        /// </summary>
        public static bool IsPerMonitorDPIAware(IntPtr hwnd)
        {
            try
            {
                Process currentProcess = System.Diagnostics.Process.GetProcessById(NativeWindowsHelper.GetCurrentProcessId());

                // GetProcessDpiAwareness returns an HRESULT. dpiAwareness is only meaningful when
                // the result is 0 (S_OK).
                if (WindowsScreenHelper.GetProcessDpiAwareness(currentProcess.Handle, out WindowsScreenHelper.PROCESS_DPI_AWARENESS dpiAwareness) == 0)
                {
                    if (dpiAwareness == WindowsScreenHelper.PROCESS_DPI_AWARENESS.PROCESS_PER_MONITOR_DPI_AWARE)
                        return true;
                }
            }
            catch { } // IsPerMonitorDPIAware=False (mai jos)

            if (hwnd == IntPtr.Zero) // mod global, nu se poate verifica pentru o fereastra
                return false;

            IntPtr dpiAwarenessContext = GetWindowDpiAwarenessContext(hwnd);

            // Both v1 and v2 per-monitor contexts count as per-monitor aware.
            if (AreDpiAwarenessContextsEqual(dpiAwarenessContext, DpiAwarenessContextPerMonitor) ||
                AreDpiAwarenessContextsEqual(dpiAwarenessContext, DpiAwarenessContextPerMonitorV2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the resolution of the device's current mode in physical pixels, not WPF units.
        /// screenDeviceName can come from MONITORINFOEX.DeviceName. On failure it returns false
        /// with 0x0.
        /// </summary>
        public static bool GetScreenPixelSize(string screenDeviceName, out int pixelWidth, out int pixelHeight)
        {
            var devMode = new DEVMODE();
            // EnumDisplaySettings reads dmSize to know which structure layout it is filling, so
            // dmSize has to be set before the call.
            devMode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));

            if (WindowsScreenHelper.EnumDisplaySettings(screenDeviceName, -1 /* ENUM_CURRENT_SETTINGS */, ref devMode))
            {
                pixelWidth = devMode.dmPelsWidth;
                pixelHeight = devMode.dmPelsHeight;
                return true;
            }

            pixelWidth = pixelHeight = 0;
            return false;
        }

        public struct RECTL
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Right and Bottom are exclusive, so the size is a plain difference. For example, Left
            /// 1920 and Right 3840 give a width of 1920.
            /// </summary>
            public int Width() => this.Right - this.Left;
            public int Height() => this.Bottom - this.Top;

            /// <summary>
            /// Keeps device-pixel coordinates; no DPI conversion into WPF device-independent units
            /// is applied.
            /// </summary>
            public Rect ToRect() => new Rect(this.Left, this.Top, this.Width(), this.Height());
        }

        [StructLayout(LayoutKind.Sequential)]
        public class MONITORINFOEX
        {
            /// <summary>
            /// cbSize must equal the size including DeviceName. That tells GetMonitorInfo to fill
            /// the extended form with the device name. Being a class, the structure is marshalled
            /// by reference.
            /// </summary>
            public UInt32 cbSize = (UInt32)Marshal.SizeOf(typeof(MONITORINFOEX));
            public RECTL rcMonitor;
            public RECTL rcWork;
            public UInt32 dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
        }

        [DllImport("user32.dll")]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);


        /// <summary>
        /// Only the X DPI is returned. The default type is angular DPI; pass MDT_EFFECTIVE_DPI to
        /// get the DPI that includes the user's scaling setting.
        /// </summary>
        public static double GetDpiForWindow(IntPtr hWindow, MONITOR_DPI_TYPE type = MONITOR_DPI_TYPE.MDT_ANGULAR_DPI)
        {
            // Choosing the nearest monitor means a handle is still obtained when the window is
            // off-screen or spans several monitors.
            var hMonitor = WindowsScreenHelper.MonitorFromWindow(hWindow, MONITOR_DEFAULTTONEAREST);

            // A result of 0 is S_OK. Any other result falls back to 96, the baseline DPI.
            if (GetDpiForMonitor(hMonitor, type, out UInt32 dpiX, out UInt32 dpiY) == 0)
                return dpiX;

            return 96.0;
        }

        public static double GetDpiForWindow(Window window)
        {
            // Handle is zero until the window's native handle has been created, for example before
            // it is shown.
            var windowInteropHelper = new WindowInteropHelper(window);

            return WindowsScreenHelper.GetDpiForWindow(windowInteropHelper.Handle, MONITOR_DPI_TYPE.MDT_ANGULAR_DPI);
        }

        public static IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags = MONITOR_DEFAULTTONEAREST)
        {
            // The casts truncate toward zero, so 1919.7 becomes 1919. The point is taken as device
            // pixels, not WPF units.
            return WindowsScreenHelper.MonitorFromPoint(new System.Drawing.Point((int)pt.X, (int)pt.Y), dwFlags);
        }

        public static IntPtr MonitorFromWindow(Window window, uint dwFlags = MONITOR_DEFAULTTONEAREST)
        {
            var windowInteropHelper = new WindowInteropHelper(window);

            return WindowsScreenHelper.MonitorFromWindow(windowInteropHelper.Handle, dwFlags);
        }

        /// <summary>
        /// Returns the full monitor area, or the work area (excluding the taskbar) when workArea is
        /// true. If GetMonitorInfo fails, the result is a Rect at 0,0 with zero size.
        /// </summary>
        public static Rect GetMonitorBounds(IntPtr hMonitor, bool workArea = false)
        {
            var mi = new MONITORINFOEX();
            bool success = WindowsScreenHelper.GetMonitorInfo(hMonitor, mi);
            if (success)
            {
                if (workArea == false)
                    return mi.rcMonitor.ToRect();
                else
                    return mi.rcWork.ToRect();
            }
            return new Rect();
        }

        /// <summary>
        /// Bounds are in device pixels. In dwFlags, bit 0x1 marks the primary monitor. A monitor
        /// whose info cannot be read is left out of the list.
        /// </summary>
        public static IList<(IntPtr monitorHandle, string DeviceName, uint dwFlags, Rect screenBounds, Rect workBounds)> GetAllMonitors()
        {
            var list = new List<(IntPtr monitorHandle, string DeviceName, uint dwFlags, Rect screenBounds, Rect workBounds)>();
            // EnumDisplayMonitors calls the callback synchronously, so the lambda and the captured
            // list only need to live for this call.
            bool success = WindowsScreenHelper.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (hMon, hdc, rc, data) =>
            {
                var mi = new MONITORINFOEX();
                if (WindowsScreenHelper.GetMonitorInfo(hMon, mi))
                    list.Add((hMon, mi.DeviceName, mi.dwFlags, mi.rcMonitor.ToRect(), mi.rcWork.ToRect()));
                // Returning true continues the enumeration; returning false would stop at this
                // monitor.
                return true;
            }, IntPtr.Zero);

            return list;
        }

        /// <summary>
        /// The scale is the DPI divided by 96; for example, 144 DPI gives 1.5. dpiType takes
        /// MONITOR_DPI_TYPE values as int, with 0 meaning effective DPI. On failure both scales are
        /// 1.0 and the method returns false.
        /// </summary>
        public static bool GetDpiScaleForMonitor(IntPtr hMonitor, int dpiType, out double scaleX, out double scaleY)
        {
            const double DefaultDpi = 96.0;

            if (WindowsScreenHelper.GetDpiForMonitor(hMonitor, dpiType, out uint dx, out uint dy) == 0)
            {
                scaleX = dx / DefaultDpi;
                scaleY = dy / DefaultDpi;
                return true;
            }
            else
            {
                scaleX = scaleY = 1.0;
                return false;
            }
        }
    }
}
