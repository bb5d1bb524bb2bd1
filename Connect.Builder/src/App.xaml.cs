using System.Windows;
using Connect.Builder.ViewModels;

namespace Connect.Builder
{
    /// <summary>
    /// The Builder's start: log4net's basic configuration, then the main window (StartupUri). On
    /// exit, by the Exit command or by closing the window, the started devices are stopped.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.BasicConfigurator.Configure();
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (DeviceControlViewModel.GlobalStop.CanExecute(null))
                DeviceControlViewModel.GlobalStop.Execute(null);
            base.OnExit(e);
        }
    }
}
