/*
 * Property marker that sets unsaved data when its class carries ExplicitUnsavedData.
 */
using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class SetUnsavedDataAttribute : Attribute
    {
    }
}
