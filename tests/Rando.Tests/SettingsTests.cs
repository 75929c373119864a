using System.Configuration;
using Rando.Services;

namespace Rando.Tests;

public class SettingsTests
{
    [Fact]
    public void ChangedValueIsWrittenToConfigurationFile()
    {
        var settings = Settings.Instance;
        var count = settings.ImageCount + 1;

        settings.ImageCount = count;

        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        Assert.Equal(count.ToString(), config.AppSettings.Settings["ImageCount"].Value);
    }
}
