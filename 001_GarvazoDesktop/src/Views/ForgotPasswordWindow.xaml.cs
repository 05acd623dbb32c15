using Garvazo.Desktop.Services;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Garvazo.Desktop.Views
{
    /// <summary>
    /// Asks the server to mail a reset code, then sends the code with the new password.
    /// </summary>
    public partial class ForgotPasswordWindow : Window
    {
        private readonly ApiService _apiService = new();

        public ForgotPasswordWindow()
        {
            InitializeComponent();
        }

        private async void SendCode_Click(object sender, RoutedEventArgs e)
        {
            var email = EmailBox.Text.Trim();
            if (string.IsNullOrEmpty(email))
            {
                ShowStatus("❌ Введите email", false);
                return;
            }

            SendCodeButton.IsEnabled = false;
            try
            {
                var (success, message) = await _apiService.ForgotPasswordAsync(email);
                ShowStatus(success ? $"✅ {message}" : $"❌ {message}", success);
                if (success)
                    ResetPanel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ShowStatus($"❌ Ошибка: {ex.Message}", false);
            }
            finally
            {
                SendCodeButton.IsEnabled = true;
            }
        }

        private async void Reset_Click(object sender, RoutedEventArgs e)
        {
            var email = EmailBox.Text.Trim();
            var code = CodeBox.Text.Trim();
            var password = NewPasswordBox.Password;

            if (string.IsNullOrEmpty(email))
            {
                ShowStatus("❌ Введите email", false);
                return;
            }
            if (string.IsNullOrEmpty(code))
            {
                ShowStatus("❌ Введите код из письма", false);
                return;
            }
            // The same minimum as at registration in MainWindow.
            if (password.Length < 6)
            {
                ShowStatus("❌ Пароль должен быть не менее 6 символов", false);
                return;
            }

            ResetButton.IsEnabled = false;
            try
            {
                var (success, message) = await _apiService.ResetPasswordAsync(email, code, password);
                ShowStatus(success ? $"✅ {message}" : $"❌ {message}", success);
            }
            catch (Exception ex)
            {
                ShowStatus($"❌ Ошибка: {ex.Message}", false);
            }
            finally
            {
                ResetButton.IsEnabled = true;
            }
        }

        private void ShowStatus(string message, bool isSuccess)
        {
            StatusText.Text = message;
            StatusText.Foreground = isSuccess ? Brushes.Green : Brushes.OrangeRed;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
    }
}
