using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Connect.Builder.Annotations;
using Connect.Builder.Dummies;
using Connect.Builder.Inputs;
using Connect.Builder.Model;
using Connect.Builder.Views;
using Connect.Core;
using Connect.Core.DataModel;
using Connect.Core.Devices;
using Connect.Core.Devices.Configuration;
using Connect.Core.Devices.Dummy;
using Connect.Core.Devices.RfidDevice;
using Connect.Core.IO.Transport;
using Connect.Core.Method;
using Connect.Core.Windows.IO.Transport;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Win32;
using Connect.Core.Devices.Gpio;

namespace Connect.Builder.ViewModels
{
    /// <summary>
    /// ViewModel for the Main Window
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        #region Properties

        private DataModelVariable _selectedDataModelVariable;
        private ObservableCollection<DeviceBlock> _possibleDevices;
        private IDevice _selectedDevice;
        private object _selectedItem;
        private bool _canBuild;

        /// <summary>
        /// These command properties are bound in the xaml to the similarly named
        /// menu items.
        /// </summary>
        public ICommand AddDataModelCommand { get; private set; }

        public ICommand AddVariableCommand { get; private set; }

        public ICommand RemoveVariableCommand { get; private set; }

        public ICommand AddDeviceCommand { get; private set; }

        public ICommand DeleteDeviceCommand { get; private set; }

        public ICommand NewCommand { get; private set; }

        public ICommand OpenCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand SaveAsCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public ICommand ExitCommand { get; private set; }

        public ICommand StartCommand { get; private set; }

        public ICommand StopCommand { get; private set; }

        public ICommand OpenRecentCommand { get; private set; }

        public ICommand EPCConverterCommand { get; private set; }

        public InteractionRequest<INotification> MessageBoxRequest { get; private set; }

        public InteractionRequest<IConfirmation> ExitRequest { get; private set; }

        public ICommand InfoRequestCommand { get; private set; }

        public InteractionRequest<INotification> InfoRequest { get; private set; }

        /// <summary>
        /// Close the currently opened project
        /// </summary>
        private void OnClose()
        {
            // Closing with no project open is a no-op, so the close command can be invoked safely
            // from any state.
            if (ProjectService.Project == null)
                return;

            // The service project is closed before the view model so the tree stops referring to a
            // live project; the view model is then dropped entirely.
            ProjectService.CloseProject();
            ProjectViewModel.Close();
            ProjectViewModel = null;

            // Clearing Root empties the tree view; a later New or Open builds a fresh single-item
            // root.
            Root = null;
            UpdateDevice();
            Status = "Load or Create New Project...";
            // Runs after the project is gone, so CanNew, CanOpen and CanOpenRecent become true and
            // the project commands become false.
            UpdateCanMenu();

            // A new collection is created so the binding picks up any recent-file changes the
            // service recorded while the project was open.
            RecentFiles = new ObservableCollection<RecentFile>(ProjectService.RecentFiles);
            IsHomeSelected = true;
        }

        /// <summary>
        /// Exit the application
        /// </summary>
        private void OnExit()
        {
            //it project is open, ask to save it first
            if (ProjectService.Project != null)
            {
                // Stays false unless the confirmation callback sets it, so dismissing the dialog
                // skips saving and still exits.
                bool confirmed = false;
                ExitRequest.Raise(
                    new Confirmation {Content = "Would you like to save the project before exit?", Title = "Connect Builder"},
                    c => { confirmed = c.Confirmed; });

                // Saving and closing happen only on confirmation; declining still reaches Shutdown
                // below without saving.
                if (confirmed)
                {
                    //project already exists, save directly
                    if (File.Exists(ProjectService.Project.FilePath))
                    {
                        // A project whose path already exists on disk is saved in place without
                        // asking for a file name.
                        ProjectService.SaveProject(ProjectService.Project.FilePath);
                    }
                    else
                    {
                        //open save as dialog
                        SaveProject();
                    }
                    // Closing before shutdown releases the project through the service; this runs
                    // even if the save dialog was cancelled.
                    OnClose();
                }
            }

            // The exit code is always 110, whether or not a project was open or saved.
            Application.Current.Shutdown(110);
        }

