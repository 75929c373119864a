using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using Rando.Models;

namespace Rando.Services
{
    /// <summary>
    /// Singleton manager for image tags with JSON persistence
    /// </summary>
    public partial class TagManager : ObservableObject
    {
        /// <summary>
        /// Created on the first read of Instance; the constructor then loads both data files, so
        /// the first access touches the disk.
        /// </summary>
        private static TagManager _instance;
        private readonly string _tagsFile;
        private readonly string _imageTagsFile;

        public static TagManager Instance => _instance ??= new TagManager();

        [ObservableProperty]
        private ObservableCollection<Tag> tags = new();

        [ObservableProperty]
        private ObservableCollection<ImageTag> imageTags = new();

        private TagManager()
        {
            // Both files live in a "Rando" folder under the per-user roaming application data
            // folder.
            string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rando");
            // This does nothing if the folder exists, and it makes sure later saves have a folder
            // to write into.
            Directory.CreateDirectory(appDataPath);
            
            _tagsFile = Path.Combine(appDataPath, "tags.json");
            _imageTagsFile = Path.Combine(appDataPath, "imageTags.json");
            
            LoadTags();
            LoadImageTags();
        }

        /// <summary>
        /// Creates a hash of an image path
        /// </summary>
        public string HashImagePath(string path)
        {
            // The path is hashed exactly as given, with no normalising, so "C:\a.jpg" and
            // "c:\a.jpg" produce different keys.
            using var sha256 = SHA256.Create();
            var bytes = Encoding.UTF8.GetBytes(path);
            var hash = sha256.ComputeHash(bytes);
            // BitConverter produces "AB-CD-…", so dropping the dashes and lowercasing gives 64
            // lowercase hex characters.
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }

        #region Persistence

