using Common.Interfaces;
using Common.Interfaces.Hardware;
using Common.Interfaces.Configuration;
using System;
using System.Runtime.InteropServices;

namespace Hardware.SoldaVo
{
    //sub class which implements IFirmwareUpdate
    public partial class FirmwareUpdate : Common.Interfaces.Hardware.IFirmwareUpdate
    {
        /// <summary>
        /// This is static, so FirmwareVersion reports the same value for every instance, and
        /// nothing in this class assigns it.
        /// </summary>
        static int m_firmwareVersion = 0;
        IHardware m_hardware        = null;
        IConfiguration m_configuration = null;
        String m_filePath = null;
        bool m_isOptional = false;

        /// <summary>
        /// Versions are stored as decimal strings, so 1203 becomes "1203". The file path is kept
        /// exactly as given.
        /// </summary>
        public FirmwareUpdate(IHardware hardware, IConfiguration configuration, int versionFrom, int versinoTo, [MarshalAs(UnmanagedType.U1)] bool isOptional, String fwPath)
        {
            m_hardware = hardware;
            m_configuration = configuration;
            VersionFrom = versionFrom.ToString();
            VersionTo = versinoTo.ToString();
            m_isOptional = isOptional;
            m_filePath = fwPath;
        }

        unsafe CModeSwitch* m_modeSwitch = null;

        public virtual String VersionFrom {get; set;}
        public virtual String VersionTo {get; set;}
        public static int FirmwareVersion { get { return m_firmwareVersion; } }
        /// <summary>
        /// MarshalAs U1 makes these bools cross the native boundary as a single byte.
        /// </summary>
        public virtual Boolean IsOptional { [return: MarshalAs(UnmanagedType.U1)] get { return m_isOptional; } }

        /// <summary>
        /// Whether the update has a user interface, e.g. a wizard to pick a file,
        /// or any other configuration etc. If this returns true then
        /// UpdateUI should be called by the main application when installing
        /// the update.
        /// </summary>
        public virtual Boolean HaveUI{[return: MarshalAs(UnmanagedType.U1)] get {return true;}}

        /// <summary>
        /// Show the user inteface for updating the hardware device
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean UpdateUI()
        {
            // The dialog's result is returned unchanged as the outcome of the update.
            bool result = Hardware.HardwareUI.FirmwareUpdateViewModel
                    .FirmwareUpdateDialog(this);
            return result;
        }

        public virtual event Action<ProgressState, Int32, String> Progress;

        /// <summary>
        /// Each overload raises Progress only when a handler is attached. A missing percent is sent
        /// as 0 and a missing message as null.
        /// </summary>
        void DoProgress(ProgressState state, int percent)
        {
            Progress?.Invoke(state, percent, null);
        }

        void DoProgress(ProgressState state, string msg)
        {
            Progress?.Invoke(state, 0, msg);
        }

        void DoProgress(ProgressState state)
        {
            Progress?.Invoke(state, 0, null);
        }

     }
}
