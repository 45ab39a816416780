using ATL;
using Common.Interfaces.Core.Aud;
using System;
using System.Runtime.InteropServices;

namespace Interfaces.AudLibrary
{
    /// <summary>
    /// Read-only view over a native audio device record; each property copies the value into
    /// managed memory, so returned strings and Guids stay valid after the native record goes away.
    /// </summary>
    internal partial class StreamingDeviceInformation : IStreamingDeviceInfo
    {
        private unsafe CPixAudioDevice* m_pixAudioDevice;

        public unsafe StreamingDeviceInformation(CPixAudioDevice* device) 
        {
            m_pixAudioDevice = device;
        }

        public virtual unsafe string DeviceName 
        { 
            get 
            {
                string ret = new string(PixAudLib.nf(m_pixAudioDevice));
                // Keeps this wrapper reachable until the native string has been copied into a
                // managed string.
                GC.KeepAlive(this);
                return ret;
            }
        }

        public virtual unsafe string DeviceId 
        { 
            get 
            {
                var pchDriverName = &m_pixAudioDevice->cDID;
                string ret = new string(PixAudLib.nf(pchDriverName));
                GC.KeepAlive(this);
                return ret;
            }
        }

        public virtual unsafe Guid DeviceGuid 
        { 
            get 
            {
                var quid = &m_pixAudioDevice->Quid;
                // Rebuilds the managed Guid field by field from the native GUID layout: Data1,
                // Data2, Data3, then the eight Data4 bytes in order.
                var guidRet = new Guid(
                    quid->Data1, 
                    quid->Data2, 
                    quid->Data3, 
                    quid->Data4[0],
                    quid->Data4[1],
                    quid->Data4[2],
                    quid->Data4[3],
                    quid->Data4[4],
                    quid->Data4[5],
                    quid->Data4[6],
                    quid->Data4[7]);
                GC.KeepAlive(this);
                return guidRet;
            }
        }
    }
}
