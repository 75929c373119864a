using System;

namespace Rando.Models
{
    /// <summary>
    /// Metadata extracted from cloud sources
    /// </summary>
    public class ImageMetadata
    {
        /// <summary>
        /// Title of the image
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Date the image was taken or uploaded
        /// </summary>
        public DateTime? DateTaken { get; set; }

        /// <summary>
        /// Size of the image in bytes
        /// </summary>
        public long? FileSize { get; set; }

        /// <summary>
        /// Width of the image in pixels
        /// </summary>
        public int? Width { get; set; }

        /// <summary>
        /// Height of the image in pixels
        /// </summary>
        public int? Height { get; set; }

        /// <summary>
        /// Only Name is required here. The date, size and dimensions stay null until they are set.
        /// </summary>
        public ImageMetadata(string name)
        {
            Name = name;
        }
    }
}
