/*
 * Manages the choice of a streaming device for loopback. EnumerateDevices lists the system devices
 * minus those that match the audiometer's own hardware. Setting Device while active makes the
 * audiometer re-apply its signal type through its own Update.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Common.Interfaces.Core.Aud;
using Interfaces.AudLibrary;
using ToolsClr;

namespace Cores.AudCore;

public partial class LoopbackControl : ILoopbackControl, IDisposable {
    protected BaseAudiometer m_audiometer;
    protected IStreamingDeviceInfo m_deviceInfo;
    protected bool m_isActive;
    
    public LoopbackControl(BaseAudiometer audiometer) {
        m_isActive = false;
        m_audiometer = audiometer;
    }

    public virtual unsafe IList<IStreamingDeviceInfo> EnumerateDevices(bool addNone) {
        IList<IStreamingDeviceInfo> withNone;
        withNone = StreamingDeviceInformation.Enumerate(false);
        
        for(int i = 0; i < withNone.Count; i++) {
            // With no id list, only the single HardwareId is matched, and the scan stops after the
            // first matching device is removed.
            if(m_audiometer.Hardware.HardwareIds == null) {
                string hardwareId = withNone[i].HardwareId;
                if(StreamingDeviceInformation.Match(m_audiometer.Hardware.HardwareId, hardwareId)) {
                    withNone.RemoveAt(i);
                    break;
                }

                continue;
            } 
            
            foreach(var id in m_audiometer.Hardware.HardwareIds) {
                if(StreamingDeviceInformation.Match(id, withNone[i].HardwareId)) {
                    // i-- makes the next pass examine the device that moved into the removed slot,
                    // so consecutive matches are all dropped.
                    withNone.RemoveAt(i--);
                    break;
                }
            }
        }
        
        if(addNone) {
            // The entry built from null is placed first, giving callers a "none" choice at index
            // 0.
            withNone.Insert(0, new StreamingDeviceInformation(null));
        }
        
        GC.KeepAlive(this);
        return withNone;
    }
    
    public virtual IStreamingDeviceInfo Device {
        get => m_deviceInfo;
        set {
            if(m_deviceInfo != value) {
                m_deviceInfo = value;
                if(m_isActive) {
                    CheckSelfDevice();
                    // Setting the SignalType update flag before Update makes the audiometer treat
                    // the signal type as changed, so it takes up the new device at once; while
                    // inactive, the value is only stored.
                    m_audiometer.m_globalUpdateFlags |= SignalUpdateFlags.SignalType;
                    m_audiometer.Update();
                }
                
                GC.KeepAlive(this);
               
            }
        }
    }

    public virtual bool IsActive => m_isActive;

    public void Update() {
    }
    
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing) {
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
