/*
 * Formats numbers as short strings for WPF bindings, dividing by Divisor and adding "k" or "m"
 * once the value reaches it. The static Convert applies the same rule without an instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;


namespace Seldavex.MvvmTools.Converters
{
   public class KiloValueConverter : MarkupExtension, IValueConverter
   {
      public bool NoSuffix { get; set; } = false;


      public double Divisor { get; set; } = 1000.0;


      /// <summary>
      /// Divisors of a million or more get "m", smaller ones "k".
      /// </summary>
      private string Suffix => Divisor >= 1_000_000 ?
                                  "m" :
                                  "k";


      public static string Convert(double value, double divisor=1000.0, bool noSuffix=false)
      {
         // With the default divisor, 1500 becomes 1.5 formatted as "1.5k", while 999 stays "999".
         var pattern = value < divisor ?
                          "{0:0}" :
                          "{0:0.#}" + (noSuffix ? string.Empty :
                                       divisor >= 1_000_000 ? "m" : "k");

         return value < divisor ? 
                   string.Format(pattern, value) :
                   string.Format(pattern, value/divisor);
      }


      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         double dValue;
         if (value is string sValue)
         {
            // An unparsable string throws InvalidCastException.
            if (!double.TryParse(sValue, out dValue))
               throw new InvalidCastException();
         }
         else
            dValue = value switch
                     {
                        int iValue => iValue,
                        null => 0.0,
                        _ => (double)value
                     };

         // A string parameter replaces the built pattern, but values at or above Divisor are still
         // divided.
         var pattern = parameter as string;
         if (parameter is not string)
            pattern = dValue < Divisor ?
                         "{0:0}" :
                         "{0:0.#}" + ( NoSuffix ? string.Empty : Suffix );

         return dValue < Divisor ?
                   string.Format(pattern, dValue) :
                   string.Format(pattern, dValue/Divisor);
      }
      
      
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
         throw new NotImplementedException();


      /// <summary>
      /// Returning itself lets XAML use the converter inline.
      /// </summary>
      public override object ProvideValue(IServiceProvider serviceProvider) => this;
   }
}
