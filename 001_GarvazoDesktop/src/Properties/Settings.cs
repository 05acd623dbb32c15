using System.Configuration;

namespace Garvazo.Properties
{
    /// <summary>
    /// User-scoped settings, kept per Windows user by the local settings provider until Save.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RememberMe
        {
            get => (bool)this[nameof(RememberMe)];
            set => this[nameof(RememberMe)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SavedEmail
        {
            get => (string)this[nameof(SavedEmail)];
            set => this[nameof(SavedEmail)] = value;
        }

        /// <summary>
        /// DPAPI-protected, Base64 (see MainWindow.ProtectPassword).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SavedPassword
        {
            get => (string)this[nameof(SavedPassword)];
            set => this[nameof(SavedPassword)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool NotificationsEnabled
        {
            get => (bool)this[nameof(NotificationsEnabled)];
            set => this[nameof(NotificationsEnabled)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SoundEnabled
        {
            get => (bool)this[nameof(SoundEnabled)];
            set => this[nameof(SoundEnabled)] = value;
        }

        /// <summary>
        /// Base address of the server's API; its SignalR hub is at /hubs/chat under it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:5080")]
        public string ServerUrl
        {
            get => (string)this[nameof(ServerUrl)];
            set => this[nameof(ServerUrl)] = value;
        }

        public string HubUrl => ServerUrl.TrimEnd('/') + "/hubs/chat";
    }
}
