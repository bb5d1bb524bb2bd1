/*
 * Wraps a data model so the UI can edit its variables. The constructor copies the model's
 * variables into an observable collection that views bind to. Reading DataModel writes that
 * collection back into the model, but only when the model is the concrete DataModel type, so UI
 * edits reach the model only at the moment DataModel is read.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Connect.Core.DataModel;
using Microsoft.Practices.Prism.Mvvm;

namespace Connect.Builder.Model
{
    public class DataModelUi : BindableBase
    {
        private IDataModel _dataModel;

        private ObservableCollection<DataModelVariable> _uiVariables;

        /// <summary>
        /// A null dataModel throws when Variables is read. The collection constructor copies the
        /// list, so adding or removing UiVariables items leaves the model's own list untouched
        /// until DataModel is read.
        /// </summary>
        public DataModelUi(IDataModel dataModel)
        {
            _dataModel = dataModel;
            UiVariables = new ObservableCollection<DataModelVariable>(dataModel.Variables);
        }

        public IDataModel DataModel
        {
            get
            {
                // The getter has a side effect: each read replaces Variables with a fresh list
                // built from UiVariables. Any other IDataModel implementation is returned with the
                // UI edits left out.
                if (_dataModel is DataModel)
                {
                    (_dataModel as DataModel).Variables = UiVariables.ToList();
                }
                return _dataModel;
            }
        }

        public ObservableCollection<DataModelVariable> UiVariables
        {
            get { return _uiVariables; }
            set
            {
                if (_uiVariables == value)
                {
                    return;
                }
                SetProperty(ref _uiVariables, value);
                // DataModel's content depends on UiVariables, so bindings to DataModel are told to
                // refresh as well.
                OnPropertyChanged(() => DataModel);
            }
        }

        public override string ToString()
        {
            return _dataModel.Name;
        }
    }
}
