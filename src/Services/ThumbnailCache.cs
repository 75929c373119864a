using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Rando.Models;

namespace Rando.Services
{
    /// <summary>
    /// Thumbnails decoded off the UI thread, kept per file and size for the life of the cache
    /// </summary>
    public class ThumbnailCache
    {
        private readonly ConcurrentDictionary<(string FilePath, int Size), BitmapSource> _thumbnails = new();

        /// <summary>
        /// Gets a frozen thumbnail decoded at the given width, or null when the file cannot be
        /// decoded
        /// </summary>
        public Task<BitmapSource?> GetThumbnailAsync(ImageItem imageItem, double size)
        {
            var key = (imageItem.FilePath, Size: (int)size);
            if (_thumbnails.TryGetValue(key, out var cached))
                return Task.FromResult<BitmapSource?>(cached);

            return Task.Run<BitmapSource?>(() =>
            {
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(imageItem.FilePath, UriKind.Absolute);
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    // Decoding at the tile's width keeps only thumbnail-sized pixels in memory.
                    bitmap.DecodePixelWidth = key.Size;
                    bitmap.EndInit();
                    bitmap.Freeze();

                    _thumbnails[key] = bitmap;
                    return bitmap;
                }
                catch (Exception)
                {
                    // Not an image WPF can decode, or the file is gone
                    return null;
                }
            });
        }
    }
}
