/*
 * View-model contract exposing, through WindowsType, the Type of its window.
 */
using System;

namespace Seldavex.MvvmTools.Interfaces;

public interface IWindowViewModel
{
    Type WindowsType    { get; }
}
