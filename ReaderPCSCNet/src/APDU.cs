/*
 * Holds one command APDU and the reply the card sends back, and splits that reply into data and
 * the two trailing status bytes. An APDU is built either field by field or from one entry of a
 * packed byte block. A block entry also says where in the reply the wanted bytes sit and which
 * status counts as success. Once the reply is stored through RawRXData, StatusBytes, RXData and
 * BlockData are worked out from it on each read, and Okay decides whether the exchange succeeded.
 */
using System;

namespace ReaderPCSCNet
{
    internal class APDU
    {
        private Byte _class;
        private Byte _instruction;
        private Byte _p1;
        private Byte _p2;

        private Byte _lengthIn;      // Lc
        private Byte _lengthExpected;// Le

        /// <summary>
        /// Count of status bytes expected after the reply data. In block form it is also the length
        /// of _desiredStatus, and SCCard.SendAPDU adds it to Le when sizing the receive length.
        /// </summary>
        private Byte _numReturnBytes;
        private Byte[] _txData;
        private Byte[] _rxData;

        /// <summary>
        /// Offset and length, within RXData, of the bytes BlockData returns; both stay zero for
        /// APDUs built with the field constructor, so HasBlockData is false for those.
        /// </summary>
        private Byte _blockReturnStart;
        private Byte _blockReturnLength;
        /// <summary>
        /// Status bytes the block entry names as success; read only by Okay, and only for
        /// block-built APDUs.
        /// </summary>
        private Byte[] _desiredStatus;

        /// <summary>
        /// Walk one APDU entry of a block dump
        /// </summary>
        /// <returns>Number of bytes consumed by block</returns>
        public static int AnalyseBlock(Byte[] block, int start)
        {
            // Entry layout is return offset, return length, CLA, INS, P1, P2, Lc, Le, Lr, then Lr
            // status bytes and Lc data bytes; e.g. Lr = 2 and Lc = 3 give 9 + 2 + 3 = 14, which
            // the caller adds to start to reach the next entry.
            int n = start;
            byte bsl = block[n++];
            byte bll = block[n++];
            byte cla = block[n++];
            byte ins = block[n++];
            byte p1  = block[n++];
            byte p2  = block[n++];
            byte lc  = block[n++];
            byte le  = block[n++];
            byte lr  = block[n++];

            // Status bytes come before the command data, and each slice moves n past its own
            // length.
            byte[] desired  = OBMETRO.SmartCard.Client.SharedHelpers.ByteSubArray(block, n, lr); n += lr;
            byte[] data     = OBMETRO.SmartCard.Client.SharedHelpers.ByteSubArray(block, n, lc); n += lc;
            
            return n - start;
        }

        /// <summary>
        /// Set only by the block constructor; BlockData and the desired-status test in Okay depend
        /// on it.
        /// </summary>
        private Boolean _isFromBlock = false;
        /// <summary>
        /// Reads the same layout AnalyseBlock walks, keeping every field; block must hold at least
        /// 9 + Lr + Lc bytes from start, since the header reads index it directly.
        /// </summary>
        public APDU(Byte[] block,int start)
        {
            _isFromBlock = true;

            int n = start;
            _blockReturnStart  = block[n++];
            _blockReturnLength = block[n++];

            _class    = block[n++];
            _instruction = block[n++];
            _p1 = block[n++];
            _p2 = block[n++];
            _lengthIn       = block[n++];
            _lengthExpected = block[n++];
            _numReturnBytes = block[n++];
            

            _desiredStatus = OBMETRO.SmartCard.Client.SharedHelpers.ByteSubArray(block, n, _numReturnBytes); n += _numReturnBytes;
            _txData =        OBMETRO.SmartCard.Client.SharedHelpers.ByteSubArray(block, n, _lengthIn); n += _lengthIn;
        }

        /// <summary>
        /// Builds an APDU without block metadata: Li and Lx become Lc and Le, Lr is the count of
        /// trailing status bytes, and TX is kept as the data sent after the header.
        /// </summary>
        public APDU(Byte Cla, Byte Ins, Byte P1, Byte P2, Byte Li, Byte Lx, Byte Lr, Byte[] TX)
        {
            _blockReturnStart  = 0;
            _blockReturnLength = 0;
            
            _class         = Cla;
            _instruction   = Ins;
            _p1            = P1;
            _p2            = P2;
            _lengthIn      = Li;
            _lengthExpected = Lx;
            _numReturnBytes = Lr;
            _txData         = TX;
        }

