using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rando.Tests;

/// <summary>
/// TagManager and SlideshowSettings read the application data folder once, so it is pointed at a
/// fresh temporary folder before any test runs.
/// </summary>
internal static class TestEnvironment
{
    [ModuleInitializer]
    internal static void UseTemporaryAppData()
    {
        var folder = Path.Combine(Path.GetTempPath(), "rando-tests-" + Guid.NewGuid().ToString("N"));
        // GetFolderPath returns an empty string for a folder that does not exist.
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
    }
}
