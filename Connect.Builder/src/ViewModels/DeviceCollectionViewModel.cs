/*
 * Root tree node for devices. It keeps the given DeviceBlockCollection and builds one
 * DeviceViewModel for each entry of its Devices, in enumeration order, as the bindable Children
 * collection.
 */
using Connect.Builder.Model;
using System.Collections.ObjectModel;

namespace Connect.Builder.ViewModels
{
    public class DeviceCollectionViewModel : AbstractCollectionViewModel
    {
        private DeviceBlockCollection _deviceCollection;

        private ObservableCollection<DeviceViewModel> _children;

        public DeviceCollectionViewModel(DeviceBlockCollection devices)
        {
            _deviceCollection = devices;
            Name = "Devices";
            _children = new ObservableCollection<DeviceViewModel>();
            // Children is filled only here, so later changes to devices.Devices reach the tree
            // only if Children is replaced.
            foreach (var device in devices.Devices)
                _children.Add(new DeviceViewModel(device));
        }

        public ObservableCollection<DeviceViewModel> Children
        {
            get { return _children; }
            set
            {
                if (_children == value)
                    return;
                SetProperty(ref _children, value);
            }
        }
    }
}
