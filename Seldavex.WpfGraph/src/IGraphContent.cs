namespace Seldavex.WpfGraph
{
    /// <summary>
    /// An item placed in a <see cref="Graph"/>. Its container hands it the graph and may turn off
    /// its own clipping when the container already clips.
    /// </summary>
    public interface IGraphContent
    {
        Graph Graph { get; set; }

        bool ClipToGraph { get; set; }
    }
}
