/*
 * Unit tests for the Connect.Tools helpers, with no device involved. BinaryToolsTests covers byte
 * and bit conversions, DataBuffer, CyclicBuffer and checksums, each checked against worked values.
 * ToolsRuntimeTests covers the blocking queue under several threads, the event helpers, text and
 * parsing helpers, standards lookups and log routing. The log and Trace tests change process-wide
 * state, which they restore or remove when they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Connect.Tools;
using Connect.Tools.Logging;
using Connect.Tools.Standards;
using Xunit;

namespace Connect.Tests.Tools
{
    public class BinaryToolsTests
    {
        [Fact]
        public void BinToolsReadsBothEndianessesAndTheTwoArgumentFormsAreBigEndian()
        {
            var data = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 };
            // Calls without an endianess argument read high byte first, so 12 34 gives 0x1234
            // while LSBFirst gives 0x3412.
            Assert.Equal(0x1234, BinTools.GetUInt16(data, 0));
            Assert.Equal(0x3412, BinTools.GetUInt16(data, 0, EEndianess.LSBFirst));
            // The 24-bit read takes three bytes: 0x123456.
            Assert.Equal(0x123456u, BinTools.GetUInt32From24Bit(data, 0));
            Assert.Equal(0x12345678u, BinTools.GetUInt32(data, 0));
            Assert.Equal(0x123456789ABCDEF0ul, BinTools.GetUInt64(data, 0));
            // FF FE read as a signed 16-bit value is -2.
            Assert.Equal(-2, BinTools.GetInt16(new byte[] { 0xFF, 0xFE }, 0));
            // Returns the start index of the first match (2 here), or -1 when there is none.
            Assert.Equal(2, BinTools.FindBytes(data, new byte[] { 0x56, 0x78 }));
            Assert.Equal(-1, BinTools.FindBytes(data, new byte[] { 0x56, 0x79 }));
            Assert.Equal("12 34", BinTools.GetHexString(data, 0, 2));
            // A binary-string round trip gives back the input when the reverse flag matches the
            // endianess: false with MSBFirst, true with LSBFirst.
            Assert.Equal(new byte[] { 0x01, 0x80 }, BinTools.GetBytesFromBinaryString(BinTools.GetBinaryString(new byte[] { 0x01, 0x80 }, false), EEndianess.MSBFirst));
            Assert.Equal(new byte[] { 0x01, 0x80 }, BinTools.GetBytesFromBinaryString(BinTools.GetBinaryString(new byte[] { 0x01, 0x80 }, true), EEndianess.LSBFirst));
            Assert.Equal(new byte[] { 0x0A, 0x1B }, BinTools.GetBytesFromHexString("0a1B"));
            // 0b1011_0110 with bits counted from the left: bits 2 to 4 are 1,1,0, which is 6.
            Assert.Equal(6ul, BinTools.GetUInt64Bits(new byte[] { 0b1011_0110 }, 2, 3));
            // 'A' is 65, which is 1000001 in 7 bits.
            Assert.Equal("1000001", BinTools.GetBinaryString("A", 7));
            // Read high byte first, the last two bytes 01 02 give 0x0102 = 258.
            Assert.Equal(258ul, ConvertUtil.ByteArrayToUInt64(new byte[] { 0, 0, 0, 0, 0, 0, 1, 2 }, EEndianess.MSBFirst));
            // The empty field between the two commas is skipped.
            Assert.Equal(new ushort[] { 1, 2 }, ConvertUtil.ArrayFromStringUnsigned("1,,2", new[] { ',' }));
            // 10·log10(2) ≈ 3.01 comes back as 3.
            Assert.Equal(3, ConvertUtil.MW2dB(2));
            Assert.Equal(2, ConvertUtil.cdBm2mW(ConvertUtil.MW2cdBm(2)));
        }

        [Fact]
        public void DataBufferWritesLowByteFirstUnderMSBFirstAndHighByteFirstOtherwise()
        {
            var msb = new DataBuffer();
            msb.AppendUInt16(0x1234);
            msb.AppendUInt32(0x11223344);
            msb.Append24Bit(0x0A0B0C);
            // With the default buffer each value is stored low byte first: 0x1234 becomes 34 12,
            // and the 24-bit value becomes 0C 0B 0A.
            Assert.Equal(new byte[] { 0x34, 0x12, 0x44, 0x33, 0x22, 0x11, 0x0C, 0x0B, 0x0A }, msb.Content);
            Assert.Equal(0x1234, msb.GetUInt16(0));
            Assert.Equal(0x11223344u, msb.GetUInt32(2));
            Assert.Equal(0x0A0B0Cu, msb.GetUInt24(6));

            var lsb = new DataBuffer(EEndianess.LSBFirst);
            lsb.AppendUInt16(0x1234);
            lsb.AppendByteArray(new byte[] { 1, 2, 3 });
            lsb.Append24Bit(0x0A0B0C);
            // Under LSBFirst values go high byte first and AppendByteArray reverses its input:
            // 1,2,3 is stored as 3,2,1.
            Assert.Equal(new byte[] { 0x12, 0x34, 3, 2, 1, 0x0A, 0x0B, 0x0C }, lsb.Content);
            Assert.Equal(0x1234, lsb.GetUInt16(0));
            Assert.Equal(0x0A0B0Cu, lsb.GetUInt24(5));
            // The buffer enumerates exactly its 8 used bytes.
            Assert.Equal(8, lsb.Cast<object>().Count());
            // The content holds no zero byte, so the search gives -1.
            Assert.Equal(-1, lsb.FindByte(0));

            var grown = new DataBuffer();
            // 300 appends force the buffer to grow.
            for (var i = 0; i < 300; i++)
                grown.AppendByte((byte)i);
            Assert.Equal(300, grown.Length);
            // 299 & 0xFF = 43, the low byte of the last counter value.
            Assert.Equal(299 & 0xFF, grown[299]);
            // The implicit conversion gives only the used bytes, 300 of them.
            byte[] asArray = grown;
            Assert.Equal(300, asArray.Length);
        }

        [Fact]
        public void CyclicBufferWrapsAroundAndKeepsTheLogicalOrder()
        {
            // Capacity 8. After appending 6 and removing 4, bytes 5 and 6 sit at positions 4–5.
            // The next append puts 7 and 8 at 6–7 and wraps 9 and 10 round to 0–1.
            var buffer = new CyclicBuffer("test", 8);
            buffer.Append(new byte[] { 1, 2, 3, 4, 5, 6 });
            buffer.RemoveFront(4);
            buffer.Append(new byte[] { 7, 8, 9, 10 });
            Assert.Equal(6, buffer.DataLength);
            Assert.Equal(new byte[] { 5, 6, 7, 8, 9, 10 }, buffer.GetBytes(0, 6));
            // Only 2 of the 8 slots are free, so appending 3 bytes must throw.
            Assert.ThrowsAny<Exception>(() => buffer.Append(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void EveryCrcTypeGivesItsCatalogueCheckValue()
        {
            // The expected CRC of "123456789" for each type, the usual check value for that
            // algorithm.
            var check = new Dictionary<CRCType, uint>
            {
                { CRCType.CRC_4_ITU, 0x7 }, { CRCType.CRC_5_EPC, 0x00 }, { CRCType.CRC_5_ITU, 0x07 },
                { CRCType.CRC_5_USB, 0x19 }, { CRCType.CRC_6_ITU, 0x06 }, { CRCType.CRC_7, 0x75 },
                { CRCType.CRC_8, 0xF4 }, { CRCType.CRC_8_I_CODE, 0x7E }, { CRCType.CRC_8_ITU, 0xA1 },
                { CRCType.CRC_8_MAXIM, 0xA1 }, { CRCType.CRC_10, 0x199 }, { CRCType.CRC_11, 0x5A3 },
                { CRCType.CRC_15, 0x059E }, { CRCType.ARC, 0xBB3D }, { CRCType.CRC_16_AUG_2_CCITT, 0x19CF },
                { CRCType.CRC_16_AUG_CCITT, 0xE5CC }, { CRCType.CRC_16_BUYPASS, 0xFEE8 },
                { CRCType.CRC_16_CCITT_FALSE, 0x29B1 }, { CRCType.CRC_16_DNP, 0xEA82 },
                { CRCType.CRC_16_EN_13757, 0xC2B7 }, { CRCType.CRC_16_I_CODE, 0xD64E },
                { CRCType.CRC_16_MAXIM, 0x44C2 }, { CRCType.CRC_16_MCRF4XX, 0x6F91 },
                { CRCType.CRC_16_RIELLO, 0x63D0 }, { CRCType.CRC_16_USB, 0xB4C8 }, { CRCType.KERMIT, 0x2189 },
                { CRCType.MODBUS, 0x4B37 }, { CRCType.X_25, 0x906E }, { CRCType.XMODEM, 0x31C3 },
                { CRCType.CRC_24, 0x21CF02 }, { CRCType.CRC_24_FLEXRAY_A, 0x7979BD },
                { CRCType.CRC_24_FLEXRAY_B, 0x1F23B8 }, { CRCType.CRC_32, 0xCBF43926 },
                { CRCType.CRC_32_BZIP2, 0xFC891918 }, { CRCType.CRC_32C, 0xE3069283 },
                { CRCType.CRC_32D, 0x87315576 }, { CRCType.CRC_32_MPEG_2, 0x0376E6E7 },
                { CRCType.CRC_32_POSIX, 0x765E7680 }, { CRCType.CRC_32Q, 0x3010BF7F },
                { CRCType.JAMCRC, 0x340BC6D9 }, { CRCType.XFER, 0xBD0BE338 }, { CRCType.TST, 0x31C3 },
            };
            var data = Encoding.ASCII.GetBytes("123456789");
            // Every enum member needs a row in the parameter table, so a new type without
            // parameters fails here.
            Assert.Equal(Enum.GetValues(typeof(CRCType)).Length, CRCTables.parameters.Length);
            foreach (CRCType type in Enum.GetValues(typeof(CRCType)))
                Assert.True(check[type] == CRCUtil.CalculateCRC(type, data), type.ToString());
            // Offset 1 with length 9 skips the leading 'x', so the result is CRC-32's check value
            // again.
            Assert.Equal(0xCBF43926u, CRCUtil.CalculateCRC(CRCType.CRC_32, Encoding.ASCII.GetBytes("x123456789"), 1, 9));
        }

        [Fact]
        public void SumAndBccChecksums()
        {
            // The sum is taken modulo 256: 0xFF + 0x02 = 0x101, which gives 0x01.
            Assert.Equal(0x01, CRCUtil.CalculateSum(new byte[] { 0xFF, 0x02 }));
            var bcc = CRCUtil.CalculateBCC(new byte[] { 0x52, 0x46, 0x45 }, 0);
            Assert.Equal(0x52 ^ 0x46 ^ 0x45, bcc);
            Assert.True(CRCUtil.VerifyBCC(new byte[] { 0x52, 0x46, 0x45 }, 0, bcc));
            // Polynomial 0xA001 with start value 0xFFFF gives the same result as the MODBUS entry,
            // 0x4B37.
            Assert.Equal(0x4B37, CRCUtil.CalculateCRC16(Encoding.ASCII.GetBytes("123456789"), 0xA001, 0xFFFF));
        }
    }

    public class ToolsRuntimeTests
    {
        [Fact]
        public void BlockingQueueDequeueWaitsForAnItemAndTimesOutWithDefault()
        {
            var queue = new GenericBlockingQueue<string>("q");
            // On timeout Dequeue returns the type's default value, null for string.
            Assert.Null(queue.Dequeue(50));
            new Thread(() => { Thread.Sleep(100); queue.Enqueue("item"); }).Start();
            Assert.Equal("item", queue.Dequeue(2000));
            Assert.Equal(0, queue.Count);
        }

        /// <summary>
        /// Each consumer dequeues once with a 3000 ms timeout. The 200 ms sleep lets them block
        /// before act runs, and a consumer that times out adds the default value 0. The results are
        /// sorted so the order of the threads does not matter.
        /// </summary>
        private static List<int> Consume(GenericBlockingQueue<int> queue, int consumers, Action act)
        {
            var got = new List<int>();
            var threads = Enumerable.Range(0, consumers).Select(_ => new Thread(() => { var v = queue.Dequeue(3000); lock (got) got.Add(v); })).ToList();
            threads.ForEach(t => t.Start());
            Thread.Sleep(200);
            act();
            threads.ForEach(t => t.Join());
            got.Sort();
            return got;
        }

        [Fact]
        public void BlockingQueueWakesEveryWaiterItOwesAndLosesNoItem()
        {
            var queue = new GenericBlockingQueue<int>("q");
            Thread peeker = null;
            // The peeker waits in Peek for up to 1000 ms, and the 100 ms sleep lets it block
            // first.
            Action startPeeker = () => { peeker = new Thread(() => queue.Peek(1000)); peeker.Start(); Thread.Sleep(100); };
            // A waiter in Peek that takes the signal passes it on to the waiter in Dequeue.
            startPeeker();
            Assert.Equal(new[] { 1 }, Consume(queue, 1, () => queue.Enqueue(1)));
            peeker.Join();
            // Clear does not forget a waiter.
            Assert.Equal(new[] { 3 }, Consume(queue, 1, () => { queue.Clear(); queue.Enqueue(3); }));
            // The soft abort releases one waiter with the default; the other still gets the next item.
            Assert.Equal(new[] { 0, 4 }, Consume(queue, 2, () => { queue.SignalAndAbortWaiters(); Thread.Sleep(200); queue.Enqueue(4); }));
            // An item that is there when the soft abort wakes a waiter is returned or stays queued.
            startPeeker();
            var got = Consume(queue, 1, () => { queue.Enqueue(5); queue.SignalAndAbortWaiters(); });
            peeker.Join();
            // Dequeue(0) does not wait, so it only picks up a 5 that is still queued.
            Assert.True(got.Contains(5) || queue.Dequeue(0) == 5);
        }

        [Fact]
        public void SyncEventCallsEverySubscriberAndSwallowsTheirExceptions()
        {
            var calls = 0;
            EventHandler<EventArgs> handler = (s, e) => calls++;
            // The second handler throws, but the third must still run.
            handler += (s, e) => throw new InvalidOperationException();
            handler += (s, e) => calls++;
            EventsHelper.SyncEvent(this, handler, EventArgs.Empty);
            // A count of 2 shows that the first and third handlers ran despite the exception.
            Assert.Equal(2, calls);

            var done = new ManualResetEventSlim();
            // The handler runs on another thread, so the test waits up to 2 seconds for the
            // signal.
            EventsHelper.AsyncEvent(this, (EventHandler<EventArgs>)((s, e) => done.Set()), EventArgs.Empty);
            Assert.True(done.Wait(2000));
        }

        [Fact]
        public void TextHelpersAndParsing()
        {
            // 5 in 4 bits is "0101"; with the first flag true, the order flips to "1010".
            Assert.Equal("0101", StringUtil.GetBitString(5, 4, false, false, false));
            Assert.Equal("1010", TextUtils.GetBitString(5, 4, true, false, false));
            // Two spaces for the offset, then two marker characters.
            Assert.Equal("  ^^", TextUtils.BuildTextMarker(2, 2, '^'));
            Assert.True(ParseAssistant.TryParse("255", out byte b) && b == 255);
            // 256 does not fit in a byte, so parsing fails.
            Assert.False(ParseAssistant.TryParse("256", out byte _));
            Assert.True(ParseAssistant.TryParse("true", out bool flag) && flag);
        }

        [Fact]
        public void StandardsLookups()
        {
            Assert.Equal("FR", ISO3166.GetCountry(250).ISO3166Alpha_2);
            Assert.Null(ISO3166.GetCountry(999));
            // Name lookup matches case-sensitively: "france" gives 0, which means not found.
            Assert.Equal(250, ISO3166.GetCountryCode("France"));
            Assert.Equal(0, ISO3166.GetCountryCode("france"));

            Assert.Equal(EETSIChannel.Channel4MainFrequency, ETSIFrequency.ToETSIChannel(865700));
            // A frequency 1 kHz off any channel maps to Unknown.
            Assert.Equal(EETSIChannel.Unknown, ETSIFrequency.ToETSIChannel(865701));
            Assert.Equal(865700u, new ETSIFrequency(EETSIChannel.Channel4MainFrequency).Frequency);

            // The raw value is in hundredths: -6550 becomes -65.5.
            Assert.Equal(-65.5, new RSSI(-6550).RSSIValueInDBM);
            Assert.Equal(-1e8, RSSI.ToRAWRSSI(-8000), 0);
            Assert.Equal(180, new Phase(Math.PI, EPhaseType.Rad).PhaseValueDegree, 6);
            // Equality compares the phase across units: 90 degrees equals π/2 radians.
            Assert.Equal(new Phase(90, EPhaseType.Degree), new Phase(Math.PI / 2, EPhaseType.Rad));
            Assert.False(new Phase(90, EPhaseType.Degree).Equals(null));
            // Equals returns false for null and for a value that is not a Phase.
            Assert.False(new Phase(90, EPhaseType.Degree).Equals(90.0));
            // 865.7 MHz comes back as 866 in FrequencyInt.
            Assert.Equal(866u, new Frequency(865.7, EFrequencyUnit.MHz, EFrequencyType.UHF).FrequencyInt);
        }

        [Fact]
        public void LogManagerPassesEntriesAtOrAboveItsLevelToEveryAppender()
        {
            var appender = new DebugLogAppender();
            var seen = new List<LogEntry>();
            appender.LogEventHandler += (s, e) => { lock (seen) seen.Add(e.LogEntry); };
            // The appender is registered globally and the call initializes it. Entries from other
            // code can reach it too, which is why they are filtered by prefix below.
            LogManager.AddLogAppender(appender);
            Assert.True(appender.Initialized);

            var log = LogManager.GetLogger(typeof(ToolsRuntimeTests));
            var previous = LogManager.LogLevel;
            try
            {
                // At WARN the Info entry is dropped and the Error entry passes; the finally block
                // puts the previous level back for other tests.
                LogManager.LogLevel = ELogLevel.WARN;
                log.Info("routing-test below");
                log.Error("routing-test above", new Exception("boom"));
            }
            finally
            {
                LogManager.LogLevel = previous;
            }
            LogEntry[] mine;
            lock (seen)
                mine = seen.FindAll(e => e.Message != null && e.Message.StartsWith("routing-test")).ToArray();
            var entry = Assert.Single(mine);
            Assert.Equal(ELogLevel.ERROR, entry.LogLevel);
            // TypeName holds the short name of the type given to GetLogger.
            Assert.Equal("ToolsRuntimeTests", entry.TypeName);
            Assert.Equal("boom", entry.Exception.Message);

            // The debug appender writes the entry's message, not just its exception.
            var text = new System.IO.StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(text);
            System.Diagnostics.Trace.Listeners.Add(listener);
            // The message goes through Trace, so the attached text listener captures it.
            appender.AddLogLine(new LogEntry(DateTime.Now, ELogLevel.INFO, "T", "debug-appender-line", null, null));
            System.Diagnostics.Trace.Listeners.Remove(listener);
            listener.Flush();
            Assert.Contains("debug-appender-line", text.ToString());
        }
    }
}
