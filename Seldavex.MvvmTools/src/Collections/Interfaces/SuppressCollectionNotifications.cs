/*
 * Scope guard: construction suppresses the collection's notifications and Dispose re-enables them
 * with the chosen reset flag; a null collection makes both steps no-ops.
 */
using System;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
	public ref struct SuppressCollectionNotifications : IDisposable
	{
		public void Dispose()
		{
			m_collection?.SuppressNotifications( false, m_resetCollection );
			// Clearing the field makes a repeated Dispose do nothing.
			m_collection = null;
		}

		ISuppressableNotifications? m_collection;
		readonly bool m_resetCollection;

		public SuppressCollectionNotifications( ISuppressableNotifications? collection, bool resetAfterEnable = true )
		{
			m_collection = collection;
			m_resetCollection = resetAfterEnable;
			collection?.SuppressNotifications( true, true );
		}
	}
}
