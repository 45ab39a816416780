/*
 * Extracts one part of a file path string for display and turns edited text back into an absolute
 * path. The part is chosen by an enum passed as the converter parameter, or else by the Type
 * property. Path errors from malformed input are swallowed: Convert then gives
 * DependencyProperty.UnsetValue and ConvertBack gives null. Values that are not strings pass
 * through unchanged in both directions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class FilePathConverter : MarkupExtension, IValueConverter
    {
        public FilePathConverterType Type { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(!(value is string valueString)) return value;

            try
            {
                // A FilePathConverterType parameter overrides the Type property for this call
                // only.
                switch(parameter is FilePathConverterType parameterType ? parameterType : Type)
                {
                    case FilePathConverterType.FileName:
                    // Values outside the named cases also give the file name without extension;
                    // for example, "C:\docs\a.txt" gives "a".
                    default:
                        return Path.GetFileNameWithoutExtension(valueString);
                    case FilePathConverterType.FileNameWithExtension:
                        return Path.GetFileName(valueString);
                    case FilePathConverterType.FullPath:
                        return Path.GetFullPath(valueString);
                    case FilePathConverterType.Directory:
                        return Path.GetDirectoryName(valueString);
                    case FilePathConverterType.Extension:
                        return Path.GetExtension(valueString);
                }
            }
            catch(Exception)
            { }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if(value is string valueString)
                {
                    return Path.GetFullPath(valueString);
                }
            }
            catch(Exception)
            { return null; }

            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
