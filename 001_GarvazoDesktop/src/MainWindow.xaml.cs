/*
 * Drives the sign-in window: a registration tab and a login tab share one status line and one
 * loading overlay, and both end by storing the user and token in App and switching to ChatWindow.
 * Text boxes show grey hint text, and GetInputText reads that grey colour as "empty", so hint text
 * never reaches validation. Registration sends the form through ApiService, then opens a modal
 * VerificationWindow that shares the same ApiService instance, and only continues if it reports
 * success. Login can save the login and a DPAPI-protected password in user settings, which the
 * constructor reads back on the next start.
 */
using Garvazo.Desktop.Services;
using System;
using System.Net.Mail;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Garvazo.Desktop
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once per window and handed to VerificationWindow, so the token set after a
        /// successful sign-in lives on this same instance.
        /// </summary>
        private readonly ApiService _apiService;

        public MainWindow()
        {
            InitializeComponent();
            _apiService = new ApiService();
            // Runs before SetupPlaceholders so a saved login already sits in the box and
            // SetPlaceholder keeps it in white instead of covering it with hint text.
            LoadSavedCredentials();
            SetupPlaceholders();
            // Syncs the password hints with the boxes' contents, such as a password just restored
            // from settings.
            UpdatePasswordPlaceholders();
        }

        private void SetupPlaceholders()
        {
            SetPlaceholder(RegEmail, "📧 Email");
            SetPlaceholder(RegUsername, "👤 Имя пользователя");
            SetPlaceholder(RegUsernameTag, "🏷️ @username (латиница)");
            SetPlaceholder(LoginEmail, "📧 Email, телефон или @username");
            
            SetupPasswordPlaceholder(RegPassword, RegPasswordPlaceholder);
            SetupPasswordPlaceholder(RegConfirmPassword, RegConfirmPasswordPlaceholder);
            SetupPasswordPlaceholder(LoginPassword, LoginPasswordPlaceholder);
        }

        /// <summary>
        /// The grey colour 102,102,102 is the only marker of "showing hint"; GetInputText and the
        /// GotFocus handler both test that exact colour, so changing it here means changing it in
        /// all three places. Text that is blank, equals the hint, or starts with one of the hint
        /// emoji is treated as a hint and reset.
        /// </summary>
        private void SetPlaceholder(TextBox tb, string text)
        {
            if (string.IsNullOrWhiteSpace(tb.Text) || tb.Text == text || tb.Text.StartsWith("📧") || tb.Text.StartsWith("👤") || tb.Text.StartsWith("🏷️"))
            {
                tb.Text = text;
                tb.Foreground = new SolidColorBrush(Color.FromRgb(102, 102, 102));
            }
            else
            {
                tb.Foreground = Brushes.White;
            }

            // Focus clears the box only while it is grey, so real typed text survives refocusing.
            tb.GotFocus += (s, e) =>
            {
                if (tb.Foreground is SolidColorBrush br && br.Color == Color.FromRgb(102, 102, 102))
                {
                    tb.Text = "";
                    tb.Foreground = Brushes.White;
                }
            };

            // Leaving a blank box puts the hint back, with whitespace counted as blank.
            tb.LostFocus += (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(tb.Text))
                {
                    tb.Text = text;
                    tb.Foreground = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                }
            };
        }

        private void LoadSavedCredentials()
        {
            // Both the flag and a non-empty saved login are required; a flag alone restores
            // nothing.
            if (Properties.Settings.Default.RememberMe &&
                !string.IsNullOrEmpty(Properties.Settings.Default.SavedEmail))
            {
                LoginEmail.Text = Properties.Settings.Default.SavedEmail;
                LoginPassword.Password = UnprotectPassword(Properties.Settings.Default.SavedPassword);
                RememberMeCheckBox.IsChecked = true;
            }
        }

        /// <summary>
        /// Encrypted with the Windows data protection API under the current user's scope, so only
        /// the same Windows account can decrypt it; the bytes are stored as Base64 text in
        /// settings.
        /// </summary>
        private static string ProtectPassword(string password)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses ProtectPassword: Base64-decodes, then decrypts with the same user scope. A null
        /// or empty setting, as written when Remember me is off, gives an empty password.
        /// </summary>
        private static string UnprotectPassword(string? stored)
        {
            if (string.IsNullOrEmpty(stored))
                return "";
            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        private void OnRegisterTabClicked(object sender, RoutedEventArgs e)
        {
            RegisterTabBtn.Style = (Style)FindResource("TabButtonActive");
            LoginTabBtn.Style = (Style)FindResource("TabButton");
            RegisterPanel.Visibility = Visibility.Visible;
            LoginPanel.Visibility = Visibility.Collapsed;
        }

        private void OnLoginTabClicked(object sender, RoutedEventArgs e)
        {
            LoginTabBtn.Style = (Style)FindResource("TabButtonActive");
            RegisterTabBtn.Style = (Style)FindResource("TabButton");
            RegisterPanel.Visibility = Visibility.Collapsed;
            LoginPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Marshals through Dispatcher.Invoke so the overlay, status and button helpers work from
        /// any thread; MainContent is disabled while the overlay is up to block a second submit.
        /// </summary>
        private void ShowLoading(string status = "Загрузка...")
        {
            Dispatcher.Invoke(() =>
            {
                LoadingControl.Status = status;
                LoadingOverlay.Visibility = Visibility.Visible;
                MainContent.IsEnabled = false;
            });
        }

        private void HideLoading()
        {
            Dispatcher.Invoke(() =>
            {
                LoadingOverlay.Visibility = Visibility.Collapsed;
                MainContent.IsEnabled = true;
            });
        }

        private void ShowStatus(string message, bool isSuccess)
        {
            Dispatcher.Invoke(() =>
            {
                StatusMessage.Text = message;
                StatusMessage.Foreground = isSuccess ? Brushes.LightGreen : Brushes.OrangeRed;
            });
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one message shows at
        /// a time: email present, email format, display name, tag, password present, passwords
        /// equal, password length.
        /// </summary>
        private async void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            string email = GetInputText(RegEmail);
            string username = GetInputText(RegUsername);
            // Lowercased after GetInputText trims it, so the length check counts trimmed
            // characters: "@Abc" is 4 characters and is rejected.
            string usernameTag = GetInputText(RegUsernameTag).ToLower();
            string password = RegPassword.Password;
            string confirm = RegConfirmPassword.Password;

            if (string.IsNullOrEmpty(email))
            {
                ShowStatus("❌ Введите email", false);
                return;
            }
            if (!IsValidEmail(email))
            {
                ShowStatus("❌ Некорректный формат email", false);
                return;
            }
            if (string.IsNullOrEmpty(username))
            {
                ShowStatus("❌ Введите имя пользователя", false);
                return;
            }
            if (string.IsNullOrEmpty(usernameTag) || usernameTag.Length < 5)
            {
                ShowStatus("❌ @username должен быть минимум 5 символов (латиница)", false);
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                ShowStatus("❌ Введите пароль", false);
                return;
            }
            if (password != confirm)
            {
                ShowStatus("❌ Пароли не совпадают", false);
                return;
            }
            if (password.Length < 6)
            {
                ShowStatus("❌ Пароль должен быть не менее 6 символов", false);
                return;
            }

            RegisterButton.IsEnabled = false;
            ShowLoading("Регистрация...");

            try
            {
                // Register returns no usable token here; the token comes from the verification
                // dialog instead.
                var (success, _, user, message) = await _apiService.RegisterAsync(email, null, username, password, null, null, usernameTag);

                if (success && user != null)
                {
                    ShowStatus($"✅ {message}", true);

                    var verifyWindow = new VerificationWindow(email, _apiService);
                    verifyWindow.Owner = this;
                    // Blocks until the dialog closes; its IsVerified and Token are read only
                    // afterwards.
                    verifyWindow.ShowDialog();

                    if (verifyWindow.IsVerified)
                    {
                        // Global user and token are set before the chat window opens, since
                        // OpenChatWindow closes this window right away.
                        App.CurrentUser = user;
                        App.AuthToken = verifyWindow.Token;
                        _apiService.SetToken(verifyWindow.Token);
                        OpenChatWindow();
                    }
                    else
                    {
                        ShowStatus("❌ Верификация не пройдена.", false);
                    }
                }
                else
                {
                    ShowStatus($"❌ {message}", false);
                }
            }
            catch (Exception ex)
            {
                ShowStatus($"❌ Ошибка: {ex.Message}", false);
            }
            finally
            {
                // Runs on every path, including validation-free failures and exceptions, so the
                // button and overlay never stay locked.
                RegisterButton.IsEnabled = true;
                HideLoading();
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            string login = GetInputText(LoginEmail);
            string password = LoginPassword.Password;
            bool rememberMe = RememberMeCheckBox.IsChecked ?? false;

            if (string.IsNullOrEmpty(login))
            {
                ShowStatus("❌ Введите email, телефон или @username", false);
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                ShowStatus("❌ Введите пароль", false);
                return;
            }

            LoginButton.IsEnabled = false;
            ShowLoading("Вход...");

            try
            {
                var (success, token, user, message) = await _apiService.LoginAsync(login, password, rememberMe);

                if (success && token != null && user != null)
                {
                    // Remember me on saves the login exactly as typed plus the protected password;
                    // off wipes both, so unticking the box on a successful login also forgets
                    // earlier saved data.
                    if (rememberMe)
                    {
                        Properties.Settings.Default.RememberMe = true;
                        Properties.Settings.Default.SavedEmail = login;
                        Properties.Settings.Default.SavedPassword = ProtectPassword(password);
                        Properties.Settings.Default.Save();
                    }
                    else
                    {
                        Properties.Settings.Default.RememberMe = false;
                        Properties.Settings.Default.SavedEmail = "";
                        Properties.Settings.Default.SavedPassword = "";
                        Properties.Settings.Default.Save();
                    }

                    App.CurrentUser = user;
                    App.AuthToken = token;
                    _apiService.SetToken(token);
                    ShowStatus($"✅ Добро пожаловать, {user.Username}!", true);
                    OpenChatWindow();
                }
                else
                {
                    ShowStatus($"❌ {message}", false);
                }
            }
            catch (Exception ex)
            {
                ShowStatus($"❌ Ошибка: {ex.Message}", false);
            }
            finally
            {
                LoginButton.IsEnabled = true;
                HideLoading();
            }
        }

        private void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            var forgotWindow = new Views.ForgotPasswordWindow();
            forgotWindow.Owner = this;
            forgotWindow.ShowDialog();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// The chat window is shown before this one closes, so under WPF's default
        /// shutdown-on-last-window mode the application keeps running.
        /// </summary>
        private void OpenChatWindow()
        {
            new ChatWindow().Show();
            Close();
        }

        /// <summary>
        /// The hint is a separate TextBlock because a PasswordBox has no text to swap; it is hidden
        /// while focused or non-empty, and its starting state is set at once.
        /// </summary>
        private void SetupPasswordPlaceholder(PasswordBox pb, TextBlock placeholder)
        {
            pb.PasswordChanged += (s, e) => { placeholder.Visibility = string.IsNullOrEmpty(pb.Password) ? Visibility.Visible : Visibility.Collapsed; };
            pb.GotFocus += (s, e) => { placeholder.Visibility = Visibility.Collapsed; };
            pb.LostFocus += (s, e) => { placeholder.Visibility = string.IsNullOrEmpty(pb.Password) ? Visibility.Visible : Visibility.Collapsed; };
            placeholder.Visibility = string.IsNullOrEmpty(pb.Password) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdatePasswordPlaceholders()
        {
            LoginPasswordPlaceholder.Visibility = string.IsNullOrEmpty(LoginPassword.Password) ? Visibility.Visible : Visibility.Collapsed;
            RegPasswordPlaceholder.Visibility = string.IsNullOrEmpty(RegPassword.Password) ? Visibility.Visible : Visibility.Collapsed;
            RegConfirmPasswordPlaceholder.Visibility = string.IsNullOrEmpty(RegConfirmPassword.Password) ? Visibility.Visible : Visibility.Collapsed;
        }

        private static string GetInputText(TextBox tb)
        {
            // Grey foreground means the box is showing its hint, so it counts as empty input.
            if (tb.Foreground is SolidColorBrush br && br.Color == Color.FromRgb(102, 102, 102))
                return "";
            return tb.Text.Trim();
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
