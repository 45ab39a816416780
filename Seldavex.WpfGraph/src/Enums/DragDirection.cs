using System;

namespace Seldavex.WpfGraph.Enums
{
    /// <summary>
    /// The axes along which a <see cref="GraphContent"/> can be dragged.
    /// </summary>
    [Flags]
    public enum DragDirection
    {
        None = 0,
        X = 1,
        Y = 2,
        All = X | Y
    }
}
