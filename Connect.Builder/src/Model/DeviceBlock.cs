/*
 * Holds one device entry of a project as a bindable object: its display name, a title, a file path
 * and the device instance. Each setter raises a change notification only when the value actually
 * changes.
 */
using System;
using System.Xml.Serialization;
using Connect.Core.Devices;
using Microsoft.Practices.Prism.Mvvm;

namespace Connect.Builder.Model
{
    public class DeviceBlock : BindableBase
    {
        private string _name;

        private string _titleName;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Name and TitleName compare ordinally and then go through SetProperty, which
                // raises the notification. FilePath and Device assign the field and raise it by
                // hand.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _name, value);
            }
        }
        
        public string TitleName
        {
            get
            {
                return _titleName;
            }
            set
            {
                if (string.Equals(_titleName, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _titleName, value);
            }
        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (string.Equals(_filePath, value, StringComparison.Ordinal))
                {
                    return;
                }
                _filePath = value;
                OnPropertyChanged(() => FilePath);
            }
        }

        private IDevice _device;
        public IDevice Device
        {
            get { return _device; }
            set
            {
                // Interface operands compare by reference, so assigning a different instance with
                // equal content still notifies.
                if (_device == value)
                {
                    return;
                }
                _device = value;
                OnPropertyChanged(() => Device);
            }
        }

        public override string ToString()
        {
            // A null Name formats as an empty string, so the entry never displays as null.
            return string.Format("{0}", Name);
        }

     
    }
}