        public Byte Class { get { return _class; } }
        public Byte Instruction { get { return _instruction; } }
        public Byte P1 { get { return _p1; } }
        public Byte P2 { get { return _p2; } }
        public Byte LengthIn { get { return _lengthIn; } }
        public Byte LengthExpected { get { return _lengthExpected; } }
        public Byte NumReturnBytes { get { return _numReturnBytes; } }
        public Byte[] TXData { get { return _txData; } }
        /// <summary>
        /// Set by SCCard.SendAPDU with the full reply, status bytes included; every derived
        /// property below reads from it.
        /// </summary>
        public Byte[] RawRXData { get { return _rxData; } set { _rxData = value; } }
        /// <summary>
        /// The last two reply bytes, e.g. a reply 01 02 90 00 gives 90 00; a missing or one-byte
        /// reply gives an empty array rather than null.
        /// </summary>
        public Byte[] StatusBytes
        {
            get
            {
                if (_rxData != null && _rxData.Length >= 2)
                    return new Byte[] { _rxData[_rxData.Length - 2],
                                          _rxData[_rxData.Length - 1] };
                else
                    return new Byte[] { };
            }
        }
        /// <summary>
        /// Reply without its last two bytes, returned as a new array; for 01 02 90 00 this is 01
        /// 02, and a reply of two bytes or fewer yields an empty array.
        /// </summary>
        public Byte[] RXData
        {
            get
            {
                if (_rxData != null && _rxData.Length > 2)
                {
                    Byte[] data = new Byte[_rxData.Length - 2];
                    Array.Copy(_rxData, data, _rxData.Length - 2);
                    return data;
                }
                else
                {
                    return new Byte[] { };
                }
            }
        }
        /// <summary>
        /// Slice of RXData chosen by the block entry; e.g. start 2 and length 4 need RXData of at
        /// least 6 bytes, otherwise the result is empty, as it is for field-built APDUs.
        /// </summary>
        public Byte[] BlockData
        {
            get
            {
                if (_isFromBlock)
                {
                    if (RXData.Length >= (_blockReturnStart + _blockReturnLength))
                        return OBMETRO.SmartCard.Client.SharedHelpers.ByteSubArray(RXData, _blockReturnStart, _blockReturnLength);
                    else
                        return new Byte[] { };
                }
                else
                    return new Byte[] { };
            }
        }

        
        /// <summary>
        /// Two separate tests: a block-built APDU passes when its status equals _desiredStatus, and
        /// any APDU passes on 90 00, so a custom success status adds to 90 00 rather than replacing
        /// it.
        /// </summary>
        public Boolean Okay
        {
            get
            {
                Boolean res = false;

                if (_isFromBlock 
                    && StatusBytes != null 
                    && StatusBytes.Length >= 2 
                    && StatusBytes[0] == _desiredStatus[0] 
                    && StatusBytes[1] == _desiredStatus[1])
                {
                    res = true;
                }

                if ((StatusBytes.Length >= 2) && (StatusBytes[0] == 0x90) && (StatusBytes[1] == 0x00))
                {
                    res = true;
                }
                return res;
            }
        }

        /// <summary>
        /// Depends only on the declared length, not on the reply, so BlockData can still be empty
        /// while this is true.
        /// </summary>
        public Boolean HasBlockData
        {
            get
            {
                return (_blockReturnLength != 0);
            }
        }
        /// <summary>
        /// TX and RX print as empty when null or zero length.
        /// </summary>
        public override string ToString()
        {
            return String.Format("APDU CLA[{0:X2}] INS[{1:X2}] P1[{2:X2}] P2[{3:X2}] Li[{4:X2}] Le[{5:X2}] Lr[{6:X2}] TX[{7}] RX[{8}]",
                this.Class,
                this.Instruction,
                this.P1,
                this.P2,
                this.LengthIn,
                this.LengthExpected,
                this.NumReturnBytes,
                ((_txData != null) && (_txData.Length > 0)) ? OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(_txData) : "",
                ((_rxData != null) && (_rxData.Length > 0)) ? OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(_rxData) : "");
        }
    }
}
