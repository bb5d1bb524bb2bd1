/*
 * Opens a USB HID device for the transport layer. The Windows SetupAPI enumerates present HID
 * interfaces, each interface path is matched against the vendor/product pairs parsed from
 * VendorsAndProducts, and the first match is opened exclusively. The report lengths come from the
 * device's HID capabilities, the handle is wrapped in an asynchronous FileStream exposed as
 * TransportStream, and a stream receiver is built on that stream for StartReading and StopReading,
 * while Write sends reports straight to the raw handle. A static list of claimed paths, guarded by
 * a static lock, keeps instances in one process from opening the same device until Disconnect
 * releases it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using Connect.Core.Devices;
using Connect.Core.Devices.Configuration;
using Connect.Core.Devices.Events;
using Connect.Core.IO;
using Connect.Core.IO.StreamReceiver;
using Connect.Core.IO.Transport;
using Connect.Core.Windows.IO.StreamReceiver;
using Connect.Tools;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace Connect.Core.Windows.IO.Transport
{
    /// <summary>
    /// MEF export, so a container offering ITransport builds this class through its public
    /// parameterless constructor.
    /// </summary>
    [Export(typeof (ITransport))]
    public class HIDTransport : NativeHIDMethods, ITransport, IDisposable
    {
        const string TransportName = "USB HID Transport";
        /// <summary>
        /// The Size value given to the interface-detail structure in GetDevicePath's second
        /// SetupAPI call: 8 in a 64-bit process, 5 in a 32-bit one.
        /// </summary>
        private static int _deviceDetailSize = (IntPtr.Size == 8 ? 8 : 5);

        private ILog _logger = LogManager.GetLogger(typeof (HIDTransport));
        private string _devicePath;
        private string _vendorsAndProducts;
        /// <summary>
        /// Write sends output reports through this handle, while the FileStream built on the same
        /// handle serves reads. It is reset to IntPtr.Zero when opening fails.
        /// </summary>
        private IntPtr _usbHandle;

        private List<ProductInfo> _products = new List<ProductInfo>();
        private Stream _fileStream;
        private IStreamReceiver _streamReceiver;

        /// <summary>
        /// Paths claimed by any instance in the process. Because the list is static, Connect and
        /// Disconnect read and change it only under _syncLock.
        /// </summary>
        private static List<string> _alreadyConnectedDevices = new List<string>();
        private static readonly object _syncLock = new object();

        private EStreamReceiverType _streamReceiverType = EStreamReceiverType.SynchronousStreamReceiver;
        /// <summary>
        /// Milliseconds, read and written through ReceiveTimeout.
        /// </summary>
        private int _receiveTimeout = 5000;

        public HIDTransport()
        {
            // The field is assigned directly rather than through the property, so _products stays
            // empty, because parsing an empty string would throw.
            _vendorsAndProducts = "";
            ProhibitSpecificPaths = false;
        }

        [DeviceProperty(Visibility = DevicePropertyVisibility.Advanced)]
        [XmlIgnore]
        public bool ProhibitSpecificPaths { get; set; }

        public event EventHandler<DeviceGuidReceivedEventArgs> DeviceGUIDReceived;

        #region IHIDTransport members

        /// <summary>
        /// Set from the device capabilities in Initialize and zero until a device has been opened.
        /// It also sizes the FileStream buffer.
        /// </summary>
        [DeviceProperty(Visibility = DevicePropertyVisibility.Advanced)]
        [XmlIgnore]
        public int InputReportLength { get; private set; }

        /// <summary>
        /// Fixes the size of every report buffer that Write sends.
        /// </summary>
        [DeviceProperty(Visibility = DevicePropertyVisibility.Advanced)]
        [XmlIgnore]
        public int OutputReportLength { get; private set; }

        /// <summary>
        /// Splits on ';', trims each entry and drops empty ones, then reads each entry as
        /// vendor_product with an optional description after the first space; ProductInfo parses
        /// both ids as hex. Example: "0abc_12 Board A;0def_0034" gives vendor 0abc, product 12,
        /// description "Board A", then vendor 0def, product 0034 with the default description. No
        /// entries, a missing '_', a space before the '_', bad hex or null input all surface as one
        /// ArgumentException wrapping the cause, and the whole list is rejected.
        /// </summary>
        private List<ProductInfo> parseProducts(string productList)
        {
            List<ProductInfo> products = new List<ProductInfo>();

            try
            {
                string[] prodArray = productList.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
                if (prodArray.Length == 0)
                {
                    throw new ArgumentException(
                        "This string has to be in the format vendorId_productId[ description]");
                }
                foreach (string prod in prodArray)
                {
                    int numIndex = prod.IndexOf('_');
                    if (numIndex < 0)
                    {
                        throw new ArgumentException(
                            "This string has to be in the format vendorId_productId[ description]");
                    }
                    string vendorHex = prod.Substring(0, numIndex);
                    string productHex = "";
                    // The first space ends the product id and starts the description; without a
                    // space, the rest of the entry is the product id.
                    int descrIndex = prod.IndexOf(' ');
                    if (descrIndex < 0)
                    {
                        productHex = prod.Substring(numIndex + 1, prod.Length - numIndex - 1);
                    }
                    else
                    {
                        productHex = prod.Substring(numIndex + 1, descrIndex - numIndex - 1);
                    }

                    string description = "no description available";
                    if (descrIndex > 0)
                    {
                        description = prod.Substring(descrIndex + 1, prod.Length - descrIndex - 1);
                    }

                    products.Add(new ProductInfo(vendorHex, productHex, description));
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException("Exception during parsing of products:", e);
            }
            return products;
        }

        #endregion

        /// <summary>
        /// The getter returns SynchronousStreamReceiver whatever the setter stored, and Initialize
        /// reads this property, so each connection gets a synchronous receiver.
        /// </summary>
        [DeviceProperty(Visibility = DevicePropertyVisibility.Advanced)]
        public EStreamReceiverType StreamReceiverType
        {
            get { return EStreamReceiverType.SynchronousStreamReceiver; }
            set
            {
                _streamReceiverType = value;
            }
        }

        [DeviceProperty("Vendors And Products", "General", "", "", DevicePropertyVisibility.Default)]
        public string VendorsAndProducts
        {
            get
            {
                return _vendorsAndProducts;
            }
            set
            {
                // The raw string is stored before parsing. If parsing throws, the property reports
                // the new string while _products keeps the previous list.
                _vendorsAndProducts = value;
                _products = parseProducts(value);
            }
        }

        public void Connect()
        {
            // With ProhibitSpecificPaths set, this overload opens nothing and raises no error, so
            // IsConnected stays false.
            if (ProhibitSpecificPaths)
                return;

            string resolvedPath;
            Connect(new List<string>(), out resolvedPath);
        }

        /// <summary>
        /// Runs entirely under the static lock, so enumerations and claims by different instances
        /// cannot interleave. A path is skipped when it cannot be read, is listed in
        /// disallowedPaths, or is already claimed. The first path that contains any product's
        /// search string is opened, claimed, reported through DeviceGUIDReceived and returned in
        /// resolvedPath.
        /// </summary>
        public void Connect(List<string> disallowedPaths, out string resolvedPath)
        {
			lock (_syncLock)
			{
                Guid guid = HIDGuid;
                bool done = false;
                resolvedPath = "";

                //Obtain a handle to the device information set:
                IntPtr hInfoSet =
                    SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, DiGetClassFlags.DIGCF_DEVICEINTERFACE |
                                                                     DiGetClassFlags.DIGCF_PRESENT);

                try
                {
                    var oInterface = new DeviceInterfaceData();
                    oInterface.Size = Marshal.SizeOf(oInterface);

                    // The loop ends on the first successful open, or when
                    // SetupDiEnumDeviceInterfaces finds no more interfaces.
                    for (int deviceNumber = 0; SetupDiEnumDeviceInterfaces(hInfoSet, 0, ref guid, (uint)deviceNumber, ref oInterface) && !done; deviceNumber++)
                    {
                        // Overwritten for each candidate; the finally block clears it when no
                        // device was opened.
                        _devicePath = GetDevicePath(hInfoSet, ref oInterface);
                        if (_devicePath == null)
                            continue; // the path of this interface could not be read
                        if (disallowedPaths != null && disallowedPaths.Contains(_devicePath))
                            continue; // try to find another device

                        if (_products != null && _products.Count > 0)
                        {
                            foreach (ProductInfo p in _products)
                            {
                                // After a match the path is already in the list, so the remaining
                                // products skip it instead of opening the device again.
                                if (_alreadyConnectedDevices.Contains(_devicePath))
                                    continue;

                                // Case-sensitive substring test of the interface path against a
                                // lowercase search string such as vid_0abc&pid_0012.
                                if (_devicePath.IndexOf(p.DeviceSearchPath) >= 0)
                                {
                                    _logger.Debug("Found device " + p.Description + ", devicePath: " + _devicePath);
                                    resolvedPath = _devicePath;
                                    // Initialize throws if the device cannot be opened; the path
                                    // is then left unclaimed and the exception leaves the loop.
                                    Initialize(_devicePath);
                                    if (!_alreadyConnectedDevices.Contains(_devicePath))
                                        _alreadyConnectedDevices.Add(_devicePath);

                                    var handler = DeviceGUIDReceived;
                                    if (null != handler)
                                        handler(this, new DeviceGuidReceivedEventArgs(_devicePath));

                                    done = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including one from Initialize, is rethrown as a plain Exception
                    // that carries only the message. The finally block still frees the device
                    // information set.
                    throw new Exception(e.Message);
                }
                finally
                {
                    if (!done)
                        _devicePath = "";
                    SetupDiDestroyDeviceInfoList(hInfoSet);
                }

                // Finding nothing is an error only while no instance holds a device; otherwise the
                // call returns normally with resolvedPath empty and this transport unconnected.
                if (!done && _alreadyConnectedDevices.Count == 0)
                    throw new Exception("Could not find any device");
			}
        }

        /// <summary>
        /// The claim is dropped only if this instance's path is still in the shared list, which
        /// then lets another instance take the device. The stream is closed outside the lock, and
        /// because its SafeFileHandle owns the device handle, that closes the handle too; a close
        /// failure is only logged.
        /// </summary>
        public void Disconnect()
        {
			lock (_syncLock)
			{
                if (_alreadyConnectedDevices.Contains(_devicePath))
                {
                    _alreadyConnectedDevices.Remove(_devicePath);
                    _logger.Debug("Device " + _devicePath + " removed from connected devices.");
                    _devicePath = "";
                }
			}

            if (_fileStream != null)
            {
                try
                {
                    _fileStream.Close();
                    _fileStream.Dispose();
                    _logger.Debug("Stream closed");
                }
                catch (Exception e)
                {
                    _logger.Debug("Error during closing the stream.", e);
                }
                _fileStream = null;
                TransportStream = null;
            }

        }

        public void BeforeWrite()
        {
        }

        public void AfterWrite()
        {
        }

        #region Private Helpers

        private static string GetDevicePath(IntPtr hInfoSet, ref DeviceInterfaceData oInterface)
        {
            // Get the required buffer size. Call SetupDiGetDeviceInterfaceDetail with a
            // null DeviceInterfaceDetailData pointer, a DeviceInterfaceDetailDataSize
            // of zero, and a valid RequiredSize variable. In response to the call,
            // RequiredSize receives the required buffer size.
            uint bufferSize = 0;
            bool success = SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref bufferSize, IntPtr.Zero);

            // If the first call succeeds, no size was reported, so the path is not read and null
            // is returned; Connect then skips this interface.
            if (!success)
            {
                // Create a DeviceInterfaceDetailData object.
                // Set cbSize to the size of DeviceInterfaceDetailData minus a
                // maximum 4-byte path string.
                DeviceInterfaceDetailData oDetail = new DeviceInterfaceDetailData();
                oDetail.Size = _deviceDetailSize;

                // Now call SetupDiGetDeviceInterfaceDetail a second time to receive
                // the device path in the structure at detailDataBuffer.
                if (SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail, bufferSize, ref bufferSize, IntPtr.Zero))
                {
                    return oDetail.DevicePath;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the path with share mode 0, so other opens of the device fail while this handle is
        /// open, and with FILE_FLAG_OVERLAPPED to match the asynchronous FileStream built below. On
        /// success it sets both report lengths, TransportStream and the receiver; on failure it
        /// throws with _usbHandle reset to zero.
        /// </summary>
        private void Initialize(string strPath)
        {
            _usbHandle = CreateFile(strPath, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING,
                                    FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            if (_usbHandle != InvalidHandleValue)
            {
                // Get the device's capabilites.
                // Get the device's Preparsed Data.
                IntPtr ptrToPreparsedData;
                bool usbSuccess = HidD_GetPreparsedData(_usbHandle, out ptrToPreparsedData);
                if (usbSuccess)
                {
                    try
                    {
                        HidCaps oCaps;

						HidP_GetCaps(ptrToPreparsedData, out oCaps);
                        InputReportLength = oCaps.InputReportByteLength;
                        OutputReportLength = oCaps.OutputReportByteLength;

                        // ownsHandle true means closing the stream closes the device handle;
                        // isAsync true matches the overlapped handle.
                        _fileStream = new FileStream(new SafeFileHandle(_usbHandle, true), FileAccess.ReadWrite, InputReportLength, true);
                        TransportStream = _fileStream;
                        _streamReceiver = StreamReceiverFactory.CreateStreamReceiver(StreamReceiverType, _fileStream);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn("Error during connect to device " + strPath, e);
                        throw;
                    }
					finally
					{
						// The preparsed data is needed only for HidP_GetCaps, so it is freed on
						// both success and failure.
						HidD_FreePreparsedData(ptrToPreparsedData);
					}

                }
                else
                {
                    _logger.Warn("GetPreparsedData failed");
                    // The exclusively opened device is released again.
                    new SafeFileHandle(_usbHandle, true).Dispose();
                    _usbHandle = IntPtr.Zero;
                    throw new Exception("GetPreparsedData failed");
                }
            }
            else
            {//create file failed
                _usbHandle = IntPtr.Zero;
                throw new Exception("Failed to create device file");
            }
        }


        #endregion

        #region ITransport Members

        [DeviceProperty("Name", "General", "", "", DevicePropertyVisibility.Default)]
        public string Name
        {
            get { return TransportName; }
        }

        [DeviceProperty(Visibility=DevicePropertyVisibility.Advanced)]
        [XmlIgnore]
        public bool IsConnected
        {
            // True from a successful Initialize until Disconnect clears the stream.
            get { return _fileStream != null; }
        }

        [DeviceProperty(Visibility = DevicePropertyVisibility.Advanced)]
        [XmlIgnore]
        public Stream TransportStream { get; set; }

        [DeviceProperty("Receive Timeout", "General", "The receive timeout for the stream.", "",
            DevicePropertyVisibility.Advanced)]
        public SerializableTimeSpan ReceiveTimeout
        {
            get { return new SerializableTimeSpan(TimeSpan.FromMilliseconds(_receiveTimeout)); }
            // Kept as whole milliseconds: Convert.ToInt32 rounds, so 1.0004 s becomes 1000, and
            // spans beyond the Int32 range throw OverflowException.
            set { _receiveTimeout = Convert.ToInt32(value.Value.TotalMilliseconds); }
        }

        [DeviceProperty(Visibility = DevicePropertyVisibility.Advanced)]
        public string ConnectionInfo
        {
            get { return "USB HID Connection"; }
        }

        /// <summary>
        /// Releases nothing here; the stream and the device handle are closed by Disconnect.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The report sent always has exactly OutputReportLength bytes, with each byte copied to
        /// the same index it had in data. It goes through HidD_SetOutputReport, not _fileStream.
        /// A report that is not sent is logged and thrown.
        /// </summary>
        public void Write(byte[] data, int offset, int length)
        {
            var buf = new byte[OutputReportLength];
            // Bytes are copied index for index, so offset plus length must not exceed
            // OutputReportLength. For a 65-byte report, offset 1 and length 3 fill bytes 1 to 3
            // and leave the other 62 zero.
            for (int i = 0; i < length; i++)
                buf[offset + i] = data[offset + i];

            try
            {
                if (!HidD_SetOutputReport(_usbHandle, buf, OutputReportLength))
                    throw new IOException("The output report was not sent (error " + Marshal.GetLastWin32Error() + ").");
            }
            catch (Exception e)
            {
                _logger.Debug("An exception occurred in write():", e);
                throw;
            }
        }

        /// <summary>
        /// _streamReceiver is assigned only in Initialize, so StartReading and StopReading need a
        /// successful Connect first.
        /// </summary>
        public void StartReading()
        {
            _streamReceiver.Start();
        }

        public void StopReading()
        {
            _streamReceiver.Stop();
        }

        #endregion

        #region Properties

        [XmlIgnore]
        [DeviceProperty(Visibility = DevicePropertyVisibility.Advanced)]
        public IStreamReceiver StreamReceiver
        {
            get { return _streamReceiver; }
        }

        #endregion

        #region ProductInfo class

        private class ProductInfo
        {
            string _vendorHex;

			public ProductInfo(string vendorHex, string productHex, string description)
            {
                _vendorHex = vendorHex;
                ProductHex = productHex;
                Description = description;

                try
                {
                    // Both ids are parsed as hex and written back with at least four lowercase hex
                    // digits: "ABC" and "12" give vid_0abc&pid_0012.
                    DeviceSearchPath =
                        string.Format("vid_{0:x4}&pid_{1:x4}", int.Parse(vendorHex, System.Globalization.NumberStyles.HexNumber),
                                      int.Parse(productHex, System.Globalization.NumberStyles.HexNumber));
                }
                catch (Exception e)
                {
                    throw new ArgumentException("There was an exception during parsing of the vendor and/or product",
                        e);
                }
            }

            public ProductInfo()
            {
                VendorHex = _vendorHex;
            }

            public string VendorHex { get; private set; }

            public string ProductHex { get; private set; }

            public string Description { get; private set; }

            public string DeviceSearchPath { get; private set; }
        }

        #endregion
    }

}
