/*
 * SSL modes for PostgreSQL connections; only Disable carries a display label.
 */
using Common.Config.Attributes;

namespace Common.Config.Suite
{
    public enum PostgreSQLSSLMode
    {
        [Label("Disable")]
        Disable,
        Prefer,
        Require
    }
}
