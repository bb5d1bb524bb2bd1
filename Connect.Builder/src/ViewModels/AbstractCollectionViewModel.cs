/*
 * Base view model for tree nodes. It holds a display name and the selection and expansion flags
 * that a tree view binds to. Each setter returns early when the value is unchanged, so change
 * notifications through Prism's BindableBase are raised only on a real change.
 */
using Microsoft.Practices.Prism.Mvvm;
using System;

namespace Connect.Builder.ViewModels
{
    public class AbstractCollectionViewModel : BindableBase
    {
        private bool _isExpanded;
        private bool _isSelected;
        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison, so names that differ only in letter case still count as a
                // change and notify.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _name, value);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The early return keeps a two-way binding that writes the same value back from
                // raising notifications again.
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged(() => IsSelected);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded)
                    return;
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
                OnPropertyChanged(() => IsExpanded);
            }
        }
    }
}
