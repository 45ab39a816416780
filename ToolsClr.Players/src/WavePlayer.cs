/*
 * Wraps a native media producer behind IMediaPlayer and reports playback state through
 * PropertyChanged. The constructor stores two callback delegates in fields, holds each with a
 * GCHandle, turns them into native function pointers, and only then calls CreateProducer. After
 * that, the native side pushes the current time into OnProducerTimeCallback, which stores it and
 * raises "Position" through OnPropertyChanged. OnPropertyChanged moves the notification onto the
 * WPF dispatcher thread when the caller is on another thread. Setting UpdateProducer makes the
 * next read of Producer rebuild the native object, and Dispose frees the handles and deletes the
 * producer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Common.Interfaces.Core.Common;

namespace ToolsClr.Players
{
    /// <summary>
    /// Audio/media player wrapping a native CPixMediaFileProducer.
    /// Implements IMediaPlayer (INotifyPropertyChanged) for play/pause/seek/track management.
    /// </summary>
    public partial class WavePlayer : IMediaPlayer, IDisposable
    {
        /// <summary>
        /// Backing delegate for PropertyChanged; the synchronized add and remove accessors change
        /// it, and raise_PropertyChanged invokes it.
        /// </summary>
        private PropertyChangedEventHandler m_propertyChanged;

        // ---- producer (native object) ----
        private unsafe CPixMediaFileProducer* m_producer;

        // ---- configuration ----
        private string m_path;
        private string m_playlistName;
        private IList<string> m_files;

        // ---- state ----
        private bool m_updateProducer;
        /// <summary>
        /// Last time value reported by the native producer; it is only written by
        /// OnProducerTimeCallback.
        /// </summary>
        private double m_position;
        private int m_index;
        private bool m_isPlaying;
        private bool m_repeat;
        private bool m_singleTrack;
        private bool m_changingTrack;
        private AudioFileType m_audioFileType;

        // ---- native interop callbacks ----
        private PositionChangedDelegate m_posChangedDelegate;
        /// <summary>
        /// A GCHandle keeps the delegate reachable, because a pointer from
        /// GetFunctionPointerForDelegate does not keep its delegate alive by itself; the handle is
        /// freed in Dispose(true).
        /// </summary>
        private GCHandle m_timeCallbackHandle;
        private IntPtr m_timeCallbackFunctionPointer;

        private IsPlayingChangedDelegate m_isPlayingChangedDelegate;
        private GCHandle m_isPlayingCallbackHandle;
        private IntPtr m_isPlayingCallbackFunctionPointer;

        public unsafe WavePlayer()
        {
            m_producer = null;
            m_repeat = false;
            m_singleTrack = false;

            // Each delegate is stored and held before its function pointer is taken, so the
            // pointer is valid by the time CreateProducer runs below.
            m_posChangedDelegate = OnProducerTimeCallback;
            m_timeCallbackHandle = GCHandle.Alloc(m_posChangedDelegate);
            m_timeCallbackFunctionPointer = Marshal.GetFunctionPointerForDelegate(m_posChangedDelegate);

            m_isPlayingChangedDelegate = OnProducerIsPlayingCallback;
            m_isPlayingCallbackHandle = GCHandle.Alloc(m_isPlayingChangedDelegate);
            m_isPlayingCallbackFunctionPointer = Marshal.GetFunctionPointerForDelegate(m_isPlayingChangedDelegate);

            // This runs last, after both function pointers have been set.
            CreateProducer();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
        {
            // Only the explicit Dispose path frees the GCHandles; the finalizer path (false)
            // deletes the producer only.
            if (bDisposing)
            {
                // release managed handles and native producer
                if (m_timeCallbackHandle.IsAllocated)
                    m_timeCallbackHandle.Free();
                if (m_isPlayingCallbackHandle.IsAllocated)
                    m_isPlayingCallbackHandle.Free();
                DeleteProducer();
            }
            else
            {
                DeleteProducer();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the cleanup, so the finalizer must not run it again.
            GC.SuppressFinalize(this);
        }

        // ------------------------------------------------------------------
        // IMediaPlayer members
        // ------------------------------------------------------------------

        public virtual string Name
        {
            // Fixed display name; the properties below up to Path return constants and do not
            // depend on state.
            get { return "Media Player"; }
        }

        public virtual bool IsTrackProvider
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
        }

        public virtual string TracksId
        {
            get { return null; }
        }

        public virtual string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        /// <summary>
        /// Returns the stored list reference, not a copy.
        /// </summary>
        public virtual IList<string> Tracks
        {
            get { return m_files; }
        }

        public virtual string PlaylistName
        {
            get { return m_playlistName; }
            set
            {
                // The static object.Equals also handles null, so assigning the same name, or null
                // twice, raises no event.
                if (Equals(value, m_playlistName))
                    return;
                m_playlistName = value;
                OnPropertyChanged("PlaylistName");
            }
        }

        public virtual bool IsPlaying
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_isPlaying; }
        }

        public virtual int Index
        {
            get { return m_index; }
        }

        public virtual double Position
        {
            get { return m_position; }
        }

        public virtual bool Repeat
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_repeat; }
        }

        public virtual bool SingleTrack
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_singleTrack; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (m_singleTrack == value)
                    return;
                m_singleTrack = value;
                OnPropertyChanged("SingleTrack");
            }
        }

        public virtual unsafe CPixAudioProducer* Producer
        {
            get
            {
                // Lazy rebuild: after UpdateProducer is set to true, the first read clears the
                // flag and calls CreateProducer once. Later reads return the same pointer until
                // the flag is set again.
                if (m_updateProducer)
                {
                    m_updateProducer = false;
                    CreateProducer();
                }
                // The stored media-file producer pointer is returned as the audio producer type
                // the interface expects.
                return (CPixAudioProducer*)m_producer;
            }
        }

        public virtual bool CanLoad
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return true; }
        }

        public virtual bool CanEject
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
        }

        /// <summary>
        /// Does nothing, which matches CanEject returning false.
        /// </summary>
        public virtual void Eject()
        {
        }

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on the instance, so concurrent subscribe and unsubscribe calls
            // cannot lose a combined delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(m_propertyChanged, value);
                GC.KeepAlive(this);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(m_propertyChanged, value);
                GC.KeepAlive(this);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copying to a local keeps an unsubscribe on another thread from nulling the field
            // between the check and the call.
            PropertyChangedEventHandler handler = m_propertyChanged;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Setting this only marks the producer for rebuilding; it raises no notification, and the
        /// rebuild happens on the next Producer read.
        /// </summary>
        public bool UpdateProducer
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_updateProducer; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_updateProducer = value; }
        }

        // ------------------------------------------------------------------
        // helpers
        // ------------------------------------------------------------------

        private void OnPropertyChanged(string name)
        {
            // If a WPF application exists and the caller is not on its dispatcher thread,
            // BeginInvoke queues the event asynchronously, so handlers see it later on the UI
            // thread. Otherwise the event is raised synchronously, including when
            // Application.Current is null.
            if (Application.Current != null &&
                Application.Current.Dispatcher != null &&
                !Application.Current.Dispatcher.CheckAccess())
            {
                // marshal to UI thread
                Application.Current.Dispatcher.BeginInvoke((Action<string>)RaisePropertyChanged, name);
            }
            else
            {
                RaisePropertyChanged(name);
            }
            GC.KeepAlive(this);
        }

        private AudioFileType DetectAudioFileType(string fileName)
        {
            // Matching is by suffix only, with no dot and case-sensitive. For example, "a.flac"
            // gives FLAC, "a.MP3" gives UNKNOWN, and "remp3" gives MP3.
            if (fileName.EndsWith("mp3"))
            {
                GC.KeepAlive(this);
                return AudioFileType.MP3;
            }
            if (fileName.EndsWith("wav"))
            {
                GC.KeepAlive(this);
                return AudioFileType.WAV;
            }
            if (fileName.EndsWith("flac"))
            {
                GC.KeepAlive(this);
                return AudioFileType.FLAC;
            }
            return AudioFileType.UNKNOWN;
        }

        // ---- native callbacks ----
        private void OnProducerTimeCallback(double time)
        {
            // Invoked through the native function pointer on whatever thread the producer uses;
            // OnPropertyChanged handles marshalling to the UI thread.
            m_position = time;
            OnPropertyChanged("Position");
        }

        private void RaisePropertyChanged(string name)
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The U1 marshalling passes each bool as a single byte across the native boundary.
    /// </summary>
    public delegate void IsOpenChangedDelegate([MarshalAs(UnmanagedType.U1)] bool isPlaying);
    public delegate void IsPlayingChangedDelegate([MarshalAs(UnmanagedType.U1)] bool isPlaying);
    /// <summary>
    /// The signature must match what the native producer calls with its time value; the constructor
    /// turns OnProducerTimeCallback into a pointer of this type.
    /// </summary>
    public delegate void PositionChangedDelegate(double position);
}
