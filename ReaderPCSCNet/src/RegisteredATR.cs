using System;
using System.Collections.Generic;
using OBMETRO.SmartCard.Client;

namespace ReaderPCSCNet
{
	public class RegisteredATR
	{
		#region private data members

		/// <summary>
		/// All the raw data for this ATR from a typical ATR listing in the registry.
		/// </summary>
		private byte[] _data;
		/// <summary>
		/// Just the ATR from the _data array.
		/// </summary>
		private byte[] _atr;
		/// <summary>
		/// Array of APDU objects contained in this RegisteredATR:
		/// </summary>
		private List<APDU> _apdus = new List<APDU>();

		#endregion

		#region private methods

		/// <summary>
		/// This takes the datablock that was set at construction and breaks it out into various bits of information.
		/// </summary>
		private void BreakOutData()
		{
			// Byte 2 holds the ATR length and the ATR starts at byte 3; a length of 5 takes bytes
			// 3 to 7.
			_atr = SharedHelpers.ByteSubArray(_data, 3, _data[2]);

			// there's a bunch of other cards
			// so we have to compute index into array for the other cards manually: each is its
			// length, then that many bytes, as the ATR above
			int numCards = _data[_data[2] + 3];

			// any stuff following the other cards are apdus:
			int idx = _data[2] + 4;
			for (int card = 0; card < numCards; card++)
				idx += _data[idx] + 1;
			// Each block reports its own size; a size of zero or less would leave idx unchanged or
			// moving back, so the loop would not end.
			while (idx < _data.Length)
			{
				int sizeOfBlock = APDU.AnalyseBlock(_data, idx);
				_apdus.Add(new APDU(_data, idx));
				idx += sizeOfBlock;
			}
		}
		#endregion

		#region constructors
		/// <summary>
		/// This is the normal constructor for a card that has the ATR, protocol, and APDUs all configured already in the data for this card
		/// </summary>
		/// <param name="data">it has the whole block of data (typically from the ATRMask( value)</param>
		public RegisteredATR(byte[] data)
		{
			_data = data;
			BreakOutData();
		}
		#endregion

		/// <summary>
		/// See if this object matches the given ATR for the given protocol
		/// </summary>
		/// <param name="atr">ATR of the card being inserted and checked out</param>
		/// <param name="lookForProtocol">protocol for this ATR---user specified</param>
		public bool Matches(byte[] atr, uint lookForProtocol)
		{
			byte prot = 0;
			// Protocol 1 must be stored as 0x80 and 2 as 0x81; any other value looks for 0, so it
			// matches only a stored first byte of 0.
			if (lookForProtocol == Imports.SCARD_PROTOCOL_T0)
				prot = 0x80;
			if (lookForProtocol == Imports.SCARD_PROTOCOL_T1)
				prot = 0x81;

			// must match protocol
			if (Protocol != prot)
				return false;

			// should be the same, but allow mask "don't-care's" in ATR, so check sub-arrays of the given ATR
			byte[] atrMask = SharedHelpers.ByteSubArray(ATR, 1);
			// Tries every offset from the card's tail down to 0, so the mask may match anywhere in
			// the ATR; a mask longer than the card's ATR starts negative and never matches.
			int idx = atr.Length - atrMask.Length;
			while (idx >= 0)
			{
				byte[] cardsATR = SharedHelpers.ByteSubArray(atr, idx, atrMask.Length);
				if (SharedHelpers.ByteArrayCompare(cardsATR, atrMask))
				{
					// turns out that our mask is 1 less than the cards because our ATR includes "40" on byte 0:
					return true;
				}
				idx--;
			}
			// none found, so no match:
			return false;
		}

		#region Public Properties

		/// <summary>
		/// Array of APDUs contained in this card:
		/// </summary>
		internal APDU[] APDUs { get { return _apdus.ToArray(); } }
		public byte[] RawData { get { return _data; } }
		/// <summary>
		/// The first stored ATR byte is the protocol marker, which is why Matches drops it from the
		/// mask.
		/// </summary>
		internal byte Protocol { get { return _atr[0]; } }
		public byte[] ATR { get { return _atr; } }
		#endregion
	}
}
