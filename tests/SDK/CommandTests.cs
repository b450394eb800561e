using System;
using System.Collections.Generic;
using System.Linq;
using OBMETRO.SmartCard.Client;
using OBMETRO.SmartCard.Client.Plugins;
using Xunit;

namespace OBMETRO.Tests.SDK {
    public class CommandTests {
        internal static DataPayload Payload(bool isT1) {
            return new DataPayload { IsT1 = isT1, CardSerial = new byte[] { 1, 2, 3, 4 } };
        }

        static SmartcardCommand Answered(SmartcardCommand command, params byte[] rx) {
            command.APDU.RXData = rx;
            command.Done = true;
            return command;
        }

        [Fact]
        public void CardCommandListsCarryTheirApdusForEachProtocol() {
            DataPayload t1 = Payload(true), t0 = Payload(false);
            byte[] aid = { 0xA0, 0, 0, 0, 3 };
            SmartcardCommand[] select = CommandFactory.SelectApplet(t1, aid);
            Assert.Single(select);
            Assert.Equal(new byte[] { 0x00, 0xA4, 0x04, 0x00, 5 }, new[] { select[0].APDU.Class, select[0].APDU.Instruction, select[0].APDU.Parameter1, select[0].APDU.Parameter2, select[0].APDU.LengthIn });
            Assert.Equal(aid, select[0].APDU.TXData);
            Assert.Contains("\"CommandType\":\"Card_Access\"", Newtonsoft.Json.JsonConvert.SerializeObject(select[0]));   // as the server reads it
            Assert.Equal(t1.TransactionID, select[0].TransactionID);
            Assert.Equal(t1.CardSerial, select[0].SerialNumber);
            select = CommandFactory.SelectApplet(t0, aid);
            Assert.Equal(CommandInstructions.INS_READ_APPLET_NAME, select[1].APDU.Instruction);

            SmartcardCommand[] nameVersion = CommandFactory.SelectAppletNameVersion(t1, 7);
            Assert.Equal(new[] { 7, 2 }, nameVersion.Select(c => (int)c.APDU.LengthExpected));
            Assert.Equal(12, CommandFactory.RequestDataStoreSummary(t1, 3, 9)[0].APDU.LengthExpected);
            Assert.Equal(9, CommandFactory.RequestDataStoreSize(t1, 3, 9)[0].APDU.RXData.Length);
            Assert.Empty(CommandFactory.RequestDataStoreSize(t0, 3, 9)[0].APDU.RXData);
            Assert.Equal("READ_DATA_STORE_SIZES_3", CommandFactory.RequestDataStoreCount(t1, 3)[0].Message);

            SmartcardCommand[] reads = CommandFactory.ReadBlockData(t1, new List<ushort> { 0x0120, 0x0208 }, 5);
            Assert.Equal(CommandType.Message_Info, reads[0].GetCommandType());
            Assert.Equal(new[] { "READ_BLOCK_5_1", "READ_BLOCK_5_2" }, reads.Skip(1).Select(c => c.Message));
            Assert.Equal(new byte[] { 0x20, 0x08 }, reads.Skip(1).Select(c => c.APDU.LengthExpected).ToArray());
            Assert.Equal(CommandType.End_Conversation, CommandFactory.ReadBlockData(t1, null, 5).Last().GetCommandType());

            SmartcardCommand write = CommandFactory.WriteDataBlock(t1, new byte[] { 9, 8, 7, 6 }, 1, 2, 4, 5)[1];
            Assert.Equal(new byte[] { 8, 7 }, write.APDU.TXData);
            Assert.Equal(CommandInstructions.INS_WRITE_DATA_BLOCK, write.APDU.Instruction);
            Assert.Equal(CommandInstructions.INS_WRITE_FINAL, CommandFactory.WriteFinalBlock(t1, 5, 4).APDU.Instruction);
            Assert.Equal(CommandInstructions.INS_GARBAGE_COLLECT, CommandFactory.GarbageCollect(t1)[0].APDU.Instruction);
            Assert.Equal("MAXIMUM_STAGES:7", CommandFactory.UpdateStageMaxTo(t1, 7).Message);
            Assert.Equal("STAGE_MAXIMUM_INCREMENT:2", CommandFactory.UpdateStageMaxBy(t1, 2).Message);
            Assert.Equal(CommandType.Launch_URL, CommandFactory.OpenUrl(t1, "http://127.0.0.1/").GetCommandType());
        }

