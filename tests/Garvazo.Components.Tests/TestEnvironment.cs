using System.Runtime.CompilerServices;

namespace Garvazo.Components.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// The tests' application data (settings, saved tabs, exports) goes to one temp folder.
    /// </summary>
    [ModuleInitializer]
    internal static void PointApplicationDataAtTempFolder() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("garvazo-tests").FullName);
}
