/*
 * Tests for the core runtime's start-up and its data model. Start-up must refuse each bad licence
 * before any device service exists. The tests also cover decoding and re-encoding an SGTIN-96 EPC,
 * the XML form of a time span, and loading a project file in the builder's format back into
 * devices and data models. The project XML is built by ProjectFile.With, rendered to text and
 * parsed again, so loading sees only what the text carries. The last test starts the runtime from
 * a sample config with no licence and checks that a reader that cannot connect does not stop
 * start-up.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;
using Connect.Core;
using Connect.Core.DataModel;
using Connect.Core.Devices;
using Connect.Core.IO.Transport;
using Connect.Core.Tag;
using Connect.Core.Windows.IO.Transport;
using Connect.Devices.RFEmbeddedPURReader;
using Connect.Licensing;
using Connect.Tools.Serialization;
using Xunit;

namespace Connect.Tests.Core
{
    public class LicenceTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the constructor rewrites this file from the
        /// project template before every test.
        /// </summary>
        private static readonly string Config = Path.Combine(AppContext.BaseDirectory, "licence-test-config.xml");

        public LicenceTests()
        {
            File.WriteAllText(Config, ConnectConsts.ProjectTemplate);
        }

        /// <summary>
        /// Writes the licence text to a temporary file, or deletes that file for null so the path
        /// names nothing. It then starts a core with that licence and asserts that no device
        /// service was loaded. It returns the innermost exception, so errors that arrive wrapped
        /// are checked by their root type and message.
        /// </summary>
        private static Exception StartWith(string licenceText)
        {
            var file = Path.GetTempFileName();
            // Path.GetTempFileName creates an empty file, so deleting it is what turns this into a
            // missing-file case.
            if (licenceText == null)
                File.Delete(file);
            else
                File.WriteAllText(file, licenceText);
            var core = new ConnectCore();
            var error = Record.Exception(() => core.Start(Config, file));
            Assert.Null(core.DeviceService);
            return error.GetBaseException();
        }

        [Fact]
        public void EveryLicenceIsRefusedAndNoServiceIsLoaded()
        {
            // The four cases are no file at all, a past expiry, a future expiry whose signature is
            // refused, and text that is not a licence.
            Assert.IsType<FileNotFoundException>(StartWith(null));
            // With the same signature, a past date gives the expiry message and a far-future date
            // gives the verification message.
            Assert.Contains("expired", StartWith("Licensee: ACME\nExpires: 2020-01-01\nSignature: c2ln\n").Message);
            Assert.Contains("cannot be verified", StartWith("Licensee: ACME\nExpires: 2099-01-01\nSignature: c2ln\n").Message);
            Assert.IsType<LicenseException>(StartWith("not a licence"));
        }
    }

    public class ModelTests
    {
        [Fact]
        public void Sgtin96DecodesItsFieldsAndEncodesThemBack()
        {
            // The 24 hex digits are 12 bytes, which is 96 bits. The serial 6789 is 0x1A85, which
            // shows in the last four digits.
            var epc = new Sgtin96("3074257BF7194E4000001A85");
            Assert.Equal(0x30, epc.Header);
            Assert.Equal(3, epc.Filter);
            Assert.Equal(5, epc.Partition);
            Assert.Equal("0614141", epc.CompanyPrefix);
            Assert.Equal("812345", epc.ItemReference);
            Assert.Equal(6789ul, epc.SerialNumber);
            Assert.Equal("3074257BF7194E4000001A85", epc.ToString());
            // 6790 is 0x1A86, so re-encoding changes only the last digit, from 5 to 6.
            epc.SerialNumber = 6790;
            Assert.Equal("3074257BF7194E4000001A86", epc.ToString());
            // The factory returns Sgtin96 for these bytes and falls back to plain Epc for the
            // two-byte buffer that starts with 0xE2.
            Assert.IsType<Sgtin96>(EpcFactoryService.GetInstance().CreateEpc(epc.Data));
            Assert.IsType<Epc>(EpcFactoryService.GetInstance().CreateEpc(new byte[] { 0xE2, 0x00 }));
        }

        [Fact]
        public void SerializableTimeSpanSurvivesAnXmlRoundTrip()
        {
            // The serialized text has no XML declaration and holds the span as 00:00:01.5000000,
            // which is 1500 ms.
            var xml = SerializationHelper.Serialize(new SerializableTimeSpan(TimeSpan.FromMilliseconds(1500)));
            Assert.DoesNotContain("<?xml", xml);
            Assert.Contains(">00:00:01.5000000<", xml);
            Assert.Equal(TimeSpan.FromMilliseconds(1500), SerializationHelper.Deserialize<SerializableTimeSpan>(xml).Value);
            // The implicit conversion from TimeSpan is used here, and ToString must give text that
            // TimeSpan.Parse reads back as 2 seconds.
            SerializableTimeSpan implicitly = TimeSpan.FromSeconds(2);
            Assert.Equal(TimeSpan.FromSeconds(2), TimeSpan.Parse(implicitly.ToString()));
        }

        [Fact]
        public void AProjectFileInTheBuildersFormatLoadsBackIntoTheSameDevicesAndModels()
        {
            // Non-default values (SleepTime 300, port 4001, the IPV4 policy, 57600 baud) show that
            // each property was written and then read back, not left at its default.
            var tcp = new RFEmbeddedPURReader { Name = "Tcp", SleepTime = 300, Transport = new TCPTransport("reader.local", 4001, EResolveAdressesPolicy.IPV4) };
            var serial = new RFEmbeddedPURReader { Name = "Serial", Transport = new RS232Transport("/dev/ttyUSB0", EBaudRate.Baud57600) };
            var project = ProjectFile.With(("Tcp", tcp), ("Serial", serial));
            var models = new DataModelService { DataModels = new List<DataModel> { new DataModel { Name = "M", Size = 32, Variables = new List<DataModelVariable> { new DataModelVariable { Name = "V" } } } } };
            // The data model service goes under the project root, where the XPath RootNode +
            // DataModelServiceNode finds it again.
            project.Add(XElement.Parse(SerializationHelper.Serialize(typeof(DataModelService), models)));
            var file = XDocument.Parse(project.ToString());

            var service = new DeviceService(false);
            // The device and transport types are resolved with an empty list of extra assemblies.
            service.LoadDeviceInfos(file.Root.Element("DeviceService").Element("Devices"), new List<System.Reflection.Assembly>());
            // The loaded devices come back in the order the file lists them.
            Assert.Equal(new[] { "Tcp", "Serial" }, service.DeviceInfos.Values.Select(d => d.Name).ToArray());
            var loadedTcp = (RFEmbeddedPURReader)service.DeviceInfos["Tcp"].Device;
            Assert.Equal(300, loadedTcp.SleepTime);
            var transport = Assert.IsType<TCPTransport>(loadedTcp.Transport);
            Assert.Equal("reader.local", transport.Address);
            Assert.Equal(4001, transport.Port);
            Assert.Equal(EResolveAdressesPolicy.IPV4, transport.ResolveAddressPolicy);
            var rs232 = Assert.IsType<RS232Transport>(service.DeviceInfos["Serial"].Device.Transport);
            Assert.Equal("/dev/ttyUSB0", rs232.PortName);
            Assert.Equal(EBaudRate.Baud57600, rs232.BaudRate);

            var node = file.Root.XPathSelectElement(ConnectConsts.RootNode + ConnectConsts.DataModelServiceNode);
            var loaded = SerializationHelper.Deserialize<DataModelService>(node.ToString());
            Assert.Equal("V", Assert.Single(Assert.Single(loaded.DataModels).Variables).Name);
            // A new DataModelService starts with an empty list, not null.
            Assert.Empty(new DataModelService().DataModels);
        }

        [Fact]
        public void StartAsyncLoadsTheDataModelsOfTheConfigWithoutALicence()
        {
            // Referencing the reader type makes sure its assembly is loaded before StartAsync
            // reads the config.
            Assert.NotNull(typeof(Connect.Devices.RFEmbeddedPURReader.RFEmbeddedPURReader));
            var config = XElement.Load(Path.Combine(AppContext.BaseDirectory, "sample-config.xml"));
            var core = new ConnectCore();
            // The config element is passed directly and the licence is null; Wait blocks until
            // start-up has finished.
            core.StartAsync(config, null, false).Wait();
            var model = Assert.Single(core.DataModelService.DataModels);
            Assert.Equal("Sample", model.Name);
            Assert.Equal("Serial", Assert.Single(model.Variables).Name);
            // Nothing listens on the sample's port here: the reader is created, fails to
            // connect, and the runtime goes on.
            var device = core.DeviceService.DeviceInfos["Reader1"].Device;
            Assert.Equal("Reader1", device.Name);
            Assert.False(((Connect.Core.Devices.AbstractDevice)device).IsConnected);
            // Stop ends the runtime started above.
            core.Stop();
        }
    }
}
