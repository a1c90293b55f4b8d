using System;
using System.Reflection;
using System.IO.Ports;
using Microsoft.Win32.SafeHandles;

namespace ConnLib
{
	/// <summary>
	/// For fix issue of illegal operation for .NET Pipe
	/// </summary>
	internal class SerialPortEx : SerialPort
	{
		private SafeFileHandle safeHandle;

		/// <summary>
		/// Keeps the stream's private "_handle" field and suppresses the stream finalizer, so the
		/// handle is closed here and not later by the finalizer.
		/// </summary>
		public new void Open()
		{
			base.Open();

			if (IsOpen)
			{
				// record handle after open
				safeHandle = (SafeFileHandle)BaseStream.GetType().GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(BaseStream);

				// prevent the exception (Handle is invalid)
				GC.SuppressFinalize(BaseStream);
			}
		}

		public new void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// After the base close, the recorded handle is closed if still open, then the port is
		/// disposed.
		/// </summary>
		public new void Close()
		{
			base.Close();

			if (safeHandle != null && !safeHandle.IsClosed)
			{
				// disable handle after close completely
				safeHandle.Close();
				safeHandle.Dispose();
				safeHandle = null;
			}

			this.Dispose();
		}
	}

	/// <summary>
	/// Serial controller that uses SerialPortEx for its open, close and dispose steps.
	/// </summary>
	public class RS232Ctrl : RS232CtrlBase
	{
		#region Protected Method
		/// <summary>
		/// Open and Close in SerialPortEx hide, not override, the base methods. They run only
		/// through a SerialPortEx-typed reference, and RS232CtrlBase calls them through a
		/// SerialPort reference.
		/// </summary>
		protected override SerialPort CreateInstance()
		{
			return new SerialPortEx();
		}
		#endregion
	}
}
