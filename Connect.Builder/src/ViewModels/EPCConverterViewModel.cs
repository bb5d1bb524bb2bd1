/*
 * View model for choosing an EPC type and holding the resulting Epc object. The constructor fills
 * AvailableClasses with the single option "Sgtin 96". Selecting that option through SelectedType
 * replaces Epc with a new Sgtin96 built from a fixed hex string, which raises notifications for
 * both properties. UpdateEpc re-raises the Epc notification so bindings refresh after the existing
 * object has been changed in place.
 */
using Connect.Core.Tag;
using Microsoft.Practices.Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace Connect.Builder.ViewModels
{
    public class EPCConverterViewModel : BindableBase
    {
        /// <summary>
        /// Starts empty rather than null, so the first real selection always differs and notifies.
        /// </summary>
        private string _selectedType = string.Empty;
        private Epc epc;

        public Epc Epc
        {
            get { return epc; }
            set
            {
                // Reference equality: assigning the same object raises nothing, so in-place
                // changes need UpdateEpc.
                if (epc == value)
                    return;
                epc = value;
                OnPropertyChanged(() => Epc);
            }
        }

        private ObservableCollection<string> availableClasses;

        public ObservableCollection<string> AvailableClasses
        {
            get { return availableClasses; }
            set
            {
                if (availableClasses == value)
                    return;
                availableClasses = value;
                OnPropertyChanged(() => AvailableClasses);
            }
        }

        public string SelectedType
        {
            get { return _selectedType; }
            set
            {
                if (String.Equals(_selectedType, value, StringComparison.Ordinal))
                    return;
                _selectedType = value;
                OnPropertyChanged(() => SelectedType);

                // Exact, case-sensitive match against the list entry; any other selection leaves
                // Epc unchanged.
                if (_selectedType == "Sgtin 96")
                {
                    Epc = new Sgtin96("3074257BF7194E4000001A85");
                }
            }
        }

        public EPCConverterViewModel()
        {
            AvailableClasses = new ObservableCollection<string>();
            AvailableClasses.Add("Sgtin 96");
        }

        public void UpdateEpc()
        {
            OnPropertyChanged(() => Epc);
        }
    }
}
