// Stand-in for the maker's Mythetech.Framework: the recorded answer to the privacy prompt.
using Mythetech.Framework.Infrastructure.Settings;

namespace Mythetech.Framework.Infrastructure.Privacy;

/// <summary>
/// Whether the privacy prompt has been answered, and the answer.
/// </summary>
public class PrivacySettings : SettingsBase
{
    public bool HasSeenPrivacyDialog { get; set; }

    public bool ConsentGiven { get; set; }
}

public static class PrivacySettingsExtensions
{
    public static bool HasSeenPrivacyDialog(this ISettingsProvider provider) =>
        provider.GetSettings<PrivacySettings>().HasSeenPrivacyDialog;
}
