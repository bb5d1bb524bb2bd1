/*
 * Code-behind that creates its own DeviceControlViewModel, redraws rssiplot whenever that view
 * model raises UpdatePlot, and keeps the output scrolled to the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Connect.Builder.ViewModels;
using Microsoft.Practices.Prism.Mvvm;

namespace Connect.Builder.Views
{
    /// <summary>
    /// Interaction logic for DeviceControlView.xaml
    /// </summary>
    public partial class DeviceControlView : UserControl, IView
    {
        public DeviceControlView()
        {
            InitializeComponent();
            DataContext = new DeviceControlViewModel();
            (DataContext as DeviceControlViewModel).UpdatePlot += DeviceControlView_UpdatePlot;
        }

        private void DeviceControlView_UpdatePlot()
        {
            // BeginInvoke queues the redraw on the plot's dispatcher thread, so UpdatePlot may be
            // raised from any thread without touching the control directly.
            rssiplot.Dispatcher.BeginInvoke(new Action(() => { rssiplot.InvalidatePlot(true); }));
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolls to the bottom on every text change, so the newest output stays visible.
            ScrollViewerOutput.ScrollToBottom();
        }

        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops enclosing scroll viewers from jumping to an
            // element that asks to be brought into view.
            e.Handled = true;
        }

        
    }
}
