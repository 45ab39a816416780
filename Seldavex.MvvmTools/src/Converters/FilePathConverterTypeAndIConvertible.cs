/*
 * Declares the FilePathConverterType choices and a contract that exposes a WPF IValueConverter.
 */
using System;
using System.IO;
using System.Windows.Data;

namespace Seldavex.MvvmTools.Converters;

public enum FilePathConverterType { FileName, FileNameWithExtension, FullPath, Directory, Extension }

/// <summary>
/// Inside this namespace, the simple name IConvertible binds to this interface rather than
/// System.IConvertible.
/// </summary>
public interface IConvertible
{
    IValueConverter Converter { get; }
}
