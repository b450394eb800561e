/*
 * Builds ready-to-send APDUCommand objects for data plugins; nothing here talks to a card. Each
 * method fills in the class byte, instruction, both parameters, the outgoing length and data, the
 * expected response length and a receive buffer. The only status word accepted is 90 00 from
 * ClientDataBase.CommandReturnOkay, and NumReturnBytes of 2 leaves room for it. Class 0 and 128
 * are the values of the CLS_OPEN and CLS_AUTHENTICATED constants in ClientDataBase. Every call
 * returns a new command, so a caller can change its fields without affecting other commands.
 */
namespace OBMETRO.SmartCard.Client.Plugins
{
	public static class APDUFactory
	{
		/// <summary>
		/// An open-class command with P1 and P2 both 0 and no data in either direction, so only the
		/// two-byte status word comes back.
		/// </summary>
		public static APDUCommand GarbageCollect()
		{
			APDUCommand c = new APDUCommand();
			c.Class = 0;
			c.Instruction = CommandInstructions.INS_GARBAGE_COLLECT;
			c.LengthExpected = 0;
			c.LengthIn = 0;
			c.NumReturnBytes = 2;
			c.Parameter1 = 0;
			c.Parameter2 = 0;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.RXData = new byte[] { };
			c.TXData = new byte[] { };
			return c;
		}

		/// <summary>
		/// Asks for the status of data store P1, with P2 set to 2 and Le set to maxBlocks. On T1
		/// the receive buffer is maxBlocks bytes and on T0 it is empty; for example, maxBlocks 16
		/// gives a 16-byte buffer on T1 and a zero-length one on T0.
		/// </summary>
		public static APDUCommand GetDataStoreStatus(byte dataStore, byte maxBlocks, bool isT1)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128;
			c.Instruction = CommandInstructions.INS_DATASTORE_GETSTATUS;
			c.LengthExpected = maxBlocks;
			c.LengthIn = 0;
			c.NumReturnBytes = 2;
			c.Parameter1 = dataStore;
			c.Parameter2 = 2;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.RXData = new byte[isT1 ? maxBlocks : 0];
			c.TXData = new byte[] { };
			return c;
		}

