/*
 * Starts the WPF client. The constructor configures log4net and hooks both unhandled-exception
 * events. OnStartup then stops if another process with the same name is running. Otherwise it
 * loads the system config, fetches service info from the server, registers click collection on
 * every button and installs the upload-token accessor before base startup runs. Dispatcher
 * exceptions are shown in an ErrorReport and marked handled, while AppDomain exceptions show a
 * report only when the runtime is terminating.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Vallevik.Model;
using Vallevik.Services;
using Vallevik.Storage;
using Vallevik.Storage.Qiniu;

namespace Vallevik.Core
{
    public class VallevikApplication : Application
    {
        /// <summary>
        /// The exception hooks are attached in the constructor, so any exception thrown later
        /// during OnStartup already reaches them.
        /// </summary>
        public VallevikApplication()
        {
            // XmlConfigurator.Configure() with no arguments reads the log4net section of the
            // application's config file; it must run before GetLogger is used in OnStartup.
            log4net.Config.XmlConfigurator.Configure();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            // The current process is taken first so the loop below can skip itself by Id while
            // comparing names.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                // Another process with the same name means another client is running; the new one
                // warns once and shuts down without starting up.
                if (process.Id != current.Id && process.ProcessName == current.ProcessName)
                {
                    MessageBox.Show("当前已有正在运行的客户端", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Current.Shutdown(0);
                    return;
                }
            }
            log4net.ILog log = log4net.LogManager.GetLogger(this.GetType());
            log.Info("application start");
            // Raises the per-host limit on concurrent HTTP connections above the .NET Framework
            // client default, so parallel requests to the API aren't queued two at a time.
            ServicePointManager.DefaultConnectionLimit = 100;

            GlobalContext.Current.SystemConfig = SystemConfigModel.Load();
            // This is a blocking call during startup. When the response carries no Result, an
            // empty ServiceInfo is stored so later reads of GlobalContext.Current.ServiceInfo
            // don't get null from this step.
            GlobalContext.Current.ServiceInfo = SystemConfigService.GetServiceInfo(GlobalContext.Current.BasicParam).Result ?? new ServiceInfo();

            // Every button click counts for the click statistics ClickCollect posts.
            EventManager.RegisterClassHandler(typeof(ButtonBase), ButtonBase.ClickEvent, new RoutedEventHandler((s, a) =>
            {
                var button = (ButtonBase)s;
                // Buttons without a Name are reported by their Content as text. Convert.ToString
                // turns null Content into an empty string and other content into its ToString
                // value.
                Logger.ClickCollect.Collect(string.IsNullOrEmpty(button.Name) ? Convert.ToString(button.Content) : button.Name);
            }));

            // Points QiniuTokenProvider.TokenAccessor at the cache's GetUploadToken method before
            // base.OnStartup runs and windows open.
            QiniuTokenProvider.TokenAccessor = QiniuTokenCache.GetUploadToken;

            base.OnStartup(e);

        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorReport report = new ErrorReport(e.Exception);
            report.ShowDialog();
            // Marking the exception handled stops WPF from ending the process once the report
            // dialog closes.
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The as-cast gives null when the thrown object isn't an Exception, and ErrorReport
            // then receives null.
            Exception err = e.ExceptionObject as Exception;
            // Non-terminating exceptions from other threads are passed over here without a report.
            if (e.IsTerminating)
            {
                ErrorReport report = new ErrorReport(err);
                report.ShowDialog();
            }
        }

    }
}
