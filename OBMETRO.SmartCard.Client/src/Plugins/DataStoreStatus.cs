/*
 * Decodes a fixed twelve-byte summary block for one data store into read-only fields. Single bytes
 * are copied as-is, and the last three values are joined from byte pairs.
 */
namespace OBMETRO.SmartCard.Client.Plugins
{
	public class DataStoreStatus
	{
		private byte _dataStore;
		private byte _blockCount;
		private byte _blockSize;
		private byte _readSecurity;
		private byte _writeSecurity;
		private byte _usedBlockCount;
		private byte _status;
		private ushort _readCounter;
		private ushort _checksum;
		private ushort _dataLength;


		
		/// <summary>
		/// summaryData must hold at least 12 bytes. A shorter array throws
		/// IndexOutOfRangeException, a null one throws NullReferenceException, and any bytes past
		/// index 11 are ignored.
		/// </summary>
		public DataStoreStatus(byte dataStore, byte[] summaryData )
		{
			_dataStore = dataStore;
			_blockCount = summaryData[0];
			_blockSize = summaryData[1];
			_readSecurity = summaryData[2];
			_writeSecurity = summaryData[3];
			_usedBlockCount = summaryData[4];
			_status = summaryData[5];
			// Each pair is big-endian, with the high byte first. For example, bytes 0x01 and 0x2C
			// give 256 + 44 = 300.
			_readCounter = (ushort)((summaryData[6] << 8) + summaryData[7]);
			_checksum = (ushort)((summaryData[8] << 8) + summaryData[9]);
			_dataLength = (ushort)((summaryData[10] << 8) + summaryData[11]);
		}


		public byte DataStore
		{
			get { return _dataStore; }
		}

		public byte BlockCount
		{
			get { return _blockCount; }
		}

		public byte BlockSize
		{
			get { return _blockSize; }
		}

		public byte ReadSecurity
		{
			get { return _readSecurity; }
		}

		public byte WriteSecurity
		{
			get { return _writeSecurity; }
		}

		public byte UsedBlockCount
		{
			get { return _usedBlockCount; }
		}

		/// <summary>
		/// Only a status byte of zero counts as clean; every other value makes this false.
		/// </summary>
		public bool IsClean
		{
			get { return (_status == 0); }
		}

		public ushort ReadCounter
		{
			get { return _readCounter; }
		}

		public ushort Checksum
		{
			get { return _checksum; }
		}

		public ushort DataLength
		{
			get { return _dataLength; }
		}
	}
}
