using System;
using System.Linq;

namespace Common.Interfaces.Core.Common
{
	/// <summary>
	/// Class for suspending update.
	/// </summary>
	public class SuspendUpdate : IDisposable
	{
		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="obj">Object with ISuspendUpdate interface.</param>
		public SuspendUpdate(ISuspendUpdate obj)
		{
			m_object = obj;
            m_suspended = true;
            m_object?.SuspendUpdate();
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="obj">Object with ISuspendUpdate interface.</param>
		/// <param name="suspend">Suspend update flag.</param>
		public SuspendUpdate(ISuspendUpdate obj, bool suspend)
		{
			// With suspend false the object is held but ResumeUpdate does nothing.
			m_object = obj;
			if (suspend)
            {
                m_suspended = true;
                m_object?.SuspendUpdate();
            }
		}

		/// <summary>
		/// Class destructor.
		/// </summary>
		~SuspendUpdate()
		{
			// Implicit resume update
			ResumeUpdate();
		}

		/// <summary>
		/// Resume update if needed.
		/// </summary>
		public void Dispose()
		{
			ResumeUpdate();
		}

		/// <summary>
		/// Gets update suspended status.
		/// </summary>
		public bool IsUpdateSuspended { get { lock (this) { return (m_object != null && m_object.IsUpdateSuspended); } } }

        /// <summary>
        /// Resume update.
        /// </summary>
        public virtual void ResumeUpdate()
		{
            // Just call the object's method
            lock (this)
            {
                // Runs once: clearing the object stops a second call from Dispose or the
                // finalizer.
                if (m_object != null && m_suspended)
                {
                    m_suspended = false;
                    // Passes true on every resume.
                    m_object.ResumeUpdate(true);
                    // Clear to avoid double call resume from destructor
                    m_object = null;
                }
            }
		}

		private ISuspendUpdate m_object;
        private bool m_suspended;
	}
}
