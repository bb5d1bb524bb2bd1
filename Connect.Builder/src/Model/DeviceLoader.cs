/*
 * Finds device plugin classes and gives each one the transports its attributes describe. Device
 * assemblies are loaded from a "Devices" folder beside the running assembly. Every assembly in the
 * AppDomain is then scanned for IDevice types marked with DeviceAttribute, and one instance of
 * each goes into Modules. Each device's TCP, HID and serial transport attributes are turned into
 * transport objects, stored by the device type's full name in PossibleDeviceTransports. Everything
 * runs once, in the constructor of the single lazily created instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

using Connect.Core.Devices;
using Connect.Core.Devices.Configuration;
using Connect.Core.IO.Transport;
using Connect.Core.Windows.IO.Transport;
using Connect.Core.Tools;

using log4net;

namespace Connect.Builder.Model
{
    public class DeviceLoader
    {
        /// <summary>
        /// Static, yet it gets a new empty list whenever the constructor runs; only assemblies
        /// loaded from the device folder by this class are added.
        /// </summary>
        public static List<Assembly> DeviceAssemblies { get; set; }
        public List<ITransport> Transports { get; private set; }
        public List<IDevice> Modules { get; private set; }
        /// <summary>
        /// Keyed by the device type's full name; each list holds one transport per transport
        /// attribute on that type.
        /// </summary>
        public Dictionary<String, List<ITransport>> PossibleDeviceTransports { get; set; }
        private ILog _logger = LogManager.GetLogger(typeof (DeviceLoader));
		
        //This class is a singleton.
        private static DeviceLoader _instance;
        public static DeviceLoader Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeviceLoader();
                }
                return _instance;
            }
        }
		
        /// <summary>
        /// LoadModules has to run before LoadPossibleDeviceTransports, because transports are built
        /// only for the devices already in Modules.
        /// </summary>
        private DeviceLoader()
        {
            DeviceAssemblies = new List<Assembly>();
            Modules = new List<IDevice>();
            Transports = new List<ITransport>();
            PossibleDeviceTransports = new Dictionary<string, List<ITransport>>();

            LoadModules();

			_logger.Info("Loaded Devices: ");
			foreach (IDevice module in Modules)
			{
				_logger.Info("Device: " + module.GetType());
			}

            LoadPossibleDeviceTransports();

			_logger.Info("Loaded Transports: ");
			foreach (ITransport transport in Transports)
			{
				_logger.Info("Transport: " + transport.GetType());
			}
        }

        /// <summary>
        /// Load Device Transports of all Devices
        /// </summary>
        private void LoadPossibleDeviceTransports()
        {
            //go through all modules
            foreach (IDevice device in Modules)
            {
                try
                {
                    _logger.Info("Load Possible Device Transports for Device: " + device.GetType());

                    var deviceTransports = new List<ITransport>();

                    // When a type has several transport attributes, every one is added to the
                    // list, but device.Transport keeps only the last one built in this loop.
                    foreach (var attribute in device.GetType().GetCustomAttributes(false))
                    {
                        if (attribute is TCPTransportAttribute)
                        {
                            var transportAttribute = attribute as TCPTransportAttribute;
							// Address and port come from the attribute, and IPv6 is passed as the
							// resolve policy whatever the attribute says.
							TCPTransport transport = new TCPTransport(transportAttribute.Address, transportAttribute.Port, EResolveAdressesPolicy.IPV6);
							device.Transport = transport;
							_logger.Info("Loaded Transport: " + transport.GetType());
                            deviceTransports.Add(transport);
                        }

                        if (attribute is HIDTransportAttribute)
                        {
                            var transportAttribute = attribute as HIDTransportAttribute;
							HIDTransport transport = new HIDTransport()
							{
								VendorsAndProducts = transportAttribute.VendorsAndProducts,
								ReceiveTimeout = transportAttribute.ReceiveTimeout
							};
							device.Transport = transport;
							_logger.Info("Loaded Transport: " + transport.GetType());
                            deviceTransports.Add(transport);
                        }

                        if (attribute is SerialTransportAttribute)
                        {
                            var transportAttribute = attribute as SerialTransportAttribute;
							RS232Transport transport = new RS232Transport(transportAttribute.PortName,	transportAttribute.Baudrate,
								transportAttribute.DataBits, transportAttribute.Handshake, transportAttribute.Parity,
								transportAttribute.StopBits, transportAttribute.DtrEnable, transportAttribute.RtsEnable);
							device.Transport = transport;
							_logger.Info("Loaded Transport: " + transport.GetType());
                            deviceTransports.Add(transport);
                        }
                    }

                    //register the transports once per device type
                    if (!PossibleDeviceTransports.ContainsKey(device.GetType().FullName))
                    {
                        PossibleDeviceTransports.Add(device.GetType().FullName, deviceTransports);
                    }
                }
                catch (Exception ex)
                {
                    // A failure part way through leaves this device out of
                    // PossibleDeviceTransports, while any transport already assigned to
                    // device.Transport stays set.
                    _logger.Warn(string.Format("Error loading device: {0} or transports!", device.GetType().FullName), ex);
                }
            }
        }

        /// <summary>
        /// Load Device Modules
        /// </summary>
        private void LoadModules()
        {

            //This is looking in the Execution Path.
            var startupPath = new FileInfo(Assembly.GetExecutingAssembly().Location);
            // The folder is the directory holding the executing assembly plus "Devices", so moving
            // the program moves where devices are looked for.
            string devicesFolder = startupPath.Directory.FullName + Path.DirectorySeparatorChar + "Devices";

			_logger.Info("Device Path: " + devicesFolder);
			if (!Directory.Exists(devicesFolder))
			{
				try
				{
					// The folder is created so that it exists for later runs; if creating it
					// fails, loading goes on with the assemblies that are already present.
					Directory.CreateDirectory(devicesFolder);
				}
				catch (Exception ex)
				{
					_logger.Warn("Unable to create device directory!", ex);
				}
			}

            // A folder that could not be created has no assemblies to load.
            if (Directory.Exists(devicesFolder))
                LoadAssemblies(devicesFolder);

            //iterate over all loaded assemblies to find any matching modules
            var type = typeof(IDevice);
            // This scans every assembly in the AppDomain, not only DeviceAssemblies.
            // IsAssignableFrom also matches IDevice itself, interfaces and abstract types, so
            // CreateInstance throws for those and the catch below skips them. Of an assembly whose
            // types cannot all be loaded, the ones that can are scanned; one that cannot list its
            // types at all is skipped.
            var deviceTypes = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s =>
            {
                try
                {
                    return s.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // ReflectionTypeLoadException.Types holds null for each type that failed to
                    // load, so those entries are dropped and the remaining types are still
                    // scanned.
                    return ex.Types.Where(t => t != null).ToArray();
                }
                catch (Exception ex)
                {
                    _logger.Warn("Couldn't list the types of assembly: " + s.FullName, ex);
                    return new Type[0];
                }
            }).Where(p => type.IsAssignableFrom(p));
            foreach (Type deviceType in deviceTypes)
            {
                try
                {
                    // The attribute must be exactly DeviceAttribute; an attribute derived from it
                    // does not count.
                    if (deviceType.GetCustomAttributes(false).Any(a => a.GetType() == typeof(DeviceAttribute)))
                    {
                        // Activator.CreateInstance needs a public parameterless constructor, and a
                        // type without one is logged and skipped.
                        Modules.Add((IDevice) Activator.CreateInstance(deviceType));
                    }
                }
				catch (Exception ex)
				{
					_logger.Warn("Error creating instance of device: " + deviceType, ex);
				}
            }
        }

        /// <summary>
        /// Load Assemblies within a Path
        /// </summary>
        /// <param name="applicationPath"></param>
        private void LoadAssemblies(string applicationPath)
        {
			_logger.Info("Loading assemblies");

            // Subfolders are searched too, so a DLL at any depth under the folder is a candidate.
            FileInfo[] files = new DirectoryInfo(applicationPath).GetFiles("*.dll", SearchOption.AllDirectories);
            foreach (FileInfo tFileInfo in files)
            {
                try
                {
                    //is the following Assembly loaded into the AppDomain already?!
                    Assembly[] allLoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                    // GetAssemblyName reads the name from the file without loading it, and it
                    // throws for a DLL that is not a .NET assembly; the catch logs and skips such
                    // files.
                    AssemblyName assemblyName = AssemblyName.GetAssemblyName(tFileInfo.FullName);

                    // Matching uses only the simple name, so a file is skipped when any assembly
                    // of that name is already loaded, whatever its version or location.
                    Assembly tLocalAssembly = allLoadedAssemblies.FirstOrDefault(a => assemblyName.Name == a.GetName().Name);

                    if (tLocalAssembly == null)
                    {
                        // The load goes by assembly name rather than by file path.
                        tLocalAssembly = Assembly.Load(assemblyName);
                        _logger.Info(string.Format("Loaded Device Assembly: {0}", tLocalAssembly.FullName));
                        DeviceAssemblies.Add(tLocalAssembly);

						allLoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                    }
                }
                catch (Exception ex)
                {
					_logger.Warn("Couldn't load Assembly: ", ex);
                }
            }
        }
    }
}
