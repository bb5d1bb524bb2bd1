/*
 * Root tree node that groups data models. The constructor fixes the node's name and wraps each
 * DataModelUi from the given list in a DataModelViewModel, in list order, inside an observable
 * Children collection the tree binds to.
 */
#region Using Directives

using System.Collections.Generic;
using System.Collections.ObjectModel;
using Connect.Builder.Model;
using Connect.Tools;

#endregion

// ReSharper disable InconsistentNaming

namespace Connect.Builder.ViewModels
{
    public class DataModelCollectionViewModel : AbstractCollectionViewModel
    {
        private ObservableCollection<DataModelViewModel> _children;

        public DataModelCollectionViewModel(List<DataModelUi> dataModels)
        {
            Name = "Datamodels";

            _children = new ObservableCollection<DataModelViewModel>();

            // A null list throws here; an empty list gives a node with no children.
            foreach (var dataModel in dataModels)
                _children.Add(new DataModelViewModel(dataModel));
        }


        public ObservableCollection<DataModelViewModel> Children
        {
            get { return _children; }
            set
            {
                // Reference comparison: assigning the same collection does nothing, while a
                // different instance raises a change notification.
                if (_children == value)
                    return;
                SetProperty(ref _children, value);
            }
        }
    }
}
