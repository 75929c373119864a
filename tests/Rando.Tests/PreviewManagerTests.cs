/*
 * Checks the preview build's expired state: no banner or warning is shown, no days are left, and
 * the expiration message opens with the expired text.
 */
using Rando.Services;

namespace Rando.Tests;

public class PreviewManagerTests
{
    [Fact]
    public void PreviewBuildHasExpired()
    {
        Assert.True(PreviewManager.IsPreviewBuild);
        Assert.True(PreviewManager.IsExpired);
        Assert.False(PreviewManager.ShouldShowBanner);
        Assert.False(PreviewManager.ShouldShowWarning);
        Assert.Equal(0, PreviewManager.DaysUntilExpiration);
        Assert.StartsWith("This preview version of Rando has expired.", PreviewManager.GetExpirationMessage());
    }
}
