/*
 * Runs the modal code-entry step after registration: a one-second timer counts down ten minutes,
 * and the verify and resend buttons are enabled or disabled from that countdown and from the code
 * length. Each submitted code counts toward a limit of five tries. Resending resets both the
 * countdown and the count. The caller reads IsVerified and Token once the dialog closes.
 */
using Garvazo.Desktop.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garvazo.Desktop
{
    public partial class VerificationWindow : Window
    {
        private readonly string _email;
        private readonly ApiService _apiService;
        private System.Windows.Threading.DispatcherTimer? _timer;
        private DateTime _expiryTime;
        /// <summary>
        /// Counts submitted codes, including ones whose request threw, because it is incremented
        /// before the call.
        /// </summary>
        private int _attempts = 0;
        private const int MaxAttempts = 5;

        /// <summary>
        /// Read by MainWindow after ShowDialog returns; true only after the server accepts a code.
        /// </summary>
        public bool IsVerified { get; private set; }
        public string? Token { get; private set; }

        public VerificationWindow(string email, ApiService apiService)
        {
            InitializeComponent();
            _email = email;
            _apiService = apiService;
            EmailText.Text = email;
            StartTimer();
        }

        /// <summary>
        /// Also used to restart after a resend, which is why it disables resend again.
        /// </summary>
        private void StartTimer()
        {
            _expiryTime = DateTime.Now.AddMinutes(10);
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += Timer_Tick;
            _timer.Start();
            ResendButton.IsEnabled = false;
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            var remaining = _expiryTime - DateTime.Now;
            if (remaining.TotalSeconds <= 0)
            {
                TimerText.Text = "Код истёк";
                TimerText.Foreground = System.Windows.Media.Brushes.OrangeRed;
                _timer?.Stop();
                ResendButton.IsEnabled = true;
                VerifyButton.IsEnabled = false;
            }
            else
            {
                TimerText.Text = $"Код действителен: {remaining.Minutes:D2}:{remaining.Seconds:D2}";
                // At 8 minutes left, two minutes after start, resend becomes available.
                if (remaining.TotalMinutes <= 8)
                {
                    ResendButton.IsEnabled = true;
                }
            }
        }

        private void CodeBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Exactly six characters and a running timer are both required, so after expiry typing
            // a code cannot re-enable the button.
            VerifyButton.IsEnabled = CodeBox.Text.Length == 6 && _timer?.IsEnabled == true;
        }

        private async void VerifyButton_Click(object sender, RoutedEventArgs e)
        {
            var code = CodeBox.Text.Trim();
            if (string.IsNullOrEmpty(code) || code.Length != 6)
            {
                ShowStatus("Введите 6-значный код");
                return;
            }

            _attempts++;
            VerifyButton.IsEnabled = false;

            try
            {
                var (success, token, _) = await _apiService.VerifyCodeAsync(_email, code);

                if (success)
                {
                    IsVerified = true;
                    Token = token;
                    _timer?.Stop();
                    DialogResult = true;
                    Close();
                }
                else
                {
                    // Example: after the third failed try, 5 − 3 shows 2 remaining; on the fifth
                    // failure the dialog closes.
                    int remainingAttempts = MaxAttempts - _attempts;

                    if (_attempts >= MaxAttempts)
                    {
                        ShowStatus("Превышено количество попыток. Регистрация отменена.");
                        // Pause leaves the message readable before the dialog closes with a false
                        // result.
                        await Task.Delay(2000);
                        IsVerified = false;
                        _timer?.Stop();
                        DialogResult = false;
                        Close();
                    }
                    else
                    {
                        ShowStatus($"Неверный код. Осталось попыток: {remainingAttempts}");
                        VerifyButton.IsEnabled = true;
                        CodeBox.Focus();
                        CodeBox.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowStatus($"Ошибка: {ex.Message}");
                VerifyButton.IsEnabled = true;
            }
        }

        private async void ResendButton_Click(object sender, RoutedEventArgs e)
        {
            ResendButton.IsEnabled = false;
            try
            {
                bool success = await _apiService.ResendCodeAsync(_email, "email");
                if (success)
                {
                    ShowStatus("Код отправлен повторно", true);
                    // A new code grants a full five tries and a fresh ten minutes; clearing the
                    // box fires TextChanged, which disables verify until six characters are typed.
                    _attempts = 0;
                    _timer?.Stop();
                    StartTimer();
                    CodeBox.Text = "";
                    CodeBox.Focus();
                }
                else
                {
                    ShowStatus("Не удалось отправить код");
                    ResendButton.IsEnabled = true;
                }
            }
            catch
            {
                ShowStatus("Ошибка отправки кода");
                ResendButton.IsEnabled = true;
            }
        }

        private void ShowStatus(string message, bool isSuccess = false)
        {
            ErrorText.Text = message;
            ErrorText.Foreground = isSuccess ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.OrangeRed;
            ErrorText.Visibility = Visibility.Visible;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing by hand counts as failed verification, so the caller shows its "not
            // verified" message.
            IsVerified = false;
            _timer?.Stop();
            DialogResult = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
    }
}
