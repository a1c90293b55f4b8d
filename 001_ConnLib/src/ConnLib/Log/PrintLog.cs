/*
 * Writes trace lines that start with the calling type and method name. Calls are kept only when
 * TRACE or DEBUG is defined, and any failure while building the line is ignored.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace ConnLib.Log
{
	public class PrintLog
	{
		/// <summary>
		/// Without those symbols, calls to this method are removed at compile time, and so is the
		/// evaluation of their arguments.
		/// </summary>
		[Conditional("TRACE"), Conditional("DEBUG")]
		public static void Log(string strMsg, params object[] args)
		{
			try
			{
				var stack = new StackTrace(true);

				// the caller is the first frame outside this class
				var method = stack.GetFrames().Select(frame => frame.GetMethod()).First(m => m.DeclaringType != typeof(PrintLog));
				// With no arguments the message is used as it stands, so braces in it are not read
				// as format placeholders.
				string strText = (args.Length == 0) ? strMsg : string.Format(strMsg, args);
				Trace.WriteLine(string.Format("[{0}.{1}] {2}", method.DeclaringType?.Name, method.Name, strText));
			}
			catch (Exception)
			{
			}
		}

		[Conditional("TRACE"), Conditional("DEBUG")]
		public static void Log(object obj)
		{
			Log(obj.ToString());
		}
	}
}
