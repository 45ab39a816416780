/*
 * Drives a two-channel audiometer in playback mode. Each setter for signal type, frequency, level,
 * enabled ears, input gain and equalization pushes its value onto Channels 0 and 1 between
 * SuspendUpdate and ResumeUpdate(true), so the channel changes are applied as one batch. The
 * property setters first compare with a cached field and do nothing when the value is unchanged.
 * Output type is the one setting handed to a subclass, through SetOutputType.
 */
using System.Runtime.ExceptionServices;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Cores.AudCore;

public abstract class BaseAudPlaybackControl : BaseAudiometer {
    Common.Interfaces.Enums.OutputType m_outputType;
    Common.Interfaces.Enums.SignalType m_signalType;
    int m_frequency;
    double m_level;
    double m_maxLevel;
    bool m_isPlaying;
    /// <summary>
    /// Set to Both in the constructor, so after Activate both channels present the signal until
    /// EnableOutput changes it.
    /// </summary>
    Common.Interfaces.Enums.Earside m_enabledOutput;

    public BaseAudPlaybackControl(IHardware hardware, nint hwnd) : base(hardware, hwnd) {
        m_enabledOutput = Common.Interfaces.Enums.Earside.Both;
        // If switching to playback mode throws, the base is disposed before rethrowing, because
        // the caller never receives the half-built object and so could never dispose it.
        try {
            Mode = AudiometerMode.Playback;            
        } catch {
            base.Dispose(true); 
            throw;
        }
    }

    protected abstract void SetOutputType(Common.Interfaces.Enums.OutputType outputType);

    public virtual Common.Interfaces.Enums.OutputType OutputType {
        get => m_outputType;
        set {
            if(m_outputType != value) {
                m_outputType = value;
                SuspendUpdate();
                // The subclass applies the output type, and the suspend/resume bracket sends
                // whatever channel changes it makes together.
                SetOutputType(value);
                ResumeUpdate(true);
            }
        }
    }

    public virtual Common.Interfaces.Enums.SignalType SignalType {
        get => m_signalType;
        set {
            if(m_signalType != value) {
                m_signalType = value;
                SuspendUpdate();
                for(int i = 0; i < 2; i++) {
                    Channels[i].SignalType = value;
                }

                ResumeUpdate(true);
            }
        }
    }

    public virtual int Frequency {
        get => m_frequency;
        set {
            if(m_frequency != value) {
                m_frequency = value;
                SuspendUpdate();
                for(int i = 0; i < 2; i++) {
                    Channels[i].Frequency = value;
                }

                ResumeUpdate(true);
            }
        }
    }

    public virtual double Level {
        get => m_level;
        set {
            if(m_level != value) {
                m_level = value;
                SuspendUpdate();
                for(int i = 0; i < 2; i++) {
                    Channels[i].Level = m_level;
                }

                ResumeUpdate(true);
            }
        }
    }

    public virtual double MaxLevel {
        get => m_maxLevel;
    }

    public virtual Common.Interfaces.Enums.Earside EnableOutput {
        get => m_enabledOutput;
        set {
            if(m_enabledOutput != value) {
                m_enabledOutput = value;

                SuspendUpdate();
                for(int i = 0; i < 2; i++) {
                    // Each channel presents the signal only if the enabled side includes that
                    // channel's index.
                    Channels[i].IsSignalPresented = m_enabledOutput.Includes(i);
                }

                ResumeUpdate(true);
            }
        }
    }

    public virtual void SetInputGain(double gain, int channel) {
        SuspendUpdate();
        // Only 0 and 1 address a single channel; any other value, such as -1 or 2, sets the gain
        // on both.
        if(channel >= 0 && channel <= 1) {
            Channels[channel].InputGain = gain;
        } else {
            for(int i = 0; i < 2; i++) {
                Channels[i].InputGain = gain;
            }
        }

        ResumeUpdate(true);
    }

    public override void Activate() {
        SuspendUpdate();
        base.Activate();

        // This runs after base.Activate, so the enabled outputs and a one-to-one input mapping
        // (channel i reads input i) are what the channels hold when ResumeUpdate(true) applies
        // them.
        for(int i = 0; i < 2; i++) {
            Channels[i].IsSignalPresented = m_enabledOutput.Includes(i);
            Channels[i].InputChannel = i;

        }

        ResumeUpdate(true);
    }

    public virtual bool IsPlaying => m_isPlaying;

    public virtual void SetOutputEqualization(IEqualization equalization, Common.Interfaces.Enums.Earside earside) {
        SuspendUpdate();

        // A dual side puts the same equalization on both channels; otherwise Index() picks one
        // channel, and the other keeps its equalization.
        if(earside.IsDualSide()) {
            Channels[0].SetEqualization(equalization, 0, true);
            Channels[1].SetEqualization(equalization, 0, true);
        } else {
            Channels[earside.Index()].SetEqualization(equalization, 0, true);
        }

        ResumeUpdate(true);
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing) {
        if(disposing) {
            base.Dispose(true);
        } else {
            base.Dispose(false);
        }
    }
}
