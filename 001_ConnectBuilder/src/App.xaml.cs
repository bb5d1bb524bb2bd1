using System.Windows;

namespace Connect.Builder
{
    /// <summary>
    /// The Builder's start: log4net's basic configuration, then the main window (StartupUri).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.BasicConfigurator.Configure();
            base.OnStartup(e);
        }
    }
}
