using System.Windows;

namespace Connect.Builder.Views
{
    /// <summary>
    /// The main window; its DataContext, MainWindowViewModel, is set in the XAML.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
