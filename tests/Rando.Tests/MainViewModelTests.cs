/*
 * Builds throwaway folders under the temp path, loads them through SelectRecentFolder and checks
 * which files become images, which GIFs count as animated, how the tag filter narrows
 * DisplayedImages and how Settings decide what is remembered and auto-loaded. Settings.Instance
 * and TagManager.Instance are shared by all the tests, which leave RememberLastFolder on and
 * AutoLoadOnStartup off.
 */
using Rando.Services;
using Rando.ViewModels;

namespace Rando.Tests;

public class MainViewModelTests
{
    /// <summary>
    /// Each folder gets a new GUID name, so tests do not see each other's files. Only .gif names
    /// get real content: two frames when the name contains "animated", one otherwise. Other files
    /// stay empty, since loading picks files by extension alone.
    /// </summary>
    private static string MakeFolder(params string[] files)
    {
        var folder = Path.Combine(Path.GetTempPath(), "rando-images-" + Guid.NewGuid().ToString("N"));
        foreach (var file in files)
        {
            var path = Path.Combine(folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, file.EndsWith(".gif") ? Gif(file.Contains("animated") ? 2 : 1) : Array.Empty<byte>());
        }
        return folder;
    }

    /// <summary>
    /// A 1x1 GIF with a two-color table and the given number of frames.
    /// </summary>
    private static byte[] Gif(int frames)
    {
        var bytes = new List<byte>("GIF89a"u8.ToArray());
        // The packed byte 0x80 lands at offset 10 with the global table flag set and size bits 0,
        // so 3 << 1 = 6 table bytes follow the two zero bytes, as SkipColorTable reads them.
        bytes.AddRange(new byte[] { 1, 0, 1, 0, 0x80, 0, 0, 0, 0, 0, 255, 255, 255 });
        for (int i = 0; i < frames; i++)
        {
            // Each frame is a graphic control extension with one 4-byte sub-block, then an image
            // descriptor with no local table and a 2-byte LZW sub-block.
            bytes.AddRange(new byte[] { 0x21, 0xF9, 4, 0, 10, 0, 0, 0 });
            bytes.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 0x01, 0 });
        }
        // 0x3B is the trailer, where IsAnimatedGif stops when it has not yet seen a second frame.
        bytes.Add(0x3B);
        return bytes.ToArray();
    }

    [Fact]
    public void LoadingTakesImagesFromSubfoldersWithRelativePaths()
    {
        // notes.txt must be skipped, and b.PNG taken despite its upper-case extension.
        var folder = MakeFolder("a.jpg", "notes.txt", Path.Combine("sub", "b.PNG"), Path.Combine("sub", "deep", "animated.gif"), "still.gif");
        var vm = new MainViewModel();

        vm.SelectRecentFolder(folder);

        // Both sides are sorted, so only the set of relative paths is compared, not the load
        // order.
        Assert.Equal(new[] { "a.jpg", "still.gif", Path.Combine("sub", "b.PNG"), Path.Combine("sub", "deep", "animated.gif") }.OrderBy(p => p),
            vm.AllImageItems.Select(i => i.RelativePath).OrderBy(p => p));
        // still.gif has one frame, so IsAnimatedGif walks to the trailer and returns false;
        // animated.gif returns true at its second image block.
        Assert.Equal(new[] { "animated.gif" }, vm.AllImageItems.Where(i => i.IsAnimatedGif).Select(i => i.FileName));
        // No FilterTag is set, so every loaded image is displayed.
        Assert.Equal(vm.AllImageItems, vm.DisplayedImages);
    }

    [Fact]
    public void RecentFolderReplacesLoadedImages()
    {
        var first = MakeFolder("a.jpg", "b.jpg");
        var second = MakeFolder("c.bmp");
        var vm = new MainViewModel();
        vm.SelectRecentFolder(first);

        // A recent folder always replaces, so the images of the first folder are gone.
        vm.SelectRecentFolder(second);

        Assert.Equal(new[] { "c.bmp" }, vm.AllImageItems.Select(i => i.FileName));
        Assert.Equal(second, vm.SelectedFolderPath);
    }

    [Fact]
    public void FilterTagShowsOnlyTaggedImagesUntilCleared()
    {
        var vm = new MainViewModel();
        vm.SelectRecentFolder(MakeFolder("a.jpg", "b.jpg", "c.jpg"));
        var tag = TagManager.Instance.CreateTag("filter");
        // Loading sorts by path, so index 1 is b.jpg.
        TagManager.Instance.AssignTagToImage(vm.AllImageItems[1].FilePath, tag);

        vm.FilterTag = tag;
        Assert.Equal(new[] { "b.jpg" }, vm.DisplayedImages.Select(i => i.FileName));

        vm.FilterTag = null;
        Assert.Equal(3, vm.DisplayedImages.Count);
    }

    [Fact]
    public void LoadedFolderIsRememberedOnlyWhenRememberLastFolderIsOn()
    {
        var settings = Settings.Instance;
        var kept = MakeFolder("a.jpg");
        var vm = new MainViewModel();

        settings.RememberLastFolder = true;
        vm.SelectRecentFolder(kept);
        // Only the first load is recorded; the second leaves LastSelectedFolder at kept.
        settings.RememberLastFolder = false;
        vm.SelectRecentFolder(MakeFolder("b.jpg"));

        Assert.Equal(kept, settings.LastSelectedFolder);
        // Turned back on for the tests that run after.
        settings.RememberLastFolder = true;
    }

    [Fact]
    public void LastFolderIsLoadedAtStartWhenAutoLoadIsOn()
    {
        var settings = Settings.Instance;
        settings.LastSelectedFolder = MakeFolder("a.jpg");

        settings.AutoLoadOnStartup = true;
        // The constructor loads LastSelectedFolder only when AutoLoadOnStartup is on and the
        // folder exists.
        var loaded = new MainViewModel();
        settings.AutoLoadOnStartup = false;
        var notLoaded = new MainViewModel();

        Assert.Equal(new[] { "a.jpg" }, loaded.AllImageItems.Select(i => i.FileName));
        Assert.Empty(notLoaded.AllImageItems);
    }
}