        [Fact]
        public void CplcCommandsComeFromTheRegisteredAtrsStoredRecords() {
            // T1: records after the ATR section; T0: four records at fixed offsets.
            byte[] atr = { 0x00, 0x00, 0x02, 0x81, 0x80, 0x00, 0x02 };
            byte[] record1 = { 0, 0, 0x00, 0xA4, 0x04, 0x00, 0x02, 0x00, 0x02, 0x90, 0x00, 0xA0, 0x01 };
            byte[] record2 = { 0, 0, 0x80, 0xCA, 0x9F, 0x7F, 0x00, 0x2D, 0x02, 0x90, 0x00 };
            SmartcardCommand[] t1 = CommandFactory.GetCPLCData(Payload(true), atr.Concat(record1).Concat(record2).ToArray());
            Assert.Equal(new[] { CommandMessages.MSG_SELECT_CARD_MANAGER, CommandMessages.MSG_GET_CPLC_RET }, t1.Skip(1).Select(c => c.Message));
            Assert.Equal(new byte[] { 0xA0, 0x01 }, t1[1].APDU.TXData);
            Assert.Equal(new byte[] { 0x90, 0x00 }, t1[1].APDU.PositiveReturnValues[0]);
            Assert.Equal(0x2D, t1[2].APDU.LengthExpected);

            byte[] t0Head = { 0x00, 0x00, 0x09, 0x80, 1, 2, 3, 4, 5, 6, 7, 8, 0x00, 0x04 };
            byte[] selectManager = { 0, 0, 0x00, 0xA4, 0x04, 0x00, 0x08, 0x00, 0x02, 0x90, 0x00, 0xA0, 0, 0, 0, 3, 0, 0, 0 };
            byte[] t0Atr = t0Head.Concat(selectManager).Concat(record2).Concat(record2).Concat(record2).ToArray();
            SmartcardCommand[] t0 = CommandFactory.GetCPLCData(Payload(false), t0Atr);
            Assert.Equal(5, t0.Length);
            Assert.Equal(8, t0[1].APDU.TXData.Length);
            Assert.Equal(0xCA, t0[4].APDU.Instruction);
        }

        [Fact]
        public void ReadDataIsExtractedAndJudgedByItsStatusWord() {
            DataPayload payload = Payload(true);
            List<ushort> blocks = new List<ushort> { 0x0103, 0x0204 };
            SmartcardCommand[] reads = CommandFactory.ReadBlockData(payload, blocks, 5);
            Answered(reads[1], 0x41, 0x42, 0x43, 0x44, 0x90, 0x00);   // 3 bytes wanted, 4 sent
            Answered(reads[2], 0x45, 0x46, 0x90, 0x00);               // 4 wanted, 2 sent
            SmartcardCommand summary = CommandFactory.RequestDataStoreSummary(payload, 5, 0)[0];
            Answered(summary, 10, 32, 1, 2, 3, 0, 0x01, 0x02, 0xAB, 0xCD, 0x00, 0x40, 0x90, 0x00);
            SmartcardCommand failed = Answered(CommandFactory.RequestDataStoreSummary(payload, 6, 0)[0], 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0x6A, 0x82);
            payload.CommandList = reads.Concat(new[] { summary, failed }).ToArray();

            Assert.Equal("ABCEF", CommandFactory.ExtractRXDataAsString(payload, 5, blocks));
            Assert.Equal(new[] { 4, 2 }, CommandFactory.ExtractRawRXData(payload, 5, blocks).Select(b => b.Length));
            Assert.True(SharedHelpers.WasCommandSuccessful(summary));
            Assert.False(SharedHelpers.WasCommandSuccessful(failed));
            DataStoreStatus status = CommandFactory.GetDataStoreSummaryStatus(payload);
            Assert.Equal(5, status.DataStore);
            Assert.Equal(10, status.BlockCount);
            Assert.Equal(32, status.BlockSize);
            Assert.True(status.IsClean);
            Assert.Equal(258, status.ReadCounter);
            Assert.Equal(0xABCD, status.Checksum);
            Assert.Equal(64, status.DataLength);
        }

