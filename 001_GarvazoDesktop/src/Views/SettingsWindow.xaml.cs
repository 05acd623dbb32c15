/*
 * Shows the stored notification and sound flags as checkboxes when the window opens. The flags are
 * written back and persisted only when Save is clicked, so closing without saving discards any
 * changes.
 */
using Garvazo.Properties;
using System.Windows;
using System.Windows.Input;

namespace Garvazo.Desktop.Views
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            LoadSettings();
        }

        private void LoadSettings()
        {
            EnableNotifications.IsChecked = Settings.Default.NotificationsEnabled;
            SoundEnabled.IsChecked = Settings.Default.SoundEnabled;
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked or indeterminate (null) box is stored as false.
            Settings.Default.NotificationsEnabled = EnableNotifications.IsChecked ?? false;
            Settings.Default.SoundEnabled = SoundEnabled.IsChecked ?? false;
            Settings.Default.Save();
            MessageBox.Show("Настройки сохранены!", "Успех", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
    }
}
