/*
 * Exposes the distinct keys that a key selector produces for the items of a source sequence, as a
 * read-only observable list. Both constructors store the source, subscribe to its
 * CollectionChanged when it is an IObservableCollection, and build the key list through Update.
 * Add and Remove notifications from the source are applied one step at a time, while Replace and
 * Reset rebuild the whole list. Every mutating list member throws NotSupportedException, and
 * Dispose detaches the handler from the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;






namespace Seldavex.MvvmTools.Collections
{




	public class GroupObservableCollection< T, TKey > : IObservableCollection< TKey >, IList< TKey >, ICollection< TKey >, IEnumerable< TKey >, IEnumerable, IObservableEnumerable< TKey >, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
		where T    : class
		where TKey : class
	{

		/// <summary>
		/// The empty delegate initializers let the class raise these events directly, with no null
		/// check.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };
		public event PropertyChangedEventHandler         PropertyChanged   = delegate { };



		public GroupObservableCollection( IObservableCollection< T > baseObservableCollection, Func< T, TKey > filter )
		{

			m_baseEnumerable = m_baseCollection = baseObservableCollection;
			if (m_baseCollection != null) m_baseCollection.CollectionChanged += OnBaseObservableCollectionChanged;
			m_filter      = filter;

			Update();
		}



		public GroupObservableCollection( IEnumerable< T > baseEnumerable, Func< T, TKey > filter )
		{

			m_baseEnumerable = baseEnumerable;
			if (baseEnumerable is IObservableCollection< T > baseCollection) {
				m_baseCollection = baseCollection;
				m_baseCollection.CollectionChanged += OnBaseObservableCollectionChanged;
			}
			m_filter      = filter;

			Update();
		}



		/// <summary>
		/// GroupBy keeps keys in order of first occurrence, so items mapping to B, A, B give [B,
		/// A]; the result is null only when the list is null.
		/// </summary>
		private List< TKey > Filter( IEnumerable< T > list ) => list?.GroupBy( m_filter )?.Select( g => g.Key )?.ToList( );



		void OnBaseObservableCollectionChanged( object sender, NotifyCollectionChangedEventArgs args )
		{
			switch (args.Action) {

				case NotifyCollectionChangedAction.Add: {

					// Keys already in the list are dropped, so adding an item whose key exists
					// raises no event; the new keys are appended, and the reported index is where
					// the first of them lands.
					var added = Filter( args.NewItems.Cast< T >( ) )?.Except( m_filteredList )?.ToList( );
					if (added == null || !added.Any( )) break;

					m_filteredList.AddRange( added );
					CollectionChanged( this, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Add, added, m_filteredList.IndexOf( added.First( ) ) ) );
					OnPropertyChanged( "Count" );

					break;
				}

				case NotifyCollectionChangedAction.Remove: {

					// A key is dropped only when no item left in the source still maps to it,
					// which depends on the source already excluding the removed items when it
					// raises this event.
					var removed = Filter( args.OldItems.Cast< T >( ) )?.Intersect( m_filteredList )?.Where( key => !m_baseEnumerable.Any( i => EqualityComparer< TKey >.Default.Equals( m_filter( i ), key ) ) )?.ToList( );
					if (removed == null || !removed.Any( )) break;

					// The index is read before any key is taken out, from the first removed key's
					// position.
					int oldIndex = m_filteredList.IndexOf( removed.First( ) );
					foreach (var item in removed) m_filteredList.Remove( item );

					CollectionChanged( this, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Remove, removed, oldIndex ) );
					OnPropertyChanged( "Count" );

					break;
				}

				case NotifyCollectionChangedAction.Replace:
					Update( );
					break;

				case NotifyCollectionChangedAction.Reset:
					Update( );
					break;

				// A move changes no keys, and the key order is left as it was.
				case NotifyCollectionChangedAction.Move:
					break;

				default:
					throw new ArgumentOutOfRangeException( );
			}
		}



		public void Update( )
		{
			// With no source, the list becomes empty.
			if (m_filteredList == null && m_baseEnumerable == null) return;
			// The list is rebuilt from scratch and Reset is raised, so listeners must read the
			// whole list again; a null source yields an empty list.
			m_filteredList = Filter( m_baseEnumerable ) ?? new List< TKey >( );
			CollectionChanged( this, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
			OnPropertyChanged( "Count" );
		}



		#region IEnumerable< TKey >

		public IEnumerator< TKey > GetEnumerator( ) => m_filteredList?.GetEnumerator( );

		IEnumerator IEnumerable.GetEnumerator( ) => GetEnumerator();



		#endregion





		#region ICollection< TKey >

		/// <summary>
		/// The collection is a read-only view, so changes must go through the source.
		/// </summary>
		public void Add( TKey item ) => throw new NotSupportedException( );

		public bool Remove( TKey item ) => throw new NotSupportedException( );

		public void Insert( int index, TKey item ) => throw new NotSupportedException( );

		public void RemoveAt( int index ) => throw new NotSupportedException( );

		public void Clear( ) => throw new NotSupportedException( );



		public bool Contains( TKey item ) => m_filteredList.Contains( item );

		public int Count => m_filteredList.Count;

		public bool IsReadOnly => true;
		public int IndexOf( TKey item ) => m_filteredList.IndexOf( item );


		public TKey this[ int index ] {
			get => m_filteredList[ index ];
			set => throw new NotSupportedException( );
		}

		#endregion



		public void CopyTo( TKey[] array, int arrayIndex ) => m_filteredList.CopyTo( array, arrayIndex );



		/// <summary>
		/// Assigning a different source unsubscribes from the old one, subscribes to the new one
		/// and rebuilds, and it also replaces a source given as a plain IEnumerable; assigning the
		/// same instance does nothing.
		/// </summary>
		public IObservableCollection< T > BaseObservableCollection {
			get => m_baseCollection;

			set {
				if (value == m_baseCollection) return;
				if (m_baseCollection != null) m_baseCollection.CollectionChanged -= OnBaseObservableCollectionChanged;
				m_baseEnumerable = m_baseCollection = value;
				if (m_baseCollection != null) m_baseCollection.CollectionChanged += OnBaseObservableCollectionChanged;

				Update( );
				OnPropertyChanged( "BaseObservableCollection" );
				OnPropertyChanged( "IsReadOnly" );
			}
		}



		/// <summary>
		/// Only the subscription is removed, and the key list stays readable afterwards.
		/// </summary>
		public void Dispose( )
		{
			if (m_baseCollection != null) m_baseCollection.CollectionChanged -= OnBaseObservableCollectionChanged;
		}



		private readonly Func< T, TKey > m_filter;
		private          List< TKey >    m_filteredList = new List< TKey >( );



		private IObservableCollection< T >     m_baseCollection;
		/// <summary>
		/// This is the sequence that is grouped and searched; m_baseCollection is set only for an
		/// observable source and is the target of the subscription.
		/// </summary>
		private IEnumerable< T >               m_baseEnumerable;





		protected virtual void OnPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}
}