        /// <summary>
        /// Creates a new Connect Builder project
        /// </summary>
        private void OnNew()
        {
            try
            {
                // If creation throws, the view model, Root and menu state are left as they were
                // and only the message is shown.
                ProjectService.CreateProject();
                ProjectViewModel = new ProjectViewModel(ProjectService.Project);
                Root = new ObservableCollection<ProjectViewModel> {ProjectViewModel};
                // The status bar shows the project name rather than a path because a new project
                // has no file yet.
                Status = ProjectService.Project.Name;
                UpdateCanMenu();
                // Leaving the home view lets the project content views take over.
                IsHomeSelected = false;
            }
            catch (Exception e)
            {
                _logger.Warn("Error creating new Project: " + e.Message);
                MessageBoxRequest.Raise(
                    new Notification {Content = "Error creating new Project: " + e.Message, Title = "Error"});
            }
        }

        /// <summary>
        /// Opens a save dialog and saves the project to a file
        /// </summary>
        private void OnSaveAs()
        {
            try
            {
                // UpdateCanMenu runs even when the dialog is cancelled; after a real save the file
                // exists, which enables the Save command.
                SaveProject();
                UpdateCanMenu();
            }
            catch (Exception e)
            {
                _logger.Warn("Error saving Project: " + e.Message);
                MessageBoxRequest.Raise(
                    new Notification {Content = "Error saving Project: " + e.Message, Title = "Error"});
            }
        }

        /// <summary>
        /// Opens an open dialog and loads the project from a file
        /// </summary>
        private void OnOpen()
        {
            try
            {
                // LoadProject only changes state if the user picks a file, but the menu refresh
                // and leaving the home view happen either way.
                LoadProject();
                UpdateCanMenu();
                IsHomeSelected = false;
            }
            catch (Exception e)
            {
                _logger.Warn("Error opening Project: " + e.Message);
                MessageBoxRequest.Raise(
                    new Notification {Content = "Error opening Project: " + e.Message, Title = "Error"});
            }
        }

        /// <summary>
        /// Deletes the currently selected device in the tree view from the Connect Builder project.
        /// </summary>
        public void OnDeleteDevice()
        {
            // Does nothing when the tree selection is not a device.
            if (SelectedDevice != null)
            {
                // The device is removed by name from both the service and the tree, so device
                // names must be unique within a project.
                ProjectService.RemoveDevice(SelectedDevice.Name);
                ProjectViewModel.RemoveDevice(SelectedDevice.Name);

                UpdateDevice();
            }
        }

        /// <summary>
        /// User requested info via info menu link
        /// </summary>
        private void OnInfoRequest()
        {
            // The content text is fixed; the custom popup view supplies the displayed information.
            InfoRequest.Raise(new Notification {Content = "Message for the CustomPopupView", Title = "Info"});
        }

        private void OnStartEPCConverter()
        {
            // A new window is opened on each command, so several converter windows can be open at
            // once.
            EPCConverter converterWindow = new EPCConverter();
            converterWindow.Show();
        }

        /// <summary>
        /// Gets if it is possible to add a <see cref="DataModelUi"/>
        /// </summary>
        /// <param name="arg">N/A</param>
        /// <returns>True if possible, else false.</returns>
        private bool CanAddDataModel(string arg)
        {
            return ProjectService.Project != null;
        }

