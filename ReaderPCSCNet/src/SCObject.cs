/*
 * Abstract base holding a reader's shared state: handle, open flag, smart card context and last
 * error text, as unchecked read/write properties that subclasses such as SCReader set during Open
 * and Close.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ReaderPCSCNet
{
	internal abstract class SCObject
	{
		#region private data members
		private ulong _handle;
		private bool _isOpen;
		/// <summary>
		/// Holds the context pointer from SCardEstablishContext cast to long; Close casts it back
		/// to IntPtr to release it.
		/// </summary>
		private long _context;
		private string _lastError;
		#endregion

		internal ulong Handle
		{
			get { return _handle; }
			set { _handle = value; }
		}

		internal bool IsOpen
		{
			get { return _isOpen; }
			set { _isOpen = value; }
		}

		internal long Context
		{
			get { return _context; }
			set { _context = value; }
		}

		internal string LastError
		{
			get { return _lastError; }
			set { _lastError = value; }
		}

		#region initializer
		protected SCObject()
		{
		}
		#endregion
	}
}
