/*
 * Exposes a native audio device's name, identifier and GUID as managed values, copying them from
 * native memory on every property read. Each getter calls GC.KeepAlive after copying so this
 * wrapper stays reachable until the read finishes.
 */
using ATL;
using Common.Interfaces.Core.Aud;
using System;
using System.Runtime.InteropServices;

namespace Interfaces.AudLibrary
{
    internal partial class StreamingDeviceInformation : IStreamingDeviceInfo
    {
        /// <summary>
        /// Stored as given with no null check, and every getter dereferences it.
        /// </summary>
        private unsafe CPixAudioDevice* m_pixAudioDevice;

        public unsafe StreamingDeviceInformation(CPixAudioDevice* device) 
        {
            m_pixAudioDevice = device;
        }

        public virtual unsafe string DeviceName 
        { 
            get 
            {
                string ret = new string(PixAudLib.GetText(m_pixAudioDevice));
                GC.KeepAlive(this);
                return ret;
            }
        }

        public virtual unsafe string DeviceId 
        { 
            get 
            {
                // Points at the cDID field inside the native struct, so the text is read in place.
                var pchDriverName = &m_pixAudioDevice->cDID;
                string ret = new string(PixAudLib.GetText(pchDriverName));
                GC.KeepAlive(this);
                return ret;
            }
        }

        public virtual unsafe Guid DeviceGuid 
        { 
            get 
            {
                var nativeGuid = &m_pixAudioDevice->Quid;
                // Built from Data1, Data2, Data3 and the eight Data4 bytes, so field order matches
                // the native layout.
                var guidRet = new Guid(
                    nativeGuid->Data1, 
                    nativeGuid->Data2, 
                    nativeGuid->Data3, 
                    nativeGuid->Data4[0],
                    nativeGuid->Data4[1],
                    nativeGuid->Data4[2],
                    nativeGuid->Data4[3],
                    nativeGuid->Data4[4],
                    nativeGuid->Data4[5],
                    nativeGuid->Data4[6],
                    nativeGuid->Data4[7]);
                GC.KeepAlive(this);
                return guidRet;
            }
        }
    }
}
