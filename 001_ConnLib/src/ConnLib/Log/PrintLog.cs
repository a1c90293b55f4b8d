using System;
using System.Diagnostics;

namespace ConnLib.Log
{
	public class PrintLog
	{
		/// <summary>
		/// Calls compile away unless TRACE or DEBUG is defined, so arguments are not evaluated in
		/// other builds.
		/// </summary>
		[Conditional("TRACE"), Conditional("DEBUG")]
		public static void Log(string strMsg, params object[] args)
		{
			try
			{
				var stack = new StackTrace(true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Throws on a null argument because ToString is called before anything else.
		/// </summary>
		[Conditional("TRACE"), Conditional("DEBUG")]
		public static void Log(object obj)
		{
			Log(obj.ToString());
		}
	}
}
