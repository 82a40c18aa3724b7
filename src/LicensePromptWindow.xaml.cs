/*
 * Modal dialog that collects a license key. OK refuses blank input and only then sets DialogResult
 * to true. Cancel, or the Esc key through IsCancel, sets it to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace sixScreenRec.App
{
    public partial class LicensePromptWindow : Window
    {
        /// <summary>
        /// The key is trimmed, so one pasted with surrounding spaces comes back without them, and
        /// an empty box gives an empty string.
        /// </summary>
        public string LicenseKey => LicenseKeyTextBox.Text?.Trim() ?? string.Empty;

        public LicensePromptWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LicenseKeyTextBox.Text))
            {
                System.Windows.MessageBox.Show(
                    "Please enter a license key.",
                    "VertiRec License",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
