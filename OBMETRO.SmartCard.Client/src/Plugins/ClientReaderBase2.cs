using System;
using System.ComponentModel;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// Abstract class to sub class from for a version 2 Reader Plugin.
	/// </summary>
	[Description("Abstract class to sub class from for a version 2 Reader Plugin.")]
	public abstract class ClientReaderBase2 : ClientPluginBase, IClientReaderBase2
	{
		#region Main Reader Functions

		/// <summary>
		/// The driver version for the plugin.
		/// </summary>
		public abstract string DriverVersion { get; }


		/// <summary>
		/// Initialises the reader pool
		/// </summary>
		/// <returns>true if the pool is initialised correctly, false otherwise</returns>
		public abstract bool Initialise();
	
		/// <summary>
		/// Register an ATR for this plugin.
		/// </summary>
		/// <param name="atr">The ATR String</param>
		/// <remarks>
		/// This takes an Answer-To-Reset string. There are parameters to mask out certain parts but regular expressions are supported.
		/// for example:
		/// 
		/// 3B,67,.* - Should for oberthuer cards. So can be used for different sizes and model numbers.
		/// </remarks>
		public abstract void RegisterATR( byte[] atr );


		/// <summary>
		/// Checks to see if the handle is a reader handle
		/// </summary>
		/// <param name="handle">The handle to check</param>
		/// <returns>True if the handle is a reader handle of this plugin, False otherwise</returns>
		public abstract bool IsReaderHandle( UInt64 handle );

		/// <summary>
		/// Opens the reader
		/// </summary>
		/// <param name="readerNumber">The ordinal position of the reader in this plugin</param>
		/// <returns>A handle to the reader</returns>
		public abstract UInt64 OpenReader( int readerNumber );



		/// <summary>
		/// Returns the name of the reader
		/// </summary>
		/// <param name="readerHandle">The handle to the reader</param>
		/// <returns>The name of the reader</returns>
		public abstract string GetReaderName( UInt64 readerHandle );

		/// <summary>
		/// Returns the error of the reader.
		/// </summary>
		/// <param name="readerHandle">The handle.</param>
		/// <returns>A string representing the error.</returns>
		public abstract string GetReaderError( UInt64 readerHandle );




		/// <summary>
		/// Returns the number of card readers attached to the computer
		/// </summary>
		public abstract int ReaderCount { get; }


		/// <summary>
		/// Closes the reader
		/// </summary>
		/// <param name="readerHandle">The reader handle to close</param>
		/// <returns>True if the reader is closed correctly</returns>
		public abstract bool CloseReader( UInt64 readerHandle );


		/// <summary>
		/// Opens the card
		/// </summary>
		/// <param name="readerHandle">The reader handle to open</param>
		/// <returns>The card handle</returns>
		public abstract UInt64 OpenCard( UInt64 readerHandle );



		/// <summary>
		/// Returns the ATR and the Serial Number of the smartcard
		/// </summary>
		/// <param name="cardHandle">The card handle</param>
		/// <returns>Byte array containing the answer-to-reset and the serial number of the inserted smartcard. If the ReaderHandle is invalid, or the card is not found then this value is set to an empty array. If the driver is unable to return the ATR plus serial number than this value is set to an empty array</returns>
		public abstract byte[] GetCardATRAndSerial( UInt64 cardHandle );
	
		/// <summary>
		/// Transmits a byte array to the card and reads any encapsulated return data
		/// </summary>
		/// <param name="cardHandle">The card handle</param>
		/// <param name="CLA">The Class of the card command to send</param>
		/// <param name="INS">The Instruction of the card command to send</param>
		/// <param name="P1">The P1 parameter of the card command to send</param>
		/// <param name="P2">The P2 parameter of the card command to send</param>
		/// <param name="Li">The size of the incoming data buffer</param>
		/// <param name="Le">Indicates an epilogue in the incoming data buffer. This is used for contactless cards. If 1 then a two byte epilogue is expected, if 2 then this is used by contactless</param>
		/// <param name="Lr">The expected return data 0 if nothing between sw1 and sw2 else either 56, 128, 256 bytes expected</param>
		/// <param name="TXBuffer">The comms buffer to send to the card</param>
		/// <returns>Byte array containing the card's response. If an error occurs in the driver then it returns an empty byte array</returns>
		public abstract byte[] SendAPDU( UInt64 cardHandle, byte CLA, byte INS, byte P1, byte P2, byte Li, byte Le, byte Lr, byte[] TXBuffer );

		/// <summary>
		/// Returns the raw ATR
		/// </summary>
		/// <param name="cardHandle">The card handle</param>
		/// <returns>Byte array containing the raw atr. If an error then returns empty array.</returns>
		public abstract byte[] GetCardRawATR( UInt64 cardHandle );

		/// <summary>
		/// Returns the clean ATR from the smartcard
		/// </summary>
		/// <param name="cardHandle">The card handle</param>
		/// <returns>Byte array containing the clean ATR. If an error them returns empty array.</returns>
		public abstract byte[] GetCardCleanATR( UInt64 cardHandle );



		/// <summary>
		/// Returns a string containing the set of APDUs executed by the card
		/// </summary>
		/// <param name="cardHandle">The card handle</param>
		/// <returns>A string containing all of the apdu's executed by the card.</returns>
		public abstract string GetCardAPDUTrace( UInt64 cardHandle );

		/// <summary>
		/// Returns a specific line from a card trace.
		/// </summary>
		/// <param name="cardHandle">The handle of the card.</param>
		/// <param name="rowNumber">The row number, starting at 0.</param>
		/// <returns>The string with the specified row number or an empty string.</returns>
		public abstract string GetCardAPDUTraceLine( UInt64 cardHandle, UInt16 rowNumber );

		/// <summary>
		/// Returns all of the valid trace data for a card.
		/// </summary>
		/// <param name="cardHandle">The handle of the card.</param>
		/// <param name="numberOfRows">The number of rows returned by this command.</param>
		/// <returns>An array representing all of the lines in the trace file.</returns>
		public abstract string[] GetCardAPDUTrace( UInt64 cardHandle, UInt16 numberOfRows );

		/// <summary>
		/// Returns the number of lines in the trace file.
		/// </summary>
		/// <param name="cardHandle">The handle of the card whose trace you want the number of lines from.</param>
		/// <returns>The number of lines in the trace file.</returns>
		public abstract UInt16 GetCardAPDUTraceCount( UInt64 cardHandle );



		/// <summary>
		/// Returns the error of the card.
		/// </summary>
		/// <param name="cardHandle">The handle.</param>
		/// <returns>A string representing the error.</returns>
		public abstract string GetCardError( UInt64 cardHandle );

		/// <summary>
		/// Closes the card
		/// </summary>
		/// <param name="cardHandle">The card handle to close</param>
		/// <returns>True if the card is closed correctly</returns>
		public abstract bool CloseCard( UInt64 cardHandle );

		#endregion

		/// <summary>
		/// Register a list of ATRs for this plugin.
		/// </summary>
		/// <param name="atrs">An array of ATR Strings</param>
		/// <remarks>
		/// This takes an Answer-To-Reset string. There are parameters to mask out certain parts but regular expressions are supported.
		/// for example:
		/// 
		/// 3B,67,.* - Should for oberthuer cards. So can be used for different sizes and model numbers.
		/// </remarks>
		public void RegisterATRs( byte[][] atrs)
		{
			// A null array throws NullReferenceException and an empty array registers nothing.
			// Entries are registered in array order, and duplicates are not filtered here; each
			// one reaches RegisterATR.
			foreach (byte[] atr in atrs )
			{
				// Each ATR goes to RegisterATR unchanged. If it throws for one entry, the entries
				// before it stay registered and the ones after it are never registered.
				RegisterATR( atr );
			}
		}

		/// <summary>
		/// Opens the card
		/// </summary>
		/// <param name="readerHandle">The reader handle to open</param>
		/// <param name="cardATRandSerial">The ATR plus serial number of the card along with the serial prefix. Serial prefix is a one to four byte prefix of the ATR that uniquely identifies the smartcard.
		/// If the ReaderHandle is invalid, or the card is not found then this value is set to an empty array. If the driver is unable to return the ATR plus serial number than this value is set to an empty array</param>
		/// <returns>The card handle</returns>
		public UInt64 OpenCard( UInt64 readerHandle, byte[] cardATRandSerial )
		{
			// This goes through the single-argument overload, so whatever that implementation does
			// to open the card applies here as well.
			UInt64 cHandle = OpenCard( readerHandle );
			// A zero handle is taken as a failed open, and the ATR and serial are only requested
			// for a non-zero handle. For zero, the array is an empty one rather than null.
			if (cHandle == 0)
				cardATRandSerial = new byte[0];
			else
				cardATRandSerial = GetCardATRAndSerial( cHandle );
			// The handle comes back as the inner OpenCard returned it, so zero still signals
			// failure to the caller.
			return cHandle;
		}

		/// <summary>
		/// Returns a collection of ATR's
		/// </summary>
		public abstract byte[][] GetRegisteredATRs();
	}
}
