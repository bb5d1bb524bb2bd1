using System.Reflection;
using System.Windows.Controls;

namespace Connect.Builder.Views
{
    /// <summary>
    /// The Info popup's content: the Builder's name and its assembly version.
    /// </summary>
    public partial class CustomPopupView : UserControl
    {
        public CustomPopupView()
        {
            InitializeComponent();
            VersionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