        /// <summary>
        /// A missing file or any read or parse error leaves Tags empty; errors go only to debug
        /// output. A file that does not parse is copied to tags.json.bak first, so the next save
        /// does not overwrite the only copy of its tags.
        /// </summary>
        private void LoadTags()
        {
            try
            {
                if (File.Exists(_tagsFile))
                {
                    var json = File.ReadAllText(_tagsFile);
                    // A file holding the JSON literal null deserializes to null, which becomes an
                    // empty list.
                    var tags = JsonSerializer.Deserialize<List<Tag>>(json) ?? new List<Tag>();
                    // Pinned tags come first because false sorts before true, then tags are
                    // ordered by name. SortTags applies the same order.
                    Tags = new ObservableCollection<Tag>(tags.OrderBy(t => !t.IsPinned).ThenBy(t => t.Name));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error loading tags: {ex.Message}");
                if (ex is JsonException)
                {
                    File.Copy(_tagsFile, _tagsFile + ".bak", true);
                }
            }
        }

        private void LoadImageTags()
        {
            try
            {
                if (File.Exists(_imageTagsFile))
                {
                    var json = File.ReadAllText(_imageTagsFile);
                    var imageTags = JsonSerializer.Deserialize<List<ImageTag>>(json) ?? new List<ImageTag>();
                    ImageTags = new ObservableCollection<ImageTag>(imageTags);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error loading image tags: {ex.Message}");
                // As with the tags, a file that does not parse is kept as imageTags.json.bak.
                if (ex is JsonException)
                {
                    File.Copy(_imageTagsFile, _imageTagsFile + ".bak", true);
                }
            }
        }

        /// <summary>
        /// A failed save is only logged, so the in-memory tags can differ from the file until the
        /// next successful save.
        /// </summary>
        private void SaveTags()
        {
            try
            {
                var json = JsonSerializer.Serialize(Tags.ToList(), new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_tagsFile, json);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error saving tags: {ex.Message}");
            }
        }

        private void SaveImageTags()
        {
            try
            {
                var json = JsonSerializer.Serialize(ImageTags.ToList(), new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_imageTagsFile, json);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error saving image tags: {ex.Message}");
            }
        }

        #endregion

        #region Tag Management

        /// <summary>
        /// Creates a new tag and saves it
        /// </summary>
        public Tag CreateTag(string name, string colorHex = "#FF0000", bool isPinned = false)
        {
            // Names are not checked for uniqueness, so two tags may share a name.
            var tag = new Tag(name, colorHex, isPinned);
            Tags.Add(tag);
            SortTags();
            SaveTags();
            return tag;
        }

        /// <summary>
        /// Updates an existing tag
        /// </summary>
        public void UpdateTag(Tag tag)
        {
            // The match is by Id, and the stored instance is replaced by the one passed in. An
            // unknown Id changes nothing and saves nothing.
            var existing = Tags.FirstOrDefault(t => t.Id == tag.Id);
            if (existing != null)
            {
                var index = Tags.IndexOf(existing);
                Tags[index] = tag;
                // The tag is re-sorted because its name or pin state may have changed.
                SortTags();
                SaveTags();
            }
        }

        /// <summary>
        /// Deletes a tag and removes all its associations
        /// </summary>
        public void DeleteTag(Tag tag)
        {
            Tags.Remove(tag);
            
            // Remove all image tag associations for this tag
            var toRemove = ImageTags.Where(it => it.TagId == tag.Id).ToList();
            // The matches are snapshotted with ToList first, because removing from ImageTags while
            // enumerating it would throw.
            foreach (var it in toRemove)
            {
                ImageTags.Remove(it);
            }
            
            // Both files are rewritten even when the tag was not in the list.
            SaveTags();
            SaveImageTags();
        }

        #endregion

        #region Image Tag Management

        /// <summary>
        /// Assigns a tag to an image
        /// </summary>
        public void AssignTagToImage(string imagePath, Tag tag)
        {
            // An association is keyed by path hash plus TagId, so assigning the same pair twice
            // does nothing and skips the save.
            var hash = HashImagePath(imagePath);
            var existing = ImageTags.FirstOrDefault(it => it.ImagePathHash == hash && it.TagId == tag.Id);
            
            if (existing == null)
            {
                // The raw path is kept alongside the hash so that GetImagePathsForTag can return
                // it.
                var imageTag = new ImageTag(hash, imagePath, tag.Id);
                ImageTags.Add(imageTag);
                SaveImageTags();
            }
        }

        /// <summary>
        /// Removes a tag from an image
        /// </summary>
        public void RemoveTagFromImage(string imagePath, Tag tag)
        {
            var hash = HashImagePath(imagePath);
            var imageTag = ImageTags.FirstOrDefault(it => it.ImagePathHash == hash && it.TagId == tag.Id);
            
            if (imageTag != null)
            {
                ImageTags.Remove(imageTag);
                SaveImageTags();
            }
        }

        /// <summary>
        /// Gets all tags assigned to an image
        /// </summary>
        public List<Tag> GetTagsForImage(string imagePath)
        {
            var hash = HashImagePath(imagePath);
            // This query is deferred and runs again for each tag checked. The result follows the
            // order of Tags, and TagIds with no matching tag are dropped.
            var tagIds = ImageTags.Where(it => it.ImagePathHash == hash).Select(it => it.TagId);
            return Tags.Where(t => tagIds.Contains(t.Id)).ToList();
        }

        /// <summary>
        /// Gets the count of images associated with a tag
        /// </summary>
        public int GetImageCountForTag(Tag tag)
        {
            // This counts association entries, not distinct files on disk.
            return ImageTags.Count(it => it.TagId == tag.Id);
        }

        /// <summary>
        /// Gets all image paths associated with a tag
        /// </summary>
        public List<string> GetImagePathsForTag(Tag tag)
        {
            return ImageTags.Where(it => it.TagId == tag.Id).Select(it => it.ImagePath).ToList();
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Purges all data
        /// </summary>
        public void NukeAllTags()
        {
            Tags.Clear();
            ImageTags.Clear();
            SaveTags();
            SaveImageTags();
        }

        private void SortTags()
        {
            // ToList is required before Clear because the query reads Tags lazily and would see an
            // empty list afterwards.
            var sorted = Tags.OrderBy(t => !t.IsPinned).ThenBy(t => t.Name).ToList();
            Tags.Clear();
            foreach (var tag in sorted)
            {
                Tags.Add(tag);
            }
        }
        #endregion

        #region Import/Export

        /// <summary>
        /// Exports all tags and image tag associations to JSON file
        /// </summary>
        public void ExportTags(string filePath)
        {
            try
            {
                // ImportTags reads the Tags and ImageTags names and ignores Version and
                // ExportDate. ExportDate is local time.
                var exportData = new
                {
                    Version = 1,
                    ExportDate = DateTime.Now,
                    Tags = Tags.ToList(),
                    ImageTags = ImageTags.ToList()
                };
                
                var json = JsonSerializer.Serialize(exportData, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(filePath, json);
            }
            catch (Exception ex)
            {
                // Only the message is carried over; the original exception is not kept as the
                // inner exception.
                throw new Exception($"Failed to export tags: {ex.Message}");
            }
        }

        /// <summary>
        /// Imports tags and image tag associations from JSON file
        /// </summary>
        /// <param name="filePath">Path to the export file</param>
        /// <param name="merge">True to merge with existing tags, false to replace all</param>
        public void ImportTags(string filePath, bool merge = false)
        {
            try
            {
                var json = File.ReadAllText(filePath);
                // Parsing happens before anything is cleared, so text that is not valid JSON
                // leaves the current tags in memory.
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                // Both lists are read before anything is cleared too, so lists of the wrong shape
                // leave the current tags in memory.
                var importedTags = root.TryGetProperty("Tags", out var tagsElement) ? JsonSerializer.Deserialize<List<Tag>>(tagsElement.GetRawText()) ?? new List<Tag>() : null;
                var importedImageTags = root.TryGetProperty("ImageTags", out var imageTagsElement) ? JsonSerializer.Deserialize<List<ImageTag>>(imageTagsElement.GetRawText()) ?? new List<ImageTag>() : null;
                
                // Clear existing if not merging
                if (!merge)
                {
                    // In replace mode only memory is cleared here; the files are rewritten at the
                    // end.
                    Tags.Clear();
                    ImageTags.Clear();
                }
                
                // Import tags
                if (importedTags != null)
                {
                    // When Ids collide, the existing tag is kept and the imported one is skipped,
                    // even if its name or colour differs.
                    foreach (var tag in importedTags)
                    {
                        // Don't add duplicates if merging
                        if (!Tags.Any(t => t.Id == tag.Id))
                        {
                            Tags.Add(tag);
                        }
                    }
                }
                
                // Import image tags
                if (importedImageTags != null)
                {
                    foreach (var imageTag in importedImageTags)
                    {
                        // Associations are matched by hash plus TagId. One whose TagId has no tag
                        // is still added.
                        if (!ImageTags.Any(it => it.ImagePathHash == imageTag.ImagePathHash && it.TagId == imageTag.TagId))
                        {
                            ImageTags.Add(imageTag);
                        }
                    }
                }
                
                // The list is sorted once after all additions, so merged tags fall into
                // pinned-then-name order.
                SortTags();
                SaveTags();
                SaveImageTags();
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to import tags: {ex.Message}");
            }
        }

        #endregion
    }
}
