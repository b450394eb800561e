/*
 * Exposes PC/SC smart-card readers to a client framework through numeric handles. Initialise opens
 * a resource manager context, lists the reader groups and the reader names in each group, and
 * creates one reader object per name, numbered by its position in that combined list. Until
 * Initialise has run, there are no readers to open. A caller then opens a reader by number, opens
 * a card through the reader handle, and sends APDUs or reads traces through the card handle.
 * Readers and cards share one handle table, and the list of registered ATRs is static, so every
 * Driver instance shares it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using OBMETRO.SmartCard.Client;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.Tracing;

#pragma warning disable CS8605, CS8600, CS1591, CS8604

namespace ReaderPCSCNet
{
  public class Driver : ClientReaderBase2
  {
		/// <summary>
		/// Marker for a protocol not yet chosen. OpenReader resets the reader to it, and OpenCard
		/// replaces it with a real protocol value.
		/// </summary>
		internal static uint PROTOCOL_UNASSIGNED = uint.MaxValue;
		private static ulong _lastHandle = 0;
		private static readonly object _locker = new object();
		/// <summary>
		/// Increments under a lock, so concurrent callers get distinct values. The first call
		/// returns 1, then 2, 3 and so on, which keeps 0 free as the failure result of OpenCard and
		/// OpenReader.
		/// </summary>
		public static ulong NextHandle
		{
			get
			{
				lock (_locker)
				{
					try
					{
						return _lastHandle += 1;
					}
					catch
					{
						return _lastHandle = 1;
					}
				}
			}
		}
		public static List<RegisteredATR> _registeredAtrs = new List<RegisteredATR>();
		/// <summary>
		/// Maps each handle to its SCReader or SCCard. The type of the stored object is what tells
		/// a reader handle from a card handle.
		/// </summary>
		private Hashtable _handles = new Hashtable();
		/// <summary>
		/// Holds every enumerated reader, open or not, so a closed reader can still be reopened by
		/// its number.
		/// </summary>
		private List<SCReader> _readers = new List<SCReader>();
		/// <summary>
		/// Holds only the cards that opened successfully through OpenCard.
		/// </summary>
		private List<SCCard> _cards = new List<SCCard>();

		public Driver()
		{
			// The counter is static and shared, so another Driver goes on numbering where the
			// others are.
		}
		/// <summary>
		/// Cards are cleared before readers, the same order Initialise uses.
		/// </summary>
		~Driver()
		{
			ClearCards();
			ClearReaders();
		}
		/// <summary>
		/// Cards that are open leave the handle table and are closed here, then the list entry is
		/// dropped.
		/// </summary>
		private void ClearCards()
		{
			lock (_cards)
			{
				while (_cards.Count > 0)
				{
					if (_cards[0].IsOpen)
					{
						lock (_handles)
						{
							_handles.Remove(_cards[0].Handle);
						}
						_cards[0].Close();
					}
					_cards[0] = null;
					_cards.RemoveAt(0);
				}
			}
		}
		/// <summary>
		/// Works like ClearCards. The readers also leave the list, so ReaderCount is 0 until
		/// Initialise fills it again.
		/// </summary>
		private void ClearReaders()
		{
			lock (_readers)
			{
				while (_readers.Count > 0)
				{
					if (_readers[0].IsOpen)
					{
						lock (_handles)
						{
							_handles.Remove(_readers[0].Handle);
						}
						_readers[0].Close();
					}
					_readers[0] = null;
					_readers.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Tests for an exact byte match against the stored raw data. RegisterATR uses it to skip
		/// duplicates.
		/// </summary>
		private static bool ATRIsRegistered(byte[] atr)
		{
			foreach (RegisteredATR item in _registeredAtrs)
			{
				if (SharedHelpers.ByteArrayCompare(atr, item.RawData))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the first entry, in registration order, whose Matches accepts the ATR and
		/// protocol, or null when none does.
		/// </summary>
		public static RegisteredATR FindATRMatch(byte[] atr, uint protocol)
		{
			foreach (RegisteredATR item in _registeredAtrs)
			{
				if (item.Matches(atr, protocol))
					return item;
			}
			return null;
		}
		/// <summary>
		/// Returns null both for an unknown handle and for a handle that belongs to a card.
		/// </summary>
		private SCReader ReaderFromHandle(ulong handle)
		{
			if (_handles.ContainsKey(handle) && _handles[handle] is SCReader)
				return (SCReader)_handles[handle];

			return null;
		}
		/// <summary>
		/// Does a linear search on the number Initialise assigned. It returns null when no reader
		/// carries that number.
		/// </summary>
		private SCReader ReaderByNumber(int number)
		{
			foreach (SCReader item in _readers)
			{
				if (item.Number == number)
					return item;
			}
			return null;
		}
		/// <summary>
		/// Returns null both for an unknown handle and for a handle that belongs to a reader.
		/// </summary>
		private SCCard CardFromHandle(ulong handle)
		{
			if (_handles.ContainsKey(handle) && _handles[handle] is SCCard)
				return (SCCard)_handles[handle];

			return null;
		}
		/// <summary>
		/// A card handle is taken before Open is tried. If Open fails, that number is used up,
		/// nothing is registered, and 0 is returned.
		/// </summary>
		public override ulong OpenCard(ulong readerHandle)
		{
			SCReader reader = ReaderFromHandle(readerHandle);
			if (reader != null)
			{
				SCCard card = new SCCard();
				// The first card on a freshly opened reader keeps its own protocol, because the
				// reader is still unassigned. Later cards start with whatever protocol the reader
				// then holds.
				if (card.Protocol == PROTOCOL_UNASSIGNED)
					card.Protocol = reader.Protocol;
				card.Handle = NextHandle;
				if (card.Open(reader.Context, reader.Name))
				{
					if (reader.Protocol == PROTOCOL_UNASSIGNED)
						reader.Protocol = card.Protocol;   // First time will be protocol of card, after it will be whatever driver caller wants

					lock (_cards)
					{
						_cards.Add(card);
					}
					lock (_handles)
					{
						_handles.Add(card.Handle, card);
					}
					return card.Handle;
				}
			}

			return 0;
		}
		/// <summary>
		/// Returns an empty array both for an unknown card handle and when the card returns no
		/// response APDU, so a caller cannot tell these two cases apart.
		/// </summary>
		public override byte[] SendAPDU(ulong cardHandle, byte CLA, byte INS, byte P1, byte P2, byte Li, byte Le, byte Lr, byte[] TXBuffer)
		{
			APDU apdu;
			SCCard card = CardFromHandle(cardHandle);
			if (card != null)
			{
				apdu = new APDU(CLA, INS, P1, P2, Li, Le, Lr, TXBuffer);
				apdu = card.SendAPDU(apdu);
				if (apdu == null)
				{
					return new byte[0];
				}

				// The full response, including status bytes, is returned.
				return apdu.RawRXData;
			}
			return new byte[0];
		}
		public override string[] GetCardAPDUTrace(ulong cardHandle, ushort numberOfRows)
		{
			SCCard card = CardFromHandle(cardHandle);
			if (card != null)
			{
				List<string> result = new List<string>();

				// Keeps only the newest rows, oldest first. With 10 entries and numberOfRows 3,
				// the offset is 7 and entries 7, 8 and 9 are returned. A request larger than the
				// count is clamped to 0 and returns everything.
				int startOffset = card.ApduList.Count - numberOfRows;
				if (startOffset < 0)
					startOffset = 0;
				while (startOffset < card.ApduList.Count)
				{
					result.Add(card.ApduList[startOffset++].ToString());
				}

				return result.ToArray();
			}

			return new string[0];
		}
		/// <summary>
		/// Returns the newest trace entry, or an empty string when the handle is unknown or nothing
		/// has been sent yet.
		/// </summary>
		public override string GetCardAPDUTrace(ulong cardHandle)
		{
			SCCard card = CardFromHandle(cardHandle);
			if (card != null && card.ApduList.Count > 0)
				return card.ApduList[card.ApduList.Count - 1].ToString();

			return string.Empty;
		}
		public override ushort GetCardAPDUTraceCount(ulong cardHandle)
		{
			SCCard card = CardFromHandle(cardHandle);
			if (card != null)
				return (ushort)card.ApduList.Count;

			return 0;
		}
		/// <summary>
		/// rowNumber is zero-based. A row at or past the count gives an empty string.
		/// </summary>
		public override string GetCardAPDUTraceLine(ulong cardHandle, ushort rowNumber)
		{
			SCCard card = CardFromHandle(cardHandle);
			if (card != null)
			{
				if (card.ApduList.Count > rowNumber)
					return card.ApduList[rowNumber].ToString();
			}

			return string.Empty;
		}
		/// <summary>
		/// An unknown handle is traced with its hex value. Any exception is traced with its stack
		/// and turned into an empty array.
		/// </summary>
		public override byte[] GetCardATRAndSerial(ulong cardHandle)
		{
			try
			{
				SCCard card = CardFromHandle(cardHandle);
				if (card != null)
					return card.ATRAndSerial;

				Tracing.TraceSpecial("DRV", "Card not found for handle [{0}]", cardHandle.ToString("X8"));
				return new byte[0];
			}
			catch (System.Exception ex)
			{
				Tracing.Trace(TraceLevel.Error, "Error: msg[{0}] src[{1}] st[{2}]", ex.Message, ex.Source, ex.StackTrace);
				return new byte[0];
			}
		}
		public override string GetCardError(ulong cardHandle)
		{
			SCCard card = CardFromHandle(cardHandle);
			if (card != null)
				return card.LastError;

			return string.Empty;
		}
		public override byte[] GetCardRawATR(ulong cardHandle)
		{
			SCCard card = CardFromHandle(cardHandle);
			if (card != null)
				return card.GetRawATR();

			return new byte[0];
		}
		public override byte[] GetCardCleanATR(ulong cardHandle)
		{
			SCCard card = CardFromHandle(cardHandle);
			if (card != null)
				return card.GetCleanATR();

			return new byte[0];
		}
		/// <summary>
		/// Drops the handle from the table before closing, so lookups stop finding the card, then
		/// removes it from the list. A reader handle returns false.
		/// </summary>
		public override bool CloseCard(ulong cardHandle)
		{
			bool ret = false;
			SCCard card = CardFromHandle(cardHandle);
			if (card != null)
			{
				lock (_handles)
				{
					_handles.Remove(card.Handle);
				}
				card.Close();
				lock (_cards)
				{
					_cards.Remove(card);
				}
				ret = true;
			}

			return ret;
		}
		public override bool IsReaderHandle(ulong handle)
		{
			// Returns false for a card handle, even though the card is in the same table.
			if (_handles.ContainsKey(handle) && _handles[handle] is SCReader)
				return true;

			return false;
		}
		/// <summary>
		/// The protocol is reset on every call, even when the reader is already open. In that case
		/// the existing handle is returned without being added to the table again.
		/// </summary>
		public override ulong OpenReader(int readerNumber)
		{
			SCReader reader = ReaderByNumber(readerNumber);
			if (reader != null)
			{
				reader.Protocol = PROTOCOL_UNASSIGNED;
				if (!reader.IsOpen)
				{
					reader.Open();
					lock (_handles)
					{
						_handles.Add(reader.Handle, reader);
					}
				}

				return reader.Handle;
			}

			return 0;
		}
		public override int ReaderCount
		{
			get { return _readers.Count; }
		}
		/// <summary>
		/// Removes the handle and closes the reader, but keeps it in _readers so OpenReader can
		/// reopen it by number. An exception is traced and gives false.
		/// </summary>
		public override bool CloseReader(ulong readerHandle)
		{
			bool ret = false;
			SCReader reader = ReaderFromHandle(readerHandle);
			try
			{
				if (reader != null)
				{
					lock (_handles)
					{
						_handles.Remove(reader.Handle);
					}
					reader.Close();
					ret = true;
				}
			}
			catch (System.Exception ex)
			{
				Tracing.Trace(TraceLevel.Error, "Error: msg[{0}] src[{1}] st[{2}]", ex.Message, ex.Source, ex.StackTrace);
			}

			return ret;
		}
		/// <summary>
		/// Returns null for an unknown handle, whereas the card getters return an empty string.
		/// </summary>
		public override string GetReaderError(ulong readerHandle)
		{
			SCReader reader = ReaderFromHandle(readerHandle);
			if (reader != null)
				return reader.LastError;

			return null;
		}
		public override string GetReaderName(ulong readerHandle)
		{
			SCReader reader = ReaderFromHandle(readerHandle);
			if (reader != null)
				return reader.Name;

			return null;
		}
		public override string DriverVersion
		{
			get { return "DriverEmbedded"; }
		}
		/// <summary>
		/// Ignores null or empty input and byte-identical duplicates. The list is static, so a
		/// registration is seen by every Driver.
		/// </summary>
		public override void RegisterATR(byte[] atr)
		{
			if (atr != null && atr.Length > 0)
			{
				if (!ATRIsRegistered(atr))
					_registeredAtrs.Add(new RegisteredATR(atr));
			}
		}
		/// <summary>
		/// Returns the raw data of each entry in registration order.
		/// </summary>
		public override byte[][] GetRegisteredATRs()
		{
			List<byte[]> ret = new List<byte[]>();

			foreach (RegisteredATR atr in _registeredAtrs)
				ret.Add(atr.RawData);

			return ret.ToArray();
		}
		/// <summary>
		/// Clears cards, readers, handles and the shared ATR list before enumerating. A failed call
		/// therefore leaves this driver with no readers.
		/// </summary>
		public override bool Initialise()
		{
			ClearCards();
			ClearReaders();
			lock (_handles)
			{
				_handles.Clear();
			}

			_registeredAtrs.Clear();

			uint scope = 0;                                         // In a client/server environment, use SCARD_SCOPE_SYSTEM.
			uint rmDontCare1 = 0;
			uint rmDontCare2 = 0;
			System.IntPtr hContext = System.IntPtr.Zero;            // Pointer to reader resource manager context
			uint retVal = Imports.SCardEstablishContext(scope, rmDontCare1, rmDontCare2, ref hContext);
			if (retVal != Imports.SCARD_S_SUCCESS)
			{
				Tracing.Trace(TraceLevel.Error, "Failed to get ResourceManager context: rv = [{0}]", retVal.ToString("X8"));
				return false;
			}

			StringBuilder fails = new StringBuilder();              // Fails used in tracing will be accumulated here
			List<string> names = new List<string>();                // Reader names working list


			// Get readers
			Imports.OBMETROStringA readerGroups = Imports.GetReaderGroups((long)hContext);
			if (readerGroups.data != null)
			{
				foreach (string group in readerGroups.data)
					fails.AppendFormat("{0},", group);
			}
			Tracing.Trace(TraceLevel.Info, "Reader Groups: rv = [{0}], groups [{1}]", readerGroups.returnValue.ToString("X8"), fails.ToString());
			// Every return after the context has been established releases it first.
			if (readerGroups.returnValue != Imports.SCARD_S_SUCCESS)
			{
				Imports.SCardReleaseContext(hContext);
				return false;
			}
			if (readerGroups.data.Length == 0)
			{
				Imports.SCardReleaseContext(hContext);
				return false;        // No groups?
			}

			// Loop through reader groups and retrieve the readers within them
			foreach (string group in readerGroups.data)
			{
				if (!string.IsNullOrEmpty(group))
				{
					Imports.OBMETROStringA result = Imports.GetReaderNames((long)hContext, group);
					if (result.returnValue == Imports.SCARD_S_SUCCESS)
					{
						fails.Remove(0, fails.Length);
						foreach (string name in result.data)
							fails.AppendFormat("{0},", name);
						Tracing.Trace(TraceLevel.Info, "Reader Names: Group = [{2}], rv = [{0}], names [{1}]", result.returnValue.ToString("X8"), fails.ToString(), group);
						names.AddRange(result.data);
					}
					else
						Tracing.Trace(TraceLevel.Info, "Get Reader Names error [{0}] for group [{1}]", result.returnValue.ToString("X8"), group);
				}
			}

			// Failed to come up with a readers in any group?  Bad
			if (names.Count == 0)
			{
				Tracing.Trace(TraceLevel.Error, "No reader names retrieved");
				Imports.SCardReleaseContext(hContext);
				return false;
			}

			// Got all readers to work with, so create them and start them off
			lock (_readers)
			{
				// The reader number is its index in the combined names list. An empty name is
				// skipped but still uses up its index.
				for (int loop = 0; loop < names.Count; loop++)
				{
					if (!string.IsNullOrEmpty(names[loop]))
					{
						Tracing.Trace(TraceLevel.Info, "Reader [{0}] = [{1}]", loop, names[loop]);
						SCReader reader = new SCReader(names[loop], loop);
						_readers.Add(reader);
					}
				}
			}

			if (hContext != System.IntPtr.Zero)
				Imports.SCardReleaseContext(hContext);

			return true;
		}
		/// <summary>
		/// Uses the assembly title attribute when the cast gives one. Otherwise it falls back to
		/// the assembly's simple name.
		/// </summary>
		public override string Caption
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				AssemblyTitleAttribute titleAttribute = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0] as AssemblyTitleAttribute;
				if (titleAttribute != null)
					return titleAttribute.Title;

				return assembly.GetName().Name;
			}
		}

		/// <summary>
		/// Builds a fresh top-down panel on each call. It lists caption, version, each reader's
		/// name, and each registered ATR as hex and as text.
		/// </summary>
		public override Control Information
		{
			get
			{
				FlowLayoutPanel ret = new FlowLayoutPanel();
				ret.Dock = DockStyle.Fill;
				ret.FlowDirection = FlowDirection.TopDown;

				ret.Controls.Add(SharedHelpers.NewLabel(Caption));
				ret.Controls.Add(SharedHelpers.NewLabel("Version: " + Version));
				ret.Controls.Add(SharedHelpers.NewLabel("Readers Detected"));
				// Each reader that is not open is opened and then closed just to read its name; one
				// that a caller has open is read through its own handle and left as it is.
				for (int loop = 0; loop < ReaderCount; loop++)
				{
					SCReader reader = ReaderByNumber(loop);
					bool wasOpen = reader != null && reader.IsOpen;
					ulong handle = wasOpen ? reader.Handle : OpenReader(loop);
					ret.Controls.Add(SharedHelpers.NewLabel(loop.ToString() + " = " + GetReaderName(handle)));
					if (!wasOpen)
						CloseReader(handle);
				}
				ret.Controls.Add(SharedHelpers.NewLabel(string.Format("Registered ATRs: [{0}]", _registeredAtrs.Count)));
				foreach (RegisteredATR atr in _registeredAtrs)
					ret.Controls.Add(SharedHelpers.NewLabel(string.Format("{0} [{1}]", SharedHelpers.ByteArrayToHexString(atr.ATR), SharedHelpers.ByteArrayToString(atr.ATR))));

				return ret;
			}
		}
		/// <summary>
		/// Reads the version of the assembly that contains this driver, while DriverVersion returns
		/// a fixed string.
		/// </summary>
		public override System.Version Version
		{
			get
			{
				return Assembly.GetExecutingAssembly().GetName().Version;
			}
		}
	}
}
