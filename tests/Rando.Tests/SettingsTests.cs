/*
 * Checks that setting ImageCount writes it as an appSettings entry to settings.config in the
 * per-user ApplicationData Rando folder, and that a new Settings made through its non-public
 * constructor reads the same value back.
 */
using System.Configuration;
using Rando.Services;

namespace Rando.Tests;

public class SettingsTests
{
    [Fact]
    public void ChangedValueIsWrittenToUserSettingsFileAndReadAtNextStart()
    {
        var settings = Settings.Instance;
        // One more than the stored value, so the check cannot pass on a value written earlier.
        var count = settings.ImageCount + 1;

        settings.ImageCount = count;

        // The per-user folder, not the install folder beside the executable, which may be
        // read-only.
        var file = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rando", "settings.config") };
        var config = ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None);
        Assert.Equal(count.ToString(), config.AppSettings.Settings["ImageCount"].Value);
        var restarted = (Settings)Activator.CreateInstance(typeof(Settings), nonPublic: true)!;
        Assert.Equal(count, restarted.ImageCount);
    }
}
