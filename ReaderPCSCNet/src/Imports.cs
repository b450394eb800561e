/*
 * Wraps the PC/SC API. The private DllImport entry points take pointer-sized nint and nuint, and
 * the public wrappers take and return uint, passing each return code through Result. The list
 * calls are made twice: first with a null buffer to learn the length needed, then with a buffer of
 * that size, and the NUL-separated answer is split into names. Callers establish a context and
 * connect to a reader to get a card handle, then query status and transmit APDUs on that handle,
 * and finally disconnect and release the context.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ReaderPCSCNet
{
	/// <summary>
	/// The PC/SC calls the reader plugin makes. winscard.dll is mapped to pcsclite by
	/// ReaderPCSCNet.dll.config under Mono; pcsclite's DWORD, LONG and handles are the size of a
	/// pointer on 64-bit Linux, hence nint and nuint.
	/// </summary>
	internal static class Imports
	{
		public const uint SCARD_S_SUCCESS = 0;
		public const uint SCARD_UNKNOWN = 0;
		public const uint SCARD_SHARE_EXCLUSIVE = 1;
		public const uint SCARD_SHARE_SHARED = 2;
		public const uint SCARD_PROTOCOL_UNDEFINED = 0;
		public const uint SCARD_PROTOCOL_T0 = 1;
		public const uint SCARD_PROTOCOL_T1 = 2;
		/// <summary>
		/// Equals 3, so a connect with this mask accepts whichever of T=0 or T=1 the card offers.
		/// </summary>
		public const uint SCARD_PROTOCOL_Tx = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1;
		/// <summary>
		/// Sets the size of the ATR buffer that GetCardStatus hands to Status.
		/// </summary>
		private const int MAX_ATR_SIZE = 33;

		/// <summary>
		/// Sequential layout keeps the two fields in declared order, as the native request
		/// structure expects; SendAPDU fills them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SCARD_IO_REQUEST
		{
			public nuint dwProtocol;
			public nuint cbPciLength;
		}

		/// <summary>
		/// Strings from a list call and the call's return value.
		/// </summary>
		public struct OBMETROStringA
		{
			public string[] data;
			public uint returnValue;
		}

		/// <summary>
		/// Bytes received and the call's return value.
		/// </summary>
		public struct OBMETROByteA
		{
			public byte[] data;
			public uint returnValue;
		}

		public struct CardStatus
		{
			public string readerName;
			public uint protocol;
			public byte[] atr;
			public uint state;
		}

		[DllImport("winscard.dll", EntryPoint = "SCardEstablishContext")]
		private static extern nint EstablishContext(nuint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, ref IntPtr phContext);

		[DllImport("winscard.dll", EntryPoint = "SCardReleaseContext")]
		private static extern nint ReleaseContext(IntPtr hContext);

		[DllImport("winscard.dll", EntryPoint = "SCardListReaderGroups")]
		private static extern nint ListReaderGroups(IntPtr hContext, byte[] mszGroups, ref nuint pcchGroups);

		[DllImport("winscard.dll", EntryPoint = "SCardListReaders")]
		private static extern nint ListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref nuint pcchReaders);

		[DllImport("winscard.dll", EntryPoint = "SCardConnect")]
		private static extern nint Connect(IntPtr hContext, byte[] szReader, nuint dwShareMode, nuint dwPreferredProtocols, ref IntPtr phCard, ref nuint pdwActiveProtocol);

		[DllImport("winscard.dll", EntryPoint = "SCardDisconnect")]
		private static extern nint Disconnect(IntPtr hCard, nuint dwDisposition);

		[DllImport("winscard.dll", EntryPoint = "SCardStatus")]
		private static extern nint Status(IntPtr hCard, byte[] szReaderName, ref nuint pcchReaderLen, ref nuint pdwState, ref nuint pdwProtocol, byte[] pbAtr, ref nuint pcbAtrLen);

		[DllImport("winscard.dll", EntryPoint = "SCardTransmit")]
		private static extern nint Transmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, nuint cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref nuint pcbRecvLength);

		/// <summary>
		/// Keeps the low 32 bits whatever the width of nint, so a code such as 0x80100069 compares
		/// equal to the uint constants and ErrorString cases.
		/// </summary>
		private static uint Result(nint rv)
		{
			return (uint)(long)rv;
		}

		public static uint SCardEstablishContext(uint scope, uint reserved1, uint reserved2, ref IntPtr context)
		{
			// reserved1 and reserved2 are ignored; both reserved pointers are passed as
			// IntPtr.Zero.
			return Result(EstablishContext(scope, IntPtr.Zero, IntPtr.Zero, ref context));
		}

		public static uint SCardReleaseContext(IntPtr context)
		{
			return Result(ReleaseContext(context));
		}

		public static uint SCardConnect(IntPtr context, string readerName, uint shareMode, uint preferredProtocols, ref IntPtr cardHandle, ref uint activeProtocol)
		{
			// activeProtocol is copied into a pointer-sized local for the native call and copied
			// back afterwards, so callers keep working with a uint.
			nuint protocol = activeProtocol;
			// MultiString with a single item gives the ASCII name followed by one NUL, the C
			// string the native call takes.
			uint rv = Result(Connect(context, MultiString(readerName), shareMode, preferredProtocols, ref cardHandle, ref protocol));
			activeProtocol = (uint)protocol;
			return rv;
		}

		public static uint SCardDisconnect(IntPtr cardHandle, uint disposition)
		{
			return Result(Disconnect(cardHandle, disposition));
		}

		public static OBMETROStringA GetReaderGroups(long context)
		{
			OBMETROStringA result = new OBMETROStringA();
			nuint length = 0;
			// This call has a null buffer, so it only reports in length how many bytes the group
			// list needs.
			result.returnValue = Result(ListReaderGroups((IntPtr)context, null, ref length));
			if (result.returnValue == SCARD_S_SUCCESS)
			{
				byte[] buffer = new byte[(int)length];
				result.returnValue = Result(ListReaderGroups((IntPtr)context, buffer, ref length));
				// length now holds the bytes written; SplitMultiString drops the empty entries
				// that the separators and the final double NUL would leave.
				result.data = SplitMultiString(buffer, (int)length);
			}
			return result;
		}

		public static OBMETROStringA GetReaderNames(long context, string group)
		{
			OBMETROStringA result = new OBMETROStringA();
			nuint length = 0;
			// MultiString(group, "") yields group\0\0, a double-NUL-terminated list holding one
			// group; the same buffer goes to both calls.
			byte[] groups = MultiString(group, "");
			result.returnValue = Result(ListReaders((IntPtr)context, groups, null, ref length));
			if (result.returnValue == SCARD_S_SUCCESS)
			{
				byte[] buffer = new byte[(int)length];
				result.returnValue = Result(ListReaders((IntPtr)context, groups, buffer, ref length));
				result.data = SplitMultiString(buffer, (int)length);
			}
			return result;
		}

		/// <summary>
		/// Asks the reader for its name, state, protocol and the card's ATR; the protocol and
		/// state passed in are only the starting values.
		/// </summary>
		public static CardStatus GetCardStatus(IntPtr cardHandle, uint protocol, uint state)
		{
			CardStatus result = new CardStatus();
			byte[] name = new byte[256];
			byte[] atr = new byte[MAX_ATR_SIZE];
			// The lengths go in as buffer capacities and come back as the sizes actually used;
			// state and protocol go in as given and come back as the reader reports them.
			nuint nameLength = (nuint)name.Length, atrLength = (nuint)atr.Length, cardState = state, cardProtocol = protocol;
			if (Result(Status(cardHandle, name, ref nameLength, ref cardState, ref cardProtocol, atr, ref atrLength)) == SCARD_S_SUCCESS)
			{
				string[] names = SplitMultiString(name, (int)nameLength);
				// Only the first name in the returned list is kept, or an empty string when there
				// is none.
				result.readerName = names.Length > 0 ? names[0] : string.Empty;
				// The ATR is trimmed to the reported length, e.g. a 20-byte ATR in the 33-byte
				// buffer becomes a 20-byte array.
				result.atr = new byte[(int)atrLength];
				Array.Copy(atr, result.atr, result.atr.Length);
				result.state = (uint)cardState;
				result.protocol = (uint)cardProtocol;
			}
			else
			{
				// On failure the name and ATR are empty rather than null, and state and protocol
				// stay zero.
				result.readerName = string.Empty;
				result.atr = new byte[0];
			}
			return result;
		}

		/// <summary>
		/// Transmits the first sendLength bytes and returns what the card answered, up to
		/// receiveLength bytes.
		/// </summary>
		public static OBMETROByteA SendAPDU(IntPtr cardHandle, byte[] sendBuffer, uint protocol, int sendLength, int receiveLength)
		{
			OBMETROByteA result = new OBMETROByteA();
			SCARD_IO_REQUEST request = new SCARD_IO_REQUEST();
			request.dwProtocol = protocol;
			// The request carries the protocol and its own size, two pointer-sized fields: 16
			// bytes on a 64-bit process and 8 on a 32-bit one.
			request.cbPciLength = (nuint)Marshal.SizeOf(typeof(SCARD_IO_REQUEST));
			byte[] receive = new byte[receiveLength];
			nuint received = (nuint)receive.Length;
			// IntPtr.Zero as the receive request means no protocol information comes back;
			// received goes in as the buffer capacity and returns as the count written.
			result.returnValue = Result(Transmit(cardHandle, ref request, sendBuffer, (nuint)sendLength, IntPtr.Zero, receive, ref received));
			// On failure data is an empty array, so callers tell success by returnValue rather
			// than by the length of data alone.
			result.data = new byte[result.returnValue == SCARD_S_SUCCESS ? (int)received : 0];
			Array.Copy(receive, result.data, result.data.Length);
			return result;
		}

		/// <summary>
		/// The name of a PC/SC return value, with the value itself.
		/// </summary>
		public static string ErrorString(uint returnValue)
		{
			string name;
			switch (returnValue)
			{
				case 0x00000000: name = "SCARD_S_SUCCESS"; break;
				case 0x80100002: name = "SCARD_E_CANCELLED"; break;
				case 0x80100003: name = "SCARD_E_INVALID_HANDLE"; break;
				case 0x80100004: name = "SCARD_E_INVALID_PARAMETER"; break;
				case 0x80100006: name = "SCARD_E_NO_MEMORY"; break;
				case 0x80100008: name = "SCARD_E_INSUFFICIENT_BUFFER"; break;
				case 0x80100009: name = "SCARD_E_UNKNOWN_READER"; break;
				case 0x8010000A: name = "SCARD_E_TIMEOUT"; break;
				case 0x8010000B: name = "SCARD_E_SHARING_VIOLATION"; break;
				case 0x8010000C: name = "SCARD_E_NO_SMARTCARD"; break;
				case 0x8010000F: name = "SCARD_E_PROTO_MISMATCH"; break;
				case 0x80100016: name = "SCARD_E_NOT_TRANSACTED"; break;
				case 0x80100017: name = "SCARD_E_READER_UNAVAILABLE"; break;
				case 0x8010001D: name = "SCARD_E_NO_SERVICE"; break;
				case 0x8010002E: name = "SCARD_E_NO_READERS_AVAILABLE"; break;
				case 0x80100069: name = "SCARD_W_REMOVED_CARD"; break;
				case 0x80100068: name = "SCARD_W_RESET_CARD"; break;
				case 0x80100067: name = "SCARD_W_UNPOWERED_CARD"; break;
				case 0x80100066: name = "SCARD_W_UNRESPONSIVE_CARD"; break;
				default: name = "PC/SC error"; break;
			}
			// e.g. 0x8010000C gives "SCARD_E_NO_SMARTCARD [8010000C]"; a code not listed reads
			// "PC/SC error" followed by its hex value.
			return string.Format("{0} [{1:X8}]", name, returnValue);
		}

		private static byte[] MultiString(params string[] items)
		{
			// Items are joined with NUL and one more NUL is appended, so ("a") gives a\0 and ("a",
			// "") gives a\0\0; ASCII encoding turns any other character into '?'.
			return Encoding.ASCII.GetBytes(string.Join("\0", items) + "\0");
		}

		private static string[] SplitMultiString(byte[] buffer, int length)
		{
			// Math.Min stops a reported length larger than the buffer from reading past its end,
			// and removing empty entries means runs of NULs yield no names.
			return Encoding.ASCII.GetString(buffer, 0, Math.Min(length, buffer.Length)).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
