using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Rando.Models;

namespace Rando.Services
{
    /// <summary>
    /// Handles preloading of images for smooth navigation in large collections
    /// </summary>
    public class ImagePreloader : IDisposable
    {
        private readonly ConcurrentDictionary<string, BitmapImage> _imageCache = new();
        private readonly int _maxCacheSize;
        private readonly int _preloadCount;
        private CancellationTokenSource? _cancellationTokenSource;

        public ImagePreloader(int maxCacheSize = 10, int preloadCount = 3)
        {
            _maxCacheSize = maxCacheSize;
            _preloadCount = preloadCount;
        }

        /// <summary>
        /// Try to get a cached image, returns false if not cached
        /// </summary>
        public bool TryGetCachedImage(string filePath, out BitmapImage? image)
        {
            return _imageCache.TryGetValue(filePath, out image);
        }

        /// <summary>
        /// Preload images around the current index for smooth navigation
        /// </summary>
        public async Task PreloadImagesAsync(ImageItem[] images, int currentIndex)
        {
            // Cancel any existing preload operation
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            // Clean up cache if it's getting too large
            if (_imageCache.Count > _maxCacheSize)
            {
                CleanupCache(images, currentIndex);
            }

            // Tasks start as soon as they are created, so the next images load while the previous
            // one is awaited below.
            var preloadTasks = new Task[_preloadCount];

            // With fewer images than the preload count, the same index repeats; later calls return
            // early once the image is cached.
            for (int i = 0; i < _preloadCount; i++)
            {
                // Preload next images
                var nextIndex = (currentIndex + i + 1) % images.Length;
                preloadTasks[i] = PreloadImageAsync(images[nextIndex], cancellationToken);
            }

            // Preload previous image
            var prevIndex = (currentIndex - 1 + images.Length) % images.Length;
            await PreloadImageAsync(images[prevIndex], cancellationToken);

            // Wait for all preload tasks
            await Task.WhenAll(preloadTasks);
        }

        private async Task PreloadImageAsync(ImageItem imageItem, CancellationToken cancellationToken)
        {
            if (imageItem == null || string.IsNullOrEmpty(imageItem.FilePath))
                return;

            // Skip if already cached
            if (_imageCache.ContainsKey(imageItem.FilePath))
                return;

            // Skip animated GIFs as they don't benefit as much from preloading
            if (imageItem.IsAnimatedGif)
                return;

            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return;

                        // Skip if file doesn't exist
                        if (!File.Exists(imageItem.FilePath))
                            return;

                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.UriSource = new Uri(imageItem.FilePath, UriKind.Absolute);
                        // OnLoad reads the whole file during EndInit, so the file is not kept
                        // locked and the bitmap does not depend on the stream later.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        // Use a higher limit to preserve quality for 4K+ images on big screens
                        bitmapImage.DecodePixelWidth = 2560;
                        bitmapImage.EndInit();
                        // A frozen bitmap can be used on the UI thread although it was created on
                        // a worker thread.
                        bitmapImage.Freeze(); // Make it thread-safe

                        // A result finished after cancellation is dropped, but a later preload may
                        // still load the same file again.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            _imageCache.TryAdd(imageItem.FilePath, bitmapImage);
                        }
                    }
                    catch (NotSupportedException)
                    {
                        // Image format not supported by WPF, skip preloading silently
                        return;
                    }
                    catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == unchecked((int)0x88982F50))
                    {
                        // COM error 0x88982F50 indicates no imaging component can decode the file
                        // Silently skip - not all "image" files are actually images
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Silently skip preloading errors as it's just optimization
                        System.Diagnostics.Debug.WriteLine($"Preload error for {imageItem.FileName}: {ex.Message}");
                    }
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                // Silently skip preloading errors outside Task.Run
                System.Diagnostics.Debug.WriteLine($"Preload task error for {imageItem.FileName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Remove images from cache that are far from current position
        /// </summary>
        private void CleanupCache(ImageItem[] images, int currentIndex)
        {
            var pathsToKeep = new HashSet<string>();
            
            // Keep a few images before and after current position
            for (int i = -2; i <= _preloadCount + 1; i++)
            {
                // Adding Length handles the -2 offset only while currentIndex plus the offset is
                // at least minus Length.
                var index = (currentIndex + i + images.Length) % images.Length;
                if (index >= 0 && index < images.Length)
                    pathsToKeep.Add(images[index].FilePath);
            }

            // Remove cached images that should not be kept
            var keysToRemove = new List<string>();
            // Keys are collected first and removed afterwards rather than removing while
            // enumerating.
            foreach (var key in _imageCache.Keys)
            {
                if (!pathsToKeep.Contains(key))
                    keysToRemove.Add(key);
            }

            foreach (var key in keysToRemove)
            {
                _imageCache.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// Clear all cached images
        /// </summary>
        public void ClearCache()
        {
            _imageCache.Clear();
        }

        /// <summary>
        /// Get image from cache or load it if not cached
        /// </summary>
        public async Task<BitmapImage?> GetImageAsync(ImageItem imageItem)
        {
            if (imageItem == null || string.IsNullOrEmpty(imageItem.FilePath))
                return null;

            // Return cached image if available
            if (_imageCache.TryGetValue(imageItem.FilePath, out var cachedImage))
                return cachedImage;

            // Load image (will handle errors gracefully)
            try
            {
                return await Task.Run(() =>
                {
                    if (!File.Exists(imageItem.FilePath))
                        return null;

                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(imageItem.FilePath, UriKind.Absolute);
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    // Use a higher limit to preserve quality for 4K+ images on big screens
                    bitmapImage.DecodePixelWidth = 2560;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();

                    // TryAdd keeps the first entry if a preload stored the same path meanwhile;
                    // this call still returns its own bitmap.
                    _imageCache.TryAdd(imageItem.FilePath, bitmapImage);
                    return bitmapImage;
                });
            }
            catch (Exception ex)
            {
                // Silently skip loading errors
                System.Diagnostics.Debug.WriteLine($"Failed to load image asynchronously: {imageItem.FileName} - {ex.Message}");
                return null;
            }
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            ClearCache();
        }
    }
}
