/*
 * Keeps the single open project and the recent-files list in static state, and moves projects
 * between that state and XML files. LoadProject parses a file, replaces Project and rebuilds its
 * device blocks and data models. SaveProject writes them into a template document and records the
 * path as a recent file. Replacing the project and adding or removing devices or data models raise
 * the static ProjectChanged event with a null sender. Every member that touches devices or data
 * models reads Project directly, so a project must be created or loaded first or those calls throw
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Connect.Core;
using Connect.Core.DataModel;
using Connect.Core.Devices;
using Connect.Tools.Serialization;
using log4net;
using LogManager = log4net.LogManager;

namespace Connect.Builder.Model
{
    public class ProjectService
    {
        private static Project _project;

        private static ILog _logger = LogManager.GetLogger(typeof (ProjectService));

        /// <summary>
        /// The environment variable is expanded against the current user's environment on each use,
        /// so the path resolves under the local application data folder.
        /// </summary>
        private static readonly string _recentFileLocation = "%localappdata%/caltalio/Connect.Builder/recentfiles.xml";

        public static event EventHandler ProjectChanged;

        /// <summary>
        /// The first read loads the list from disk. Assigning a new list saves it at once, but
        /// changes made to the returned list are saved only when a caller saves explicitly.
        /// </summary>
        public static List<RecentFile> RecentFiles
        {
            get
            {
                if (_recentFiles == null)
                {
                    LoadRecentFiles();
                }
                return _recentFiles;
            }
            set
            {
                _recentFiles = value;
                SaveRecentFiles();
            }
        }

        private static void SaveRecentFiles()
        {
            try
            {
                var fi = new FileInfo(Environment.ExpandEnvironmentVariables(_recentFileLocation));
                if (!fi.Directory.Exists)
                {
                    // Failures here or in the write are logged as warnings and swallowed, so a
                    // location that cannot be written never interrupts the caller.
                    fi.Directory.Create();
                }
                File.WriteAllText(Environment.ExpandEnvironmentVariables(_recentFileLocation),
                    SerializationHelper.Serialize(_recentFiles));
            }
            catch (Exception ex)
            {
                _logger.Warn("Error saving recent files!", ex);
            }
        }

        private static void LoadRecentFiles()
        {
            // Starting from an empty list means a missing file, or one that fails to read, leaves
            // RecentFiles empty rather than null.
            _recentFiles = new List<RecentFile>();
            try
            {
                if (!File.Exists(Environment.ExpandEnvironmentVariables(_recentFileLocation)))
                {
                    return;
                }
                var fileData = File.ReadAllText(Environment.ExpandEnvironmentVariables(_recentFileLocation));
                _recentFiles = SerializationHelper.Deserialize<List<RecentFile>>(fileData);
            }
            catch (Exception ex)
            {
                _logger.Warn("Error loading recent files!", ex);
            }
        }

        private static List<RecentFile> _recentFiles;

        public static Project Project
        {
            get { 
                return _project; 
            }
            set
            {
                _project = value;
                // Raised on every assignment, including null from CloseProject and a repeat of the
                // same instance.
                if (ProjectChanged != null)
                {
                    ProjectChanged(null, EventArgs.Empty);
                }
            }
        }

        public static void LoadProject(string filePath)
        {
            // A missing file fails before anything changes, so the current project stays open.
            if (!System.IO.File.Exists(filePath))
            {
                throw new FileNotFoundException("Project File not found!", filePath);
            }
            var fileInfo = new FileInfo(filePath);

            XDocument doc;
            // A document containing a DTD fails with an XmlException here instead of being
            // processed, and with no resolver no external resources are fetched.
            var readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            using (var reader = XmlReader.Create(filePath, readerSettings))
            {
                doc = XDocument.Load(reader);
            }

            // Project is replaced, and ProjectChanged raised, only once the file has been parsed, so
            // an XML error leaves the open project as it was.
            Project = new Project
            {
                DataService = DeviceLoader.Instance,
                FilePath = filePath,
                Name = fileInfo.Name
            };

            // The devices element is found under the same root, service and devices path that
            // SaveProject writes to.
            var devicesNode = doc.Root.XPathSelectElement(ConnectConsts.RootNode + ConnectConsts.DeviceServiceNode +
                                                          ConnectConsts.DevicesNode);
            var deviceService = new DeviceService(false);

            deviceService.LoadDeviceInfos(devicesNode, DeviceLoader.DeviceAssemblies);
            // Each loaded device goes through AddDevice, so it joins the project's collection and
            // raises ProjectChanged once per device.
            foreach (var device in deviceService.DeviceInfos.Values)
            {
                AddDevice(new DeviceBlock
                {
                    Name = device.Name,
                    Device = device.Device
                });
            }
            DataModelService service = null;

            var dataModelsNode = doc.Root.XPathSelectElement(ConnectConsts.RootNode + ConnectConsts.DataModelServiceNode);
            // A file without a data model section loads with a default DataModelService.
            if (dataModelsNode != null)
            {
                service = SerializationHelper.Deserialize<DataModelService>(dataModelsNode.ToString());
            }
            else
            {
                service = new DataModelService();
            }
            var dataModels = new System.Collections.ObjectModel.ObservableCollection<DataModelUi>();
            foreach (var model in service.DataModels)
            {
                dataModels.Add(new DataModelUi(model));
            }
            // The new collection replaces the old one in a single assignment, so bindings get one
            // notification rather than one per model.
            Project.DataModels = dataModels;
        }

        public static void CreateProject()
        {
            Project = new Project();
            Project.DataService = DeviceLoader.Instance;
            Project.Name = "New Project";
        }

        public static void AddDevice(DeviceBlock deviceBlock)
        {
            // deviceBlock.Device must be set. The block is added before its device is serialized,
            // so it stays in the project even when serialization fails.
            _logger.Info("Add Device: " + deviceBlock);
            Project.DeviceCollection.Devices.Add(deviceBlock);
            try
            {
                // Serialize so that the device initializes all default properties
                SerializationHelper.Serialize(deviceBlock.Device.GetType(), deviceBlock.Device);
            }
            catch (Exception ex)
            {
                _logger.Warn("Error serializing device " + deviceBlock.Device.GetType().Name, ex);
            }
            if (ProjectChanged != null)
            {
                ProjectChanged(null, EventArgs.Empty);
            }

            var doc = new XmlDocument();

            if (deviceBlock.Device.Transport != null)
            {
                var transportNode = doc.CreateNode(XmlNodeType.Element, ConnectConsts.TransportNodeName,
                    "");

                var transportXml = String.Format(ConnectConsts.TypeNodeTemplate, deviceBlock.Device.Transport.GetType().FullName) +
                                   SerializationHelper.Serialize(deviceBlock.Device.Transport.GetType(),
                                       deviceBlock.Device.Transport);
                transportNode.InnerXml = transportXml;
            }
        }

        public static void RemoveDevice(string name)
        {
            // Names compare ordinally and only the first match is removed. ProjectChanged is
            // raised even when no device had that name.
            var removeMe = Project.DeviceCollection.Devices.FirstOrDefault(d => d.Name == name);
            if (removeMe != null)
            {
                Project.DeviceCollection.Devices.Remove(removeMe);
            }

            if (ProjectChanged != null)
            {
                ProjectChanged(null, EventArgs.Empty);
            }
        }

        public static void SaveProject(string filePath)
        {
            // Only the empty string is rejected here; a null path instead throws
            // ArgumentNullException from FileInfo.
            if (filePath == string.Empty)
            {
                throw new ArgumentNullException("filePath");
            }
            var file = new FileInfo(filePath);
            if (!file.Directory.Exists)
            {
                throw new ArgumentException("Directory does not exist!");
            }

            // Name and FilePath are updated before anything is written, so they already point at
            // the new file if the write later fails.
            Project.Name = file.Name;
            Project.FilePath = filePath;
            var doc = new XmlDocument();
            doc.CreateXmlDeclaration("1.0", "utf-8", "yes");
            // Assigning InnerXml replaces the document's content with the project template, which
            // must contain the root and devices paths selected below.
            doc.InnerXml = ConnectConsts.ProjectTemplate;

            var projectNode = doc.SelectSingleNode(ConnectConsts.RootNode);

            var service = new DataModelService
            {
                DataModels = _project.DataModels.Where(dm => dm.DataModel is DataModel).Select(dm=>dm.DataModel).Cast<DataModel>().ToList()
            };

            var dataModels = SerializationHelper.Serialize(service.GetType(), service);
            var fragment = doc.CreateDocumentFragment();
            fragment.InnerXml = dataModels;
            projectNode.AppendChild(fragment);
            
            var devices = doc.SelectSingleNode(ConnectConsts.RootNode + ConnectConsts.DeviceServiceNode +
                                               ConnectConsts.DevicesNode);
            foreach (var deviceBlock in _project.DeviceCollection.Devices)
            {
                // Each device element holds a type element naming the device's full type, followed
                // by the serialized device, with the block's name as an attribute. A transport,
                // when present, is nested the same way inside it.
                var xml = String.Format(ConnectConsts.TypeNodeTemplate, deviceBlock.Device.GetType().FullName) +
                          SerializationHelper.Serialize(deviceBlock.Device.GetType(), deviceBlock.Device);

                var deviceNode = doc.CreateNode(XmlNodeType.Element, ConnectConsts.DeviceNodeName,
                    "");
                deviceNode.InnerXml = xml;

                var deviceNameAttribute = doc.CreateAttribute(ConnectConsts.NameAttribute);
                deviceNameAttribute.InnerText = deviceBlock.Name;
                deviceNode.Attributes.Append(deviceNameAttribute);

                if (deviceBlock.Device.Transport != null)
                {
                    var transportNode = doc.CreateNode(XmlNodeType.Element, ConnectConsts.TransportNodeName,
                        "");

                    var transportXml = String.Format(ConnectConsts.TypeNodeTemplate, deviceBlock.Device.Transport.GetType().FullName) +
                                       SerializationHelper.Serialize(deviceBlock.Device.Transport.GetType(),
                                           deviceBlock.Device.Transport);
                    transportNode.InnerXml = transportXml;
                    deviceNode.AppendChild(transportNode);
                }
                devices.AppendChild(deviceNode);
            }
            // FormatXml re-parses the output so that the file is written indented.
            File.WriteAllText(filePath, FormatXml(doc.OuterXml), System.Text.Encoding.UTF8);

            // Paths compare exactly, so the same file reached by a differently written path is
            // listed twice.
            if (!RecentFiles.Any(r=>r.Path == filePath))
            {
                RecentFiles.Add(new RecentFile
                {
                    Path = filePath,
                    Name = file.Name
                });
                // Adding to the list does not pass through the RecentFiles setter, so the list
                // must be saved explicitly.
                SaveRecentFiles();
            }
        }

        public static string FormatXml(string xml)
        {
            // XDocument.ToString indents the elements and leaves out the XML declaration.
            var doc = XDocument.Parse(xml);
            return doc.ToString();
        }

        public static string GetNewDeviceName(IDevice device)
        {
            // Starts from the device's type name and, while a block already has that name, appends
            // 1, 2 and so on. With blocks "Sensor" and "Sensor1" present, a Sensor device gets
            // "Sensor2".
            string deviceName = device.GetType().Name;
            if (!_project.DeviceCollection.Devices.Any())
            {
                return deviceName;
            }
            var i = 0;
            while (_project.DeviceCollection.Devices.Any(d=>d.Name == deviceName))
            {
                ++i;
                deviceName = String.Format("{0}{1}", device.GetType().Name, i);
            }
            return deviceName;
        }

        internal static void CloseProject()
        {
            // Raises ProjectChanged with the project now null, so listeners must handle a missing
            // project.
            Project = null;
        }

        internal static DataModelUi AddDataModel()
        {
            // Every new model gets the same name, so repeated calls give duplicate names, and each
            // starts with no variables.
            var dataModel = new DataModelUi(new DataModel(
            )
            {
                Name = "New DataModel",
                Variables = new List<DataModelVariable>(),
                Size = 32
            });
            Project.DataModels.Add(dataModel);
            if (ProjectChanged != null)
            {
                ProjectChanged(null, EventArgs.Empty);
            }
            return dataModel;
        }
    }
}
