using System;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    /// <summary>
    /// This struct is like a scoped guard for enclosing a specific part of code in a
    /// ISuppressable block.
    /// Use like this:
    /// <code>
    /// void OnSliderChanged(double newValue)
    /// {
    ///     using (new Suppressor(this))
    ///     {
    ///         PropA = newValue; // Changing PropA suppressed.
    ///         PropB = PropA + 100; // = PropA won't be triggered.
    ///     }
    /// }
    /// </code>
    /// </summary>
    public ref struct Suppressor : IDisposable
    {
        /// <param name="updateOnUnsuppress">If <c>true</c> the suppressable will be update on release.</param>
        public Suppressor(bool suppress, ISuppressable suppressable, bool updateOnUnsuppress = true)
        {
            // A null suppressable throws at the Suppress call below when suppress is true, before
            // the guard in Dispose could apply.
            m_suppressable = suppressable;
            m_updateOnUnsuppress = updateOnUnsuppress;
            m_isSuppressed = suppress;
            // A guard with suppress false leaves the current state in place; only Dispose uses the
            // stored release choice.
            if (suppress)
                m_suppressable.Suppress(true, true);
        }

        /// <summary>
        /// Alternative constructor which suppresses immediately.
        /// </summary>
        /// <param name="suppressable"></param>
        /// <param name="updateOnUnsuppress">If <c>true</c> the suppressable will be update on release.</param>
        public Suppressor(ISuppressable suppressable, bool updateOnUnsuppress = true)
            : this(true, suppressable, updateOnUnsuppress)
        { }

        /// <summary>
        /// Can be changed inside the block, so the caller can decide late whether release should
        /// refresh.
        /// </summary>
        public void UpdateOnUnsuppress(bool doUpdate)
        {
            m_updateOnUnsuppress = doUpdate;
        }

        /// <summary>
        /// Release happens only if this guard itself suppressed. Clearing the reference makes a
        /// second Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_suppressable != null && m_isSuppressed)
            {
                // Release uses the last value given to UpdateOnUnsuppress, or the constructor's
                // default if none was given.
                m_suppressable.Suppress(false, m_updateOnUnsuppress);
                m_suppressable = null;
                m_isSuppressed = false;
            }
        }

        private ISuppressable m_suppressable;
        private bool m_isSuppressed;
        private bool m_updateOnUnsuppress;
    }
}
