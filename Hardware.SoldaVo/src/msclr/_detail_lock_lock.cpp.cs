/*
 * Holds static strings: _safe_true takes its value from the nested dummy_struct's dummy_string,
 * while _safe_false has no initializer and so stays null.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting.Messaging;
using System.Security;
using System.Security.Permissions;

namespace msclr
{
	internal struct _detail_class
	{
		public struct dummy_struct
		{
			public static readonly string dummy_string = "";
		}

		public static string _safe_true = _detail_class.dummy_struct.dummy_string;

		public static string _safe_false;
	}
}
