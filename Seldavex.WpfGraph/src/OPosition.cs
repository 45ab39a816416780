namespace Seldavex.WpfGraph
{
    /// <summary>
    /// The point of a <see cref="GraphElement"/>'s content that sits on the element's X/Y
    /// position. The names after the first nine are other names the callers use for the same
    /// anchors.
    /// </summary>
    public enum OPosition
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,

        Rel0 = TopLeft,
        MiddleTop = TopCenter,
        Center = MiddleCenter,
        Middle = MiddleCenter,
        CenterCenter = MiddleCenter,
        OriginY = MiddleCenter,
        RightCenter = MiddleRight,
        CenterLeftBaseline = BottomCenter,
        RightBottom = BottomRight
    }
}
