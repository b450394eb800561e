/*
 * Holds one card command and its reply: header bytes, lengths, the data to send, the data received
 * and the reply values that count as success. Callers fill it through the properties and read
 * RXData back once the command has run.
 */
namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Represents an APDU command in its various forms
    /// </summary>
    public class APDUCommand
    {
        private byte _class;
        private byte _instruction;
        private byte _parameter1;
        private byte _parameter2;
        private byte _lengthIn;
        private byte _lengthExpected;
        private byte _numReturnBytes;
        private byte[] _txData;
        private byte[] _rxData;
        /// <summary>
        /// Each inner array is one accepted reply value; CommandFactory sets a single entry,
        /// ClientDataBase.CommandReturnOkay, on the commands it builds by hand.
        /// </summary>
        private byte[][] _positiveReturnValues;
                
        public APDUCommand()
        {
            
        }

        public byte Class { get { return _class; } set { _class = value; } }
        public byte Instruction { get { return _instruction; } set { _instruction = value; } }
        public byte Parameter1 { get { return _parameter1; } set { _parameter1 = value; } }
        public byte Parameter2 { get { return _parameter2; } set { _parameter2 = value; } }
        public byte LengthIn { get { return _lengthIn; } set { _lengthIn = value; } }
        public byte LengthExpected { get { return _lengthExpected; } set { _lengthExpected = value; } }
        /// <summary>
        /// CommandFactory treats the last two bytes of RXData as separate from block data and
        /// leaves them out when it extracts data.
        /// </summary>
        public byte[] RXData { get { return _rxData; } set { _rxData = value; } }
        public byte[] TXData { get { return _txData; } set { _txData = value; } }
        public byte NumReturnBytes { get { return _numReturnBytes; } set { _numReturnBytes = value; } }
        public byte[][] PositiveReturnValues { get { return _positiveReturnValues; } set { _positiveReturnValues = value; } }
    }

}
