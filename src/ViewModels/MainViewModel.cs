using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Rando.Models;
using Rando.Services;
using Rando.Views;

namespace Rando.ViewModels
{
    /// <summary>
    /// The main window's state: the images of the loaded folders, the selection and the tag filter
    /// </summary>
    public partial class MainViewModel : ObservableObject
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff" };

        /// <summary>
        /// The folder loaded last; MainWindow adds it to the recent list when it changes.
        /// </summary>
        [ObservableProperty]
        private string selectedFolderPath = string.Empty;

        [ObservableProperty]
        private ImageItem? currentlySelectedItem;

        /// <summary>
        /// Null shows every loaded image; a tag shows only the images that carry it.
        /// </summary>
        [ObservableProperty]
        private Tag? filterTag;

        /// <summary>
        /// The loaded images that pass FilterTag, as the image list shows them
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ImageItem> displayedImages = new();

        public ObservableCollection<ImageItem> AllImageItems { get; } = new();

        /// <summary>
        /// Mirrors the image list's selected items, which cannot be bound.
        /// </summary>
        public List<ImageItem> SelectedImages { get; } = new();

        public MainViewModel()
        {
            var settings = Settings.Instance;
            if (settings.AutoLoadOnStartup && Directory.Exists(settings.LastSelectedFolder))
            {
                LoadFolder(settings.LastSelectedFolder, replace: true);
            }
        }

        [RelayCommand]
        private void SelectFolder()
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog { Title = "Select Image Folder" };
            if (dialog.ShowDialog() != true)
                return;

            // With images already loaded, the user chooses whether the folder replaces them.
            var replace = true;
            if (AllImageItems.Any())
            {
                var modal = new FolderSelectionModal { Owner = System.Windows.Application.Current.MainWindow };
                modal.ShowDialog();
                if (!modal.DialogResult)
                    return;
                replace = modal.SelectedOption == FolderSelectionOption.Replace;
            }

            LoadFolder(dialog.FolderName, replace);
        }

        public void SelectRecentFolder(string folderPath)
        {
            LoadFolder(folderPath, replace: true);
        }

        /// <summary>
        /// Takes every image file under the folder, subfolders included, in path order.
        /// </summary>
        private void LoadFolder(string folderPath, bool replace)
        {
            if (replace)
            {
                AllImageItems.Clear();
            }

            var files = Directory.EnumerateFiles(folderPath, "*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true })
                .Where(file => ImageExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                .OrderBy(file => file, StringComparer.OrdinalIgnoreCase);

            foreach (var file in files)
            {
                var isGif = string.Equals(Path.GetExtension(file), ".gif", StringComparison.OrdinalIgnoreCase);
                AllImageItems.Add(new ImageItem(file, Path.GetRelativePath(folderPath, file), AllImageItems.Count, isGif && IsAnimatedGif(file)));
            }

            SelectedFolderPath = folderPath;
            if (Settings.Instance.RememberLastFolder)
            {
                Settings.Instance.LastSelectedFolder = folderPath;
            }

            ApplyFilter();
        }

        /// <summary>
        /// Walks the GIF's blocks and reports whether it holds more than one image.
        /// </summary>
        private static bool IsAnimatedGif(string filePath)
        {
            try
            {
                using var reader = new BinaryReader(File.OpenRead(filePath));
                // Header (6 bytes), then the screen descriptor: its packed byte is at offset 10 and
                // the global color table follows the two bytes after it.
                reader.BaseStream.Seek(10, SeekOrigin.Begin);
                var packed = reader.ReadByte();
                reader.ReadBytes(2);
                SkipColorTable(reader, packed);

                var frames = 0;
                while (true)
                {
                    switch (reader.ReadByte())
                    {
                        case 0x21: // extension: label, then data sub-blocks
                            reader.ReadByte();
                            SkipSubBlocks(reader);
                            break;
                        case 0x2C: // image: position and size, packed byte, color table, LZW data
                            reader.ReadBytes(8);
                            SkipColorTable(reader, reader.ReadByte());
                            reader.ReadByte();
                            SkipSubBlocks(reader);
                            if (++frames > 1)
                                return true;
                            break;
                        default: // trailer, or not a GIF
                            return false;
                    }
                }
            }
            catch (Exception)
            {
                // Unreadable or cut short
                return false;
            }
        }

        private static void SkipColorTable(BinaryReader reader, byte packed)
        {
            if ((packed & 0x80) != 0)
                reader.BaseStream.Seek(3 << ((packed & 0x07) + 1), SeekOrigin.Current);
        }

        private static void SkipSubBlocks(BinaryReader reader)
        {
            for (int size = reader.ReadByte(); size > 0; size = reader.ReadByte())
                reader.BaseStream.Seek(size, SeekOrigin.Current);
        }

        partial void OnFilterTagChanged(Tag? value)
        {
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            var taggedPaths = FilterTag == null ? null : TagManager.Instance.GetImagePathsForTag(FilterTag).ToHashSet();
            DisplayedImages = new ObservableCollection<ImageItem>(
                AllImageItems.Where(item => taggedPaths == null || taggedPaths.Contains(item.FilePath)));
        }

        /// <summary>
        /// Plays the selection or the images shown, as SlideshowSettings.ImageSource says, from the
        /// current item.
        /// </summary>
        [RelayCommand]
        private void StartSlideshow()
        {
            var slideshowWindow = new SlideshowWindow();
            var viewModel = (SlideshowViewModel)slideshowWindow.DataContext;
            IEnumerable<ImageItem> images = viewModel.Settings.ImageSource == SlideshowImageSource.SelectedSubset
                ? SelectedImages
                : DisplayedImages;

            var options = new SlideshowStartOptions
            {
                Images = images.ToList(),
                AllFolderImages = AllImageItems.ToList(),
                StartingImage = CurrentlySelectedItem
            };
            viewModel.StartSlideshowCommand.Execute(options);

            slideshowWindow.Show();
        }
    }
}
