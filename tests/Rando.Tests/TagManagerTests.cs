/*
 * Exercises TagManager.Instance, whose tags and assignments the tests read back from tags.json and
 * imageTags.json in the per-user ApplicationData Rando folder. xUnit builds a new class instance
 * for each test, so the constructor's NukeAllTags empties the singleton before every test. The
 * tests cover sorting, assignment counting, deletion, export and import, and keeping aside files
 * that do not parse.
 */
using System.Text.Json;
using Rando.Models;
using Rando.Services;

namespace Rando.Tests;

public class TagManagerTests
{
    private static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rando");
    private readonly TagManager _tags = TagManager.Instance;

    public TagManagerTests()
    {
        _tags.NukeAllTags();
    }

    [Fact]
    public void CreatedTagIsSavedAndPinnedTagsSortFirstThenByName()
    {
        _tags.CreateTag("beach");
        _tags.CreateTag("autumn");
        _tags.CreateTag("zoo", isPinned: true);

        // Pinned tags come first, then the rest by name, so zoo leads autumn and beach.
        Assert.Equal(new[] { "zoo", "autumn", "beach" }, _tags.Tags.Select(t => t.Name));
        var saved = JsonSerializer.Deserialize<List<Tag>>(File.ReadAllText(Path.Combine(DataFolder, "tags.json")))!;
        Assert.Equal(3, saved.Count);
    }

    [Fact]
    public void AssigningCountingListingAndRemovingImageTags()
    {
        var beach = _tags.CreateTag("beach");
        var family = _tags.CreateTag("family");

        _tags.AssignTagToImage("/pics/a.jpg", beach);
        _tags.AssignTagToImage("/pics/b.jpg", beach);
        // A repeated assignment is not stored twice: beach still counts two images.
        _tags.AssignTagToImage("/pics/a.jpg", beach);
        _tags.AssignTagToImage("/pics/a.jpg", family);

        Assert.Equal(2, _tags.GetImageCountForTag(beach));
        Assert.Equal(new[] { "/pics/a.jpg", "/pics/b.jpg" }, _tags.GetImagePathsForTag(beach));
        Assert.Equal(new[] { beach, family }, _tags.GetTagsForImage("/pics/a.jpg"));

        _tags.RemoveTagFromImage("/pics/a.jpg", beach);

        Assert.Equal(new[] { "/pics/b.jpg" }, _tags.GetImagePathsForTag(beach));
        Assert.Equal(new[] { family }, _tags.GetTagsForImage("/pics/a.jpg"));
        // The saved assignments read back, as they are at the next start.
        var saved = JsonSerializer.Deserialize<List<ImageTag>>(File.ReadAllText(Path.Combine(DataFolder, "imageTags.json")))!;
        // After the removal two assignments are left: b.jpg to beach and a.jpg to family.
        Assert.Equal(2, saved.Count);
    }

    [Fact]
    public void DeletingTagRemovesItsAssignments()
    {
        var beach = _tags.CreateTag("beach");
        var family = _tags.CreateTag("family");
        _tags.AssignTagToImage("/pics/a.jpg", beach);
        _tags.AssignTagToImage("/pics/a.jpg", family);

        _tags.DeleteTag(beach);

        // Deleting beach also drops a.jpg's beach assignment, leaving only family.
        Assert.Equal(new[] { family }, _tags.Tags);
        Assert.Equal(new[] { family }, _tags.GetTagsForImage("/pics/a.jpg"));
        Assert.Equal(0, _tags.GetImageCountForTag(beach));
    }

    [Fact]
    public void ImportReplacingRestoresExportedTags()
    {
        var beach = _tags.CreateTag("beach");
        _tags.AssignTagToImage("/pics/a.jpg", beach);
        var file = Path.GetTempFileName();
        _tags.ExportTags(file);
        // The exported file keeps beach and its assignment; nuking and adding later change only
        // the live state.
        _tags.NukeAllTags();
        _tags.CreateTag("later");

        _tags.ImportTags(file, merge: false);

        // Replacing drops later, and the beach object from before the export still finds a.jpg.
        Assert.Equal(new[] { "beach" }, _tags.Tags.Select(t => t.Name));
        Assert.Equal(new[] { "/pics/a.jpg" }, _tags.GetImagePathsForTag(beach));
    }

    [Fact]
    public void ImportMergingKeepsExistingTagsAndSkipsSameId()
    {
        var beach = _tags.CreateTag("beach");
        var file = Path.GetTempFileName();
        _tags.ExportTags(file);
        // Renamed after the export: the merge skips the exported tag with the same Id, so seaside
        // keeps its name and later stays beside it.
        beach.Name = "seaside";
        _tags.CreateTag("later");

        _tags.ImportTags(file, merge: true);

        Assert.Equal(new[] { "later", "seaside" }, _tags.Tags.Select(t => t.Name));
    }

    [Fact]
    public void ImportOfFileThatIsNotJsonOrHasListsOfWrongShapeThrowsAndLeavesTags()
    {
        var beach = _tags.CreateTag("beach");
        _tags.AssignTagToImage("/pics/a.jpg", beach);
        var file = Path.GetTempFileName();

        // The second text parses as JSON but has ImageTags as an object rather than a list.
        foreach (var text in new[] { "not json", "{\"Tags\": [], \"ImageTags\": {\"TagId\": 1}}" })
        {
            File.WriteAllText(file, text);

            Assert.Throws<Exception>(() => _tags.ImportTags(file));

            // After each failed import the tag and its assignment are unchanged.
            Assert.Equal(new[] { "beach" }, _tags.Tags.Select(t => t.Name));
            Assert.Equal(new[] { "/pics/a.jpg" }, _tags.GetImagePathsForTag(beach));
        }
    }

    [Fact]
    public void FilesThatDoNotParseAtStartAreKeptAsideBeforeTheNextSave()
    {
        // An array cut off mid-object, so neither file parses.
        var cutOff = "[{\"Name\": \"beach\"";
        foreach (var name in new[] { "tags.json", "imageTags.json" })
        {
            File.WriteAllText(Path.Combine(DataFolder, name), cutOff);
        }
        // A fresh start, as the program's first use of TagManager.Instance makes.
        var started = (TagManager)Activator.CreateInstance(typeof(TagManager), nonPublic: true)!;

        // The first save after the failed load moves each unparsed file to a .bak beside it, with
        // its text unchanged.
        started.AssignTagToImage("/pics/a.jpg", started.CreateTag("later"));

        Assert.Equal(cutOff, File.ReadAllText(Path.Combine(DataFolder, "tags.json.bak")));
        Assert.Equal(cutOff, File.ReadAllText(Path.Combine(DataFolder, "imageTags.json.bak")));
    }

    [Fact]
    public void DeleteAllClearsTagsAndAssignments()
    {
        var beach = _tags.CreateTag("beach");
        _tags.AssignTagToImage("/pics/a.jpg", beach);

        _tags.NukeAllTags();

        Assert.Empty(_tags.Tags);
        Assert.Empty(_tags.ImageTags);
        // The empty tag list is saved as an empty JSON array.
        Assert.Equal("[]", File.ReadAllText(Path.Combine(DataFolder, "tags.json")));
    }
}