        [Fact]
        public void EndingAConversationMarksErrorsFromTheirText() {
            DataPayload payload = Payload(true);
            SmartcardCommand[] done = CommandFactory.EndConversation(payload);
            Assert.Equal(new[] { CommandType.Launch_URL, CommandType.Message_Info, CommandType.End_Conversation }, done.Select(c => c.GetCommandType()).ToArray());
            SmartcardCommand[] failed = CommandFactory.EndConversation(payload, "Prefix " + CommandMessages.ERR_CRYPTO_FAIL);
            Assert.Equal(new[] { CommandType.Message_Error, CommandType.End_Conversation }, failed.Select(c => c.GetCommandType()).ToArray());
            Assert.Equal(CommandType.Message_Error, CommandFactory.EndConversation(payload, "plain", true)[0].GetCommandType());
            Assert.Equal(3, CommandFactory.ErrorCommands(payload, "one", "two").Length);
            Assert.True(CommandMessages.IsMessageAnError(CommandMessages.ERR_FAIL_AUTH_3.ToUpper()));
            Assert.False(CommandMessages.IsMessageAnError(CommandMessages.MSG_READING_DONE));
            Assert.False(CommandMessages.IsMessageAnError(null));
        }

        [Fact]
        public void SharedHelpersJoinCompareAndCutBytes() {
            Assert.Equal(new byte[] { 1, 2, 3 }, SharedHelpers.ByteArrayCombine(new byte[] { 1 }, new byte[0], new byte[] { 2, 3 }));
            Assert.True(SharedHelpers.ByteArrayCompare(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
            Assert.False(SharedHelpers.ByteArrayCompare(new byte[] { 1, 2 }, new byte[] { 1 }));
            Assert.False(SharedHelpers.ByteArrayCompare(null, new byte[0]));
            Assert.Equal(new byte[] { 3, 4 }, SharedHelpers.ByteSubArray(new byte[] { 1, 2, 3, 4 }, 2));
            Assert.Equal("A.b", SharedHelpers.ByteArrayToString(new byte[] { 0x41, 0x07, 0x62 }));
            Assert.Equal(new byte[] { 0xAB, 0x01 }, SharedHelpers.HexStringToByteArray("AB-01"));
            Assert.Equal(3000, SharedHelpers.DecodeInterval("3s"));
            Assert.True(SharedHelpers.IsT1(new byte[] { 0x81, 0x80 }));
            Assert.False(SharedHelpers.IsT1(new byte[] { 0x80, 0x80 }));
            string dump = SharedHelpers.DumpCommandsAndAPDUs(new[] { Answered(CommandFactory.SelectApplet(new DataPayload { CardSerial = new byte[] { 1, 2 }, IsT1 = true }, new byte[] { 0xA0 })[0], 0x90, 0x00) });
            Assert.StartsWith("[01-02] [", dump);
            Assert.Contains("[SELECT_APPLET] [Done] [C.00 I.A4 P.04 P.00 TX.[A0] RX.[9000]]", dump);
            Assert.True(SharedHelpers.IsProxyException(new System.Net.WebException("x", System.Net.WebExceptionStatus.ProxyNameResolutionFailure)));
            Assert.False(SharedHelpers.IsProxyException(new System.Net.WebException("x", System.Net.WebExceptionStatus.ConnectFailure)));
        }
    }
}
