using System;
using System.Collections.Generic;
using Connect.Core;
using Connect.Core.Devices;
using Connect.Core.Tag;
using Connect.Core.Windows.IO.Transport;
using Connect.Devices.MTIRU888Reader;
using Xunit;

namespace Connect.Tests.MTIRU888
{
    /// <summary>
    /// The reader as the runtime joins it (a project file naming it with a TCP transport, started
    /// by StartAsync) against stubs/MTIRU888Reader.
    /// </summary>
    public class MTIRU888ReaderTests : IDisposable
    {
        /// <summary>
        /// Both EPCs are 24 hex digits (12 bytes); they also key _seen, so the assertions rely on
        /// the tag identifier printing as the same uppercase hex.
        /// </summary>
        private const string Epc1 = "3074257BF7194E4000001A85";
        private const string Epc2 = "E20034120000000000000001";
        private readonly StandIn _standIn;
        private readonly ConnectCore _core = new ConnectCore();
        private readonly MTIRU888Reader _reader;
        /// <summary>
        /// Holds the last RSSI per EPC; a later report for the same EPC overwrites it. The reader's
        /// event thread writes it and the test thread reads it, which is why every access takes the
        /// lock.
        /// </summary>
        private readonly Dictionary<string, int> _seen = new Dictionary<string, int>();

        public MTIRU888ReaderTests()
        {
            var port = TestUtil.FreePort();
            _standIn = new StandIn("MTIRU888Reader", "--port " + port + " --tag " + Epc1 + ":70 --tag " + Epc2 + ":90");
            // This object only feeds the project file; the test works on the instance the runtime
            // registers, fetched two lines below.
            var configured = new MTIRU888Reader { Transport = new TCPTransport { Address = "127.0.0.1", Port = port } };
            // Wait blocks the constructor until StartAsync completes; the first test asserts
            // IsConnected straight away, so it relies on the connection being made by then.
            _core.StartAsync(ProjectFile.With(("Mti", configured)), null, false).Wait();
            _reader = (MTIRU888Reader)_core.DeviceService.DeviceInfos["Mti"].Device;
            // Tags reported before this subscription are not recorded; Seen depends on reports
            // that arrive after it.
            _reader.TagReported += (s, e) => { lock (_seen) _seen[e.Tag.Identifier.ToString()] = e.Quality.Rssi; };
        }

        public void Dispose()
        {
            _core.Stop();
            _standIn.Dispose();
        }

        private static ITag Tag(string epc, byte[] data = null)
        {
            // A null Data suits commands that carry no payload, such as Lock and Kill.
            return new DataModelTag { Identifier = new Epc(Convert.FromHexString(epc)), Data = data };
        }

        private bool Seen(string epc)
        {
            // Polls the dictionary under the lock and returns whatever TestUtil.WaitFor reports,
            // so a tag that never arrives gives false instead of hanging.
            return TestUtil.WaitFor(() => { lock (_seen) return _seen.ContainsKey(epc); });
        }

        [Fact]
        public void ConnectReadsTheDeviceInformationAndInventoryReportsTheTags()
        {
            Assert.True(_reader.IsConnected);
            Assert.Equal("1.2.3", _reader.DeviceVersion);
            // The static constant follows the version read at connect: "1.2.3" corresponds to
            // 10203, which is 1·10000 + 2·100 + 3.
            Assert.Equal(10203, MTIRU888Consts.Version);
            Assert.True(Seen(Epc1) && Seen(Epc2));
            Assert.Equal(70, _seen[Epc1]);
            Assert.Equal(90, _seen[Epc2]);

            // A reply that ends with its packet: the data is what follows the status byte.
            var type = typeof(MTIRU888Reader).Assembly.GetType("Connect.Devices.MTIRU888Reader.MTIRU888GetDeviceInformationResponse");
            // The eight bytes form a whole packet that ends where the reply ends, so
            // DeviceInformation must be the five bytes after the status byte at index 2.
            var reply = Activator.CreateInstance(type, new byte[] { 0x01, 8, 0x00, (byte)'R', (byte)'U', (byte)'8', (byte)'8', (byte)'8' });
            Assert.Equal("RU888"u8.ToArray(), (byte[])type.GetField("DeviceInformation").GetValue(reply));
        }

        [Fact]
        public void StoreWritesTheTagsUserMemory()
        {
            _reader.Store(Tag(Epc2, new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }));
            Assert.True(_standIn.WaitForLine(l => l.StartsWith("memory " + Epc2 + " bank 3 DEADBEEF0000")));
            // From version 10000 on the select carries no padding.
            Assert.Contains("request 33 0C" + Epc2, _standIn.Lines);
        }

        [Fact]
        public void LockAndKillAreAnsweredAndALockedBankRefusesWithTheModulesErrorText()
        {
            _reader.Lock(Tag(Epc1), new EpcLockSpec { Target = 4, Action = 2 });
            Assert.True(_standIn.WaitForLine(l => l == "lock " + Epc1 + " bank 3 action 2"));
            // The DeviceException must carry the module's error text, and not just a generic
            // failure.
            var error = Assert.Throws<DeviceException>(() => _reader.Store(Tag(Epc1, new byte[] { 1, 2 })));
            Assert.StartsWith("The specified memory location is locked", error.Message);

            _reader.Kill(Tag(Epc1), new byte[4]);
            Assert.True(_standIn.WaitForLine(l => l == "killed " + Epc1));
            // Once the tag is killed it no longer answers, so a second Kill fails with the
            // not-found message.
            error = Assert.Throws<DeviceException>(() => _reader.Kill(Tag(Epc1), new byte[4]));
            Assert.Equal("Trying to find certain tag has failed.", error.Message);
        }

        [Fact]
        public void RfPowerIsSetThroughThePowerLevelRequest()
        {
            _reader.RFPower = 25;
            Assert.True(_standIn.WaitForLine(l => l == "power 25"));
            Assert.Equal(25, _reader.RFPower);
            // 300 is refused with a DeviceException, and the earlier value of 25 has already been
            // confirmed.
            Assert.Throws<DeviceException>(() => _reader.RFPower = 300);
        }
    }
}
