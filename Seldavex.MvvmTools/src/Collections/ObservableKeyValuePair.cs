/*
 * Key/value pair whose key is fixed at construction, while its value is stored through the
 * inherited SetProperty helper.
 */
using System.Collections.Generic;

using Seldavex.MvvmTools.Helpers.Implementations;

namespace Seldavex.MvvmTools.Collections
{
	public class ObservableKeyValuePair<T, T2> : PropertyChangeHelper
	{
		readonly T m_key;
		T2 m_value;

		public ObservableKeyValuePair(T key, T2 value = default(T2))
		{
			m_key = key;
			// Assigned through the property, not the field, so the initial value also passes
			// through SetProperty.
			Value = value;
		}

		public ObservableKeyValuePair(KeyValuePair<T, T2> item)
		{
			m_key =  item.Key;
			Value = item.Value;
		}

		public T Key
		{
			get
			{ return m_key; }
		}

		public T2 Value
		{
			set { SetProperty(value, ref m_value); }
			get { return m_value; }
		}

		public override string ToString()
		{
			// Null parts are left blank, e.g. key 1 with a null value gives "[1, ]".
			string result = "[";
			if ( Key != null)
				result += Key;
			result += ", ";
			if ( Value != null)
				result += Value;
			result += "]";
			return result;
		}
	}
}
