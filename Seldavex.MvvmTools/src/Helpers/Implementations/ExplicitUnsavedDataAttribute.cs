/*
 * Class marker: SimpleBaseDataViewModel then counts only properties marked SetUnsavedData as
 * unsaved changes.
 */
using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class ExplicitUnsavedDataAttribute : Attribute
    {
    }
}
