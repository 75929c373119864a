/*
 * Links one image, stored by path and path hash, to one tag Id, with the time of linking.
 */
using System;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Rando.Models
{
    public class ImageTag
    {
        public string ImagePathHash { get; set; }
        public string ImagePath { get; set; }
        public Guid TagId { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// For System.Text.Json, which cannot bind the nullable createdAt below to CreatedAt.
        /// </summary>
        public ImageTag() : this(string.Empty, string.Empty, Guid.Empty)
        {
        }

        public ImageTag(string imagePathHash, string imagePath, Guid tagId, DateTime? createdAt = null)
        {
            ImagePathHash = imagePathHash;
            ImagePath = imagePath;
            TagId = tagId;
            // When no time is given, the local current time is used, which includes the
            // parameterless constructor.
            CreatedAt = createdAt ?? DateTime.Now;
        }
    }
}
