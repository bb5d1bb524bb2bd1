using System.Windows;
using System.Windows.Data;
using Connect.Builder.ViewModels;

namespace Connect.Builder.Views
{
    /// <summary>
    /// A window over EPCConverterViewModel: choose an EPC class and edit its fields; the EPC's hex
    /// form follows each edit.
    /// </summary>
    public partial class EPCConverter : Window
    {
        public EPCConverter()
        {
            InitializeComponent();
        }

        private void OnEpcEdited(object sender, DataTransferEventArgs e)
        {
            ((EPCConverterViewModel)DataContext).UpdateEpc();
        }
    }
}
