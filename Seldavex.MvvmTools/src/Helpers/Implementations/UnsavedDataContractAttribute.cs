/*
 * Class marker: only properties carrying DataMember then set unsaved data.
 */
using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class UnsavedDataContractAttribute : Attribute
    {
    }
}
