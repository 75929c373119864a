/*
 * Shows one image item's thumbnail, its relative path or file name and a GIF badge, and raises
 * DoubleClickRequested with that item on double-click. Setting ImageItem or ThumbnailSize, or the
 * Loaded event, starts LoadThumbnail. It numbers each load, asks a cache shared by all instances
 * for the picture, and applies the result only if no newer load began meanwhile. A size change
 * also resizes the control to a square of that size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Rando.Models;
using Rando.Services;
using WinForms = System.Windows.Forms;

namespace Rando.Views
{
    /// <summary>
    /// UserControl that displays a single thumbnail with file name and GIF indicator
    /// </summary>
    public partial class ThumbnailView : UserControl
    {
        /// <summary>
        /// One cache instance serves every ThumbnailView, so all views request thumbnails from the
        /// same cache.
        /// </summary>
        private static readonly ThumbnailCache _thumbnailCache = new ThumbnailCache();

        public static readonly DependencyProperty ImageItemProperty =
            DependencyProperty.Register(nameof(ImageItem), typeof(ImageItem), typeof(ThumbnailView),
                new PropertyMetadata(null, OnImageItemChanged));

        /// <summary>
        /// The default of 250 does not fire OnThumbnailSizeChanged, so a view whose size is never
        /// set keeps _requestedSize at 0 until OnLoaded copies the default.
        /// </summary>
        public static readonly DependencyProperty ThumbnailSizeProperty =
            DependencyProperty.Register(nameof(ThumbnailSize), typeof(double), typeof(ThumbnailView),
                new PropertyMetadata(250.0, OnThumbnailSizeChanged));

        private ImageItem? _imageItem;
        /// <summary>
        /// Zero means no size has been applied yet; OnLoaded uses that as the signal to seed the
        /// size, Width and Height from ThumbnailSize.
        /// </summary>
        private double _requestedSize;
        /// <summary>
        /// Incremented on every LoadThumbnail call; only the call holding the latest value may set
        /// the image after its await.
        /// </summary>
        private int _loadCount;

        public ThumbnailView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public ImageItem? ImageItem
        {
            get => (ImageItem?)GetValue(ImageItemProperty);
            set => SetValue(ImageItemProperty, value);
        }

        public double ThumbnailSize
        {
            get => (double)GetValue(ThumbnailSizeProperty);
            set => SetValue(ThumbnailSizeProperty, value);
        }

        public event EventHandler<ImageItem>? DoubleClickRequested;

        private static void OnImageItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ThumbnailView view)
            {
                view.LoadThumbnail();
            }
        }

        private static void OnThumbnailSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ThumbnailView view)
            {
                view._requestedSize = (double)e.NewValue;
                // The control is kept square: a size of 180 sets both Width and Height to 180
                // before the thumbnail for that size is requested.
                view.Width = view._requestedSize;
                view.Height = view._requestedSize;
                view.LoadThumbnail();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Initialize requested size from current property if not set
            if (_requestedSize == 0)
            {
                _requestedSize = ThumbnailSize;
                Width = _requestedSize;
                Height = _requestedSize;
            }
            LoadThumbnail();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so exceptions from the cache are
        /// caught inside.
        /// </summary>
        private async void LoadThumbnail()
        {
            // Numbered, so that after the await a later load for another item or size can be
            // detected.
            var load = ++_loadCount;
            // This snapshot of the item is used for this load and later by the double-click
            // handler.
            _imageItem = ImageItem;

            if (_imageItem == null)
            {
                ThumbnailImage.Source = null;
                FileNameText.Text = string.Empty;
                PlaceholderIcon.Visibility = Visibility.Visible;
                GifBadge.Visibility = Visibility.Collapsed;
                return;
            }

            // Display full relative path instead of just filename
            FileNameText.Text = !string.IsNullOrEmpty(_imageItem.RelativePath) 
                ? _imageItem.RelativePath 
                : System.IO.Path.GetFileName(_imageItem.FilePath);

            // Show animated GIF badge
            GifBadge.Visibility = _imageItem.IsAnimatedGif ? Visibility.Visible : Visibility.Collapsed;

            // Show loading indicator
            LoadingIndicator.Visibility = Visibility.Visible;
            PlaceholderIcon.Visibility = Visibility.Visible;

            try
            {
                // Use the requested size, falling back to the ThumbnailSize property if not set
                var size = _requestedSize > 0 ? _requestedSize : ThumbnailSize;
                var thumbnail = await _thumbnailCache.GetThumbnailAsync(_imageItem, size);

                // Verify that no later load has started while loading
                if (load == _loadCount && thumbnail != null)
                {
                    // The placeholder is hidden only when a current, non-null thumbnail arrives; a
                    // null or stale result leaves it shown.
                    ThumbnailImage.Source = thumbnail;
                    PlaceholderIcon.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                // Silently fail - placeholder will show
            }
            finally
            {
                // This runs for current, stale and failed loads alike.
                LoadingIndicator.Visibility = Visibility.Collapsed;
            }
        }

        private void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // When the latest load had no item, a double-click raises nothing.
            if (_imageItem != null)
            {
                DoubleClickRequested?.Invoke(this, _imageItem);
            }
        }
    }
}
