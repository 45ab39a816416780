using System;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Services;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The audiometry core of the suite: one instance, made by Register and then found through
    /// Current or the service provider (as IAudCore). It holds the hardware, the standard, the
    /// transducers and the custom signals the audiometry modules share.
    /// </summary>
    public class AudCore : IAudCore
    {
        private static readonly object s_lock = new object();
        private static AudCore s_current;

        private IHardware m_hardware;
        private AudStandard m_standard;

        protected AudCore()
        {
            TransducerManager = new TransducerManager();
            CustomSignalManager = new CustomSignalManager();
        }

        /// <summary>
        /// The registered core, null before Register.
        /// </summary>
        public static AudCore Current => s_current;

        /// <summary>
        /// Creates the core on the first call and registers it as IAudCore; later calls return the
        /// same core.
        /// </summary>
        public static IAudCore Register()
        {
            lock (s_lock)
            {
                if (s_current == null)
                {
                    s_current = new AudCore();
                    SeldavexServiceProvider.Register<IAudCore>(s_current);
                }
                return s_current;
            }
        }

        /// <summary>
        /// The hardware is handed on to the transducer manager, which reads its calibrations.
        /// </summary>
        public IHardware Hardware
        {
            get => m_hardware;
            set
            {
                m_hardware = value;
                if (TransducerManager != null)
                    TransducerManager.Hardware = value;
            }
        }

        public AudStandard Standard
        {
            get => m_standard;
            set
            {
                m_standard = value;
                if (TransducerManager != null)
                    TransducerManager.Standard = value;
            }
        }

        public ITransducerManager TransducerManager { get; protected set; }

        public ICustomSignalManager CustomSignalManager { get; protected set; }

        public Func<TransducerType, int, string> GetPreferredTransducer { get; set; }
    }
}
