/*
 * Outcome of tinnitus matching. Undefined comes first, so it is the default value.
 */
using Common.Interfaces.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Tinnitus
{
    public enum TinnitusMatchingSuccess
    {
        Undefined,
        Complete,
        Partial,
        NoResponse
    }
}
