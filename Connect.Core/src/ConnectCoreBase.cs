using System;
using System.Xml.Linq;
using System.Xml.XPath;
using Connect.Core.DataModel;
using Connect.Core.Devices;
using Connect.Licensing;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;

namespace Connect.Core
{
    /// <summary>
    /// The runtime behind ConnectCore: checks the licence and loads the services of the config
    /// (the project file the Builder saves) and starts its devices.
    /// </summary>
    public class ConnectCoreBase
    {
        protected XElement _config;
        protected bool _loadModules;
        protected ILog _logger;

        public ConnectCoreBase()
        {
            _logger = LogManager.GetLogger(GetType());
        }

        public DeviceService DeviceService { get; private set; }

        public DataModelService DataModelService { get; private set; }

        /// <summary>
        /// Refuses an expired licence and one whose signature cannot be verified. Signatures are
        /// verified with the maker's public key, which this source does not hold, so no signature
        /// can be verified and every licence is refused.
        /// </summary>
        protected void VerifyLicense(License license)
        {
            if (license.Expires < DateTime.Today)
                throw new LicenseException("The licence of " + license.Licensee + " has expired.");
            throw new LicenseException("The signature of the licence of " + license.Licensee + " cannot be verified.");
        }

        /// <summary>
        /// Creates the devices and data models of the config and starts every device.
        /// </summary>
        protected void LoadServices(License license)
        {
            var root = _config.Document != null ? _config : new XDocument(new XElement(_config)).Root;
            DeviceService = new DeviceService(_loadModules);
            var devices = root.XPathSelectElement(ConnectConsts.RootNode + ConnectConsts.DeviceServiceNode + ConnectConsts.DevicesNode);
            if (devices != null)
                DeviceService.LoadDeviceInfos(devices, new System.Reflection.Assembly[0]);
            var dataModels = root.XPathSelectElement(ConnectConsts.RootNode + ConnectConsts.DataModelServiceNode);
            DataModelService = dataModels != null
                                   ? SerializationHelper.Deserialize<DataModelService>(dataModels.ToString())
                                   : new DataModelService();
            DeviceService.StartDevices();
        }

        /// <summary>
        /// Stops and disposes the devices.
        /// </summary>
        public void Stop()
        {
            if (DeviceService != null)
                DeviceService.Dispose();
        }
    }
}
