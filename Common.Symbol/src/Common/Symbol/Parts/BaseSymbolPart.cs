using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Windows.Media;

namespace Common.Symbol.Parts
{
	/// <summary>
	/// Base of the symbol parts: the part colour, change notification (SetProperty returns true
	/// only on a real change) and saving as JSON, which Clone goes through.
	/// </summary>
	public abstract class BaseSymbolPart : PropertyChangeHelper, ICloneable
	{
		protected Color? m_color;

		/// <summary>
		/// Get or set the colour of the part; null takes the symbol's base colour
		/// </summary>
		public Color? Color
		{
			get => m_color;
			set => SetProperty(value, ref m_color);
		}

		/// <summary>
		/// Copy of the part as it is saved, without the listeners of this one
		/// </summary>
		public object Clone()
		{
			return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this), GetType());
		}
	}
}
