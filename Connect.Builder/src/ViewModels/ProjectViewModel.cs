/*
 * Builds the top of the project tree by wrapping a Project in two collection nodes, one for
 * devices and one for data models, and lets callers add, remove and select nodes by name. Later
 * lookups find the collections again only through their Name strings "Devices" and "Datamodels",
 * so every operation depends on those view models reporting exactly those names. When no
 * collection matches, adds, removes and selections do nothing. The bindable properties raise
 * change notifications only when the stored value really changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Connect.Builder.Model;
using Connect.Core.Devices;
using Microsoft.Practices.Prism.Mvvm;

namespace Connect.Builder.ViewModels
{
    public class ProjectViewModel : BindableBase
    {
        private readonly Project _project;
        private ObservableCollection<AbstractCollectionViewModel> _children;
        private string _name;
        private bool _isSelected;
        private bool _isExpanded;

        public ProjectViewModel(Project project)
        {
            _project = project;
            // Name is copied once here, so this view model does not follow later changes to the
            // project's name.
            Name = _project.Name;
            IsExpanded = true;
            Children = new ObservableCollection<AbstractCollectionViewModel>();
            Children.Add(new DeviceCollectionViewModel(_project.DeviceCollection));
            // The node is expanded only if the collection just added reports the name "Devices".
            // Otherwise it keeps its initial state.
            if (Children.FirstOrDefault(c => c.Name == "Devices") is DeviceCollectionViewModel deviceCollection)
            {
                deviceCollection.IsExpanded = true;
            }
            // ToList hands the collection view model a new list, taken as a snapshot of
            // project.DataModels at construction.
            Children.Add(new DataModelCollectionViewModel(project.DataModels.ToList()));
            if (Children.FirstOrDefault(c => c.Name == "Datamodels") is DataModelCollectionViewModel dataModelCollection)
            {
                dataModelCollection.IsExpanded = true;
            }
        }

        public void AddDevice(DeviceBlock deviceBlock)
        {
            DeviceViewModel deviceViewModel = new DeviceViewModel(deviceBlock);
            // If no collection is named "Devices", the new DeviceViewModel is created but never
            // attached, and it is not selected.
            var deviceCollection = Children.FirstOrDefault(c => c.Name == "Devices") as DeviceCollectionViewModel;
            if (deviceCollection != null)
            {
                deviceCollection.Children.Add(deviceViewModel);
                deviceViewModel.IsSelected = true;
                deviceViewModel.IsExpanded = true;
            }
        }

        public void AddDataModel(DataModelUi dataModel)
        {
            DataModelViewModel dataModelViewModel = new DataModelViewModel(dataModel);
            // The same name rule applies here with "Datamodels". The new node is selected and
            // expanded only after it is in the tree.
            if (Children.FirstOrDefault(c => c.Name == "Datamodels") is DataModelCollectionViewModel dataModelCollection)
            {
                dataModelCollection.Children.Add(dataModelViewModel);
                dataModelViewModel.IsSelected = true;
                dataModelViewModel.IsExpanded = true;
            }
        }

        public void RemoveDevice(string deviceName)
        {
            var deviceCollection = Children.FirstOrDefault(c => c.Name == "Devices") as DeviceCollectionViewModel;
            if (deviceCollection != null)
            {
                // Only the first child with a matching name is removed. Further duplicates stay,
                // and unknown names are ignored.
                var device = deviceCollection.Children.FirstOrDefault(c => c.Name == deviceName);
                if (device != null)
                {
                    deviceCollection.Children.Remove(device);
                }

            }
        }

        public void SelectNode(string node)
        {
            // Only the top-level collection nodes are searched, not the devices or data models
            // inside them.
            var selectedNode = Children.FirstOrDefault(c => c.Name == node);
            if (selectedNode != null)
            {
                selectedNode.IsSelected = true;
            }
        }


        public ObservableCollection<AbstractCollectionViewModel> Children
        {
            get { return _children; }
            set
            {
                // A reference comparison, so assigning the same collection again raises no
                // notification.
                if (_children == value)
                    return;
                _children = value;
                OnPropertyChanged("Children");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // With an ordinal comparison, a change in case alone, e.g. "Demo" to "demo", still
                // counts as a change and notifies.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }



        public void Close()
        {
        }

    }
}
