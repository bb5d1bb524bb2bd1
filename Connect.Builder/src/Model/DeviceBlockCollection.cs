/*
 * Names a bindable, observable list of device blocks. The list is created with the object, so
 * Devices starts empty rather than null.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Mvvm;

namespace Connect.Builder.Model
{
    public class DeviceBlockCollection : BindableBase
    {
        private ObservableCollection<DeviceBlock> devices = new ObservableCollection<DeviceBlock>(); 
        public ObservableCollection<DeviceBlock> Devices
        {
            get
            {
                return devices;
            }
            set
            {
                if (devices == value)
                {
                    return;
                }
                // Replacing the whole collection notifies bindings of Devices, while adding or
                // removing items is reported only by the collection's own change events.
                SetProperty(ref devices, value);
            }
        }

        string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _name, value);
            }
        }
    }
}
