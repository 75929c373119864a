using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Rando.Models;
using Rando.Services;

namespace Rando.ViewModels
{
    /// <summary>
    /// Plays images in the slideshow window by the SlideshowSettings loaded when it is created
    /// </summary>
    public partial class SlideshowViewModel : ObservableObject
    {
        private const double ZoomStep = 0.25;

        /// <summary>
        /// Ticks several times a second while playing, to count down to the next image.
        /// </summary>
        private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(250) };
        private ImagePreloader? _preloader;
        private DateTime _nextImageAt;
        private SortMode _sortMode;
        private int _currentIndex;

        public SlideshowSettings Settings { get; } = SlideshowSettings.Load();

        [ObservableProperty]
        private List<ImageItem> images = new();

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FileInfoText))]
        private ImageItem? currentImage;

        /// <summary>
        /// The decoded bitmap of CurrentImage, taken from the preloader
        /// </summary>
        [ObservableProperty]
        private BitmapImage? currentImageSource;

        [ObservableProperty]
        private double zoomLevel = 1.0;

        [ObservableProperty]
        private bool showControls = true;

        [ObservableProperty]
        private bool showTimer;

        [ObservableProperty]
        private bool isFullScreen;

        [ObservableProperty]
        private bool isPlaying;

        [ObservableProperty]
        private int secondsRemaining;

        public SlideshowViewModel()
        {
            ShowTimer = Settings.ShowTimer;
            _timer.Tick += (s, e) => OnTimerTick();
        }

        /// <summary>
        /// Setting the index shows that image, even when it is the index already shown; an index
        /// outside Images is ignored.
        /// </summary>
        public int CurrentIndex
        {
            get => _currentIndex;
            set
            {
                if (value < 0 || value >= Images.Count)
                    return;

                SetProperty(ref _currentIndex, value);
                OnPropertyChanged(nameof(ProgressText));
                ShowCurrentImage();
            }
        }

        public string ProgressText => $"{CurrentIndex + 1} / {Images.Count}";

        public string FileInfoText => CurrentImage == null ? string.Empty : Settings.FileDisplayFormat switch
        {
            FileDisplayFormat.FullPath => CurrentImage.FilePath,
            FileDisplayFormat.FolderAndFilename => $"{CurrentImage.FolderName}/{CurrentImage.FileName}",
            _ => CurrentImage.FileName
        };

        /// <summary>
        /// Plays Images, or AllFolderImages when Images is empty, from StartingImage.
        /// </summary>
        [RelayCommand]
        private void StartSlideshow(SlideshowStartOptions options)
        {
            _sortMode = options.OverrideSortMode ?? Settings.DefaultSortMode;
            Images = Order(options.Images.Count > 0 ? options.Images : options.AllFolderImages ?? new List<ImageItem>());
            _preloader = new ImagePreloader();
            IsFullScreen = Settings.AlwaysStartFullScreen;
            IsPlaying = !options.StartPaused;

            CurrentIndex = options.StartingImage == null ? 0 : Math.Max(0, Images.IndexOf(options.StartingImage));
        }

        [RelayCommand]
        private void StopSlideshow()
        {
            _timer.Stop();
            IsPlaying = false;
            _preloader?.Dispose();
            _preloader = null;
        }

        [RelayCommand]
        private void TogglePlayPause()
        {
            IsPlaying = !IsPlaying;
        }

        partial void OnIsPlayingChanged(bool value)
        {
            RestartTimer();
        }

        [RelayCommand]
        private void NextImage()
        {
            MoveTo(CurrentIndex + 1);
        }

        [RelayCommand]
        private void PreviousImage()
        {
            MoveTo(CurrentIndex - 1);
        }

        /// <summary>
        /// Past either end the index wraps round when LoopSlideshow is on; otherwise nothing moves
        /// and false is returned.
        /// </summary>
        private bool MoveTo(int index)
        {
            if (Images.Count == 0)
                return false;

            if (index < 0 || index >= Images.Count)
            {
                if (!Settings.LoopSlideshow)
                    return false;
                index = (index + Images.Count) % Images.Count;
            }

            CurrentIndex = index;
            return true;
        }

        [RelayCommand]
        private void IncreaseDuration()
        {
            Settings.DefaultDuration = Math.Min(60, Settings.DefaultDuration + 1);
            RestartTimer();
        }

        [RelayCommand]
        private void DecreaseDuration()
        {
            Settings.DefaultDuration = Math.Max(1, Settings.DefaultDuration - 1);
            RestartTimer();
        }

        [RelayCommand]
        private void ZoomIn()
        {
            ZoomLevel += ZoomStep;
        }

        [RelayCommand]
        private void ZoomOut()
        {
            ZoomLevel = Math.Max(Settings.PreventZoomOutPast1x ? 1.0 : ZoomStep, ZoomLevel - ZoomStep);
        }

        [RelayCommand]
        private void ResetZoom()
        {
            ZoomLevel = 1.0;
        }

        [RelayCommand]
        private void ToggleSortMode()
        {
            _sortMode = (SortMode)(((int)_sortMode + 1) % Enum.GetValues<SortMode>().Length);
            Reorder();
        }

        [RelayCommand]
        private void ReshuffleImages()
        {
            _sortMode = SortMode.Random;
            Reorder();
        }

        [RelayCommand]
        private void ToggleTransitions()
        {
            Settings.EnableTransitions = !Settings.EnableTransitions;
        }

        [RelayCommand]
        private void CycleImageScaling()
        {
            Settings.ImageScaling = (ImageScalingMode)(((int)Settings.ImageScaling + 1) % Enum.GetValues<ImageScalingMode>().Length);
        }

        /// <summary>
        /// Puts Images in the current sort mode's order, staying on the image shown.
        /// </summary>
        private void Reorder()
        {
            var current = CurrentImage;
            Images = Order(Images);
            if (current != null)
            {
                CurrentIndex = Images.IndexOf(current);
            }
        }

        private List<ImageItem> Order(IEnumerable<ImageItem> items) => _sortMode switch
        {
            SortMode.Sequential => items.OrderBy(item => item.FilePath, StringComparer.OrdinalIgnoreCase).ToList(),
            SortMode.CreationDate => items.OrderBy(item => File.GetCreationTime(item.FilePath)).ToList(),
            SortMode.ModifiedDate => items.OrderBy(item => File.GetLastWriteTime(item.FilePath)).ToList(),
            _ => items.OrderBy(_ => Random.Shared.Next()).ToList()
        };

        /// <summary>
        /// async void, started from the CurrentIndex setter; the preloader catches its own errors.
        /// </summary>
        private async void ShowCurrentImage()
        {
            var image = Images[CurrentIndex];
            CurrentImage = image;
            ZoomLevel = 1.0;
            RestartTimer();

            var preloader = _preloader;
            if (preloader == null)
                return;

            _ = preloader.PreloadImagesAsync(Images.ToArray(), CurrentIndex);
            var source = await preloader.GetImageAsync(image);

            // Another image may have been asked for while this one loaded.
            if (CurrentImage == image)
            {
                CurrentImageSource = source;
            }
        }

        /// <summary>
        /// Counts a full DefaultDuration from now while playing with AutoAdvance on; otherwise the
        /// timer stays stopped.
        /// </summary>
        private void RestartTimer()
        {
            _timer.Stop();
            if (!IsPlaying || !Settings.AutoAdvance || Images.Count == 0)
                return;

            _nextImageAt = DateTime.Now.AddSeconds(Settings.DefaultDuration);
            SecondsRemaining = (int)Math.Ceiling(Settings.DefaultDuration);
            _timer.Start();
        }

        private void OnTimerTick()
        {
            var left = _nextImageAt - DateTime.Now;
            if (left > TimeSpan.Zero)
            {
                SecondsRemaining = (int)Math.Ceiling(left.TotalSeconds);
            }
            else if (!MoveTo(CurrentIndex + 1))
            {
                // The last image is reached and LoopSlideshow is off, so the slideshow stops here.
                IsPlaying = false;
            }
        }
    }
}
