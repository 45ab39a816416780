/*
 * Steps through data at the ratio outputSize to inputSize with an integer accumulator. Each
 * IsValid call either reports the current position as usable or advances it, capped at inputSize,
 * and returns false.
 */
using System;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Math
{
	/// <summary>
	/// Algorithm for data resizing
	/// </summary>
	public class ArrayResizer
	{


		public ArrayResizer(int inputSize, int outputSize)
		{
			m_inSize = inputSize;
			m_value = m_outSize = outputSize;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsValid(ref int position)
		{
			if (m_value < m_inSize)
			{
				if (position < m_inSize)
				{
					position++;
				}
				m_value += m_outSize;
				return false;
			}

			m_value -= m_inSize;
			return true;
		}

		private readonly int m_inSize, m_outSize;
		private int m_value;
	}
}
