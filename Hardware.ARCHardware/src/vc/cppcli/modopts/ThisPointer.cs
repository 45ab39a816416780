/*
 * Empty class that declares no members, state or behaviour.
 */
namespace vc.cppcli.modopts;

internal class ThisPointer
{
}
