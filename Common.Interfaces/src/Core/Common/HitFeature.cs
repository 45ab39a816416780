/*
 * Lists HIT features; the single member carries a Description label.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Common
{
    public enum HitFeature
    {
        [Description("HitApiOnly")]
        ApiOnly,
    }
}
