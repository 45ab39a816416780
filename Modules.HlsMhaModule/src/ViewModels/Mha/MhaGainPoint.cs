/*
 * Holds one editable frequency/gain point of the MHA gain curve. Its setters raise change
 * notification through SetProperty, which the equalization calculator and the curve drawing listen
 * to.
 */
using System.Windows;
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.HlsMhaModule.ViewModels.Mha
{
	public class MhaGainPoint : PropertyChangeHelper
	{
		#region member variable
		private int m_frequency;
		private double m_gain;
		#endregion

		#region ctor
		public MhaGainPoint(int frequency, double gain)
		{
			m_frequency = frequency;
			m_gain = gain;
		}

		public MhaGainPoint(GainPoint point)
		{
			m_frequency = point.Frequency;
			// The GainPoint's Level becomes this point's Gain.
			m_gain = point.Level;
		}
		#endregion

		#region Properties
		public int Frequency
		{
			get => m_frequency;
			set => SetProperty(value, ref m_frequency);
		}

		public double Gain
		{
			get => m_gain;
			set => SetProperty(value, ref m_gain);
		}
		#endregion
		/// <summary>
		/// Frequency is the X value and gain the Y value, as used when drawing the curve.
		/// </summary>
		public Point Point => new Point(m_frequency, m_gain);
	}
}
