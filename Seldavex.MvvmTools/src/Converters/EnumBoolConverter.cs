/*
 * Compares a bound value with Value or the binding parameter and turns the match into a bool, a
 * Visibility, or any other type BoolConverter.Convert handles; ConvertBack writes the matching
 * option back, as for radio buttons.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;


namespace Seldavex.MvvmTools.Converters
{
   public class EnumBoolConverter : MarkupExtension, IValueConverter
   {
      public Visibility? HiddenVisibility { get; set; }


      public object Value { get; set; }


      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Either Value or the parameter matching is enough; with m_condition false a mismatch
         // counts, so value Blue against Value Red gives true.
         bool bEqual = Value is not null && Equals(Value, value) == m_condition
                     || parameter is not null && Equals(parameter, value) == m_condition;
                     
         // Visibility falls back to Hidden when HiddenVisibility is null; other targets go through
         // BoolConverter.Convert, e.g. int gives 1 or 0.
         return targetType == typeof(bool) ||
                targetType == typeof(bool?) ? bEqual :
                targetType == typeof(Visibility) ? bEqual ? Visibility.Visible : HiddenVisibility ??
                                                              Visibility.Hidden :
                                                   BoolConverter.Convert(bEqual, targetType);
      }


      /// <summary>
      /// Writes back the parameter, or Value when no parameter is given, and only while m_condition
      /// holds; an unchecked option writes nothing.
      /// </summary>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
         m_condition ? value is true ? parameter ?? Value : Binding.DoNothing : throw new NotImplementedException();


      public override object ProvideValue(IServiceProvider serviceProvider) => this;


      /// <summary>
      /// EnumBoolNotConverter sets this to false to invert the comparison.
      /// </summary>
      protected bool m_condition = true;
      protected Visibility m_invisibility = Visibility.Collapsed;
   }
}
