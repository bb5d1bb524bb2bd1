/*
 * Holds the state of one open project: its name and file path, its device blocks, its data models
 * wrapped for the UI, and the device loader it uses. Each is exposed as a bindable property that
 * notifies only when the value changes. The constructor creates the device and data model
 * collections, so a fresh project has both empty but never null. ProjectService fills them when a
 * file is loaded or when devices and models are added.
 */
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Mvvm;

namespace Connect.Builder.Model
{
    public class Project : BindableBase
    {
        public Project()
        {
            DeviceCollection = new DeviceBlockCollection();
            DataModels = new ObservableCollection<DataModelUi>();
        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                // string.Equals on two strings compares ordinally and treats two nulls as equal,
                // so assigning null to a null path raises nothing.
                if (string.Equals(_filePath, value))
                {
                    return;
                }
                _filePath = value;
                OnPropertyChanged(() => FilePath);
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value))
                {
                    return;
                }
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        private DeviceBlockCollection _deviceCollection;
        public DeviceBlockCollection DeviceCollection
        {
            get { return _deviceCollection; }
            set
            {
                // Comparison is by reference, so only a different instance notifies; changes
                // inside the collection do not raise this property.
                if (_deviceCollection == value)
                {
                    return;
                }
                SetProperty(ref _deviceCollection, value);
            }
        }

        private ObservableCollection<DataModelUi> _dataModels;
        public ObservableCollection<DataModelUi> DataModels
        {
            get { return _dataModels; }
            set
            {
                if (_dataModels == value)
                {
                    return;
                }
                SetProperty(ref _dataModels, value);
            }
        }

        private DeviceLoader _dataService;
        public DeviceLoader DataService
        {
            get { return _dataService; }
            set
            {
                if (_dataService == value)
                {
                    return;
                }
                _dataService = value;
                OnPropertyChanged(()=>DataService);
            }
        }

        public override string ToString()
        {
            // Returns null until Name has been set.
            return Name;
        }
    }
}
