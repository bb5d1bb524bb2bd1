using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Connect.Core.IO.Transport;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;

namespace Connect.Core.Devices
{
    /// <summary>
    /// A device from the project file, under the name the file gives it.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string name, IDevice device)
        {
            Name = name;
            Device = device;
        }

        public string Name { get; private set; }
        public IDevice Device { get; private set; }
    }

    /// <summary>
    /// Creates the devices of a project file's devices node, each with its transport, and starts
    /// and stops them. Types are found by their full name among the given and the loaded
    /// assemblies and, when modules are to be loaded, the device assemblies in the Devices folder
    /// beside the program.
    /// </summary>
    public class DeviceService : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DeviceService));
        private readonly bool _loadModules;

        public DeviceService(bool loadModules)
        {
            _loadModules = loadModules;
            DeviceInfos = new Dictionary<string, DeviceInfo>();
        }

        public Dictionary<string, DeviceInfo> DeviceInfos { get; private set; }

        public void LoadDeviceInfos(XElement devicesNode, IEnumerable<Assembly> assemblies)
        {
            var searched = assemblies.Concat(_loadModules ? LoadModules() : new Assembly[0]).ToList();
            foreach (var deviceNode in devicesNode.Elements(ConnectConsts.DeviceNodeName))
            {
                var name = (string)deviceNode.Attribute(ConnectConsts.NameAttribute);
                var device = (IDevice)Deserialize(deviceNode, searched);
                var transportNode = deviceNode.Element(ConnectConsts.TransportNodeName);
                if (transportNode != null)
                    device.Transport = (ITransport)Deserialize(transportNode, searched);
                if (string.IsNullOrEmpty(device.Name))
                    device.Name = name;
                DeviceInfos[name] = new DeviceInfo(name, device);
                _logger.Info("Loaded device " + name + " (" + device.GetType().FullName + ")");
            }
        }

        /// <summary>
        /// Init, Connect and Activate each device; a device that fails is logged and left.
        /// </summary>
        public void StartDevices()
        {
            foreach (var info in DeviceInfos.Values)
            {
                try
                {
                    info.Device.Init();
                    info.Device.Connect();
                    info.Device.Activate();
                    _logger.Info("Started device " + info.Name);
                }
                catch (Exception ex)
                {
                    _logger.Error("Device " + info.Name + " could not be started", ex);
                }
            }
        }

        public void Dispose()
        {
            foreach (var info in DeviceInfos.Values)
            {
                try
                {
                    info.Device.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Warn("Error stopping device " + info.Name, ex);
                }
            }
        }

        /// <summary>
        /// A node holds the type's full name in its Type element and the serialized object in the
        /// element after it.
        /// </summary>
        private static object Deserialize(XElement node, List<Assembly> assemblies)
        {
            var typeName = node.Element(ConnectConsts.TypeNodeName).Value.Trim();
            var type = assemblies.Concat(AppDomain.CurrentDomain.GetAssemblies())
                                 .Select(a => a.GetType(typeName, false))
                                 .FirstOrDefault(t => t != null);
            if (type == null)
                throw new TypeLoadException("The type " + typeName + " was not found.");
            var objectNode = node.Elements().First(e => e.Name.LocalName != ConnectConsts.TypeNodeName &&
                                                        e.Name.LocalName != ConnectConsts.TransportNodeName);
            return SerializationHelper.Deserialize(type, objectNode.ToString());
        }

        private static IEnumerable<Assembly> LoadModules()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices");
            if (!Directory.Exists(folder))
                return new Assembly[0];
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToList();
            return Directory.GetFiles(folder, "*.dll", SearchOption.AllDirectories)
                            .Where(f => !loaded.Contains(Path.GetFileNameWithoutExtension(f)))
                            .Select(Assembly.LoadFrom).ToList();
        }
    }
}
