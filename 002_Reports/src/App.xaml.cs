/*
 * Sets tooltip timing for the whole application at startup and logs unhandled exceptions through
 * common_var.Log. Dispatcher exceptions are marked handled so the app keeps running, except once
 * the app is closing.
 */
using ssclib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace Reports
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += AllThreadsHandler;
            try
            {
                // Overriding metadata on DependencyObject changes the defaults for every element:
                // tooltips stay 30000 ms, appear after 20 ms, and reappear after 100 ms between
                // elements. Any exception from the overrides is swallowed so startup goes on.
                ToolTipService.ShowDurationProperty.OverrideMetadata(
                    typeof(DependencyObject), new FrameworkPropertyMetadata(30000));
                ToolTipService.InitialShowDelayProperty.OverrideMetadata(
                    typeof(DependencyObject), new FrameworkPropertyMetadata(20));
                ToolTipService.BetweenShowDelayProperty.OverrideMetadata(
                     typeof(DependencyObject), new FrameworkPropertyMetadata(100));
            }
            catch (Exception) { }
        }

        private static void AllThreadsHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            ssclib.common_var.Log?.WriteStr(e.Message, true);
        }

        private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowUnhandledException(e);
            return;
        }

        private void ShowUnhandledException(DispatcherUnhandledExceptionEventArgs e)
        {
            // Once appClosed is set, Handled stays false and WPF's default handling takes over.
            if (common_var.appClosed)
            {
                return;
            }
            e.Handled = true;
            // A null inner exception concatenates as empty, so only the outer message is logged.
            string Msg = e.Exception.Message +
                (e.Exception.InnerException == null ? null : "\n" + e.Exception.InnerException.Message);
            ssclib.common_var.Log?.WriteStr(Msg, true);
        }
    }
}
