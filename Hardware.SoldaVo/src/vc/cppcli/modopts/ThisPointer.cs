/*
 * Declares ThisPointer, an internal class with no members.
 */
using System.Security;
using System.Security.Permissions;

namespace vc.cppcli.modopts
{
	internal class ThisPointer
	{
	};
}
