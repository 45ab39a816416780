/*
 * Property marker that SimpleBaseDataViewModel's default mode skips when flagging unsaved data.
 */
using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class IgnoreUnsavedDataAttribute : Attribute
    {
    }
}
