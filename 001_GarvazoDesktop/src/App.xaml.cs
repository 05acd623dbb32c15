using Garvazo.Desktop.Models;
using System.Windows;

namespace Garvazo.Desktop
{
    public partial class App : Application
    {
        /// <summary>
        /// The signed-in user, set by MainWindow after login or a verified registration.
        /// </summary>
        public static UserDto? CurrentUser { get; set; }

        /// <summary>
        /// Bearer token for ApiService.SetToken and SignalRService.
        /// </summary>
        public static string? AuthToken { get; set; }
    }
}