		/// <summary>
		/// Sends the same class, instruction, P1, P2 of 1 and fixed Le of 12 as the two-argument
		/// GetDataStoreStatus overload at the end, but its receive buffer is always empty.
		/// </summary>
		public static APDUCommand GetDataStoreSummary(byte dataStore, byte maxBlocks, bool isT1)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128;
			c.Instruction = CommandInstructions.INS_DATASTORE_GETSTATUS;
			c.LengthExpected = 12;
			c.LengthIn = 0;
			c.NumReturnBytes = 2;
			c.Parameter1 = dataStore;
			c.Parameter2 = 1;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.RXData = new byte[] { };
			c.TXData = new byte[] { };
			return c;
		}

		/// <summary>
		/// Sends the payload's host challenge, with keySetNo in P1. LengthIn is fixed at 8 to match
		/// the 8-byte challenge that a new DataPayload fills with random bytes, so any
		/// HostChallenge assigned in its place must also be 8 bytes.
		/// </summary>
		public static APDUCommand InitialiseUpdate(OBMETRO.SmartCard.Client.Plugins.DataPayload payload, byte keySetNo)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128;
			c.Instruction = CommandInstructions.INS_INITIALISE_UPDATE;
			c.Parameter1 = keySetNo;
			c.Parameter2 = 0; //Something to indicate which mode we are using
			c.LengthIn = 8; //Data is host challenge
			c.LengthExpected = 0;
			c.NumReturnBytes = 2;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.TXData = payload.HostChallenge;
			c.RXData = new byte[] { };
			return c;
		}

		/// <summary>
		/// Reads block blockNumber, carried in P2, from data store dataStore, carried in P1, and
		/// expects blockSize bytes back.
		/// </summary>
		public static APDUCommand ReadDataBlock(byte dataStore, byte blockNumber, byte blockSize)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128; //Authenticated, not secure
			c.Instruction = CommandInstructions.INS_DATASTORE_READ;
			c.Parameter1 = dataStore;
			c.Parameter2 = blockNumber;
			c.LengthIn = 0;
			c.LengthExpected = blockSize;
			c.TXData = new byte[] { }; //Nothing to send in the payload
			c.NumReturnBytes = 2;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.RXData = new byte[] { };
			return c;
		}

		/// <summary>
		/// Selects an applet by AID with P1 0x04 and P2 0x00. LengthIn is the AID length cast to a
		/// byte, so a 256-byte AID would give 0, and a null AID throws at AID.Length.
		/// </summary>
		public static APDUCommand SelectApplet(byte[] AID)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 0;
			c.Instruction = CommandInstructions.INS_SELECT_APPLET;
			c.Parameter1 = 0x04;
			c.Parameter2 = 0x00;
			c.LengthIn = (byte)AID.Length;
			c.TXData = AID;
			c.LengthExpected = 0;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.NumReturnBytes = 2;
			c.RXData = new byte[2]; //We don't want all the stuff that the card sends back
			return c;
		}
		public static APDUCommand SelectAppletName()
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128;
			c.Instruction = CommandInstructions.INS_READ_APPLET_NAME;
			c.LengthExpected = 0;
			c.LengthIn = 0;
			c.NumReturnBytes = 2;
			c.Parameter1 = 0;
			c.Parameter2 = 0;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.TXData = new byte[] { };
			return c;
		}
		/// <summary>
		/// Reuses the parameterless builder and replaces only Le with the expected name length, for
		/// example 10 for a ten-byte name.
		/// </summary>
		public static APDUCommand SelectAppletName(byte appletNameLength)
		{
			APDUCommand c = SelectAppletName();
			c.LengthExpected = appletNameLength;
			return c;
		}
		/// <summary>
		/// Expects a 2-byte version and allocates a 2-byte receive buffer to match.
		/// </summary>
		public static APDUCommand SelectAppletVersion()
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128;
			c.Instruction = CommandInstructions.INS_READ_APPLET_VERSION;
			c.LengthExpected = 2;
			c.LengthIn = 0;
			c.NumReturnBytes = 2;
			c.Parameter1 = 0;
			c.Parameter2 = 0;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.TXData = new byte[] { };
			c.RXData = new byte[2];
			return c;
		}
		/// <summary>
		/// Builds the same command as SelectApplet, including the byte-truncated LengthIn, except
		/// that P2 is 0x02 instead of 0x00.
		/// </summary>
		public static APDUCommand SelectNextApplet(byte[] AID)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 0;
			c.Instruction = CommandInstructions.INS_SELECT_APPLET;
			c.Parameter1 = 0x04;
			c.Parameter2 = 0x02;
			c.LengthIn = (byte)AID.Length;
			c.TXData = AID;
			c.LengthExpected = 0;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.NumReturnBytes = 2;
			c.RXData = new byte[2]; //We don't want all the stuff that the card sends back
			return c;
		}

		/// <summary>
		/// An open-class command that sends nothing and expects 28 bytes, with a 28-byte receive
		/// buffer allocated to match.
		/// </summary>
		public static APDUCommand T0HostChallenge()
		{
			APDUCommand c = new APDUCommand();
			c.Class = 0;
			c.Instruction = CommandInstructions.INS_T0_READ_HOST_CHALLENGE;
			c.Parameter1 = 0;
			c.Parameter2 = 0;
			c.LengthIn = 0;
			c.LengthExpected = 28;
			c.NumReturnBytes = 2;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.RXData = new byte[28];
			c.TXData = new byte[] { };
			return c;
		}

		/// <summary>
		/// The parameters come in the order block then store, the reverse of ReadDataBlock, yet P1
		/// still carries the store and P2 the block. LengthIn is data.Length cast to a byte, so
		/// data must be at most 255 bytes long.
		/// </summary>
		public static APDUCommand WriteDataBlock(byte blockNo, byte dataStore, byte[] data)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128; //Authenticated, not secure
			c.Instruction = CommandInstructions.INS_WRITE_DATA_BLOCK;
			c.LengthExpected = 0;
			c.LengthIn = (byte)data.Length;
			c.NumReturnBytes = 2;
			c.Parameter1 = dataStore;
			c.Parameter2 = blockNo;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.RXData = new byte[] { };
			c.TXData = data;
			return c;
		}
		/// <summary>
		/// Sends no data; P1 names the store and P2 carries lastBlockID.
		/// </summary>
		public static APDUCommand WriteFinalBlock(byte dataStore, byte lastBlockID)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128; //Authenticated, not secure
			c.Instruction = CommandInstructions.INS_WRITE_FINAL;
			c.LengthExpected = 0;
			c.LengthIn = 0;
			c.NumReturnBytes = 2;
			c.Parameter1 = dataStore;
			c.Parameter2 = lastBlockID;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.RXData = new byte[] { };
			c.TXData = new byte[] { };
			return c;
		}

		/// <summary>
		/// Uses P2 1 with a fixed Le of 12; the receive buffer is 12 bytes on T1 and empty on T0.
		/// </summary>
		public static APDUCommand GetDataStoreStatus(byte dataStore, bool isT1)
		{
			APDUCommand c = new APDUCommand();
			c.Class = 128;
			c.Instruction = CommandInstructions.INS_DATASTORE_GETSTATUS;
			c.LengthExpected = 12;
			c.LengthIn = 0;
			c.NumReturnBytes = 2;
			c.Parameter1 = dataStore;
			c.Parameter2 = 1;
			c.PositiveReturnValues = new byte[][] { OBMETRO.SmartCard.Client.Plugins.ClientDataBase.CommandReturnOkay };
			c.RXData = new byte[isT1 ? 12 : 0];
			c.TXData = new byte[] { };
			return c;
		}
	}
}
