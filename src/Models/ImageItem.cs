using System;
using System.IO;

namespace Rando.Models
{
    /// <summary>
    /// Represents an image item
    /// </summary>
    public class ImageItem : IEquatable<ImageItem>
    {
        /// <summary>
        /// Absolute file path on disk or cloud URL
        /// </summary>
        public string FilePath { get; init; }
        
        /// <summary>
        /// Relative path from the scanned root folder
        /// </summary>
        public string RelativePath { get; set; } = string.Empty;
        
        /// <summary>
        /// Original index before grouping operations (for revert)
        /// </summary>
        public int OriginalIndex { get; set; }
        
        /// <summary>
        /// Whether this image is an animated GIF
        /// </summary>
        public bool IsAnimatedGif { get; set; }

        /// <summary>
        /// Whether this is a cloud-based image
        /// </summary>
        public bool IsCloudBased => CloudSource != null;

        /// <summary>
        /// Cloud source information if this is a cloud image
        /// </summary>
        public CloudSource CloudSource { get; set; }

        /// <summary>
        /// Metadata extracted from cloud source
        /// </summary>
        public ImageMetadata Metadata { get; set; }

        /// <summary>
        /// FilePath is init-only, so it can be set only here or in an object initializer.
        /// </summary>
        public ImageItem(string filePath, string relativePath = "", int originalIndex = 0, bool isAnimatedGif = false, CloudSource cloudSource = null, ImageMetadata metadata = null)
        {
            FilePath = filePath;
            RelativePath = relativePath;
            OriginalIndex = originalIndex;
            IsAnimatedGif = isAnimatedGif;
            CloudSource = cloudSource;
            Metadata = metadata;
        }
        
        /// <summary>
        /// Name (from metadata or file name) for display
        /// </summary>
        public string DisplayName => Metadata != null ? Metadata.Name : Path.GetFileName(FilePath);

        /// <summary>
        /// File name with extension, without the folder
        /// </summary>
        public string FileName => Path.GetFileName(FilePath);
        
        /// <summary>
        /// Parent folder name for display
        /// </summary>
        public string FolderName
        {
            get
            {
                // GetDirectoryName returns null for a root such as "C:\", which gives an empty
                // name here. For "C:\pics\a.jpg" this returns "pics".
                var dir = Path.GetDirectoryName(FilePath);
                if (string.IsNullOrEmpty(dir)) return string.Empty;
                return Path.GetFileName(dir);
            }
        }
        
        /// <summary>
        /// Unique identifier for this item (for tracking after operations)
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Equality uses the per-instance Guid, so two items with the same FilePath are still
        /// unequal.
        /// </summary>
        public bool Equals(ImageItem other)
        {
            if (other == null) return false;
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ImageItem);
        }

        /// <summary>
        /// This hashes the same Id that Equals compares, so the item behaves consistently in sets
        /// and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
