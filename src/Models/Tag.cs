using System;
using System.Windows.Media;

namespace Rando.Models
{
    /// <summary>
    /// Represents a tag that can be assigned to images for categorization and filtering.
    /// </summary>
    public class Tag : IEquatable<Tag>
    {
        /// <summary>
        /// Gets or sets the unique identifier for this tag.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the tag.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the color of the tag as a hex string (e.g., "#FF0000").
        /// </summary>
        public string ColorHex { get; set; }

        /// <summary>
        /// Gets or sets whether this tag should be pinned and always visible.
        /// </summary>
        public bool IsPinned { get; set; }

        /// <summary>
        /// Gets or sets the date and time when this tag was created.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets the date and time when this tag was last modified.
        /// </summary>
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Creates a new tag with default values.
        /// </summary>
        public Tag() : this(string.Empty, "#FF0000", false)
        {
        }

        /// <summary>
        /// Creates a new tag with the specified name and color.
        /// </summary>
        public Tag(string name, string colorHex = "#FF0000", bool isPinned = false)
        {
            // Each call generates a fresh Id, so two tags built with the same name are not equal.
            Id = Guid.NewGuid();
            Name = name;
            ColorHex = colorHex;
            IsPinned = isPinned;
            // Local time. The two timestamps are read separately and can differ by a few ticks.
            CreatedAt = DateTime.Now;
            UpdatedAt = DateTime.Now;
        }

        /// <summary>
        /// Creates a new tag with the specified properties.
        /// </summary>
        public Tag(Guid id, string name, string colorHex = "#FF0000", bool isPinned = false, 
                  DateTime? createdAt = null, DateTime? updatedAt = null)
        {
            Id = id;
            Name = name;
            ColorHex = colorHex;
            IsPinned = isPinned;
            // Missing timestamps default to now, so restoring a stored tag needs both values
            // passed to keep its history.
            CreatedAt = createdAt ?? DateTime.Now;
            UpdatedAt = updatedAt ?? DateTime.Now;
        }

        /// <summary>
        /// Gets the WPF color representation of this tag's color.
        /// </summary>
        public Color GetWpfColor()
        {
            try
            {
                // Accepts the forms ColorConverter understands, such as "#RRGGBB", "#AARRGGBB" or
                // named colors like "Red". A null or unparsable value falls back to red.
                return (Color)ColorConverter.ConvertFromString(ColorHex);
            }
            catch
            {
                return Colors.Red; // Default fallback color
            }
        }

        /// <summary>
        /// Gets the WPF Brush representation of this tag's color.
        /// </summary>
        public SolidColorBrush GetBrush()
        {
            // Returns a new brush on every call.
            return new SolidColorBrush(GetWpfColor());
        }

        #region IEquatable Implementation

        /// <summary>
        /// Identity is the Id alone. Name, color, pin state and timestamps are ignored.
        /// </summary>
        public bool Equals(Tag? other)
        {
            if (other == null) return false;
            return Id == other.Id;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as Tag);
        }

        /// <summary>
        /// Hashes the same field that Equals compares. Changing Id while the tag sits in a hash set
        /// or is used as a dictionary key makes it unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion
    }
}
