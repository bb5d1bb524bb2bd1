/*
 * Tests the NurApi wrapper against a native stub library that a fresh NurApi instance loads on
 * each call to Create. Create writes a tag file with two tags (EPC, a second field, 32 hex digits
 * of user memory) and passes that file and a firmware version to the stub through environment
 * variables set with libc's setenv. Each test then calls wrapper methods and checks read-back
 * values, events and the error codes carried by NurApiException. UserMemoryStartsWith probes tag
 * memory by whether a singulated exchange finds a matching tag. The same temp file and the same
 * process-wide variables are rewritten on every Create.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NurApiDotNet;
using Xunit;

namespace Connect.Tests.NurApiTests
{
    /// <summary>
    /// NurApi against the native stand-in stubs/nurapi, a fresh simulated module per test with
    /// two tags.
    /// </summary>
    public class NurApiTests
    {
        /// <summary>
        /// These match the first field of the two lines Create writes to the tag file.
        /// </summary>
        private static readonly byte[] Epc1 = Convert.FromHexString("3074257BF7194E4000001A85");
        private static readonly byte[] Epc2 = Convert.FromHexString("E20034120000000000000001");

        /// <summary>
        /// Calls the C library's setenv, so the values land in the native process environment that
        /// the stub reads, not only in .NET's view of it.
        /// </summary>
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetNativeEnvironment(string name, string value, int overwrite);

        /// <summary>
        /// The version string defaults to "190"; the tests also pass "183" and "159" to get other
        /// native behaviour.
        /// </summary>
        private static NurApi Create(string version = "190")
        {
            var tags = Path.Combine(Path.GetTempPath(), "nurapi-tags.txt");
            // User memory is 32 hex digits (16 bytes): all '0' for the first tag, so its bytes are
            // 0x00, and all '1' for the second, so its bytes are 0x11. That is why a two-byte
            // write to Epc2 later leaves 0x11 as the third byte.
            File.WriteAllText(tags, "3074257BF7194E4000001A85 E2801105 " + new string('0', 32) + "\n" +
                                    "E20034120000000000000001 E2801106 " + new string('1', 32) + "\n");
            // The final argument of 1 replaces any values left by an earlier Create in the same
            // process.
            SetNativeEnvironment("NURAPI_STUB_TAGS", tags, 1);
            SetNativeEnvironment("NURAPI_STUB_VERSION", version, 1);
            // The variables are set before the constructor, so the new module is built from this
            // tag file and version.
            return new NurApi();
        }

        /// <summary>
        /// Whether some tag's user memory starts with the bytes: a singulated exchange finds it.
        /// </summary>
        private static bool UserMemoryStartsWith(NurApi api, byte[] data)
        {
            try
            {
                // data.Length * 8 turns the byte count into bits (3 bytes give 24). Success means
                // some tag, not a particular one, matched.
                api.CustomExchangeSingulated(0, false, 3, 0, data.Length * 8, data, 8, 8, 100, false, false, false, false, false, false, false, false, false, new byte[] { 1 });
                return true;
            }
            catch (NurApiException e) when (e.error == (int)ErrorCodes.NO_TAG)
            {
                return false;
            }
        }

        [Fact]
        public void ModuleSetupIsSetAndReadBack()
        {
            var api = Create();
            api.TxLevel = 7;
            api.InventoryQ = 6;
            Assert.Equal(7, api.TxLevel);
            Assert.Equal(6, api.InventoryQ);
            api.AntennaPower = new[] { 1, 2, 3, 4 };
            Assert.Equal(new[] { 1, 2, 3, 4 }, api.AntennaPower);
            api.PowerOffset = -2;
            Assert.Equal(-2, api.PowerOffset);
            api.AutotuneEnable = true;
            api.AutotuneThreshold = -30;
            Assert.True(api.AutotuneEnable);
            // Setting the threshold value leaves the threshold-enable flag off.
            Assert.False(api.AutotuneThresholdEnable);
            Assert.Equal(-30, api.AutotuneThreshold);
            api.ReadRssiFilter = new NurApi.RssiFilter { min = -80, max = -20 };
            Assert.Equal(-80, api.ReadRssiFilter.min);
            // Setting the read filter leaves the write filter at its zero default.
            Assert.Equal(0, api.WriteRssiFilter.min);
            api.EnabledAntennas = new List<int> { 0, 2 };
            Assert.Equal(new[] { 0, 2 }, api.EnabledAntennas);
            api.EnableTagPhaseInfo = true;
            // On a fresh module, turning on phase info leaves exactly 0x4000 in OpFlags.
            Assert.Equal(0x4000, api.OpFlags);
            // Out-of-range levels come back as INVALID_PARAMETER, and the message names the native
            // setup call that refused them.
            var error = Assert.Throws<NurApiException>(() => api.TxLevel = 30);
            Assert.Equal((int)ErrorCodes.INVALID_PARAMETER, error.error);
            Assert.Contains("NurApiSetModuleSetup", error.Message);
        }

        [Fact]
        public void CustomWritesChangeTheSelectedTagsMemory()
        {
            var api = Create();
            api.CustomWriteTagByEPC(0xE2, 8, 3, 2, 0, false, Epc2, 0, new byte[] { 0xCA, 0xFE });
            // The write covers only the first two bytes; the third stays 0x11 from the tag file.
            Assert.True(UserMemoryStartsWith(api, new byte[] { 0xCA, 0xFE, 0x11 }));
            api.CustomWriteSingulatedTag(0xE2, 8, 3, 2, 0, false, 1, 32, Epc1, 0, new byte[] { 0xBE, 0xEF });
            Assert.True(UserMemoryStartsWith(api, new byte[] { 0xBE, 0xEF, 0x00 }));
            // The result BE EF AB CD shows that only the buffer's last two bytes were written, and
            // that they landed after BE EF on the first tag.
            api.CustomWriteTag(0xE2, 8, 3, 2, 0, false, 1, new byte[] { 9, 9, 0xAB, 0xCD }, 2, 2);
            Assert.True(UserMemoryStartsWith(api, new byte[] { 0xBE, 0xEF, 0xAB, 0xCD }));
            // An EPC that matches neither tag gives NO_TAG.
            var error = Assert.Throws<NurApiException>(() => api.CustomWriteTagByEPC(0xE2, 8, 3, 2, 0, false, new byte[] { 1, 2 }, 0, new byte[] { 1, 2 }));
            Assert.Equal((int)ErrorCodes.NO_TAG, error.error);
        }

        [Fact]
        public void BlockWriteAndEraseChangeTheMemory()
        {
            var api = Create();
            api.BlockWriteByEPC(0, false, Epc1, 3, 0, new byte[] { 1, 2, 3, 4 }, 1);
            Assert.True(UserMemoryStartsWith(api, new byte[] { 1, 2, 3, 4 }));
            api.EraseTagByEPC(0, false, Epc1, 3, 0, 1);
            // The erase zeroes the first two bytes only: 1,2,3,4 becomes 0,0,3,4.
            Assert.True(UserMemoryStartsWith(api, new byte[] { 0, 0, 3, 4 }));
            api.BlockWriteSingulatedTag(0, false, 1, 32, Epc1, 3, 1, new byte[] { 7, 7 }, 1);
            // Address 1 puts the bytes at byte offset 2, so 0,0,3,4 becomes 0,0,7,7.
            Assert.True(UserMemoryStartsWith(api, new byte[] { 0, 0, 7, 7 }));
            api.BlockWriteTag(0, false, 3, 0, new byte[] { 5, 5 }, 1);
            Assert.True(UserMemoryStartsWith(api, new byte[] { 5, 5, 7, 7 }));
            // The same write is refused when only the final argument changes from 1 to 2.
            Assert.Throws<NurApiException>(() => api.BlockWriteTag(0, false, 3, 0, new byte[] { 5, 5 }, 2));
        }

        [Fact]
        public void CustomExchangeReturnsTheTagsAnswerAndTagErrors()
        {
            var api = Create();
            var answer = api.CustomExchange(0, false, 16, 16, 100, false, false, false, false, false, false, false, false, false, new byte[] { 0x0F, 0xF0 });
            // Error 0 in the answer means success; tagBytes holds what the tag returned.
            Assert.Equal(0, answer.error);
            Assert.Equal(new byte[] { 0xF0, 0x0F }, answer.tagBytes);
            // A tag-level error arrives in the answer's error field together with the tag's bytes,
            // and is not thrown.
            var tagError = api.CustomExchangeByEPC(0, false, Epc2, 8, 8, 100, false, false, false, false, false, false, false, false, false, new byte[] { 0xFF });
            Assert.Equal((int)ErrorCodes.G2_TAG_RESP, tagError.error);
            Assert.Equal(new byte[] { 0x00 }, tagError.tagBytes);
            Assert.Throws<NurApiException>(() => api.CustomExchange(0, false, 0, 8, 100, false, false, false, false, false, false, false, false, false, new byte[] { 1 }));
        }

        [Fact]
        public void EpcEnumerationRenumbersTheTagsOnceUntilStopped()
        {
            var api = Create();
            var changed = new List<NurApi.TagTrackingTag>();
            // Events are raised before StartEPCEnumeration returns, since the list is checked
            // without waiting.
            api.TagTrackingChangeEvent += (s, e) => changed.AddRange(e.changedTags);
            api.StartEPCEnumeration(new NurApi.EPCEnumInfo { antenna = 0, bitLength = 8, startValue = 0x40 });
            // The last EPC byte of each tag is renumbered upward from startValue: 0x40 for one
            // tag, 0x41 for the other.
            Assert.Equal(new byte[] { 0x40, 0x41 }, changed.Select(t => t.epc[t.epcLen - 1]).ToArray());
            // A second start while an enumeration is running gives NOT_READY.
            var error = Assert.Throws<NurApiException>(() => api.StartEPCEnumeration(new NurApi.EPCEnumInfo { bitLength = 8 }));
            Assert.Equal((int)ErrorCodes.NOT_READY, error.error);
            api.StopEPCEnumeration();
            // Once stopped, a further stop throws.
            Assert.Throws<NurApiException>(() => api.StopEPCEnumeration());
        }

        [Fact]
        public void PermalockIsReadBackAndNeedsANativeVersionFrom160()
        {
            var api = Create();
            api.BlockPermalockByEPC(0, false, Epc1, 3, 0, 2, new ushort[] { 0x8000, 0x0001 });
            // Reading three blocks gives the two written words plus 0 for the block that was never
            // locked.
            Assert.Equal(new ushort[] { 0x8000, 0x0001, 0 }, api.ReadPermalockByEPC(0, false, Epc1, 3, 0, 3));
            Assert.Equal(new ushort[] { 0, 0 }, api.ReadPermalockSingulated(0, false, 1, 32, Epc2.Length * 8, Epc2, 3, 0, 2));
            api.BlockPermalock(0, false, 3, 1, 1, new ushort[] { 0x0002 });
            // Block 1 already held 0x0001 on the first tag, and adding 0x0002 reads back as
            // 0x0003, so the lock bits accumulate.
            Assert.Equal(new ushort[] { 0x0003 }, api.ReadPermalock(0, false, 3, 1, 1));
            // An empty mask array is refused.
            Assert.Throws<NurApiException>(() => api.BlockPermalock(0, false, 3, 0, 1, new ushort[0]));
            // Version "159" makes permalock reads fail inside the wrapper with the fixed "Not
            // supported" message.
            var old = Create("159");
            Assert.Equal("Not supported by NurApi.dll", Assert.Throws<NurApiException>(() => old.ReadPermalock(0, false, 3, 0, 1)).Message);
        }

        [Theory]
        [InlineData("190")]
        [InlineData("183")]
        public void TagTrackingDeliversTheChangedTagsInTheNativeVersionsLayout(string version)
        {
            // Runs once per native version, so both change-event layouts must decode to the same
            // EPC, RSSI and counts.
            var api = Create(version);
            var changes = new List<NurApi.TagTrackingChangeEventArgs>();
            var scans = new List<NurApi.TagTrackingScanEventArgs>();
            api.TagTrackingChangeEvent += (s, e) => changes.Add(e);
            api.TagTrackingScanEvent += (s, e) => scans.Add(e);
            api.CustomWriteTagByEPC(0xE2, 8, 3, 2, 0, false, Epc2, 0, new byte[] { 1, 2 });
            // A single write must raise exactly one change event that lists exactly one tag.
            var tag = Assert.Single(Assert.Single(changes).changedTags);
            // The epc array can be longer than the EPC, so only epcLen bytes are compared.
            Assert.Equal(Epc2, tag.epc.Take(tag.epcLen).ToArray());
            Assert.Equal(-51, tag.rssi);
            // The scan event still counts both tags as visible, even though only one of them
            // changed.
            Assert.Equal(2, Assert.Single(scans).data.visibleTags);
            Assert.Equal(2, api.GetTagTrackingTags(0).Count);
        }

        [Fact]
        public void AccessoryImagerSensorsAndEvents()
        {
            var api = Create();
            var events = new List<AccessoryEventArgs>();
            var sensorChanges = new List<AccessorySensorChangedEventArgs>();
            var ranges = new List<AccessoryRangeDataEventArgs>();
            api.AccessoryEvent += (s, e) => events.Add(e);
            api.AccessorySensorChangedEvent += (s, e) => sensorChanges.Add(e);
            api.AccessoryRangeDataEvent += (s, e) => ranges.Add(e);

            api.AccImagerAim(true);
            Assert.Equal(AccessoryEventType.Imager, Assert.Single(events).type);
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("2D:TRIG"), api.AccImagerCmd(ImagerType.Imager2D, "TRIG"));
            api.AccImagerSaveConfig(ImagerType.Imager1D);

            var sensors = api.AccSensorEnumerate();
            // The stub enumerates sensors with sources 1 and 2.
            Assert.Equal(new byte[] { 1, 2 }, sensors.Select(c => c.source).ToArray());
            var config = api.AccSensorGetConfig(1);
            config.mode = 3;
            // SetConfig returns the configuration as applied, which a later GetConfig confirms.
            Assert.Equal(3, api.AccSensorSetConfig(config).mode);
            Assert.Equal(3, api.AccSensorGetConfig(1).mode);
            // By this point exactly one sensor-change event, for source 1, and one range event
            // have arrived.
            Assert.Equal(1, Assert.Single(sensorChanges).data.source);
            Assert.Equal(1234, Assert.Single(ranges).data.range);

            api.AccSensorSetFilter(1, new NurApi.AccessorySensorFilter { flags = 1, rangeLo = 10, rangeHi = 500 });
            Assert.Equal(500, api.AccSensorGetFilter(1).rangeHi);
            // GetValue returns a general value that must be cast to the range type; source 2 has
            // no value and gives INVALID_PARAMETER.
            Assert.Equal(1234, ((AccSensorRangeData)api.AccSensorGetValue(1)).range);
            Assert.Equal((int)ErrorCodes.INVALID_PARAMETER, Assert.Throws<NurApiException>(() => api.AccSensorGetValue(2)).error);
        }

        [Fact]
        public void ScanChannelsAndReflectedPower()
        {
            var api = Create();
            api.TxLevel = 2;
            var channels = api.ScanChannels(3);
            // The three channels are 600 kHz apart, starting at 865700 kHz.
            Assert.Equal(new[] { 865700, 866300, 866900 }, channels.Select(c => c.freq).ToArray());
            Assert.Equal(-92, channels[0].rssi);
            // Without an argument the frequency comes back as 866900, the same as the last scanned
            // channel; an explicit frequency is echoed back.
            Assert.Equal(866900u, api.GetReflectedPower().freqKhz);
            Assert.Equal(867500u, api.GetReflectedPower(867500).freqKhz);
            Assert.Equal(-20.3, api.GetReflectedPowerValue(866500));
            // 5 is refused as a frequency.
            Assert.Throws<NurApiException>(() => api.GetReflectedPower(5));
        }

        [Fact]
        public void ModeBootRestartAndCarrier()
        {
            var api = Create();
            Assert.Equal('A', api.GetMode());
            api.EnterBoot();
            // EnterBoot switches the mode letter to 'B', and ModuleRestart brings it back to 'A'.
            Assert.Equal('B', api.GetMode());
            api.ModuleRestart();
            Assert.Equal('A', api.GetMode());
            api.ContCarrier(new byte[] { 1 }, 1);
            // A second carrier start while one is running gives NOT_READY, and a second stop
            // throws.
            Assert.Equal((int)ErrorCodes.NOT_READY, Assert.Throws<NurApiException>(() => api.ContCarrier(new byte[] { 1 }, 1)).error);
            api.StopContCarrier();
            Assert.Throws<NurApiException>(() => api.StopContCarrier());
        }

        [Fact]
        public void CommTimeoutBaudRateInventoryPeriodAndGridAntennas()
        {
            var api = Create();
            api.CommTimeout = 10;
            Assert.Equal(10u, api.CommTimeout);
            // 10 is accepted as a timeout but 100 is refused.
            Assert.Throws<NurApiException>(() => api.CommTimeout = 100);
            api.BaudRate = 3;
            Assert.Equal(3, api.BaudRate);
            api.RealBaudRate = 230400;
            Assert.Equal(230400, api.RealBaudRate);
            // BaudRate takes an index, 3 here, while RealBaudRate takes the rate itself; index 9
            // is refused.
            Assert.Equal((int)ErrorCodes.INVALID_PARAMETER, Assert.Throws<NurApiException>(() => api.BaudRate = 9).error);
            api.PeriodSetupSave = 300;
            api.PeriodSetup = 100;
            Assert.Equal(100, api.PeriodSetup);
            api.ModuleRestart();
            // The saved period of 300 survives a restart, while the live value of 100 does not.
            Assert.Equal(300, api.PeriodSetup);
            api.EnabledGridAntennas = new List<int> { 1, 3 };
            Assert.Equal(new[] { 1, 3 }, api.EnabledGridAntennas);
            api.SetUseBlockWrite(true);
            Assert.True(api.GetUseBlockWrite());
            // Passes as long as it does not throw.
            api.DisableCustomReselect();
        }

        [Fact]
        public void ProgrammingReportsAFailedUpdate()
        {
            var api = Create();
            var listener = new StringListener();
            // The failure is reported through Trace, so a listener is attached for the duration of
            // the test.
            Trace.Listeners.Add(listener);
            try
            {
                api.StartProgramApp("/nonexistent/firmware.bin");
                // Programming runs in the background, so the failure text is polled for.
                Assert.True(TestUtil.WaitFor(() => listener.Text.Contains("Program failure")));
                // Retried until the API accepts a new program start, using this assembly's file as
                // a path that exists.
                Assert.True(TestUtil.WaitFor(() => { try { api.StartProgramApp(typeof(NurApi).Assembly.Location); return true; } catch (NurApiException) { return false; } }));
            }
            finally
            {
                // Trace.Listeners is process-wide, so the listener is removed even when an
                // assertion fails.
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void AnUncreatedApiRefusesAndNativeErrorsCarryFunctionAndCode()
        {
            // GetUninitializedObject skips the constructor; hApi is then set by reflection to the
            // invalid handle so that the not-created check is reached.
            var api = (NurApi)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(NurApi));
            typeof(NurApi).GetField("hApi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(api, NurApi.INVALID_HANDLE_VALUE);
            Assert.Equal("API not created", Assert.Throws<NurApiException>(() => api.GetMode()).Message);
            // Property getters apply the same check as methods.
            Assert.Equal("API not created", Assert.Throws<NurApiException>(() => api.TxLevel).Message);

            var created = Create();
            var error = Assert.Throws<NurApiException>(() => created.AccSensorGetConfig(9));
            Assert.Equal((int)ErrorCodes.INVALID_PARAMETER, error.error);
            // Native failures read "<function> failed with error <code>", and here the code 5
            // equals INVALID_PARAMETER's value.
            Assert.Equal("AccSensorGetConfig failed with error 5", error.Message);
        }

        /// <summary>
        /// Write and WriteLine can be called from another thread while Text is being polled, so
        /// every access locks the builder.
        /// </summary>
        private sealed class StringListener : TraceListener
        {
            private readonly System.Text.StringBuilder _text = new System.Text.StringBuilder();
            public string Text { get { lock (_text) return _text.ToString(); } }
            public override void Write(string message) { lock (_text) _text.Append(message); }
            public override void WriteLine(string message) { lock (_text) _text.AppendLine(message); }
        }
    }
}
