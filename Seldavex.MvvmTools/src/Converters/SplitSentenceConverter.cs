/*
 * Breaks text into lines after each sentence by replacing the space in every ". " with a run of
 * newlines. The length of the run comes from NumberOfSplits when it is set, else from a numeric
 * string parameter, else 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class SplitSentenceConverter : MarkupExtension, IValueConverter
    {
        public SplitSentenceConverter()
        {
        }

        public SplitSentenceConverter(int numberOfSplits)
        {
            NumberOfSplits = numberOfSplits;
        }

        public int? NumberOfSplits { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(!(value is string valueString)) return value;

            int splits = 1;

            if(NumberOfSplits.HasValue) splits = NumberOfSplits.Value;
            else if(parameter is string parameterString) int.TryParse(parameterString, out splits);

            var dotIndex = 0;
            while(dotIndex >= 0)
            {
                dotIndex = valueString.IndexOf(". ", dotIndex);
                if(dotIndex >= 0)
                {
                    valueString = valueString.Remove(dotIndex + 1, 1).Insert(dotIndex + 1, new string('\n', splits));
                    // The search skips past the inserted newlines; for example, "Hi. Yo. Ok" with
                    // 2 splits becomes "Hi.\n\nYo.\n\nOk".
                    dotIndex = dotIndex + 1 + splits;
                }
            }

            return valueString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