        /// <summary>
        /// Adds the selected <see cref="IDevice"/> to the project
        /// </summary>
        /// <param name="selectedDevice">The <see cref="IDevice"/> to add.</param>
        private void OnAddDevice(string selectedDevice)
        {
            try
            {
                // The selected name is appended with no separator.
                _logger.Info("On Add Device" + selectedDevice);
                // Guard for a direct call; the command's CanAdd already requires an open project.
                if (ProjectService.Project == null)
                {
                    return;
                }

                // Matches on DeviceBlock.Name, which the constructor sets to the device's type
                // name, not its display name.
                DeviceBlock device = PossibleDevices.FirstOrDefault(p => p.Name == selectedDevice);
                if (device != null)
                {
                    // The name is asked for before the instance exists, based on the prototype
                    // device from the loader.
                    string name = ProjectService.GetNewDeviceName(device.Device);
                    
                    /*
                     * Create a new instance of the device type,
                     * or else all devices will be the same
                     */
                    IDevice newDevice = Activator.CreateInstance(device.Device.GetType()) as IDevice;

                    // The created object does not implement IDevice, or the type has no public
                    // parameterless constructor.
                    if (newDevice == null)
                        throw new Exception("Unable to create device!");

                    // The generated name is used both on the device and on its block, so later
                    // removal by name finds it in both places.
                    newDevice.Name = name;

                    /*
                     * If the device has a TCP transport default attribute, create a new
                     * TCP transport for it.
                     */
                    foreach (Attribute customAttribute in newDevice.GetType().GetCustomAttributes(false))
                    {
                        // Each transport attribute assigns the transport; if a type has several,
                        // the last one enumerated wins.
                        if (customAttribute is TCPTransportAttribute)
                        {
                            TCPTransportAttribute attribute = customAttribute as TCPTransportAttribute;

                            // Address and port come from the attribute, giving every new device of
                            // this type the same default endpoint.
                            TCPTransport transport = new TCPTransport(attribute.Address, attribute.Port, EResolveAdressesPolicy.IPV6);
                            newDevice.Transport = transport;
                        }
                        else if (customAttribute is HIDTransportAttribute)
                        {
                            HIDTransportAttribute attribute = customAttribute as HIDTransportAttribute;

                            // Only the vendor and product list is copied; the HID transport is
                            // otherwise left at its defaults.
                            HIDTransport transport = new HIDTransport() { VendorsAndProducts = attribute.VendorsAndProducts };
                            newDevice.Transport = transport;
                        }
                        else if (customAttribute is SerialTransportAttribute)
                        {
                            SerialTransportAttribute attribute = customAttribute as SerialTransportAttribute;

                            // All serial settings come from the attribute; the argument order must
                            // match the RS232Transport constructor.
                            RS232Transport transport = new RS232Transport(attribute.PortName, attribute.Baudrate, attribute.DataBits, attribute.Handshake, attribute.Parity, attribute.StopBits, attribute.DtrEnable, attribute.RtsEnable);
                            newDevice.Transport = transport;
                        }
                    }

                    DeviceBlock newDeviceBlock = new DeviceBlock {Device = newDevice, Name = name};
                    try
                    {
                        // Test-serializes the new device so a type that cannot be saved is
                        // reported now; the result is discarded.
                        SerializationHelper.Serialize(newDevice.GetType(),newDevice);
                    }
                    catch (Exception ex)
                    {
                        // A serialization failure only warns; the device is still added to the
                        // project below.
                        MessageBoxRequest.Raise(new Notification
                        {
                            Content = "Error serializing device : " + ex.Message,
                            Title = "Error"
                        });
                    }
                    // The service is updated before the tree so the model holds the device by the
                    // time the view shows it.
                    ProjectService.AddDevice(newDeviceBlock);
                    ProjectViewModel.AddDevice(newDeviceBlock);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Error adding device to Project: " + e.Message);
                MessageBoxRequest.Raise(
                    new Notification {Content = "Error adding device to Project: " + e.Message, Title = "Error"});
            }
        }

        /// <summary>
        /// Add a <see cref="DataModel"/> to the project
        /// </summary>
        /// <param name="obj">N/A</param>
        private void OnAddDataModel(string obj)
        {
            try
            {
                // Guard for a direct call; CanAddDataModel already requires an open project.
                if (ProjectService.Project == null)
                {
                    return;
                }

                // The service creates and registers the data model; the tree then receives the
                // same instance.
                DataModelUi dataModel = ProjectService.AddDataModel();
                ProjectViewModel.AddDataModel(dataModel);
            }
            catch (Exception e)
            {
                _logger.Warn("Error adding datamodel to Project: " + e.Message);
                MessageBoxRequest.Raise(new Notification
                {
                    Content = "Error adding datamodel to Project: " + e.Message,
                    Title = "Error"
                });
            }
        }

        /// <summary>
        /// Save the project to disk
        /// </summary>
        private void OnSave()
        {
            try
            {
                // CanSave ensures a project exists and its file path is on disk, so this
                // overwrites that file.
                ProjectService.SaveProject(ProjectService.Project.FilePath);
                Status = string.Format("Project saved: {0}", ProjectService.Project.FilePath);
            }
            catch (Exception e)
            {
                _logger.Warn("Error saving Project: " + e.Message);
                MessageBoxRequest.Raise(new Notification
                {
                    Content = "Error saving Project: " + e.Message,
                    Title = "Error"
                });
            }
        }

        /// <summary>
        /// Get if the user can remove a variable
        /// </summary>
        /// <returns>True if possible, else false</returns>
        private bool CanRemoveVariable()
        {
            return SelectedDataModelVariable != null;
        }

        /// <summary>
        /// Remove a variable from the currently selected <see cref="DataModelUi"/>
        /// </summary>
        private void OnRemoveVariable()
        {
            // Removes the field value; the command is enabled only while a variable is selected.
            SelectedDataModel.UiVariables.Remove(_selectedDataModelVariable);
        }

        /// <summary>
        /// Get if the user can add a variable
        /// </summary>
        /// <returns>True if possible, else false</returns>
        private bool CanAddVariable()
        {
            // Adding requires a data model, whether or not a variable is selected.
            return SelectedDataModel != null;
        }

        /// <summary>
        /// Add a new empty variable to the currently selected  <see cref="DataModelUi"/>
        /// </summary>
        private void OnAddVariable()
        {
            // Every new variable starts with the same placeholder name, so repeated adds create
            // duplicate names.
            SelectedDataModel.UiVariables.Add(new DataModelVariable {Name = "New Variable"});
        }

        /// <summary>
        /// Get if saving is allowed
        /// </summary>
        /// <returns>True if possible, else false</returns>
        private bool CanSave()
        {
            // A project that has never been saved has no existing file, so only Save As is offered
            // for it.
            return ProjectService.Project != null && File.Exists(ProjectService.Project.FilePath);
        }

        /// <summary>
        /// Get if closing the project is allowed
        /// </summary>
        /// <returns>True if possible, else false</returns>
        private bool CanClose()
        {
            return ProjectService.Project != null;
        }

        /// <summary>
        /// Get if session can be saved
        /// </summary>
        /// <returns>True if possible, else false</returns>
        private bool CanSaveAs()
        {
            return ProjectService.Project != null;
        }

        /// <summary>
        /// Gets if a project can be opened
        /// </summary>
        /// <returns>True if possible, else false</returns>
        private bool CanOpen()
        {
            // Only one project can be open; opening, new and recent files require closing first.
            return ProjectService.Project == null;
        }

        /// <summary>
        /// Get if it's possible to add a device
        /// </summary>
        /// <param name="arg">N/A</param>
        /// <returns>True if possible, else false</returns>
        private bool CanAdd(string arg)
        {
            return ProjectService.Project != null;
        }

        /// <summary>
        /// Get if a new project can be created
        /// </summary>
        /// <returns>True if possible, else false</returns>
        private bool CanNew()
        {
            return ProjectService.Project == null;
        }

        /// <summary>
        /// Raise can execute change events on all commands
        /// </summary>
        private void UpdateCanMenu()
        {
            (SaveAsCommand as DelegateCommand).RaiseCanExecuteChanged();
            (SaveCommand as DelegateCommand).RaiseCanExecuteChanged();
            (CloseCommand as DelegateCommand).RaiseCanExecuteChanged();
            (OpenCommand as DelegateCommand).RaiseCanExecuteChanged();
            (NewCommand as DelegateCommand).RaiseCanExecuteChanged();
            (AddDeviceCommand as DelegateCommand<string>).RaiseCanExecuteChanged();
            (AddDataModelCommand as DelegateCommand<string>).RaiseCanExecuteChanged();
            (AddVariableCommand as DelegateCommand).RaiseCanExecuteChanged();
            (StartCommand as DelegateCommand).RaiseCanExecuteChanged();
            (StopCommand as DelegateCommand).RaiseCanExecuteChanged();
            (OpenRecentCommand as DelegateCommand<string>).RaiseCanExecuteChanged();
            // Shows or hides the device control view with the open project.
            CanBuild = (ProjectService.Project != null);
        }

        /// <summary>
        /// Stop all devices
        /// </summary>
        private void OnStop()
        {
            // Start and Stop availability depend on the device-control view model's global state,
            // so both are refreshed after the call.
            DeviceControlViewModel.GlobalStop.Execute(null);
            (StartCommand as DelegateCommand).RaiseCanExecuteChanged();
            (StopCommand as DelegateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Start all devices.
        /// </summary>
        private void OnStart()
        {
            if (ProjectService.Project == null)
            {
                MessageBoxRequest.Raise(
                                new Notification { Content = "Please add a project first!", Title = "Error" });
                return;
            }
            // Starting requires at least one device; zero devices shows a message instead of
            // calling global start.
            if (ProjectService.Project.DeviceCollection.Devices.Count == 0)
            {
                MessageBoxRequest.Raise(
                                new Notification { Content = "Please add a device first!", Title = "Error" });
                return;
            }

            DeviceControlViewModel.GlobalStart.Execute(null);
            // Moves the tree to the Devices node so device status is visible once started.
            ProjectViewModel.SelectNode("Devices");

            (StartCommand as DelegateCommand).RaiseCanExecuteChanged();
            (StopCommand as DelegateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Check if it's possible to stop the devices
        /// </summary>
        /// <returns>True if available, else false</returns>
        private bool CanStop()
        {
            // Delegates to the device-control view model, which holds the running state of all
            // devices.
            return DeviceControlViewModel.GlobalStop.CanExecute(null);
        }

        /// <summary>
        /// Check if it's possible to start the devices
        /// </summary>
        /// <returns>True if available, else false</returns>
        private bool CanStart()
        {
            return DeviceControlViewModel.GlobalStart.CanExecute(null);
        }

        /// <summary>
        /// Check if it's possible to open the recent file.
        /// </summary>
        /// <param name="arg">N/A</param>
        /// <returns>True if available, else false</returns>
        private bool CanOpenRecent(string arg)
        {
            return ProjectService.Project == null;
        }

        /// <summary>
        /// Open project from recent files menu
        /// </summary>
        /// <param name="obj">The link to the project file.</param>
        private void OnOpenRecent(string obj)
        {
            // A null parameter from the recent-files menu is ignored.
            if (obj == null)
                return;

            try
            {
                // The path is passed as given; a missing or unreadable file throws and ends in the
                // message below.
                ProjectService.LoadProject(obj);
                ProjectViewModel = new ProjectViewModel(ProjectService.Project);
                Root = new ObservableCollection<ProjectViewModel> {ProjectViewModel};
                Status = ProjectService.Project.Name;
                UpdateCanMenu();
                ProjectViewModel.SelectNode("Devices");
            }
            catch (Exception e)
            {
                _logger.Warn("Error opening Project: " + e.Message);
                MessageBoxRequest.Raise(
                    new Notification {Content = "Error opening Project: " + e.Message, Title = "Error"});
            }
        }

        /// <summary>
        /// The current project
        /// </summary>
        public ProjectViewModel ProjectViewModel
        {
            get { return _projectViewModel; }
            set
            {
                // Reference equality stops a redundant change notification and tree rebuild when
                // the same view model is set again.
                if (Equals(_projectViewModel, value))
                    return;

                _projectViewModel = value;
                OnPropertyChanged();
            }
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof (MainWindowViewModel));
        private ProjectViewModel _projectViewModel;
        private ObservableCollection<ProjectViewModel> _root;
        private Cursor _cursor;
        private List<ITransport> _deviceTransports;
        private DataModelUi _selectedDataModel;
        private Visibility _propertiesVisibility;
        private Visibility _dataModelVisibility;
        private AntennaSourceConfiguration _selectedAntenna;

        private ObservableCollection<RecentFile> _recentFiles;

        /// <summary>
        /// Remembers the last save folder for this session only; empty means the Personal folder is
        /// used.
        /// </summary>
        private string lastPath = "";
        private ObservableCollection<AntennaSourceConfiguration> _antennas;
        private string _status;
        private bool _isDataModelSelected;
        private Visibility _deviceControlVisibility;
        private bool _isDeviceControlSelected;
        private bool _isPropertySelected;
        private bool _isHomeSelected;
        private bool _isPropertiesChecked;
        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindowViewModel()
        {
            // Sets the logging level before anything else in the constructor logs.
            Connect.Tools.Logging.LogManager.LogLevel = ELogLevel.DEBUG;


            // Sets the device-control visibility through CanBuild before any project exists.
            CanBuild = false;

            IsHomeSelected = true;

            NewCommand = new DelegateCommand(OnNew, CanNew);
            OpenCommand = new DelegateCommand(OnOpen, CanOpen);
            SaveCommand = new DelegateCommand(OnSave, CanSave);
            SaveAsCommand = new DelegateCommand(OnSaveAs, CanSaveAs);
            CloseCommand = new DelegateCommand(OnClose, CanClose);
            ExitCommand = new DelegateCommand(OnExit);
            AddDeviceCommand = new DelegateCommand<string>(OnAddDevice, CanAdd);
            AddDataModelCommand = new DelegateCommand<string>(OnAddDataModel, CanAddDataModel);
            AddVariableCommand = new DelegateCommand(OnAddVariable, CanAddVariable);
            RemoveVariableCommand = new DelegateCommand(OnRemoveVariable, CanRemoveVariable);
            DeleteDeviceCommand = new DelegateCommand(OnDeleteDevice);

            ExitRequest = new InteractionRequest<IConfirmation>();

            InfoRequest = new InteractionRequest<INotification>();
            InfoRequestCommand = new DelegateCommand(OnInfoRequest);

            MessageBoxRequest = new InteractionRequest<INotification>();
            EPCConverterCommand = new DelegateCommand(OnStartEPCConverter);

            _logger.Debug("OK...");

            OpenRecentCommand = new DelegateCommand<string>(OnOpenRecent, CanOpenRecent);

            StartCommand = new DelegateCommand(OnStart, CanStart);
            StopCommand = new DelegateCommand(OnStop, CanStop);


            ObservableCollection<DeviceBlock> deviceBlocks = new ObservableCollection<DeviceBlock>();

            // Builds the add-device list from every module the loader found; each entry holds the
            // loaded instance as a prototype.
            foreach (IDevice device in DeviceLoader.Instance.Modules)
            {
                string name = device.Name;

                foreach (var customAttribute in device.GetType().GetCustomAttributes(false))
                {
                    // The DeviceAttribute display name overrides device.Name for the menu title;
                    // with several such attributes the last wins.
                    if (customAttribute is DeviceAttribute)
                    {
                        DeviceAttribute attribute = customAttribute as DeviceAttribute;
                        name = attribute.DisplayName;
                    }
                }

                // Name keeps the type name so OnAddDevice can find the block by type; TitleName is
                // only for display.
                deviceBlocks.Add(
                    new DeviceBlock
                    {
                        Name = device.GetType().Name,
                        TitleName = name,
                        Device = device
                    });
            }

            PropertiesVisibility = Visibility.Collapsed;
            DataModelVisibility = Visibility.Collapsed;
            DeviceControlVisibility = Visibility.Collapsed;
            // Copies the service's recent files so the start page can list them before a project
            // opens.
            RecentFiles = new ObservableCollection<RecentFile>(ProjectService.RecentFiles);
            PossibleDevices = deviceBlocks;
            Status = "Load or Create New Project...";
        }
        #endregion

        /// <summary>
        /// Handles the items selected in the TreeView
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Reselecting the same node skips the panel updates and cursor change.
                if (Equals(_selectedItem, value))
                    return;

                //if a new value is selected, show wait cursor because the properties panel will update
                //which will take some time
                Cursor = Cursors.Wait;

                // Stored before the type checks so the panels below use the new selection.
                SetProperty(ref _selectedItem, value);

                // Stays null when nothing is selected, so every branch below falls through to the
                // hide/clear path.
                Type selectedType = null;

                if (_selectedItem != null)
                {
                    selectedType = _selectedItem.GetType();
                }

                //When selecting a device item in the tree view, show the properties
                //of the device in the property grid.
                if (selectedType == typeof (DeviceViewModel))
                {
                    DeviceViewModel vm = _selectedItem as DeviceViewModel;
                    SelectedDevice = vm.DeviceBlock.Device;
                    // Only RFID devices have antennas; a missing configuration gives an empty list
                    // rather than null.
                    if ((SelectedDevice is AbstractRfidDevice) && (SelectedDevice as AbstractRfidDevice).AntennaSourceConfigurations != null)
                    {
                        // Copied into a new collection, so edits to this collection do not add or
                        // remove entries in the device's own list.
                        Antennas = new ObservableCollection<AntennaSourceConfiguration>((SelectedDevice as AbstractRfidDevice).AntennaSourceConfigurations.ToList<AntennaSourceConfiguration>());
                    }
                    else
                        Antennas = new ObservableCollection<AntennaSourceConfiguration>();
                    IsPropertySelected = true;
                    PropertiesVisibility = Visibility.Visible;
                }
                else
                {
                    // Clearing the device also replaces DeviceTransports with an empty list
                    // through the SelectedDevice setter.
                    SelectedDevice = null;
                    Antennas = null;
                    IsPropertySelected = false;
                    PropertiesVisibility = Visibility.Collapsed;
                }

                //When selecting a data model, show it in the data model grid
                if (selectedType == typeof (DataModelViewModel))
                {
                    DataModelViewModel vm = _selectedItem as DataModelViewModel;
                    // Setting SelectedDataModel here matters because the add and remove variable
                    // commands depend on it.
                    SelectedDataModel = vm.DataModel;
                    IsDataModelSelected = true;
                    DataModelVisibility = Visibility.Visible;
                }
                else
                {
                    SelectedDataModel = null;
                    IsDataModelSelected = false;
                    DataModelVisibility = Visibility.Collapsed;
                }

                //When selecting a device control show device controls view
                if (selectedType == typeof (DeviceCollectionViewModel))
                {
                    IsDeviceControlSelected = true;
                }
                else
                {
                    IsDeviceControlSelected = false;
                }

                (AddVariableCommand as DelegateCommand).RaiseCanExecuteChanged();
                (RemoveVariableCommand as DelegateCommand).RaiseCanExecuteChanged();

                // Restored only after all panel updates; an exception above would leave the wait
                // cursor showing.
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Mouse cursor displayed in the view
        /// </summary>
        public Cursor Cursor
        {
            get { return _cursor; }
            set
            {
                if (Equals(_cursor, value))
                    return;

                _cursor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A list of root items
        /// </summary>
        public ObservableCollection<ProjectViewModel> Root
		{
			get { return _root; }
			set
			{
				if (Equals(_root, value))
					return;

				_root = value;
				OnPropertyChanged();
			}
		}

        /// <summary>
        /// The selected device
        /// </summary>
        public IDevice SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // Reference comparison prevents recomputing transports when the same device is
                // reselected.
                if (_selectedDevice == value)
                    return;

                SetProperty(ref _selectedDevice, value);
                //show possible device transports based on the device
                if (_selectedDevice != null)
                {
                    // Transport lists are keyed by the device type's full name; if the type has
                    // none, the list is empty.
                    if (DeviceLoader.Instance.PossibleDeviceTransports.ContainsKey(_selectedDevice.GetType().FullName))
                    {
                        DeviceTransports =
                            DeviceLoader.Instance.PossibleDeviceTransports[_selectedDevice.GetType().FullName];
                    }
                    else
                    {
                        DeviceTransports = new List<ITransport>();
                    }
                }
                else
                {
                    DeviceTransports = new List<ITransport>();
                }
                OnPropertyChanged("TransportName");
            }
        }

        /// <summary>
        /// The name of the selected device's transport. Picking another gives the device its own
        /// copy of that transport from DeviceTransports. The null that the ComboBox writes when
        /// its list changes is ignored.
        /// </summary>
        public string TransportName
        {
            get { return _selectedDevice == null || _selectedDevice.Transport == null ? null : _selectedDevice.Transport.Name; }
            set
            {
                if (_selectedDevice == null || value == null || value == TransportName)
                    return;

                ITransport transport = DeviceTransports.First(t => t.Name == value);
                _selectedDevice.Transport = (ITransport) SerializationHelper.Deserialize(transport.GetType(),
                    SerializationHelper.Serialize(transport.GetType(), transport));
                // Rebinds SelectedDevice.Transport, which the transport's property grid shows.
                OnPropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// A list of possible device <see cref="ITransport"/> classes
        /// </summary>
        public List<ITransport> DeviceTransports
        {
            get { return _deviceTransports; }
            set
            {
                if (Equals(_deviceTransports, value))
                    return;

                _deviceTransports = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The selected <see cref="DataModelUi"/>.
        /// </summary>
        public DataModelUi SelectedDataModel
        {
            get { return _selectedDataModel; }
            set
            {
                if (Equals(_selectedDataModel, value))
                    return;

                _selectedDataModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visibility of the properties panel.
        /// </summary>
        public Visibility PropertiesVisibility
        {
            get { return _propertiesVisibility; }
            set
            {
                if (_propertiesVisibility == value)
                    return;

                _propertiesVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visibility of the data model panel.
        /// </summary>
        public Visibility DataModelVisibility
        {
            get { return _dataModelVisibility; }
            set
            {
                if (_dataModelVisibility == value)
                    return;

                _dataModelVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The selected antenna.
        /// </summary>
        public AntennaSourceConfiguration SelectedAntenna
        {
            get { return _selectedAntenna; }
            set
            {
                if (Equals(_selectedAntenna, value))
                    return;

                _selectedAntenna = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The list of recent projects
        /// </summary>
        public ObservableCollection<RecentFile> RecentFiles
        {
            get { return _recentFiles; }
            set
            {
                if (Equals(_recentFiles, value))
                    return;

                _recentFiles = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A bool to indicate if the content views must be visible or hidden.
        /// If the project view isnt visible, devices cannot be added.
        /// </summary>
        public bool CanBuild
        {
            get { return _canBuild; }
            set
            {
                if (_canBuild == value)
                    return;

                // DeviceControlVisibility is kept in step: Visible when true, Collapsed when
                // false.
                SetProperty(ref _canBuild, value);

                DeviceControlVisibility = _canBuild ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The selected variable.
        /// </summary>
        public DataModelVariable SelectedDataModelVariable
        {
            get { return _selectedDataModelVariable; }
            set
            {
                // Unchanged selection skips the command refresh.
                if (_selectedDataModelVariable == value)
                    return;

                SetProperty(ref _selectedDataModelVariable, value);
                (RemoveVariableCommand as DelegateCommand).RaiseCanExecuteChanged();
                // Raising SelectedDataModel makes bindings recheck the grid after the selected
                // variable changes.
                OnPropertyChanged(()=>SelectedDataModel);
            }
        }

        /// <summary>
        /// A collection of available antenna's
        /// </summary>
        public ObservableCollection<AntennaSourceConfiguration> Antennas
        {
            get { return _antennas; }
            set
            {
                if (Equals(_antennas, value))
                    return;

                _antennas = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The current status.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                // Ordinal comparison: case-only changes are treated as new text and raise a
                // notification.
                if (string.Equals(_status, value, StringComparison.Ordinal))
                    return;

                _status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// List of possible devices that can be added to the <see cref="ProjectUi"/>.
        /// </summary>
        public ObservableCollection<DeviceBlock> PossibleDevices
        {
            get { return _possibleDevices; }
            set
            {
                if (_possibleDevices == value)
                    return;

                SetProperty(ref _possibleDevices, value);
            }
        }

        /// <summary>
        /// Gets if a datamodel view is selected.
        /// </summary>
        public bool IsDataModelSelected
        {
            get { return _isDataModelSelected; }
            set
            {
                if (_isDataModelSelected == value)
                    return;

                _isDataModelSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visibility of the devicecontrol view.
        /// </summary>
        public Visibility DeviceControlVisibility
        {
            get { return _deviceControlVisibility; }
            set
            {
                if (_deviceControlVisibility == value)
                    return;

                _deviceControlVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets if a <see cref="DeviceCollectionViewModel"/> is selected.
        /// </summary>
        public bool IsDeviceControlSelected
        {
            get { return _isDeviceControlSelected; }
            set
            {
                if (_isDeviceControlSelected == value)
                    return;

                _isDeviceControlSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets if a property view is selected
        /// </summary>
        public bool IsPropertySelected
        {
            get { return _isPropertySelected; }
            set
            {
                if (_isPropertySelected == value)
                    return;

                _isPropertySelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get if the home view is selected.
        /// </summary>
        public bool IsHomeSelected
        {
            get { return _isHomeSelected; }
            set
            {
                if (_isHomeSelected == value)
                    return;

                _isHomeSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines if a checkbox is checked in the menu
        /// </summary>
        public bool IsPropertiesChecked
        {
            get { return _isPropertiesChecked; }
            set
            {
                if (_isPropertiesChecked == value)
                    return;

                _isPropertiesChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens a save file dialog and save the project to disk.
        /// </summary>
        private void SaveProject()
        {
            // With no open project there is nothing to save, and no dialog is shown.
            if (ProjectService.Project == null)
                return;

            string filePath = string.Empty;

            SaveFileDialog saveDialog = new SaveFileDialog
            {
                Filter = "Xml files (*.xml)|*.xml",
                InitialDirectory =
                    lastPath != ""
                        ? lastPath
                        : Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };


            bool? result = saveDialog.ShowDialog();
            // A cancelled or closed dialog returns false or null, and nothing is saved or changed.
            if (result.HasValue && result.Value)
            {
                // Remembered so the next save dialog in this session opens in the same folder.
                lastPath = Path.GetDirectoryName(saveDialog.FileName);
                filePath = saveDialog.FileName;
                // The project is saved before the name is changed, so a failed save leaves the
                // tree name unchanged.
                ProjectService.SaveProject(filePath);

                FileInfo fileInfo = new FileInfo(filePath);
                // The tree shows the file name with extension, e.g. project.xml.
                ProjectViewModel.Name = fileInfo.Name;
                Status = string.Format("Project: {0} successfully saved at: {1}!", fileInfo.Name, filePath);
            }
        }

        /// <summary>
        /// Opens an open file dialog and load the project from disk.
        /// </summary>
        private void LoadProject()
        {
            string filePath = string.Empty;

            // Unlike saving, the open dialog always starts in the Personal folder and ignores
            // lastPath.
            OpenFileDialog openDialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "Xml files (*.xml)|*.xml",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };


            bool? result = openDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {

                filePath = openDialog.FileName;

                 // A load failure propagates to OnOpen, which logs it and shows a message.
                 ProjectService.LoadProject(filePath);
                 ProjectViewModel = new ProjectViewModel(ProjectService.Project);
                 Root = new ObservableCollection<ProjectViewModel> {ProjectViewModel};
                 Status = ProjectService.Project.Name;

                // The view model and Root must exist before the Devices node can be selected.
                ProjectViewModel.SelectNode("Devices");
            }
        }

        private void ProjectViewModel_SelectedItemChanged(object sender, EventArgs e)
        {
            // The handler only forwards to UpdateDevice, which does nothing.
            UpdateDevice();
        }
      
        /// <summary>
        /// Update the devices and devices in the root items
        /// </summary>
        private void UpdateDevice()
        {
        }
    }
}
