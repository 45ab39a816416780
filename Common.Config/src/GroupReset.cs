/*
 * Declares an empty GroupReset class with no members or behavior.
 */
using Seldavex.MvvmTools;

namespace Common.Config
{
    public class GroupReset
    {
    }
}
