/*
 * Declares a four-byte sequential native struct whose Destruct method passes the struct's pointer
 * to Module1.lv.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATL
{
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct NativeAtlStruct
	{
		[System.Runtime.CompilerServices.SpecialName]
		public unsafe static void Destruct(NativeAtlStruct* atlStruct)
		{
			Module1.lv(atlStruct);
		}
	}
}
