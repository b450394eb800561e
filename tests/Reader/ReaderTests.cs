/*
 * Tests the PC/SC reader driver against two virtual readers. It covers finding readers, opening
 * and closing reader and card handles, and getting a card's ATR and serial through registered ATR
 * entries. It also covers sending and tracing APDUs in each ISO 7816 case and filling the
 * information panel. Each test makes its drivers through Started, which records them so Dispose
 * can initialise every one again at the end and close its cards. Registered, ReadSerial and the
 * two ATRs are shared with the online tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OBMETRO;
using OBMETRO.SmartCard.Client;
using ReaderPCSCNet;
using Xunit;

namespace OBMETRO.Tests.Reader {
    /// <summary>
    /// Against pcscd with vpcd: scripts/services.sh puts a T=1 card (serial 0102030405060708)
    /// in "Virtual PCD 00 00" and a T=0 card (serial 1112131415161718) in "Virtual PCD 00 01".
    /// </summary>
    [Collection("Card readers")]   // closing a card unpowers it for every other holder
    public class ReaderTests : IDisposable {
        /// <summary>
        /// These are the two cards' ATRs as GetCardCleanATR returns them.
        /// </summary>
        internal static readonly byte[] T1Clean = SharedHelpers.HexStringToByteArray("81804F0CA00000030603000300000000");
        internal static readonly byte[] T0Clean = SharedHelpers.HexStringToByteArray("8080318066B0840C016E0183009000");
        // A registered ATR: two bytes, the ATR's length, the ATR, a card count, then entries of
        // block start, block length, CLA INS P1 P2 Lc Le Lr, expected status, data.
        internal static byte[] Registered(byte[] clean, string entries) {
            // The card count is 0, so no other cards are named. For T1Clean, 16 bytes long, the
            // entry starts 00 00 10.
            return SharedHelpers.ByteArrayCombine(new byte[] { 0, 0, (byte)clean.Length }, clean, new byte[] { 0 }, SharedHelpers.HexStringToByteArray(entries));
        }
        /// <summary>
        /// Read against the layout above, the serial is an 8-byte block at offset 0x10 (16). That
        /// is where OnlineTests.Answer puts it, after 3 header bytes and 13 zero bytes.
        /// </summary>
        internal static readonly string ReadSerial = "1008 80CA9F7F002D02 9000".Replace(" ", "");

        readonly List<Driver> _drivers = new List<Driver>();
        // Each test's drivers close their cards as it ends, so that no driver's finalizer closes,
        // and so unpowers, a card under a later test.
        public void Dispose() { foreach (Driver driver in _drivers) driver.Initialise(); }

        /// <summary>
        /// ATRs are registered only after Initialise has succeeded.
        /// </summary>
        Driver Started(params byte[][] atrs) {
            Driver driver = new Driver();
            _drivers.Add(driver);
            Assert.True(driver.Initialise());
            driver.RegisterATRs(atrs);
            return driver;
        }

        [Fact]
        public void InitialiseFindsTheReadersWhichOpenAndCloseByHandle() {
            Driver driver = Started();
            Assert.Equal(2, driver.ReaderCount);
            ulong first = driver.OpenReader(0), second = driver.OpenReader(1);
            Assert.NotEqual(0ul, first);
            Assert.Equal("Virtual PCD 00 00", driver.GetReaderName(first));
            Assert.Equal("Virtual PCD 00 01", driver.GetReaderName(second));
            Assert.Equal(string.Empty, driver.GetReaderError(first));
            // Opening a reader that is already open returns the same handle.
            Assert.Equal(first, driver.OpenReader(0));
            Assert.True(driver.IsReaderHandle(first));
            // An index past the two readers yields 0, the failure value.
            Assert.Equal(0ul, driver.OpenReader(2));
            Assert.True(driver.CloseReader(first));
            Assert.False(driver.IsReaderHandle(first));
            Assert.Null(driver.GetReaderName(first));
            // After closing, the handle is unknown, so its name is null and a second close fails.
            Assert.False(driver.CloseReader(first));
            ulong card = driver.OpenCard(second);
            Assert.False(driver.IsReaderHandle(card));
            // A reopened reader gets a new handle, so closed handles are not reused.
            Assert.NotEqual(first, driver.OpenReader(0));
            // another driver goes on from the same handle counter
            new Driver();
            // Each OpenCard call gives a new handle, even for the same reader.
            Assert.NotEqual(driver.OpenCard(second), driver.OpenCard(second));
        }

        [Fact]
        public void InitialiseClosesTheCardsItHadOpen() {
            // Both drivers open the same T=0 card in reader 1.
            Driver other = Started(), driver = Started();
            ulong kept = other.OpenCard(other.OpenReader(1));
            driver.OpenCard(driver.OpenReader(1));
            Assert.Equal(T0Clean, other.GetCardCleanATR(kept));
            driver.Initialise();
            Assert.Empty(other.GetCardCleanATR(kept));   // the closing driver unpowered the card
        }

        [Fact]
        public void ACardGivesItsAtrsAndItsSerialThroughTheRegisteredCommands() {
            // the T0 card's entry names one other card, 3 bytes long, before its commands
            byte[] withOtherCard = SharedHelpers.ByteArrayCombine(new byte[] { 0, 0, (byte)T0Clean.Length }, T0Clean, SharedHelpers.HexStringToByteArray("0103AABBCC" + ReadSerial));
            Driver driver = Started(Registered(T1Clean, ReadSerial), withOtherCard);
            ulong reader = driver.OpenReader(0);
            ulong card = driver.OpenCard(reader, new byte[0]);
            Assert.NotEqual(0ul, card);
            Assert.Equal(SharedHelpers.HexStringToByteArray("3B8F8001804F0CA0000003060300030000000068"), driver.GetCardRawATR(card));
            Assert.Equal(T1Clean, driver.GetCardCleanATR(card));
            // The result is the 8-byte serial followed by the clean ATR.
            Assert.Equal(SharedHelpers.HexStringToByteArray("0102030405060708").Concat(T1Clean), driver.GetCardATRAndSerial(card));
            Assert.Equal(string.Empty, driver.GetCardError(card));

            ulong t0 = driver.OpenCard(driver.OpenReader(1));
            Assert.Equal(T0Clean, driver.GetCardCleanATR(t0));
            Assert.Equal(SharedHelpers.HexStringToByteArray("1112131415161718").Concat(T0Clean), driver.GetCardATRAndSerial(t0));

            Assert.True(driver.CloseCard(card));
            // A closed card handle gives an empty ATR, and a second close fails.
            Assert.Empty(driver.GetCardRawATR(card));
            Assert.False(driver.CloseCard(card));
        }

        [Fact]
        public void AnUnknownOrTerminatedCardSaysWhy() {
            Driver driver = Started(Registered(T0Clean, ReadSerial));
            ulong card = driver.OpenCard(driver.OpenReader(0));
            Assert.Empty(driver.GetCardATRAndSerial(card));
            // When no entry matches, the result is empty and the error names the card's clean ATR
            // in hex.
            Assert.Equal("No matched ATR [" + SharedHelpers.ByteArrayToHexString(T1Clean) + "]", driver.GetCardError(card));

            driver = Started(Registered(T1Clean, "0000 80EE000000000 2 9000".Replace(" ", "")));
            card = driver.OpenCard(driver.OpenReader(0));
            // The command returns 6D 00 instead of the expected status, so the serial part is 16
            // zero bytes and the error explains why.
            Assert.Equal(new byte[16].Concat(T1Clean), driver.GetCardATRAndSerial(card));
            Assert.Contains("6D 00 - return values indicate that the card is TERMINATED", driver.GetCardError(card));
        }

        [Fact]
        public void ApdusGoOutInEveryIsoCaseAndAreTraced() {
            Driver driver = Started();
            ulong t1 = driver.OpenCard(driver.OpenReader(0));
            Assert.Equal(string.Empty, driver.GetCardAPDUTrace(t1));
            byte[] aid = { 0xA0, 0, 0, 0, 3 };
            // The four sends cover the ISO cases in turn: no data and no Le, Le only, data only,
            // and data with Le.
            Assert.Equal(new byte[] { 0x90, 0x00 }, driver.SendAPDU(t1, 0x00, 0xA4, 0x04, 0x00, 0, 0, 2, new byte[0]));
            // Asking for 0x2D (45) bytes returns 45 plus the 2 status bytes, 47 in all.
            Assert.Equal(47, driver.SendAPDU(t1, 0x80, 0xCA, 0x9F, 0x7F, 0, 0x2D, 2, new byte[0]).Length);
            Assert.Equal(new byte[] { 0x90, 0x00 }, driver.SendAPDU(t1, 0x00, 0xA4, 0x04, 0x00, 5, 0, 2, aid));
            Assert.Equal(new byte[] { 0x90, 0x00 }, driver.SendAPDU(t1, 0x00, 0xA4, 0x04, 0x00, 5, 0x10, 2, aid));
            Assert.Equal(new byte[] { 0x6D, 0x00 }, driver.SendAPDU(t1, 0x00, 0xB0, 0x00, 0x00, 0, 0, 2, new byte[0]));
            Assert.Equal(5, driver.GetCardAPDUTraceCount(t1));
            // With no index, the trace gives the newest line only. Index 0 below gives the oldest.
            Assert.Equal("APDU CLA[00] INS[B0] P1[00] P2[00] Li[00] Le[00] Lr[02] TX[] RX[6D00]", driver.GetCardAPDUTrace(t1));
            Assert.Equal("APDU CLA[00] INS[A4] P1[04] P2[00] Li[00] Le[00] Lr[02] TX[] RX[9000]", driver.GetCardAPDUTraceLine(t1, 0));
            Assert.Equal(string.Empty, driver.GetCardAPDUTraceLine(t1, 5));
            // Asking for the last two lines returns them in the order they were sent, the Le 0x10
            // send before the last one.
            Assert.Equal(new[] { "Le[10]", "Le[00]" }, driver.GetCardAPDUTrace(t1, 2).Select(l => l.Split(' ')[6]));
            // Asking for more lines than exist returns all five.
            Assert.Equal(5, driver.GetCardAPDUTrace(t1, 9).Length);
            // An unknown handle gives an empty reply rather than an exception.
            Assert.Empty(driver.SendAPDU(12345, 0x00, 0xA4, 0x04, 0x00, 0, 0, 2, new byte[0]));

            ulong t0 = driver.OpenCard(driver.OpenReader(1));
            Assert.Equal(47, driver.SendAPDU(t0, 0x80, 0xCA, 0x9F, 0x7F, 0, 0x2D, 2, new byte[0]).Length);
            Assert.Equal(new byte[] { 0x90, 0x00 }, driver.SendAPDU(t0, 0x00, 0xA4, 0x04, 0x00, 5, 0, 2, aid));
            Assert.Equal(new byte[] { 0x6D, 0x00 }, driver.SendAPDU(t0, 0x00, 0xB0, 0x00, 0x00, 0, 0, 2, new byte[0]));
            // On the T=0 card, the case with both data and Le throws, while the other cases work.
            Assert.Throws<OBMETROException>(() => driver.SendAPDU(t0, 0x00, 0xA4, 0x04, 0x00, 5, 0x10, 2, aid));
        }

        [Fact]
        public void RegisteredAtrsSkipEmptiesAndDuplicatesAndShowInTheInformationPanel() {
            byte[] t1 = Registered(T1Clean, ReadSerial);
            // Empty and null entries are dropped, and so is the clone. As the clone is a separate
            // array, duplicates are matched by content.
            Driver driver = Started(t1, new byte[0], null, (byte[])t1.Clone(), Registered(T0Clean, ReadSerial));
            Assert.Equal(new[] { t1, Registered(T0Clean, ReadSerial) }, driver.GetRegisteredATRs());
            ulong open = driver.OpenReader(1);
            string[] texts = driver.Information.Controls.Cast<Control>().Select(c => c.Text).ToArray();
            // The count of 2 is taken after empty and duplicate entries have been dropped.
            Assert.Equal(new[] { "ReaderPCSCNet", "Version: " + typeof(Driver).Assembly.GetName().Version, "Readers Detected", "0 = Virtual PCD 00 00", "1 = Virtual PCD 00 01", "Registered ATRs: [2]" }, texts.Take(6));
            Assert.Equal(SharedHelpers.ByteArrayToHexString(T1Clean) + " [..O.............]", texts[6]);
            Assert.True(driver.IsReaderHandle(open));   // the panel leaves a caller's reader open
        }
    }
}
