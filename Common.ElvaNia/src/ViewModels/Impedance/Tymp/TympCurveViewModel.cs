/*
 * Wraps one tympanometry curve for display and picks its line colour from an optional colour pool,
 * falling back to the ear side's default. It adjusts that colour's opacity for the faded state and
 * builds a one-line text summary of the measured values. The constructor subscribes to the data's
 * PropertyChanged so that every data change raises a change notification for Description. Dispose
 * removes that subscription before the base disposal runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Impedance.Tymp
{
	public class TympCurveViewModel : BaseCurveViewModel, IDisposable
	{
		private readonly global::Common.Data.Impedance.Tympanometry.TympCurveData m_tympCurveData;

		private readonly Earside m_earside;

		public TympCurveViewModel( global::Common.Data.Impedance.Tympanometry.TympCurveData tympCurveData, Earside earside, ColorPool colorPool = null )
		{
			m_tympCurveData = tympCurveData;
			m_earside = earside;
			// Without a pool, the ear side's own line colour is used.
			m_color = colorPool?.GetColor( m_earside.Index() ) ?? m_earside.GetLineColor();

			// This subscription lets the data object keep this view model alive, so Dispose must
			// be called to detach it.
			m_tympCurveData.PropertyChanged += OnTympDataPropertyChanged;
		}

		public override ICurveData CurveData => m_tympCurveData;

		public global::Common.Data.Impedance.Tympanometry.TympCurveData TympCurveData => m_tympCurveData;

		public override Color? Color
		{
			get
			{
				var baseColor = base.Color;
				if (baseColor == null)
					return null;

				var value = baseColor.Value;
				// Only the alpha changes: 55 of 255 (about 22% opacity) while faded, fully opaque
				// otherwise, and the RGB channels keep the base colour.
				value.A = (byte) ( m_isFaded ? 55 : 255 );
				return value;
			}
		}

		public Earside Earside => m_earside;

		public Action<bool> IsMouseOverAction => Highlight;

		private void Highlight( bool isMouseOver )
		{
			IsHighlighted = isMouseOver;
		}

		public override string Description
		{
			get {
				var s = string.Empty;

				// Appends "prefix: value unit" joined by thin spaces (U+2009), and a null suffix
				// leaves out the unit. For example, a volume of 1.234 is formatted with F2 as
				// 1.23.
				void _add(string prefix, string val, string suffix)
				{
					s += $"{prefix}:\u2009{val}" + (suffix != null ? $"\u2009{suffix}" : string.Empty);
				}

				_add( Resources.Volume, TympCurveData?.Volume.HasValue == true ? $"{TympCurveData.Volume:F2}" : "--", Resources.CC );
				_add( $", {Resources.Tymp_Compliance}", TympCurveData?.Compliance.HasValue == true ? $"{TympCurveData.Compliance:F2}" : "--", Resources.CC );
				_add( $", {Resources.Pressure}", TympCurveData?.EarPressure.HasValue == true ? $"{TympCurveData.EarPressure:F1}" : "--", Resources.daPa );

				// The gradient entry is added only when a gradient value exists, while the earlier
				// entries show "--" for missing values.
				if (TympCurveData?.Gradient != null)
					_add( $", {Resources.Tymp_Gradient}", TympCurveData?.Gradient.HasValue == true ? $"{TympCurveData.Gradient:F1}" : "--", Resources.daPa );

				// The result type is added last, with no unit, and only when it is not Undefined.
				if (TympCurveData != null && TympCurveData.TympResultType != TympResultType.Undefined)
				{
					_add($", {Resources.Type}", TympCurveData.TympResultType.ToString(), null);
				}
				return s;
			}
		}

		private void OnTympDataPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			OnPropertyChanged(nameof(Description));
		}

		public override void Dispose()
		{
			if (m_tympCurveData != null)
			{
				m_tympCurveData.PropertyChanged -= OnTympDataPropertyChanged;
			}
			base.Dispose();
		}
	}
}
