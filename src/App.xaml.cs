/*
 * Lets the app start only after license activation succeeds. OnStartup runs
 * EnsureLicenseInteractive, which passes GetLicenseKeyAsync (a modal key prompt) and Hwid.Get to
 * LicenseClient.EnsureLicense. MainWindow opens only when the result is non-null and its ok flag
 * is true. Every other outcome shows a message box and shuts down with a negative exit code.
 */
using System;
using System.Windows;

using sixScreenRec.App.Licensing;

namespace sixScreenRec.App
{
    public partial class App : System.Windows.Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            // The license prompt opens and closes before MainWindow exists, so the default
            // last-window-closed mode would end the application as soon as the prompt closed.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            base.OnStartup(e);

            // Catches exceptions raised later on the UI dispatcher, shows them and exits with code
            // -1 instead of letting the process crash.
            DispatcherUnhandledException += (s, ex) =>
            {
                System.Windows.MessageBox.Show(
                    ex.Exception.ToString(),
                    "VertiRec Startup Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);

                ex.Handled = true;
                Shutdown(-1);
            };

            try
            {
                // Exceptions thrown after this await still land in the catch below, because the
                // continuation resumes inside this try.
                var ok = await EnsureLicenseInteractive();
                if (!ok)
                {
                    // The exit code -2 separates a refused or failed license from the -1 used for
                    // unexpected errors.
                    Shutdown(-2);
                    return;
                }

                var window = new MainWindow();
                MainWindow = window;
                // Switched only after MainWindow is assigned, so from now on closing that window
                // ends the process.
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                window.Show();
                window.Activate();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    ex.ToString(),
                    "VertiRec Startup Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);

                Shutdown(-1);
            }
        }

        private async System.Threading.Tasks.Task<bool> EnsureLicenseInteractive()
        {
            try
            {
                var lease = await LicenseClient.EnsureLicense(
                    GetLicenseKeyAsync,
                    Hwid.Get);

                if (lease is null)
                {
                    System.Windows.MessageBox.Show(
                        "License activation returned no data.",
                        "VertiRec License Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);

                    return false;
                }

                // A result object can exist and still report failure, so both null and ok=false
                // are rejected.
                if (!lease.ok)
                {
                    System.Windows.MessageBox.Show(
                        "License was returned, but ok=false.",
                        "VertiRec License Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    ex.ToString(),
                    "VertiRec License Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);

                return false;
            }
        }

        /// <summary>
        /// Shows the prompt synchronously as a modal dialog and wraps the answer in an already
        /// completed task. Cancelling or closing the dialog yields an empty string, never null.
        /// </summary>
        private System.Threading.Tasks.Task<string> GetLicenseKeyAsync()
        {
            var window = new LicensePromptWindow();
            var result = window.ShowDialog();

            if (result == true)
                return System.Threading.Tasks.Task.FromResult(window.LicenseKey);

            return System.Threading.Tasks.Task.FromResult(string.Empty);
        }
    }

}
