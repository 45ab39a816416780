/*
 * Declares an empty internal class that holds no state and defines no members.
 */
namespace vc.cppcli.modopts
{
  internal class ThisPointer
  {
  }
}
