/*
 * Mixes a list of tinnitus signals onto the audiometer's two channels. Adding or removing signals
 * triggers UpdateSignals through the collection's change event. UpdateLevels sets each ear's
 * channel to the loudest compensated signal level and gives every signal an offset relative to
 * that level. Per-ear maximum offsets come from the transducer's frequencies up to MaxFrequency
 * and are recomputed when the channel's OutputChannel property changes. Deactivate detaches that
 * listener and, unless it is a soft reset, disposes the signals and the native mux producer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Cores.AudCore; 

public unsafe partial class TinnitusControl : ITinnitusControl {
    BaseAudiometer m_audiometer;
    AudioMode m_audioMode;
    bool m_isActive;
    ObservableCollection<ITinnitusSignal> m_signals;
    CPixAudioMux *m_muxProducer;
    double[] m_maxOffsets;
    int m_maxFrequency;
    PropertyChangedEventHandler m_signalPropertyChangeHandler;
        
    public TinnitusControl(BaseAudiometer audiometer) {
        m_maxOffsets = new double[2];
        // CalculateOffsets ignores frequencies above this cap when it looks for the largest target
        // offset.
        m_maxFrequency = 12500;
        m_audiometer = audiometer;
        m_muxProducer = null;
        ObservableCollection<ITinnitusSignal> signals = new ObservableCollection<ITinnitusSignal>();
        m_signals = signals;
        signals.CollectionChanged += OnSignalCollectionChanged;
        // KeepAlive keeps this object reachable up to this point, so the garbage collector cannot
        // reclaim it earlier; the same call ends most members.
        GC.KeepAlive(this);
    }
        
    public virtual void Deactivate(bool softReset) {
        if(m_isActive) {
            m_isActive = false;
            if(m_signalPropertyChangeHandler != null) {
                ((INotifyPropertyChanged)SignalChannel).PropertyChanged -= m_signalPropertyChangeHandler;
                m_signalPropertyChangeHandler = null;
            }
            
            // A soft reset leaves the signals and the mux producer in place; otherwise Destroy
            // disposes and clears them.
            if(softReset == false) {
                Destroy();
            }

            // Restores the audio mode held in m_audioMode and points channel 0 back at input 0.
            m_audiometer.AudioMode = m_audioMode;
            SignalChannel.InputChannel = 0;
        }
        
        GC.KeepAlive(this);
    }

    public virtual bool IsActive => m_isActive;

    public virtual IList<ITinnitusSignal> Signals => m_signals;  

    public virtual ITinnitusSignal CreateSignal() {
        // Returns null while the audiometer is inactive, so callers must check the result before
        // using the signal.
        if(!m_audiometer.IsActive) {
            GC.KeepAlive(this);
            return null;
        }

        return new TinnitusSignal(m_audiometer, this);
    }

    public CPixAudioProducer *GetProducer() {
        // Exposes the mux through its base producer type; the constructor leaves this pointer
        // null.
        return (CPixAudioProducer*) m_muxProducer;
    }

    public virtual double GetMaxLevel(Earside earside) {
        // Takes the minimum over all signals, so limits of 90 and 80 give 80; with no signals,
        // double.MaxValue is returned.
        double level = double.MaxValue;
        for(int i = 0; i < m_signals.Count; i++) {
            level = level < m_signals[i].GetMaxLevel(earside) ? level : m_signals[i].GetMaxLevel(earside);
        }

        GC.KeepAlive(this);
        return level;
    }

    public virtual int MaxFrequency {
        get => m_maxFrequency;
        set {
            if(value != m_maxFrequency) {
                m_maxFrequency = value;
                CalculateOffsets();
            }
        }
    }

    public virtual void Update() {
        UpdateLevels(Earside.Both);
    }
    
    internal IList<ISignalChannel> Channels {
        get {
            var channels = m_audiometer.Channels;
            GC.KeepAlive(this);
            return channels;
        }
    }

    internal ISignalChannel SignalChannel {
        get {
            var signalChannel = m_audiometer.Channels[0];
            GC.KeepAlive(this);
            return signalChannel;
        }
    }

    internal ITransducer Transducer {
        get {
            var transducer = SignalChannel.OutputChannel.Transducer;
            GC.KeepAlive(this);
            return transducer;
        }
    }

    internal double GetMaxOffset(Earside earside) {
        return m_maxOffsets[(int)earside];
    }

    internal void UpdateLevels(Earside earside) {
        // Dual-like sides are split into Right and then Left; for a single ear, its enum value is
        // used directly as the channel index.
        if(earside.IsLikeDualSide()) {
            UpdateLevels(Earside.Right);
            UpdateLevels(Earside.Left);
        } else if(SignalChannel.OutputChannel == null) {
            GC.KeepAlive(this);
        } else {
            // The channel takes the loudest compensated level, and each signal is offset down from
            // it. For example, levels of 40 and 55 give a channel level of 55 and offsets of -15
            // and 0. With no signals, the channel is set to -1000.
            double level = -1000;
            for(int i = 0; i < m_signals.Count; i++) {
                double signalLevel = ((TinnitusSignal)m_signals[i]).GetCompensatedLevel(earside);
                if(level < signalLevel) {
                    level = signalLevel;
                }
            }

            Channels[(int)earside].Level = level;
            for(int i = 0; i < m_signals.Count; i++) {
                ((TinnitusSignal)m_signals[i]).SetExternalLevelOffset(earside, ((TinnitusSignal)m_signals[i]).GetCompensatedLevel(earside) - level);
            }

            GC.KeepAlive(this);
        }
    }
    
    void OnSignalCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
        UpdateSignals();
    }

    void Destroy() {
        foreach(var signal in m_signals) {
            (signal as IDisposable)?.Dispose();
        }

        // Clearing raises CollectionChanged, so UpdateSignals runs on the emptied list.
        m_signals.Clear();
        var muxProducer = m_muxProducer;
        if(muxProducer != null) {
            this.MuxProducer_Destroy(muxProducer);
        }

        GC.KeepAlive(this);
    }

    void CalculateOffsets() {
        var audiometer = m_audiometer;
        if(audiometer != null && audiometer.IsActive && SignalChannel.OutputChannel != null) {
            double maxOffset;
            int frequency;

            int maxFrequency = m_maxFrequency;
            // For each ear index, 0 and 1, this keeps the largest tone target offset over the
            // transducer frequencies from 125 up to m_maxFrequency. If no frequency falls in that
            // range, the ear's offset stays -1000.
            for(int i = 0; i < 2; i++) {
                maxOffset = -1000.0;
                for(int j = 0; j < Transducer.Frequencies.Count; j++) {
                    frequency = Transducer.Frequencies[j];
                    if(frequency >= 125 && frequency <= maxFrequency) {
                        double new_level = m_audiometer.CalculateTargetOffset(SignalChannel, (Earside) i, Transducer, frequency, SignalType.Tone, AudioMode.Absolute);
                        maxOffset = (maxOffset > new_level) ? maxOffset : new_level;
                    }
                }

                m_maxOffsets[i] = maxOffset;
            }
        } else {
            GC.KeepAlive(this);
        }
    }

    void OnSignalPropertyChanged(object sender, PropertyChangedEventArgs args) {
        BaseAudiometer audiometer = m_audiometer;
        if(audiometer != null && audiometer.IsActive) {
            // Only an OutputChannel change is handled. Offsets are recomputed before the signals
            // refresh their max levels, and then both ears' levels are reapplied inside a single
            // SuspendUpdate scope.
            if(args.PropertyName == "OutputChannel") {
                CalculateOffsets();
                for(int i = 0; i < m_signals.Count; i++) {
                    ((TinnitusSignal)m_signals[i]).UpdateMaxLevels();
                }

                using(new SuspendUpdate(m_audiometer)) {
                    UpdateLevels(Earside.Both);
                }
            }
        } else {
            GC.KeepAlive(this);
        }
    }
    
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing) {
        Destroy();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
