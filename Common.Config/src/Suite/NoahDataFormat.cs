using Common.Config.Attributes;

namespace Common.Config.Suite
{
    /// <summary>
    /// Values are explicit, so reordering members does not change what is stored.
    /// </summary>
    public enum NoahDataFormat
    {
        /// <summary>
        /// Latest Noah 4 data format
        /// </summary>
        [Label("Latest (500+)")]
        Latest = 0,

        /// <summary>
        /// Noah-compatible data format
        /// </summary>
        [Label("Compatible (500)")]
        Compatible = 1,

        /// <summary>
        /// Noah 3 format
        /// </summary>
        [Label("Legacy (200)")]
        Legacy = 2
    }
}
