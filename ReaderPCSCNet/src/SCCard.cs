/*
 * Wraps one PC/SC connection to a card in a named reader and uses it to identify the card. Open
 * connects in shared or exclusive mode, following a process-wide setting read once. It negotiates
 * or reuses the protocol and stores the reader state, the ATR and a reduced ATR made of a protocol
 * marker byte plus the historical bytes. ATRAndSerial looks the reduced ATR up in the driver's
 * registry, sends the registered APDUs in order through SendAPDU, and joins the selected reply
 * bytes with the registered ATR. ATR reads first confirm that the reader still reports the same
 * card and state, and Close releases the handle and clears the stored card data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using OBMETRO;
using OBMETRO.SmartCard.Client;
using OBMETRO.Tracing;

namespace ReaderPCSCNet
{
    internal class SCCard : SCObject
    {
        /// <summary>
        /// These equal the PC/SC protocol flag values for T=0 and T=1 and are compared against
        /// Protocol as negotiated by SCardConnect.
        /// </summary>
        private const uint T0_PROTOCOL = 1;
        private const uint T1_PROTOCOL = 2;

        private String _readerName; // from ListReaders

        /// <summary>
        /// Zero whenever no connection is held; Close relies on that to refuse a disconnect without
        /// a handle.
        /// </summary>
        private IntPtr _cardHandle;
        private uint _protocol;
        /// <summary>
        /// _state and _atr are snapshots taken at Open that OpenedCardStillPresent compares later
        /// status reads against.
        /// </summary>
        private uint _state;
        private Byte[] _atr;
        private Byte[] _cleanedATR;

        private Byte[] _cardSerial;
        /// <summary>
        /// Initialised once when the class is first used, so a changed setting takes effect only in
        /// a new process.
        /// </summary>
        private static Boolean _useExclusive = ReadConfig();
            

        /// <summary>
        /// Starts from the OS version, needing both a major above 6 and a minor above 0, so 6.1 and
        /// 10.0 both give false. A non-empty ReadCardsExclusively app setting then replaces that
        /// value. A value Boolean.Parse rejects throws, is swallowed, and leaves the OS-based
        /// result.
        /// </summary>
        private static Boolean ReadConfig()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            _useExclusive = (osInfo.Version.Major > 6) && (osInfo.Version.Minor > 0);


            try
            {
                String sUseExclusive = ConfigurationManager.AppSettings["ReadCardsExclusively"];
                if (!string.IsNullOrEmpty(sUseExclusive))
                {
                    _useExclusive = Boolean.Parse(sUseExclusive);
                }
            }
            catch (Exception)
            { }

            return _useExclusive;
        }

        /// <summary>
        /// Each APDU that SendAPDU completes successfully is appended here; nothing in this class
        /// removes entries, Close included.
        /// </summary>
        private List<APDU> _apduLog = new List<APDU>();

        /// <summary>
        /// Protocol starts unassigned, so the first Open lets the reader negotiate it.
        /// </summary>
        internal SCCard()
        {
            this.Handle = 0;
            this.IsOpen = false;
            this._state = Imports.SCARD_UNKNOWN;
            this._protocol = Driver.PROTOCOL_UNASSIGNED;
        }


        /// <summary>
        /// Keeps only a protocol marker and the historical bytes, dropping TS, T0, the interface
        /// bytes and any trailing check byte. Example under T=1: 3B 8F 80 01 plus fifteen
        /// historical bytes. T0's low nibble gives 15, TD1 = 80 announces only TD2, and TD2 = 01
        /// announces nothing. The loop stops at index 4, and the result is 81 followed by the
        /// fifteen bytes.
        /// </summary>
        internal Byte[] CleanATR(uint protocol, Byte[] rawAtr)
        {
            List<Byte> newAtr = new List<Byte>();
            Byte i = 0;
            // rawAtr needs at least two bytes, since TS and T0 are read before any check.
            Byte TS = rawAtr[i++];
            Byte T0 = rawAtr[i++];
            Byte TA = 0;
            Byte TB = 0;
            Byte TC = 0;
            Byte TD = T0;
            Byte numHist = (Byte)(T0 & 0x0F);

            // Only the direct-convention TS value is accepted; any other returns null with
            // LastError set.
            if (TS != 0x3b)
            {
                this.LastError = "Invalid ATR (expected TS=0x3B)";
                return null;
            }

            switch (protocol)
            {
                case T0_PROTOCOL:
                    newAtr.Add(0x80);
                    break;
                case T1_PROTOCOL:
                    newAtr.Add(0x81);
                    break;
                default:
                    newAtr.Add(0x00);
                    break;
            }

            // Each TD byte's high nibble flags which of TA, TB, TC and a further TD follow, and a
            // clear 0x80 bit ends the chain; TA, TB and TC are only stepped over.
            while ((TD & 0xF0) != 0x00)
            {
                if ((TD & 0x10) != 0x00) TA = rawAtr[i++];
                if ((TD & 0x20) != 0x00) TB = rawAtr[i++];
                if ((TD & 0x40) != 0x00) TC = rawAtr[i++];
                if ((TD & 0x80) != 0x00)
                    TD = rawAtr[i++];
                else
                    TD = 0x00;
            }

            // Historical bytes follow the interface bytes, and their count is T0's low nibble, so
            // at most 15.
            for (byte j = 0; j < numHist; j++)
            {
                newAtr.Add(rawAtr[i++]);
            }
            return newAtr.ToArray();
        }

        /// <summary>
        /// True only when a fresh status read reports the same reader name (case-sensitive here),
        /// protocol, ATR and state as captured at Open; a different ATR or a changed state makes it
        /// false.
        /// </summary>
        private bool OpenedCardStillPresent
        {
            get
            {
                uint state = Imports.SCARD_UNKNOWN;
                Imports.CardStatus rdr = Imports.GetCardStatus(_cardHandle, this.Protocol, state);
                return rdr.readerName.Equals(_readerName)
                    && rdr.protocol == this.Protocol
                    && SharedHelpers.ByteArrayCompare(rdr.atr, _atr)
                    && rdr.state == this._state;
            }
        }

        /// <summary>
        /// Connect to the card in the given reader
        /// </summary>
        internal Boolean Open(long context, String readerName)
        {
            Boolean result = false;
            uint rv = uint.MaxValue;
            uint protocol = Imports.SCARD_PROTOCOL_UNDEFINED;

            this.LastError = String.Empty;
            this._readerName = readerName;
            _cardHandle = IntPtr.Zero;

            // The share mode comes from _useExclusive, and exclusive mode keeps other applications
            // off the card while connected.
            uint readerMode = Imports.SCARD_SHARE_SHARED;

            if (_useExclusive)
                readerMode = Imports.SCARD_SHARE_EXCLUSIVE;

            // With no protocol yet, either T=0 or T=1 is allowed and the negotiated one is stored;
            // later opens request only that stored protocol.
            if (Protocol == Driver.PROTOCOL_UNASSIGNED)
            {
                rv = Imports.SCardConnect((IntPtr)context, readerName, readerMode, Imports.SCARD_PROTOCOL_Tx, ref _cardHandle, ref protocol);
                if (Protocol == Driver.PROTOCOL_UNASSIGNED)
                    Protocol = protocol;
            }
            else
            {
                rv = Imports.SCardConnect((IntPtr)context, readerName, readerMode, Protocol, ref _cardHandle, ref protocol);
            }

            if (rv == Imports.SCARD_S_SUCCESS)
            {
                // The reply must name the requested reader, compared case-insensitively; ATR and
                // state are stored only then, so a mismatch leaves Open false.
                Imports.CardStatus rdr = Imports.GetCardStatus(_cardHandle, this.Protocol, _state);

                if (_readerName.Equals(rdr.readerName, StringComparison.OrdinalIgnoreCase))
                {
                    _state = rdr.state;
                    _atr = rdr.atr;
                    _cleanedATR = CleanATR(this.Protocol, _atr);

                    // Success also requires SCardConnect to have produced a non-zero handle.
                    result = (this._cardHandle != IntPtr.Zero);
                }
                else
                {
                    this.LastError = String.Format("Actual CardReader [{0}] does not match the one provided [{1}]",
                                                rdr.readerName, _readerName);
                }
            }
            else
            {
                // A sharing violation is traced under its own key before the generic error text is
                // stored.
                if (rv == 0x8010000B) // SCARD_E_SHARING_VIOLATION
                {
                    Tracing.TraceSpecial("DRV.SharingViolation", "SV error (2)");                    
                }
                this.LastError = Imports.ErrorString(rv);
            }

            // IsOpen mirrors the return value of this call.
            this.IsOpen = result;
            return result;
        }
            

        /// <summary>
        /// Disconnects and clears the handle, ATR, serial and state. It returns true whenever a
        /// handle was held, even if SCardDisconnect reported an error, whose text stays in
        /// LastError. Protocol is kept, so the next Open requests that same protocol.
        /// </summary>
        internal Boolean Close()
        {
            if (_cardHandle == IntPtr.Zero)
            {
                this.LastError = "Card not open";
                return false;
            }

            uint rc = Imports.SCardDisconnect(_cardHandle, 2); // SCARD_UNPOWER_CARD
            this.LastError = Imports.ErrorString(rc);

            _cardHandle = IntPtr.Zero;
            this.IsOpen = false;
            _atr = new Byte[] { };
            _cleanedATR = new Byte[] { };
            _cardSerial = new Byte[] { };
            _state = Imports.SCARD_UNKNOWN;

            return true;
        }
            

        /// <summary>
        /// Returns the stored ATR only while the same card is still reported, otherwise an empty
        /// array rather than null.
        /// </summary>
        internal Byte[] GetRawATR()
        {
            if (this.OpenedCardStillPresent)
                return _atr;

            return new Byte[] { };
        }
    

        /// <summary>
        /// Same presence check as GetRawATR, returning the reduced ATR built at Open.
        /// </summary>
        internal Byte[] GetCleanATR()
        {
            if (this.OpenedCardStillPresent)
                return _cleanedATR;
            return new Byte[] { };
        }

        /// <summary>
        /// Both are static, so the lock serializes ATRAndSerial across every SCCard instance, and
        /// the shared hash object is used only inside that lock.
        /// </summary>
        static readonly object _locker = new object();
        /// <summary>
        /// The parameterless HMACMD5 constructor generates a random key, so the traced hash
        /// identifies a registry entry only within one process run.
        /// </summary>
        static HashAlgorithm _hash = new HMACMD5();

        /// <summary>
        /// Result is the joined block data of every registered APDU followed by the registered ATR;
        /// e.g. two APDUs returning 4 block bytes each give 8 bytes, then the ATR. A failure
        /// returns an empty array with LastError set, except status 6D 00, which returns sixteen
        /// zero bytes plus the ATR.
        /// </summary>
        internal Byte[] ATRAndSerial
        {
            get
            {
                Byte[] res = new Byte[] { };
                lock (_locker)
                {
                    if (!this.OpenedCardStillPresent)
                    {
                        this.LastError = "Card not present";
                        return new Byte[] { };
                    }

                    // Lookup is keyed on the reduced ATR together with the negotiated protocol.
                    RegisteredATR rAtr = Driver.FindATRMatch(_cleanedATR, Protocol);

                    if (rAtr != null)
                    {
                        Tracing.TraceSpecial("DRV.Protocol", "ATR Match [{0}] Hash [{1}]",
                            OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(rAtr.ATR, true),
                            OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(_hash.ComputeHash(rAtr.RawData), true));
                        StringBuilder blocks = new StringBuilder();
                        // APDUs run in registry order, and the first failing one ends the loop, so
                        // later commands are not sent.
                        for (int i = 0; i < rAtr.APDUs.Length; i++)
                        {
                            APDU apdu = rAtr.APDUs[i];
                            // SendAPDU stores the reply on the object it is given and returns that
                            // same object, so apduResult is rAtr.APDUs[i], and the reply stays on
                            // the registry entry until that entry is sent again.
                            APDU apduResult = SendAPDU(apdu);
                            if (apduResult != null)
                            {
                                if (apduResult.Okay)
                                {
                                    if (apduResult.HasBlockData)
                                    {
                                        Tracing.Trace(TraceLevel.Verbose,
                                                      "APDU #{1} BlockData [{0}]",
                                                      OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(apduResult.BlockData, true),
                                                      i);
                                        // Block bytes are gathered as hex text and turned back
                                        // into bytes after the loop.
                                        blocks.Append(OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(apduResult.BlockData));
                                    }
                                }
                                else
                                {
                                    // 6D 00 is treated as a terminated card: the result still
                                    // carries the ATR, with sixteen zero bytes in place of block
                                    // data.
                                    if ((apduResult.StatusBytes[0] == 0x6d) &&
                                        (apduResult.StatusBytes[1] == 0x00))
                                    {
                                        this.LastError = String.Format("APDU #{2} - {0} {1} - return values indicate that the card is TERMINATED",
                                            apduResult.StatusBytes[0].ToString("X2"),
                                            apduResult.StatusBytes[1].ToString("X2"),
                                            i);
                                        return OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayCombine(new Byte[16], rAtr.ATR);
                                    }
                                    // 67 00 only changes the message; it and any other mismatch
                                    // both return an empty array.
                                    if ((apduResult.StatusBytes[0] == 0x67) &&
                                        (apduResult.StatusBytes[1] == 0x00))
                                    {
                                        this.LastError = String.Format("APDU #{2} - {0} {1} - incorrect length specified",
                                            apduResult.StatusBytes[0].ToString("X2"),
                                            apduResult.StatusBytes[1].ToString("X2"),
                                            i);
                                    }
                                    else
                                        this.LastError = String.Format("APDU #{2} - {0} {1} - return values do not match expected result",
                                                apduResult.StatusBytes[0].ToString("X2"),
                                                apduResult.StatusBytes[1].ToString("X2"),
                                                i);
                                    return new Byte[] { };
                                }
                            }
                            else
                            {
                                this.LastError = String.Format("APDU #{0} - SendAPDU returned null",
                                    i);
                                return new Byte[] { };
                            }
                        }

                        // Reached only when every APDU passed, so errors left by earlier calls are
                        // cleared.
                        this.LastError = String.Empty;
                        res = OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayCombine(OBMETRO.SmartCard.Client.SharedHelpers.HexStringToByteArray(blocks.ToString()), rAtr.ATR);
                        return res;

                    }
                    else
                    {
                        // The unmatched reduced ATR goes into the message, which is also traced
                        // verbosely.
                        this.LastError = string.Format("No matched ATR [{0}]", OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(_cleanedATR));

                        Tracing.Trace(TraceLevel.Verbose, LastError);
                        return new Byte[] { };
                    }
                }
            }
        }
        

        /// <summary>
        /// Encodes the command by ISO 7816-4 case, chosen from whether Lc and Le are zero. i is the
        /// command length passed on, and receiveLength is Le plus the status bytes where Le is
        /// known. On success the reply is stored on apdu, which is logged and returned. A PC/SC
        /// error, an exception or an unknown protocol returns null with LastError set.
        /// </summary>
        internal APDU SendAPDU(APDU apdu)
        {
            int i = 0;
            int receiveLength = 0;

            // 512 bytes covers the longest command built here: 4 header bytes, Lc, up to 255 data
            // bytes and Le make 261.
            Byte[] sendBuff = new Byte[512];

            sendBuff[0] = apdu.Class;
            sendBuff[1] = apdu.Instruction;
            sendBuff[2] = apdu.P1;
            sendBuff[3] = apdu.P2;

            if (Protocol == T0_PROTOCOL)
            {
                // Case 1 under T=0 still sends P3 = 0 as the fifth byte, and only the status bytes
                // are expected back.
                if ((apdu.LengthIn == 0) && (apdu.LengthExpected == 0))
                {
                    // case 1
                    sendBuff[4] = 0;
                    i = 5;
                    receiveLength = apdu.NumReturnBytes;
                }
                else if ((apdu.LengthIn == 0) && (apdu.LengthExpected > 0))
                {
                    // case 2
                    sendBuff[4] = apdu.LengthExpected;
                    i = 5;
                    // E.g. Le = 0x10 with Lr = 2 reserves 18 bytes: 16 data bytes and two status
                    // bytes.
                    receiveLength = apdu.NumReturnBytes + apdu.LengthExpected;
                }
                else if ((apdu.LengthIn > 0) && (apdu.LengthExpected == 0))
                {

                    // case 3
                    sendBuff[4] = apdu.LengthIn;
                    Array.Copy(apdu.TXData,0,sendBuff,5,apdu.TXData.Length);
                    // Command length is the 5-byte header plus Lc data bytes, e.g. Lc = 3 gives 8.
                    i = 5 + apdu.LengthIn;
                    receiveLength = apdu.NumReturnBytes;
                }
                else if ((apdu.LengthIn > 0) && (apdu.LengthExpected > 0))
                {
                    // invalid case 4 for T0
                    throw new OBMETROException("T=0 case 4 is invalid");
                }

                // The case-4 exception above is raised before this try, so it reaches the caller
                // instead of becoming a null return.
                try
                {
                    Imports.OBMETROByteA rb = Imports.SendAPDU(_cardHandle, sendBuff, T0_PROTOCOL, i, receiveLength);

                    // The whole 512-byte buffer is printed, not only the i bytes of the command.
                    Console.WriteLine("TXData [{0}]\r\nRXData [{1}]",
                        OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(sendBuff, true),
                        OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(rb.data, true));

                    if (rb.returnValue == Imports.SCARD_S_SUCCESS)
                    {
                        // Only a successful exchange is recorded, and the reply is stored on the
                        // caller's object itself.
                        apdu.RawRXData = rb.data;
                        _apduLog.Add(apdu);
                    }
                    else
                    {
                        this.LastError = Imports.ErrorString(rb.returnValue);
                        Tracing.Trace(TraceLevel.Error, LastError);
                        return null;
                    }
                }
                catch (Exception x)
                {
                    this.LastError = string.Format("Error sending T0 APDU: msg[{0}] st[{1}] src[{2}]", x.Message, x.StackTrace, x.Source);
                    Tracing.Trace(TraceLevel.Error, LastError);
                    return null;
                }
            }
            else if (Protocol == T1_PROTOCOL)
            {
                // Case 1 under T=1 also sends a zero fifth byte and, like case 3, allows up to 255
                // reply bytes.
                if ((apdu.LengthIn == 0) && (apdu.LengthExpected == 0))
                {
                    // Case 1
                    sendBuff[4] = apdu.LengthIn;
                    i = 5;
                    receiveLength = 0xFF;
                }
                else if ((apdu.LengthIn == 0) && (apdu.LengthExpected > 0))
                {
                    // case 2
                    sendBuff[4] = apdu.LengthExpected;
                    i = 5;
                    receiveLength = apdu.NumReturnBytes + apdu.LengthExpected;
                }
                else if ((apdu.LengthIn > 0) && (apdu.LengthExpected == 0))
                {
                    // case 3
                    sendBuff[4] = apdu.LengthIn;
                    Array.Copy(apdu.TXData, 0, sendBuff,5, apdu.TXData.Length);
                    i = 5 + apdu.LengthIn;
                    receiveLength = 0xFF;
                }
                else if ((apdu.LengthIn > 0) && (apdu.LengthExpected > 0))
                {
                    // case 4
                    sendBuff[4] = apdu.LengthIn;
                    Array.Copy(apdu.TXData, 0, sendBuff,5, apdu.TXData.Length);
                    sendBuff[5 + apdu.LengthIn] = apdu.LengthExpected;
                    // Le follows the data: Lc = 3 and Le = 0x10 put 03 at index 4, data at 5 to 7
                    // and 10 at 8, giving 9 bytes and a reply limit of Lr + 16.
                    i = 5 + apdu.LengthIn + 1;
                    receiveLength = apdu.NumReturnBytes + apdu.LengthExpected;
                }

                try
                {
                    Imports.OBMETROByteA rb = Imports.SendAPDU(_cardHandle, sendBuff, T1_PROTOCOL, i, receiveLength);

                    Console.WriteLine("TXData [{0}]\r\nRXData [{1}]",
                        OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(sendBuff, true),
                        OBMETRO.SmartCard.Client.SharedHelpers.ByteArrayToHexString(rb.data, true));

                    if (rb.returnValue == Imports.SCARD_S_SUCCESS)
                    {
                        apdu.RawRXData = rb.data;
                        _apduLog.Add(apdu);
                    }
                    else
                    {
                        this.LastError = Imports.ErrorString(rb.returnValue);
                        Tracing.Trace(TraceLevel.Error, LastError);
                        return null;
                    }

                }
                catch (Exception x)
                {
                    this.LastError = string.Format("Error sending T0 APDU: msg[{0}] st[{1}] src[{2}]", x.Message, x.StackTrace, x.Source);
                    Tracing.Trace(TraceLevel.Error, LastError);
                    return null;
                }
            }
            else
            {
                // Any protocol value other than the two constants ends here without contacting the
                // card.
                this.LastError = "Unknown protocol (not T=0 or T=1)";
                Tracing.Trace(TraceLevel.Error, LastError);
                return null;
            }
            
            // Success clears LastError and returns the same object that was passed in.
            this.LastError = string.Empty;
            return apdu;
        }

        /// <summary>
        /// Exposes the live log list itself, so callers see later additions.
        /// </summary>
        internal List<APDU> ApduList { get { return _apduLog; } }

        /// <summary>
        /// The setter ignores PROTOCOL_UNASSIGNED, so once a protocol is set it cannot be cleared
        /// through this property; only the constructor's direct field write sets the unassigned
        /// value.
        /// </summary>
        internal uint Protocol { get { return _protocol; } set { if (value != Driver.PROTOCOL_UNASSIGNED)_protocol = value; } }
    }
}
