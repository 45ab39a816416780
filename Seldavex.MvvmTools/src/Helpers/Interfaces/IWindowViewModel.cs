/*
 * View model contract that supplies a Type through its WindowsType property.
 */
using System;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IWindowViewModel
    {
        Type WindowsType { get; }
    }
}
