using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia
{
	/// <summary>
	/// This converter class is crafted to handle an attribute of a traditional pure tone audiogram.  When traditional
	/// speech audiograms are borderline abnormal, it is indicated that the hearing is borderline abnormal with brackets around
	/// the speech reception threshold (SRT).  When the hearing is abnormal, it is indicated with a line.  When the discrimination
	/// is borderline abnormal, it is indicated with a double bracket.  When the hearing is abnormal, it is indicated with a bold
	/// number.
	/// </summary>
	public class GraphAxisIndicationConverter : MarkupExtension, IValueConverter, IMultiValueConverter
	{
		private readonly Seldavex.MvvmTools.Converters.ExpressionConverter m_exprCvt = new Seldavex.MvvmTools.Converters.ExpressionConverter();

		/// <summary>
		/// The outcome that counts as on; the Not subclass sets it to false to invert.
		/// </summary>
		protected bool m_condition = true;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The result of m_exprCvt is cast to bool, so any other result throws.
			var bValue = (bool) m_exprCvt.Convert(value, typeof(bool), parameter, culture);
			return Convert(bValue == m_condition, targetType);
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Any unset input yields false without evaluating the expression, then it is still
			// compared with m_condition.
			var bValue = !values.Contains(DependencyProperty.UnsetValue) &&
						 (bool) m_exprCvt.Convert(values, typeof(bool), parameter, culture);
			return Convert(bValue == m_condition, targetType);
		}

		/// <summary>
		/// Hidden keeps the element's layout space. A null decoration means no underline. Unlisted
		/// target types get null.
		/// </summary>
		private object Convert(bool bValue, Type targetType)
		{
			if (targetType == typeof(bool) || targetType == typeof(bool?))
				return bValue;
			if (targetType == typeof(Visibility))
				return bValue ? Visibility.Visible : Visibility.Hidden;
			if (targetType == typeof(FontWeight))
				return bValue ? FontWeights.Bold : FontWeights.Normal;
			if (targetType == typeof(TextDecorationCollection))
			{
				if (!bValue)
					return null;
				return new TextDecorationCollection {TextDecorations.Underline};
			}
			return null;
		}


		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public object[] ConvertBack(object values, Type[] targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}
	}

	/// <summary>
	/// Calls GraphAxisIndicationConverter with a condition(not)
	/// </summary>
	public class GraphAxisIndicationNotConverter : GraphAxisIndicationConverter
	{
		public GraphAxisIndicationNotConverter()
		{
			// An expression result of false now counts as on.
			m_condition = false;
		}
	}
}
