/*
 * Offers each module of the DeviceLoader as a DeviceBlock that keeps the device, its Name and a
 * display title.
 */
using System.Collections.Generic;
using Connect.Builder.Model;
using Connect.Core.Devices;
using Connect.Core.Devices.Configuration;
using Microsoft.Practices.Prism.Mvvm;

namespace Connect.Builder.ViewModels
{
    public class TreeViewModel : BindableBase
    {
        private readonly DeviceLoader _dataService;
        public TreeViewModel(DeviceLoader dataService)
        {
            _dataService = dataService;
        }

        /// <summary>
        /// The list is rebuilt on every get, so each read scans the loader again and returns new
        /// DeviceBlock objects.
        /// </summary>
        public List<DeviceBlock> PossibleDevices {
            get
            {
                var devices = new List<DeviceBlock>();
                string name;
                foreach (IDevice device in _dataService.Modules)
                {
                    name = device.Name;
                    // The title starts as device.Name and is replaced by the DisplayName of any
                    // DeviceAttribute on the device's runtime type, inherited ones excluded. If
                    // there are several, the last one found wins.
                    foreach (var attribute in device.GetType().GetCustomAttributes(false))
                    {
                        if (attribute is DeviceAttribute)
                        {
                            var deviceAttribute = attribute as DeviceAttribute;
                            name = deviceAttribute.DisplayName;
                        }
                    }
                    devices.Add(new DeviceBlock()
                    {
                        Name = device.Name,
                        TitleName = name,
                        Device = device,
                    });
                }
                return devices;
            }
        }

    }
}
