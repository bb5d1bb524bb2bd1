/*
 * View models for a builder tree of data models and devices, with bindable Name, IsSelected and
 * IsExpanded properties that raise change notifications only when a value really changes. The
 * device view model also has an edit mode, switched on and off by two commands, which drives two
 * computed visibility properties. Renaming a device writes the new name back into its block and
 * the block's device. A plain name/value pair and a minimal log appender sit alongside.
 */
using System;
using System.Text;
using System.Windows.Input;
using Connect.Builder.Model;
using Connect.Core;
using Connect.Tools.Logging;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Win32;

namespace Connect.Builder.ViewModels
{
    /// <summary>
    /// Plain name/value pair; setting either property raises no change notification.
    /// </summary>
    public class DataModelField
    {        
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Logger with reference to string instance
    /// </summary>
    public class StringLogger : AbstractLogAppender
    {        
        private StringBuilder _stringBuilder = new StringBuilder();

        public StringLogger()
        {

        }

        /// <summary>
        /// Each entry is passed straight to the base appender with no extra handling here.
        /// </summary>
        public override void AddLogLine(LogEntry entry)
        {
            base.AddLogLine(entry);            
        }

        public override void Init()
        {

        }

        public override void Cleanup()
        {

        }

        public override string Name
        {
            get { return "StringLogger"; }
        }
    }

    /// <summary>
    /// Tree node for a DataModelUi that keeps the name plus selection and expansion state for
    /// binding.
    /// </summary>
    public class DataModelViewModel : BindableBase
    {
        private readonly DataModelUi _dataModel;
        private bool _isExpanded;
        private bool _isSelected;
        private string _name;

        public DataModelViewModel(DataModelUi dataModel)
        {
            this._dataModel = dataModel;
            // The name is copied once from the wrapped model, and the Name setter never writes
            // back, so renaming this node leaves the underlying model unchanged.
            Name = dataModel.DataModel.Name;
        }

        public DataModelUi DataModel
        {
            get { return _dataModel; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // The ordinal comparison makes a case-only edit such as "pump" to "Pump" count as
                // a change.
                if (String.Equals(_name, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _name, value);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notification is raised only on a real change, so setting the same value again is
                // silent.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged(() => IsSelected);
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    OnPropertyChanged(() => IsExpanded);
                }
            }
        }        
    }

    /// <summary>
    /// Tree node for a DeviceBlock that keeps the block's name and the device's name in step and
    /// adds an edit mode.
    /// </summary>
    public class DeviceViewModel : BindableBase
    {        
        private readonly DeviceBlock _device;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isEditing;
        private string _name;

        public DeviceViewModel(DeviceBlock device)
        {            
            _device = device;
            // The Name setter runs here too, so a block named "Pump" whose device has another name
            // gets its device renamed "Pump". A null block name matches the null field, and
            // nothing is written.
            Name = _device.Name;
            // Both commands are created once and always run, with no can-execute check; start then
            // stop returns to structure view.
            IsEditingStartCommand = new DelegateCommand(OnEditStart);
            IsEditingStopCommand = new DelegateCommand(OnEditStop);
        }

        public DeviceBlock DeviceBlock
        {
            get { return _device; }
        }

        private void OnEditStart()
        {
            IsEditing = true;
        }

        private void OnEditStop()
        {
            IsEditing = false;
        }

        private ICommand _isEditingStartCommand;
        public ICommand IsEditingStartCommand
        {
            get { return _isEditingStartCommand; }
            private set
            {
                if (_isEditingStartCommand == value)
                    return;

                _isEditingStartCommand = value;
                OnPropertyChanged("IsEditingStartCommand");
            }
        }
        private ICommand _isEditingStopCommand;
        public ICommand IsEditingStopCommand
        {
            get { return _isEditingStopCommand; }
            private set
            {
                if (_isEditingStopCommand == value)
                    return;

                _isEditingStopCommand = value;
                OnPropertyChanged("IsEditingStopCommand");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (String.Equals(_name, value, StringComparison.Ordinal))
                    return;

                // The field is updated before the block and its device, so bound views see the new
                // name even though the model is written afterwards.
                SetProperty(ref _name, value);
                _device.Name = value;
                _device.Device.Name = value;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged(() => IsSelected);
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    OnPropertyChanged(() => IsExpanded);
                }
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                // Return early so the dependent visibility notifications fire only when the mode
                // actually flips.
                if (_isEditing == value) return;
                SetProperty(ref _isEditing, value);
                // Both visibilities are computed from IsEditing and have no setters, so they must
                // be announced here for bindings to refresh.
                OnPropertyChanged((() => IsEditingVisible));
                OnPropertyChanged((() => IsStructureVisible));
                OnPropertyChanged("IsStructureVisible");
                OnPropertyChanged("IsEditingVisible");
            }
        }

        /// <summary>
        /// Always the opposite of IsEditingVisible, so exactly one of the structure view and the
        /// editor is shown.
        /// </summary>
        public System.Windows.Visibility IsStructureVisible
        {
            get
            {
                return IsEditing ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }

        public System.Windows.Visibility IsEditingVisible
        {
            get
            {
                return IsEditing ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
    }
}
