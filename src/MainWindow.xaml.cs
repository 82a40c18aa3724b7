/*
 * Main control window. It loads the per-user settings, hands the same AppSettings instance to
 * AppController and redraws the controller's RuntimeState whenever StateChanged fires. Button and
 * combo box handlers forward each change to the controller and save the settings through
 * SettingsService. The controller is initialized only after the window has loaded and its inputs
 * are filled. On closing, the zoom is copied back and saved before the controller shuts down.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using sixScreenRec.App.Controllers;
using sixScreenRec.App.Storage;

namespace sixScreenRec.App
{
    public partial class MainWindow : Window
    {
        private readonly AppController _controller;
        private readonly SettingsService _settingsService;
        /// <summary>
        /// The same object is passed to AppController, so Save writes whatever this instance holds
        /// at that moment, including values set by the handlers below.
        /// </summary>
        private readonly AppSettings _settings;

        public MainWindow()
        {
            InitializeComponent();

            _settingsService = new SettingsService();
            _settings = _settingsService.Load();

            _controller = new AppController(_settings);
            _controller.StateChanged += Controller_StateChanged;

            Loaded += async (_, _) =>
            {
                // Selecting an item raises FpsComboBox_SelectionChanged. That already saves the
                // settings and sends the FPS to the controller, before InitializeAsync runs.
                SelectFpsInUi(_settings.Fps);
                BaseWidthTextBox.Text = _settings.BaseWidth.ToString();
                BaseHeightTextBox.Text = _settings.BaseHeight.ToString();
                OutputDirectoryText.Text = $"Save Folder: {_settings.OutputDirectory}";

                await _controller.InitializeAsync();
                RefreshUi(_controller.RuntimeState);
            };

            Closing += async (_, _) =>
            {
                // Zoom is the only value copied back from runtime state. It is narrowed to float
                // to fit AppSettings, and it is saved before the awaited shutdown call.
                _settings.ZoomFactor = (float)_controller.RuntimeState.ZoomFactor;
                _settingsService.Save(_settings);
                await _controller.ShutdownAsync();
            };
        }

        private void Controller_StateChanged(object? sender, Models.RuntimeState e)
        {
            // Invoke runs the refresh on the UI thread and blocks the raising thread until it
            // finishes, so the controls are updated correctly whichever thread raises
            // StateChanged.
            Dispatcher.Invoke(() =>
            {
                RefreshUi(e);
            });
        }

        private void RefreshUi(Models.RuntimeState state)
        {
            RecordingStatusText.Text = $"Recording: {(state.IsRecording ? "REC" : "IDLE")}";
            FollowStatusText.Text = $"Follow: {(state.IsFollowing ? "ON" : "OFF")}";
            ZoomStatusText.Text = $"Zoom: {state.ZoomFactor:0.00}x";
            // FPS is read from the settings rather than from the state object passed in.
            FpsStatusText.Text = $"FPS: {_settings.Fps}";
            FrameStatusText.Text =
                $"Frame: X={state.CurrentFrameRect.X:0}, Y={state.CurrentFrameRect.Y:0}, W={state.CurrentFrameRect.Width:0}, H={state.CurrentFrameRect.Height:0}";

            OutputPathText.Text = $"Last Output: {state.CurrentOutputPath ?? "-"}";
            BackendText.Text = $"Backend: {state.BackendStatus.ActiveBackendName}";
            OverlayExclusionText.Text = $"Overlay capture exclusion: {state.BackendStatus.OverlayExclusionState}";
            DynamicCropText.Text = $"Dynamic crop: {(state.BackendStatus.DynamicCropSupported ? "YES" : "NO")}";
            FinalizeStatusText.Text = $"Finalize: {(state.IsProcessing ? "PROCESSING" : "IDLE")}";
            RecorderNotesText.Text = state.BackendStatus.Notes;
            ErrorStatusTextBox.Text = string.IsNullOrWhiteSpace(state.LastError) ? "-" : state.LastError;

            ToggleOverlayButton.Content = state.OverlayVisible ? "Hide Overlay" : "Show Overlay";
            OutputDirectoryText.Text = $"Save Folder: {_settings.OutputDirectory}";
        }

        /// <summary>
        /// Matches items by their text, so 30 selects the first item. A value with no matching
        /// item, such as 45, falls back to index 1, which is 60.
        /// </summary>
        private void SelectFpsInUi(int fps)
        {
            foreach (var item in FpsComboBox.Items)
            {
                if (item is ComboBoxItem comboItem &&
                    comboItem.Content?.ToString() == fps.ToString())
                {
                    FpsComboBox.SelectedItem = comboItem;
                    return;
                }
            }

            FpsComboBox.SelectedIndex = 1;
        }

        private void ToggleOverlayButton_Click(object sender, RoutedEventArgs e)
        {
            _controller.ToggleOverlay();
        }

        private void CenterButton_Click(object sender, RoutedEventArgs e)
        {
            _controller.RecenterToMouse();
        }

        private void ChooseOutputButton_Click(object sender, RoutedEventArgs e)
        {
            // The browser starts at the saved folder, or at the user's Videos folder when none is
            // set. No folder is set when the settings file held only a JSON null.
            using var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Choose where sixScreenRec should save recordings",
                UseDescriptionForTitle = true,
                SelectedPath = string.IsNullOrWhiteSpace(_settings.OutputDirectory)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)
                    : _settings.OutputDirectory
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The folder is saved to disk before the controller is told about it, then both
                // labels are refreshed.
                _settings.OutputDirectory = dialog.SelectedPath;
                _settingsService.Save(_settings);
                _controller.SetOutputDirectory(dialog.SelectedPath);
                OutputDirectoryText.Text = $"Save Folder: {_settings.OutputDirectory}";
                RefreshUi(_controller.RuntimeState);
            }
        }

        private void ApplySizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Both boxes are parsed with the current culture. If either fails, the error box is
            // shown and nothing is sent or saved.
            if (double.TryParse(BaseWidthTextBox.Text, out var width) &&
                double.TryParse(BaseHeightTextBox.Text, out var height))
            {
                // Any parsed number, including zero or a negative value, is passed on as entered.
                // The shared settings are then saved as they stand.
                _controller.SetFrameSize(width, height);
                _settingsService.Save(_settings);
            }
            else
            {
                System.Windows.MessageBox.Show(
                    "Invalid width or height entered.",
                    "Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        private void FpsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FpsComboBox.SelectedItem is ComboBoxItem item)
            {
                // The item texts in the XAML are "30" and "60", so the parse succeeds for both.
                if (int.TryParse(item.Content?.ToString(), out var fps))
                {
                    _settings.Fps = fps;
                    _settingsService.Save(_settings);
                    _controller.SetRecordingFps(fps);
                    FpsStatusText.Text = $"FPS: {_settings.Fps}";
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute is needed for a URL to open in the default browser. Without it,
                // .NET tries to start the string as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
            catch
            {
                // Ignore if browser fails to open
            }
        }
    }
}
