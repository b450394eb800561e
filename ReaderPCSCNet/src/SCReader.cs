using System;
using OBMETRO.Tracing;

namespace ReaderPCSCNet
{
	/// <summary>
	/// Wraps one reader's card-service context; Open and Close must alternate, and a second call of
	/// either only sets LastError and returns.
	/// </summary>
	internal class SCReader : SCObject
	{
		private int _number;
		private string _name;
		private uint _protocol;

		#region initializer

		public SCReader(string name, int number) : base()
		{
			_number = number;
			_name = name;
			// Stays unassigned until a caller sets Protocol; the reader itself never sets it.
			_protocol = Driver.PROTOCOL_UNASSIGNED;
			LastError = String.Empty;
			IsOpen = false;
			Handle = 0;
		}

		#endregion

		public void Open()
		{
			if (IsOpen)
			{
				LastError = "duh! You're opening a reader that is already open!";
				return;
			}
			// first we make a new connection to read smart cards
			uint SCARD_SCOPE_USER = 0x00000000;  // user context
			uint reserved1 = 0x00000000;  // 
			uint reserved2 = 0x00000000;

//			The method SCardEstablishContext creates the Resource Manager communication context, 
//			which is the initial step for calling any other smart card functions. Once this context 
//			is created, the application can list the smart card reader groups and smart card reader 
//			list within the given context and begins to use that list to set up calls to 
//			SCardConnect and SCardStatus. The current group scope also applies to the return of 
//			group information throughout the current context. These SCardListReaderGroups and 
//			SCardListReaders calls return lists of reader groups and readers that are from 
//			the group or groups set by the function SCardIntroduceReaderGroup. When these lists are 
//			retrieved, they are limited to the readers and groups within the current scope. After a 
//			successful call, the application must call either SCardReleaseContext or SCardCancel 
//			before finishing. Cancel forces the system to release all outstanding references and 
//			return the smart card readers to their normal state. SCardReleaseContext closes that 
//			context and finishes a session with the Smart Card Resource Manager.

			IntPtr hContext = IntPtr.Zero;
			// On success hContext receives the new context, which Close later releases.
			uint retval = Imports.SCardEstablishContext(SCARD_SCOPE_USER, reserved1, reserved2, ref hContext);
			if (Imports.SCARD_S_SUCCESS != retval)
			{
				// Nonzero return is a failure; Context keeps its earlier value, so Close is
				// refused because IsOpen is false.
				LastError = Imports.ErrorString(retval);
				Handle = 0;
				IsOpen = false;
				return;
			}
			// Stored as long and cast back to IntPtr in Close, so the value must survive that
			// round trip.
			Context = (long)hContext;
			LastError = String.Empty;
			// A handle is drawn only after the context exists; zero always means closed.
			Handle = Driver.NextHandle;
			IsOpen = true;
		}

		public void Close()
		{
			if (!IsOpen)
			{
				LastError = "Attempt to close a reader that is already closed";
				Tracing.Trace(TraceLevel.Verbose, LastError);
				return;
			}
			// You should release all other contexts before releasing the Context that comes 
			// from the call to SCardEstablishContext.

			// Because the Context establishes access to all resource managers, even those that are not
			// in use by your application, you must use the SCardReleaseContex function before your
			// application exits to release resources and available handles for other applications.

			// release the contect established by SCardEstablishContext
			uint retval = Imports.SCardReleaseContext((IntPtr)Context);
			// A failed release is traced but the reader still ends closed, so Close is never
			// retried on the same context.
			if (retval != Imports.SCARD_S_SUCCESS)
			{
				LastError = Imports.ErrorString(retval);
				Tracing.Trace(TraceLevel.Verbose, LastError);
			}
			Handle = 0;
			IsOpen = false;
		}
	
		#region private member access
		public	int Number  { get { return _number; } }
		public	string Name	{ get { return _name; } }
		public	uint Protocol { get { return _protocol; } set { _protocol = value; } }
		#endregion
	}
}
