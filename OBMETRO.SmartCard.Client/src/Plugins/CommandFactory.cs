/*
 * Builds the SmartcardCommand sequences that a card conversation runs through, and reads results
 * back out of the commands in a DataPayload once they are done. Every builder stamps each command
 * with the payload's CardSerial and TransactionID, and most give it a Message label. The readers
 * (the extract methods, AuthenticationStage2, AuthenticationStage3 and GetDataStoreSummaryStatus)
 * find earlier commands again by that label or by their APDU instruction and parameters, so labels
 * and APDU fields must stay in step between builders and readers. Card-access steps carry an APDU
 * from APDUFactory; info, error, URL, general and end-conversation steps carry only text.
 * Authentication takes three calls in order: stage 1 requests the card challenge, stage 2 checks
 * the card cryptogram and builds the external authenticate, and stage 3 checks its reply.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace OBMETRO.SmartCard.Client.Plugins
{
    public static class CommandFactory
    {
        #region Private Methods

        /// <summary>
        /// Walks one record of a packed byte list from start: nine single-byte header fields, then
        /// dataLen data bytes, then objIDLen object-ID bytes. It returns the bytes consumed, 9 +
        /// dataLen + objIDLen, so dataLen 5 and objIDLen 3 give 17. It returns 0 once start reaches
        /// the end of block, and that is what stops the loop in GetCPLCData.
        /// </summary>
        private static int AnalyseBlock(byte[] block, int start)
        {
            if (start >= block.Length)
                return 0;

            int i = start;
            byte dannyk1 = block[i++];
            byte dannyk2 = block[i++];
            byte mgxCtrl = block[i++];
            byte titleLen = block[i++];
            byte contentLen = block[i++];
            byte compLen = block[i++];
            byte objIDLen = block[i++];
            byte issuerLen = block[i++];
            byte dataLen = block[i++];

            // Data
            byte[] data = SharedHelpers.ByteSubArray(block, i, dataLen);
            i += dataLen;

            // Object ID
            byte[] objId = SharedHelpers.ByteSubArray(block, i, objIDLen);
            i += objIDLen;

            return i - start; // Bytes consumed!
        }

        /// <summary>
        /// Each UInt16 in blockList packs a block ID in its high byte and a size in its low byte,
        /// so 0x0520 means block 5 of 32 bytes. The first entry whose ID matches wins, and an ID
        /// missing from the list gives size 0.
        /// </summary>
        private static byte GetBlockSize(List<UInt16> blockList, byte blockID)
        {
            foreach (UInt16 b in blockList)
            {
                byte id = (byte)((b & 0xFF00) >> 8);
                if (id == blockID)
                    return (byte)(b & 0x00ff);
            }

            return 0x00;
        }

        /// <summary>
        /// Builds one read of a single block. The store and block numbers are appended to the
        /// Message, so store 2 block 5 gives MSG_READ_DATA_BLOCK followed by "_2_5", which keeps
        /// each read's label distinct.
        /// </summary>
        public static SmartcardCommand ReadBlockDataCommand(DataPayload payload, 
                                                            byte dataStore,
                                                            byte blockNumber,
                                                            byte blockSize)
        {
            SmartcardCommand command = new SmartcardCommand();
            command.APDU = APDUFactory.ReadDataBlock(dataStore, blockNumber, blockSize);
            command.SetCommandType(CommandType.Card_Access);
            command.Message = CommandMessages.MSG_READ_DATA_BLOCK + "_" +
                                dataStore.ToString() + "_" +
                                blockNumber.ToString();
            command.SerialNumber = payload.CardSerial;
            command.TransactionID = payload.TransactionID;
            return command;
        }

        /// <summary>
        /// Wraps the single name-read command in an array so SelectAppletNameVersion can AddRange
        /// it alongside the version read.
        /// </summary>
        private static SmartcardCommand[] SelectAppletName(DataPayload payload, byte appletNameLength)
        {
            SmartcardCommand[] result = new SmartcardCommand[1];
            result[0] = new SmartcardCommand();
            result[0].APDU = APDUFactory.SelectAppletName(appletNameLength);
            result[0].SetCommandType(CommandType.Card_Access);
            result[0].Message = CommandMessages.MSG_READ_APPLET_NAME;
            result[0].SerialNumber = payload.CardSerial;
            result[0].TransactionID = payload.TransactionID;
            return result;
        }

        private static SmartcardCommand[] SelectAppletVersion(DataPayload payload)
        {
            SmartcardCommand[] result = new SmartcardCommand[1];
            result[0] = new SmartcardCommand();
            result[0].APDU = APDUFactory.SelectAppletVersion();
            result[0].SetCommandType(CommandType.Card_Access);
            result[0].Message = CommandMessages.MSG_READ_APPLET_VERSION;
            result[0].SerialNumber = payload.CardSerial;
            result[0].TransactionID = payload.TransactionID;
            return result;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// With no message, the conversation ends as a normal finish, which makes the
        /// three-argument overload add a display refresh.
        /// </summary>
        public static SmartcardCommand[] EndConversation(DataPayload payload)
        {
            return EndConversation(payload, CommandMessages.MSG_READING_DONE);
        }

        /// <summary>
        /// Lets CommandMessages.IsMessageAnError decide whether the closing message is shown as an
        /// error.
        /// </summary>
        public static SmartcardCommand[] EndConversation(DataPayload payload, string message)
        {
            return EndConversation(payload, message, CommandMessages.IsMessageAnError(message));
        }

        /// <summary>
        /// Returns two or three commands in a fixed order. A refresh-display command comes first,
        /// only when message equals MSG_READING_DONE ignoring case. Then comes the message itself,
        /// then End_Conversation. The message becomes an error when isError is true or
        /// IsMessageAnError reports it, so passing false cannot downgrade a known error message.
        /// message must not be null, since Equals is called on it.
        /// </summary>
        public static SmartcardCommand[] EndConversation(DataPayload payload, string message, bool isError)
        {
            List<SmartcardCommand> commands = new List<SmartcardCommand>();
            if (message.Equals(CommandMessages.MSG_READING_DONE, StringComparison.OrdinalIgnoreCase))
                commands.Add(RefreshDisplayCommand(payload));
            SmartcardCommand command = new SmartcardCommand();
            if (isError || CommandMessages.IsMessageAnError(message))
                command.SetCommandType(CommandType.Message_Error);
            else
                command.SetCommandType(CommandType.Message_Info);
            command.Message = message;
            command.SerialNumber = payload.CardSerial;
            command.TransactionID = payload.TransactionID;
            commands.Add(command);

            command = new SmartcardCommand();
            command.SetCommandType(CommandType.End_Conversation);
            command.SerialNumber = payload.CardSerial;
            command.TransactionID = payload.TransactionID;
            commands.Add(command);

            return commands.ToArray();
        }

        /// <summary>
        /// Produces the same kind of step as TraceCommand: one Message_Info command carrying the
        /// text, with no APDU.
        /// </summary>
        public static SmartcardCommand Message(DataPayload payload, string message)
        {
            SmartcardCommand command = new SmartcardCommand();
            command.SetCommandType(CommandType.Message_Info);
            command.Message = message;
            command.SerialNumber = payload.CardSerial;
            command.TransactionID = payload.TransactionID;
            return command;
        }

        /// <summary>
        /// Two commands: the error text as Message_Error, then End_Conversation. Appending this
        /// array therefore closes the conversation right after the error.
        /// </summary>
        public static SmartcardCommand[] ErrorCommands(DataPayload payload, string message)
        {
            SmartcardCommand[] c = new SmartcardCommand[2];

            c[0] = new SmartcardCommand();
            c[0].SetCommandType(CommandType.Message_Error);
            c[0].Message = message;
            c[0].SerialNumber = payload.CardSerial;
            c[0].TransactionID = payload.TransactionID;

            c[1] = new SmartcardCommand();
            c[1].SetCommandType(CommandType.End_Conversation);
            c[1].SerialNumber = payload.CardSerial;
            c[1].TransactionID = payload.TransactionID;

            return c;
        }

        /// <summary>
        /// Same as the two-command form, with both error texts shown in order before
        /// End_Conversation.
        /// </summary>
        public static SmartcardCommand[] ErrorCommands(DataPayload payload, string message1, string message2)
        {
            SmartcardCommand[] c = new SmartcardCommand[3];

            c[0] = new SmartcardCommand();
            c[0].SetCommandType(CommandType.Message_Error);
            c[0].Message = message1;
            c[0].SerialNumber = payload.CardSerial;
            c[0].TransactionID = payload.TransactionID;

            c[1] = new SmartcardCommand();
            c[1].SetCommandType(CommandType.Message_Error);
            c[1].Message = message2;
            c[1].SerialNumber = payload.CardSerial;
            c[1].TransactionID = payload.TransactionID;

            c[2] = new SmartcardCommand();
            c[2].SetCommandType(CommandType.End_Conversation);
            c[2].SerialNumber = payload.CardSerial;
            c[2].TransactionID = payload.TransactionID;

            return c;
        }

        /// <summary>
        /// Concatenates, in CommandList order, the data of every finished datastore read from
        /// dataStore. The buffer gives each command 256 bytes, which is enough because numBytes is
        /// a byte and so at most 255. The result is then trimmed to the bytes actually written.
        /// </summary>
        public static byte[] ExtractRXDataAsByteArray(DataPayload payload, 
                                                        byte dataStore,
                                                        List<UInt16> blockList)
        {
            byte[] buffer = new byte[payload.CommandList.Length * 256];
            int buffPos = 0;

            foreach (SmartcardCommand c in payload.CommandList)
            {
                if (c.Done &&
                    c.GetCommandType() == CommandType.Card_Access &&
                    c.APDU.Instruction == CommandInstructions.INS_DATASTORE_READ &&
                    c.APDU.Parameter1 == dataStore)
                { // Found block
                    // The block number comes from the command's Parameter2 and its size from
                    // blockList. A block missing from blockList yields 0 and contributes nothing.
                    byte numBytes = GetBlockSize(blockList, c.APDU.Parameter2);
                    // The last two RX bytes are never copied, so a block listed as 16 bytes whose
                    // RXData is 12 bytes long gives 10 bytes.
                    if (numBytes > c.APDU.RXData.Length - 2) // As data block sizes start at zero need to do a limits check
                        numBytes = (byte)(c.APDU.RXData.Length - 2);
                    Buffer.BlockCopy(c.APDU.RXData, 0, buffer, buffPos, numBytes);
                    buffPos += numBytes;
                }
            }
            byte[] resultbuffer = new byte[buffPos];
            Buffer.BlockCopy(buffer, 0, resultbuffer, 0, buffPos);
            return resultbuffer;
        }

        /// <summary>
        /// Returns one array per finished datastore read from dataStore, each holding that
        /// command's RXData without its last two bytes. Unlike ExtractRXDataAsByteArray, it keeps
        /// the whole remainder rather than cutting it to the size listed in blockList.
        /// </summary>
        public static byte[][] ExtractRawRXData(DataPayload payload,
                                            byte dataStore,
                                            List<UInt16> blockList)
        {
            List<byte[]> results = new List<byte[]>();

            foreach (SmartcardCommand c in payload.CommandList)
            {
                if (c.Done &&
                    c.GetCommandType() == CommandType.Card_Access &&
                    c.APDU.Instruction == CommandInstructions.INS_DATASTORE_READ &&
                    c.APDU.Parameter1 == dataStore)
                { // Found block
                    byte numBytes = GetBlockSize(blockList, c.APDU.Parameter2);
					if (numBytes > c.APDU.RXData.Length - 2) // As data block sizes start at zero need to do a limits check
                        numBytes = (byte)(c.APDU.RXData.Length - 2);
                    results.Add(SharedHelpers.ByteSubArray(c.APDU.RXData, 0, c.APDU.RXData.Length - 2));
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Decodes the concatenated block bytes with ASCIIEncoding, which turns any byte above 0x7F
        /// into '?'.
        /// </summary>
        public static string ExtractRXDataAsString(DataPayload payload,
                                                        byte dataStore,
                                                        List<UInt16> blockList)
        {
            byte[] result = ExtractRXDataAsByteArray(payload, dataStore, blockList);
            ASCIIEncoding e = new ASCIIEncoding();
            return e.GetString(result);
        }

        /// <summary>
        /// Builds the CPLC fetch from the bytes of registeredATR: an info message first, then
        /// card-access commands whose APDUs are cut out of registeredATR. When payload.IsT1 is set,
        /// the APDUs come from two records parsed out of it; otherwise they are slices at fixed
        /// offsets.
        /// </summary>
        public static SmartcardCommand[] GetCPLCData(DataPayload payload, 
                                                    byte[] registeredATR)
        {
            List<SmartcardCommand> result = new List<SmartcardCommand>();
            SmartcardCommand c = new SmartcardCommand();
            c.SetCommandType(CommandType.Message_Info);
            c.Message = "Getting CPLC data";
            c.SerialNumber = payload.CardSerial;
            c.TransactionID = payload.TransactionID;
            result.Add(c);

            // The records start 5 + registeredATR[2] bytes in, so a registeredATR[2] of 4 starts
            // them at offset 9.
            byte[] registeredATRCPLC = SharedHelpers.ByteSubArray(registeredATR, 5 + registeredATR[2]);

            List<byte[]> apdus = new List<byte[]>();
            byte ddlCnt = registeredATR[4 + registeredATR[2]];
            int index = 0;
            // Each pass cuts out the record AnalyseBlock just measured, drops its first two bytes,
            // and keeps the rest as raw APDU bytes. It then advances by the record's length until
            // AnalyseBlock returns 0.
            int blockSize = AnalyseBlock(registeredATRCPLC, index);
            while (blockSize > 0)
            {
                byte[] currentBlock = SharedHelpers.ByteSubArray(registeredATRCPLC, index, blockSize);
                apdus.Add(SharedHelpers.ByteSubArray(currentBlock, 2));
                index += blockSize;
                blockSize = AnalyseBlock(registeredATRCPLC, index);
            }
            // The first parsed record selects the card manager and the second fetches the CPLC
            // reply, so registeredATR must hold at least two records on this path.
            if (payload.IsT1)
            {
                c = new SmartcardCommand();
                c.APDU = SharedHelpers.MakeAPDUFromByteArray(apdus[0]);
                c.SetCommandType(CommandType.Card_Access);
                c.Message = CommandMessages.MSG_SELECT_CARD_MANAGER;
                c.SerialNumber = payload.CardSerial;
                c.TransactionID = payload.TransactionID;
                result.Add(c);
                c = new SmartcardCommand();
                c.APDU = SharedHelpers.MakeAPDUFromByteArray(apdus[1]);
                c.SetCommandType(CommandType.Card_Access);
                c.Message = CommandMessages.MSG_GET_CPLC_RET;
                c.SerialNumber = payload.CardSerial;
                c.TransactionID = payload.TransactionID;
                result.Add(c);
            }
            else
            {
                // Four APDUs are taken from fixed positions in registeredATR, and the parsed
                // records are not used here. The third command carries no Message.
                c = new SmartcardCommand();
                c.APDU = SharedHelpers.MakeAPDUFromByteArray(SharedHelpers.ByteSubArray(registeredATR, 16, 17));
                c.SetCommandType(CommandType.Card_Access);
                c.Message = CommandMessages.MSG_SELECT_CARD_MANAGER;
                c.SerialNumber = payload.CardSerial;
                c.TransactionID = payload.TransactionID;
                result.Add(c);
                c = new SmartcardCommand();
                c.APDU = SharedHelpers.MakeAPDUFromByteArray(SharedHelpers.ByteSubArray(registeredATR, 35, 9));
                c.SetCommandType(CommandType.Card_Access);
                c.Message = CommandMessages.MSG_SELECT_CARD_MANAGER + "2";
                c.SerialNumber = payload.CardSerial;
                c.TransactionID = payload.TransactionID;
                result.Add(c);
                c = new SmartcardCommand();
                c.APDU = SharedHelpers.MakeAPDUFromByteArray(SharedHelpers.ByteSubArray(registeredATR, 46, 9));
                c.SetCommandType(CommandType.Card_Access);
                c.SerialNumber = payload.CardSerial;
                c.TransactionID = payload.TransactionID;
                result.Add(c);
                c = new SmartcardCommand();
                c.APDU = SharedHelpers.MakeAPDUFromByteArray(SharedHelpers.ByteSubArray(registeredATR, 57, 9));
                c.SetCommandType(CommandType.Card_Access);
                c.Message = CommandMessages.MSG_GET_CPLC_RET;
                c.SerialNumber = payload.CardSerial;
                c.TransactionID = payload.TransactionID;
                result.Add(c);
            }
            return result.ToArray();
        }

        /// <summary>
        /// A General command whose text is the fixed "MOVE_ON:" with nothing after the colon.
        /// </summary>
        public static SmartcardCommand MoveOnCommand(DataPayload payload)
        {
            SmartcardCommand c = new SmartcardCommand();
            c.SetCommandType(CommandType.General);
            c.Message = "MOVE_ON:";
            c.SerialNumber = payload.CardSerial;
            c.TransactionID = payload.TransactionID;
            return c;
        }
        
        /// <summary>
        /// The URL is passed through unchanged as the Message of a Launch_URL command.
        /// </summary>
        public static SmartcardCommand OpenUrl(DataPayload payload,
                                                string url)
        {
            SmartcardCommand c = new SmartcardCommand();
            c.SetCommandType(CommandType.Launch_URL);
            c.Message = url;
            c.SerialNumber = payload.CardSerial;
            c.TransactionID = payload.TransactionID;
            return c;
        }

        /// <summary>
        /// Starts with a trace line, then adds one read per blockSizes entry in list order. Each
        /// entry is unpacked as the block number in the high byte and the size in the low byte. A
        /// null list adds the error and End_Conversation commands after the trace instead, and an
        /// empty list gives just the trace.
        /// </summary>
        public static SmartcardCommand[] ReadBlockData(DataPayload payload,
                                                            List<UInt16> blockSizes,
                                                            byte dataStore,
                                                            string description)
        {
            List<SmartcardCommand> result = new List<SmartcardCommand>();            
            // description is appended directly, so the two-argument overload for store 3 yields
            // "Reading Data From Store #3".
            result.Add(TraceCommand(payload, "Reading Data From Store" + description));
            if (blockSizes == null)
                result.AddRange(ErrorCommands(payload, "Undefined block data to read"));
            else
            {
                foreach (UInt16 b in blockSizes)
                {
                    byte blockNo = (byte)((b & 0xFF00) >> 8);
                    byte blockSize = (byte)(b & 0x00ff);
                    result.Add(ReadBlockDataCommand(payload, dataStore, blockNo, blockSize));
                }
            }
            return result.ToArray();
        }

        public static SmartcardCommand[] ReadBlockData(DataPayload payload,
                                                            List<UInt16> blockSizes,
                                                            byte dataStore)
        {
            return ReadBlockData(payload, blockSizes, dataStore, " #" + dataStore.ToString());
        }

        /// <summary>
        /// Reuses the Launch_URL type with the fixed text "|TABDISPLAY|" instead of a URL;
        /// EndConversation puts this first when reading finishes.
        /// </summary>
        public static SmartcardCommand RefreshDisplayCommand(DataPayload payload)
        {
            SmartcardCommand command = new SmartcardCommand();
            command.SetCommandType(CommandType.Launch_URL);
            command.Message = "|TABDISPLAY|";
            command.SerialNumber = payload.CardSerial;
            command.TransactionID = payload.TransactionID;
            return command;
        }

        /// <summary>
        /// One status request for dataStore with maxBlocks, labelled with the store number.
        /// RequestDataStoreCount uses the same label with a different APDU, so replies to both
        /// share a Message.
        /// </summary>
        public static SmartcardCommand[] RequestDataStoreSize(DataPayload payload,
                                                                byte dataStore,
                                                                byte maxBlocks)
        {
            SmartcardCommand[] result = new SmartcardCommand[1];
            result[0] = new SmartcardCommand();
            result[0].APDU = APDUFactory.GetDataStoreStatus(dataStore, maxBlocks, payload.IsT1);
            result[0].SetCommandType(CommandType.Card_Access);
            result[0].Message = CommandMessages.MSG_READ_DATA_STORE_SIZES + "_" + dataStore.ToString();
            result[0].SerialNumber = payload.CardSerial;
            result[0].TransactionID = payload.TransactionID;
            return result;
        }

        /// <summary>
        /// Like RequestDataStoreSize, but with the summary APDU and label.
        /// GetDataStoreSummaryStatus later reads a successful GETSTATUS reply whose Parameter2 is
        /// 1.
        /// </summary>
        public static SmartcardCommand[] RequestDataStoreSummary(DataPayload payload,
                                                                byte dataStore,
                                                                byte maxBlocks)
        {
            SmartcardCommand[] result = new SmartcardCommand[1];
            result[0] = new SmartcardCommand();
            result[0].APDU = APDUFactory.GetDataStoreSummary(dataStore, maxBlocks, payload.IsT1);
            result[0].SetCommandType(CommandType.Card_Access);
            result[0].Message = CommandMessages.MSG_READ_DATA_STORE_SUMMARY + "_" + dataStore.ToString();
            result[0].SerialNumber = payload.CardSerial;
            result[0].TransactionID = payload.TransactionID;
            return result;
        }

        /// <summary>
        /// Selects the applet by AID. When payload.IsT1 is false, a second command reads the applet
        /// name; its "_T0" suffix keeps its label apart from the name read in
        /// SelectAppletNameVersion.
        /// </summary>
        public static SmartcardCommand[] SelectApplet(DataPayload payload, byte[] AID)
        {
            List<SmartcardCommand> result = new List<SmartcardCommand>();
            SmartcardCommand c = new SmartcardCommand();
            c.APDU = APDUFactory.SelectApplet(AID);
            c.SetCommandType(CommandType.Card_Access);
            c.Message = CommandMessages.MSG_APPLET_SELECTION;
            c.SerialNumber = payload.CardSerial;
            c.TransactionID = payload.TransactionID;
            result.Add(c);

            if (!payload.IsT1)
            { // Only T0 requires the name and version
                c = new SmartcardCommand();
                c.APDU = APDUFactory.SelectAppletName();
                c.SetCommandType(CommandType.Card_Access);
                c.Message = CommandMessages.MSG_READ_APPLET_NAME + "_T0";
                c.SerialNumber = payload.CardSerial;
                c.TransactionID = payload.TransactionID;
                result.Add(c);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the name read followed by the version read, in that order.
        /// </summary>
        public static SmartcardCommand[] SelectAppletNameVersion(DataPayload payload, byte appletNameLength)
        {
            List<SmartcardCommand> result = new List<SmartcardCommand>();
            result.AddRange(SelectAppletName(payload, appletNameLength));
            result.AddRange(SelectAppletVersion(payload));
            return result.ToArray();
        }

        /// <summary>
        /// Trace lines are Message_Info commands with no APDU; the read and authentication builders
        /// use them to report progress.
        /// </summary>
        public static SmartcardCommand TraceCommand(DataPayload payload, string message)
        {
            SmartcardCommand command = new SmartcardCommand();
            command.SetCommandType(CommandType.Message_Info);
            command.Message = message;
            command.SerialNumber = payload.CardSerial;
            command.TransactionID = payload.TransactionID;
            return command;
        }

        /// <summary>
        /// maxDelta 3 gives "STAGE_MAXIMUM_INCREMENT:3", and a negative value keeps its minus sign.
        /// </summary>
        public static SmartcardCommand UpdateStageMaxBy(DataPayload payload, int maxDelta)
        {
            SmartcardCommand c = new SmartcardCommand();
            c.SetCommandType(CommandType.General);
            c.Message = "STAGE_MAXIMUM_INCREMENT:" + maxDelta.ToString();
            c.SerialNumber = payload.CardSerial;
            c.TransactionID = payload.TransactionID;
            return c;
        }

        /// <summary>
        /// newMax 10 gives "MAXIMUM_STAGES:10".
        /// </summary>
        public static SmartcardCommand UpdateStageMaxTo(DataPayload payload, int newMax)
        {
            SmartcardCommand c = new SmartcardCommand();
            c.SetCommandType(CommandType.General);
            c.Message = "MAXIMUM_STAGES:" + newMax.ToString();
            c.SerialNumber = payload.CardSerial;
            c.TransactionID = payload.TransactionID;
            return c;
        }

        /// <summary>
        /// Writes length bytes of data, from start, into block blockNo of dataStore, after a trace
        /// line; start and length must lie within data. APDUFactory.WriteDataBlock takes the block
        /// number before the store, while WriteFinalBlock takes the store first, so mind the
        /// argument order when editing either call.
        /// </summary>
        public static SmartcardCommand[] WriteDataBlock(DataPayload payload, byte[] data, int start, int length, byte blockNo, byte dataStore)
        {
            SmartcardCommand[] result = new SmartcardCommand[2];
            result[0] = TraceCommand(payload, "Writing block #" + blockNo.ToString());
            result[1] = new SmartcardCommand();
            result[1].APDU = APDUFactory.WriteDataBlock(blockNo, dataStore, SharedHelpers.ByteSubArray(data, start, length));
            result[1].SetCommandType(CommandType.Card_Access);
            result[1].Message = CommandMessages.MSG_WRITE_DATA_BLOCK;
            result[1].SerialNumber = payload.CardSerial;
            result[1].TransactionID = payload.TransactionID;
            return result;
        }

        public static SmartcardCommand WriteFinalBlock(DataPayload payload, byte dataStore, byte lastBlockID)
        {
            SmartcardCommand c = new SmartcardCommand();
            c.APDU = APDUFactory.WriteFinalBlock(dataStore, lastBlockID);
            c.SetCommandType(CommandType.Card_Access);
            c.Message = CommandMessages.MSG_WRITE_FINAL;
            c.SerialNumber = payload.CardSerial;
            c.TransactionID = payload.TransactionID;
            return c;
        }

        #region Authentication Related

        #region Public

        /// <summary>
        /// Returns two trace lines, then the APDUFactory.InitialiseUpdate command for keySetNo.
        /// When payload.IsT1 is set, that command is itself labelled MSG_AUTH_READ_CARD_CHALLENGE.
        /// Otherwise it is labelled MSG_HOST_CHALLENGE, and a following T0HostChallenge command
        /// carries that label instead. Either way, the command whose reply stage 2 reads is the one
        /// labelled MSG_AUTH_READ_CARD_CHALLENGE.
        /// </summary>
        public static SmartcardCommand[] AuthenticationStage1(DataPayload payload, byte keySetNo)
        {
            List<SmartcardCommand> c = new List<SmartcardCommand>();

            c.Add(TraceCommand(payload, "Authenticating with keyset #" + keySetNo.ToString()));
            c.Add(TraceCommand(payload, "Authenticating... Stage 1 of 3"));
            
            // Request Card Challenge For T0 card it becomes a series of requests
            SmartcardCommand c1 = new SmartcardCommand();
            c1.APDU = APDUFactory.InitialiseUpdate(payload, keySetNo);
            c1.SetCommandType(CommandType.Card_Access);
            c1.Message = payload.IsT1 ? CommandMessages.MSG_AUTH_READ_CARD_CHALLENGE : CommandMessages.MSG_HOST_CHALLENGE;
            c1.SerialNumber = payload.CardSerial;
            c1.TransactionID = payload.TransactionID;
            c.Add(c1);
            if (!payload.IsT1)
            {
                c1 = new SmartcardCommand();
                c1.APDU = APDUFactory.T0HostChallenge();
                c1.SetCommandType(CommandType.Card_Access);
                c1.Message = CommandMessages.MSG_AUTH_READ_CARD_CHALLENGE;
                c1.SerialNumber = payload.CardSerial;
                c1.TransactionID = payload.TransactionID;
                c.Add(c1);

            }
            return c.ToArray();
        }

        /// <summary>
        /// For the command labelled MSG_AUTH_READ_CARD_CHALLENGE, derives session keys from its
        /// reply, checks the card cryptogram, and builds the external authenticate carrying a host
        /// cryptogram and MAC. A failed check returns error commands that end the conversation and
        /// drops anything built so far. Any exception becomes error commands carrying its message,
        /// stack trace and source. With no such labelled command, the result is empty.
        /// </summary>
        public static SmartcardCommand[] AuthenticationStage2(DataPayload payload,
                                                              byte[] ksession,
                                                              byte[] kmac)
        {
            bool secureMessaging = false;
            List<SmartcardCommand> c = new List<SmartcardCommand>();
            try
            {
                foreach (SmartcardCommand c1 in payload.CommandList)
                {
                    if (!String.IsNullOrEmpty(c1.Message) && c1.Message.Equals(CommandMessages.MSG_AUTH_READ_CARD_CHALLENGE, StringComparison.OrdinalIgnoreCase))
                    {
                        // An unfinished challenge read ends the conversation; unlike the size
                        // check below, this leaves StageAt unchanged.
                        if (!c1.Done)
                            return ErrorCommands(payload, CommandMessages.ERR_READ_CHALLENGE);
                        // The fields copied below need 28 bytes, and StageAt is set to -1 before
                        // the error commands are returned.
                        if (c1.APDU.RXData.Length < 28)
                        {
                            payload.StageAt = -1;
                            return ErrorCommands(payload, CommandMessages.ERR_CHALLENGE_SIZE + " 28 bytes expected - " +
                                                            c1.APDU.RXData.Length.ToString() + " returned",
                                                        CommandMessages.ERR_FAIL_AUTH_2);
                        }
                        
                        // Reply layout by offset: bytes 0-9 go to cardRandom, 10-11 to divData,
                        // 12-13 to seqCount, 14-19 to cardChallenge and 20-27 to cardCrypto.
                        byte[] cardRandom = new byte[10];
                        byte[] divData = new byte[2];
                        byte[] seqCount = new byte[2];
                        byte[] cardChallenge = new byte[6];
                        byte[] cardCrypto = new byte[8];
                        Array.Copy(c1.APDU.RXData, cardRandom, 10);
                        Array.Copy(c1.APDU.RXData, 10, divData, 0, 2);
                        Array.Copy(c1.APDU.RXData, 12, seqCount, 0, 2);
                        Array.Copy(c1.APDU.RXData, 14, cardChallenge, 0, 6);
                        Array.Copy(c1.APDU.RXData, 20, cardCrypto, 0, 8);
                        
                        // The 16-byte derivation input is two constant bytes, the 2-byte sequence
                        // counter, then twelve zero bytes. The same input with its second byte
                        // changed from 0x82 to 0x01 is encrypted under kmac to derive the MAC key.
                        byte[] key = new byte[16];
                        key[0] = 0x01;
                        key[1] = 0x82;
                        Array.Copy(seqCount, 0, key, 2, 2);
                        for (int i=4; i<16; i++)
                            key[i] = 0;

                        // Encrypting under ksession gives the session encryption key. Its first 16
                        // bytes followed by its first 8 again form a 24-byte key, so halves K1 K2
                        // become K1 K2 K1; the MAC key below is widened the same way.
                        byte[] ksick = DES.TDESEncrypt(key, ksession);
                        byte[] kencsc = new byte[24];
                        Array.Copy(ksick, 0, kencsc, 0, 16);
                        Array.Copy(ksick, 0, kencsc, 16, 8);
                        key[1] = 0x01;
                        byte[] ksickmac = DES.TDESEncrypt(key, kmac);
                        byte[] kmacsc = new byte[24];
                        Array.Copy(ksickmac, 0, kmacsc, 0, 16);
                        Array.Copy(ksickmac, 0, kmacsc, 16, 8);

                        // The 24-byte input is the host challenge (8 bytes), the sequence counter
                        // (2), the card challenge (6), then 0x80 and seven zeros.
                        // payload.HostChallenge must hold at least 8 bytes.
                        byte[] checkCryptoData = new byte[24];
                        Array.Copy(payload.HostChallenge, 0, checkCryptoData, 0, 8);
                        Array.Copy(seqCount, 0, checkCryptoData, 8, 2);
                        Array.Copy(cardChallenge, 0, checkCryptoData, 10, 6);
                        byte[] pad1 = new byte[] { 0x80, 0, 0, 0, 0, 0, 0, 0 };
                        Array.Copy(pad1, 0, checkCryptoData, 16, 8);
                        checkCryptoData = DES.TDESEncrypt(checkCryptoData, kencsc);
                        // Only the last 8 bytes of the encrypted result are compared with the card
                        // cryptogram; any mismatch returns ERR_CRYPTO_FAIL and no authenticate
                        // command is built.
                        for (int i = 0; i < 8; i++)
                            if (cardCrypto[i] != checkCryptoData[i + 16])
                                return ErrorCommands(payload, CommandMessages.ERR_CRYPTO_FAIL);


                        // The host cryptogram uses the same inputs in a different order, counter
                        // and card challenge first, then host challenge, and takes the last 8
                        // encrypted bytes.
                        byte[] dataToEncrypt = new byte[24];
                        Array.Copy(seqCount, 0, dataToEncrypt, 0, 2);
                        Array.Copy(cardChallenge, 0, dataToEncrypt, 2, 6);
                        Array.Copy(payload.HostChallenge, 0, dataToEncrypt, 8, 8);
                        Array.Copy(pad1, 0, dataToEncrypt, 16, 8);
                        dataToEncrypt = DES.TDESEncrypt(dataToEncrypt, kencsc);
                        byte[] hostCrypto = new byte[8];
                        Array.Copy(dataToEncrypt, 16, hostCrypto, 0, 8);
                        // commandData serves only as MAC input. The APDU below is built field by
                        // field, so its header values must match bytes 0-4 here.
                        byte[] commandData = new byte[16];
                        /* new byte[] {0x84, INS_EXTERNAL_AUTHENTICATE, 0x03(secure)|0x01(plain), 0x00, 0x10,
                                * HostCrypto(8 bytes),
                                * 0x80, 0x00, 0x00} */
                        commandData[0] = 0x84;
                        commandData[1] = CommandInstructions.INS_EXTERNAL_AUTHENTICATE;
                        if (secureMessaging)
                            commandData[2] = 0x03;
                        else
                            commandData[2] = 0x01;
                        commandData[3] = 0x00;
                        commandData[4] = 0x10;
                        Array.Copy(hostCrypto, 0, commandData, 5, 8);
                        commandData[13] = 0x80;
                        commandData[14] = 0x00;
                        commandData[15] = 0x00;

                        // The MAC covers the 16 bytes of commandData in two 8-byte halves. The
                        // first half is DES encrypted under kmacsc, and that result is passed as
                        // the third argument when the second half is triple-DES encrypted, giving
                        // the 8-byte MAC.
                        byte[] mac1 = new byte[8];
                        Array.Copy(commandData, 0, mac1, 0, 8);
                        mac1 = DES.DESEncrypt(mac1, kmacsc);
                        byte[] mac2 = new byte[8];
                        Array.Copy(commandData, 8, mac2, 0, 8);

                        byte[] mac = DES.TDESEncrypt(mac2, kmacsc, mac1);

                        payload.PreviousMAC = mac;

                        // The 16 data bytes sent are the host cryptogram followed by the MAC,
                        // which is why LengthIn is 0x10 below.
                        byte[] command = new byte[] { hostCrypto[0], hostCrypto[1], hostCrypto[2], hostCrypto[3],
                                                        hostCrypto[4], hostCrypto[5], hostCrypto[6], hostCrypto[7],
                                                        mac[0], mac[1], mac[2], mac[3],
                                                        mac[4], mac[5], mac[6], mac[7]};


                        c.Add(TraceCommand(payload, "Authenticating... Stage 2 of 3"));

                        SmartcardCommand c2 = new SmartcardCommand();
                        c2.APDU = new APDUCommand();
                        c2.APDU.Class = 0x84;
                        c2.APDU.Instruction = CommandInstructions.INS_EXTERNAL_AUTHENTICATE;
                        if (secureMessaging)
                            c2.APDU.Parameter1 = 0x03;
                        else
                            c2.APDU.Parameter1 = 0x01;
                        c2.APDU.Parameter2 = 0x00;
                        c2.APDU.LengthIn = 0x10;
                        c2.APDU.LengthExpected = 0x00;
                        // A two-byte reply is expected, with ClientDataBase.CommandReturnOkay as
                        // the only value listed as positive.
                        c2.APDU.NumReturnBytes = 2;
                        c2.APDU.PositiveReturnValues = new byte[][] { ClientDataBase.CommandReturnOkay };
                        c2.APDU.TXData = command;
                        c2.SetCommandType(CommandType.Card_Access);
                        c2.Message = CommandMessages.MSG_AUTHENTICATION_EXT_AUTH;
                        c2.SerialNumber = payload.CardSerial;
                        c2.TransactionID = payload.TransactionID;
                        c.Add(c2);
                    }
                }
            }
            catch (Exception authException)
            {
                c.AddRange(ErrorCommands(payload, string.Format("AU2Error: msg[{0}] st[{1}] src[{2}]", authException.Message, authException.StackTrace, authException.Source)));
            }
            return c.ToArray();
        }

        /// <summary>
        /// Succeeds only if some finished command labelled MSG_AUTHENTICATION_EXT_AUTH passed
        /// SharedHelpers.WasCommandSuccessful; it then returns the stage trace and
        /// MSG_AUTHENTICATION_OKAY. Otherwise it returns an empty array, with no trace line, error
        /// or End_Conversation command.
        /// </summary>
        public static SmartcardCommand[] AuthenticationStage3(DataPayload payload)
        {
            List<SmartcardCommand> result = new List<SmartcardCommand>();
            bool authenticated = false;

            result.Add(TraceCommand(payload, "Authenticating... Stage 3 of 3"));
            foreach (SmartcardCommand c in payload.CommandList)
            {
                // A finished command with no Message, such as an unlabelled step, is not the
                // EXTERNAL AUTHENTICATE.
                if (c.Done &&
                    string.Equals(c.Message, CommandMessages.MSG_AUTHENTICATION_EXT_AUTH, StringComparison.OrdinalIgnoreCase) &&
                    SharedHelpers.WasCommandSuccessful(c))
                {
                    authenticated = true;
                }
            }
            if (authenticated)
            {
                result.Add(TraceCommand(payload, CommandMessages.MSG_AUTHENTICATION_OKAY));
                return result.ToArray();
            }
            else
                return new SmartcardCommand[0];
        }

        #endregion

        #endregion

        /// <summary>
        /// Uses the same label as RequestDataStoreSize, but the APDUFactory.GetDataStoreStatus
        /// overload that takes no maxBlocks.
        /// </summary>
        public static SmartcardCommand[] RequestDataStoreCount(DataPayload payload,
                                                                byte dataStore)
        {
            SmartcardCommand[] result = new SmartcardCommand[1];
            result[0] = new SmartcardCommand();
            result[0].APDU = APDUFactory.GetDataStoreStatus(dataStore, payload.IsT1);
            result[0].SetCommandType(CommandType.Card_Access);
            result[0].Message = CommandMessages.MSG_READ_DATA_STORE_SIZES + "_" + dataStore.ToString();
            result[0].SerialNumber = payload.CardSerial;
            result[0].TransactionID = payload.TransactionID;
            return result;
        }

        /// <summary>
        /// Scans every command and keeps the last finished, successful GETSTATUS whose Parameter2
        /// is 1, building DataStoreStatus from its Parameter1 and RXData. Earlier matches are
        /// overwritten, and null means none was found.
        /// </summary>
        public static DataStoreStatus GetDataStoreSummaryStatus(DataPayload payload)
        {
            DataStoreStatus result = null;
            foreach (SmartcardCommand c in payload.CommandList)
                if (c.GetCommandType() == CommandType.Card_Access && 
                    c.Done &&
                    c.APDU.Instruction == CommandInstructions.INS_DATASTORE_GETSTATUS &&
                    c.APDU.Parameter2 == 1 &&
                    SharedHelpers.WasCommandSuccessful(c))
                {
                    result = new DataStoreStatus(c.APDU.Parameter1, c.APDU.RXData);
                }
            return result;
        }

        /// <summary>
        /// A single card-access command from APDUFactory.GarbageCollect, labelled
        /// MSG_GARBAGE_COLLECT so its reply can be found in CommandList.
        /// </summary>
        public static SmartcardCommand[] GarbageCollect(DataPayload payload)
        {
            SmartcardCommand[] result = new SmartcardCommand[1];
            result[0] = new SmartcardCommand();
            result[0].APDU = APDUFactory.GarbageCollect();
            result[0].SetCommandType(CommandType.Card_Access);
            result[0].Message = CommandMessages.MSG_GARBAGE_COLLECT;
            result[0].SerialNumber = payload.CardSerial;
            result[0].TransactionID = payload.TransactionID;
            return result;
        }

        #endregion

    }
}
