/*
 * Builds a WPF context menu for one image and wires each item to a private handler in this class
 * that acts on the image's file path. The tag submenu reads TagManager.Instance while the menu is
 * built and writes back to it on click, and the New Tag and Manage Tags items open modal dialogs
 * owned by the main window. The slideshow items build SlideshowStartOptions and pass them to a new
 * SlideshowWindow's view model before showing it. Each file action catches its own exceptions and
 * reports them in a message box, so no error escapes a click handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Rando.Models;
using Rando.Services;
using Rando.Views;
using Rando.ViewModels;

namespace Rando.Controls
{
    public static class SharedContextMenu
    {
        /// <summary>
        /// Returns a new menu on every call. The slideshow entries depend on which view models are
        /// passed, and each click handler closes over imageItem, so a menu must not be reused for
        /// another image.
        /// </summary>
        public static ContextMenu CreateImageContextMenu(ImageItem imageItem, MainViewModel mainViewModel = null, SlideshowViewModel slideshowViewModel = null)
        {
            var contextMenu = new ContextMenu();
            var tagManager = TagManager.Instance;
            
            // Copy to Clipboard
            var copyItem = new MenuItem
            {
                Header = "Copy to Clipboard",
                Icon = new TextBlock { Text = "📋" },
                InputGestureText = "Ctrl+C"
            };
            copyItem.Click += (s, e) => CopyImageToClipboard(imageItem);
            contextMenu.Items.Add(copyItem);
            
            // Save to Desktop
            var saveItem = new MenuItem
            {
                Header = "Save to Desktop",
                Icon = new TextBlock { Text = "💾" }
            };
            saveItem.Click += (s, e) => ExportToDesktop(imageItem);
            contextMenu.Items.Add(saveItem);
            
            // Copy Image Path
            var copyPathItem = new MenuItem
            {
                Header = "Copy Image Path",
                Icon = new TextBlock { Text = "📄" }
            };
            copyPathItem.Click += (s, e) => CopyPathToClipboard(imageItem);
            contextMenu.Items.Add(copyPathItem);
            
            // Reveal in File Explorer
            var revealItem = new MenuItem
            {
                Header = "Reveal in File Explorer",
                Icon = new TextBlock { Text = "📁" }
            };
            revealItem.Click += (s, e) => RevealInExplorer(imageItem);
            contextMenu.Items.Add(revealItem);
            
            // Open in Default Viewer
            var openInViewerItem = new MenuItem
            {
                Header = "Open in Default Viewer",
                Icon = new TextBlock { Text = "👁️" },
                InputGestureText = "Enter"
            };
            openInViewerItem.Click += (s, e) => OpenInDefaultViewer(imageItem);
            contextMenu.Items.Add(openInViewerItem);
            
            // Separator
            contextMenu.Items.Add(new Separator());
            
            // Tags Menu
            var tagsMenu = new MenuItem
            {
                Header = "Add Tag",
                Icon = new TextBlock { Text = "🏷️" }
            };
            
            // Get all tags and sort them
            var tags = tagManager.Tags.OrderBy(t => !t.IsPinned).ThenBy(t => t.Name).ToList();
            
            // Show tag options if there are any tags
            if (tags.Any())
            {
                // Fetched once, while the menu is built; both the check marks and the toggle
                // handlers below use this result, not a fresh lookup at click time.
                var imageTags = tagManager.GetTagsForImage(imageItem.FilePath);
                
                // Add each tag as a checkbox menu item
                foreach (var tag in tags)
                {
                    // Items follow the sorted tag list: OrderBy(!IsPinned) puts false before true,
                    // so pinned tags come first, and each group is ordered by name.
                    var menuItem = new MenuItem
                    {
                        Header = (tag.IsPinned ? "⭐ " : "") + tag.Name
                    };
                    
                    // A check mark is shown only for tags whose Id is already among the image's
                    // tags.
                    if (imageTags.Any(t => t.Id == tag.Id))
                    {
                        menuItem.Icon = new TextBlock { Text = "✓" };
                    }
                    
                    // Create a panel for the menu item content
                    var itemPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    if (menuItem.Icon != null)
                    {
                        // The icon is moved into the header panel so the check mark sits beside
                        // the colour dot; it is taken off the menu item first, as an element has
                        // only one logical parent.
                        var icon = (UIElement)menuItem.Icon;
                        menuItem.Icon = null;
                        itemPanel.Children.Add(icon);
                    }
                    
                    var colorIndicator = new System.Windows.Shapes.Ellipse
                    {
                        Width = 10,
                        Height = 10,
                        Fill = tag.GetBrush(),
                        Margin = new Thickness(5, 0, 5, 0)
                    };
                    itemPanel.Children.Add(colorIndicator);
                    
                    // Header still holds the plain string here, star prefix included, so a pinned
                    // tag named Work shows as "⭐ Work" before Header is replaced by the panel.
                    var nameText = new TextBlock { Text = menuItem.Header.ToString() };
                    itemPanel.Children.Add(nameText);
                    
                    menuItem.Header = itemPanel;
                    
                    // Add click event to toggle tag
                    menuItem.Click += (s, e) =>
                    {
                        // The choice between remove and assign uses the tag state read when the
                        // menu was built, so a tag that was checked is removed and an unchecked
                        // one is added.
                        if (imageTags.Any(t => t.Id == tag.Id))
                        {
                            tagManager.RemoveTagFromImage(imageItem.FilePath, tag);
                        }
                        else
                        {
                            tagManager.AssignTagToImage(imageItem.FilePath, tag);
                        }
                    };
                    
                    tagsMenu.Items.Add(menuItem);
                }
                
                // Add separator after tags
                tagsMenu.Items.Add(new Separator());
            }
            
            // Add "New Tag..." option
            var newTagItem = new MenuItem
            {
                Header = "New Tag...",
            };
            newTagItem.Click += (s, e) =>
            {
                // Owner ties the modal dialog to the main window, so it stays in front of that
                // window and blocks input to it while open.
                var dialog = new EditTagDialog
                {
                    Owner = Application.Current.MainWindow,
                    Title = "New Tag"
                };
                
                // ShowDialog returns a nullable bool; only true creates the tag, while false or
                // null leaves everything unchanged.
                if (dialog.ShowDialog() == true)
                {
                    // The new tag is created first and then assigned at once, so the image gets
                    // the tag without reopening the menu.
                    var newTag = tagManager.CreateTag(dialog.TagName, dialog.TagColorHex, dialog.IsPinned);
                    tagManager.AssignTagToImage(imageItem.FilePath, newTag);
                }
            };
            tagsMenu.Items.Add(newTagItem);
            
            // Add "Manage Tags..." option
            var manageTagsItem = new MenuItem
            {
                Header = "Manage Tags...",
            };
            manageTagsItem.Click += (s, e) =>
            {
                // The result of ShowDialog is not used; the call blocks until the management
                // window closes.
                var window = new TagManagementWindow
                {
                    Owner = Application.Current.MainWindow
                };
                window.ShowDialog();
            };
            tagsMenu.Items.Add(manageTagsItem);
            
            contextMenu.Items.Add(tagsMenu);
            
            // Slideshow menu items
            if (mainViewModel != null && slideshowViewModel == null)
            {
                // These entries appear only when a MainViewModel is given and no
                // SlideshowViewModel is passed.
                var startFromHereItem = new MenuItem
                {
                    Header = "Start Slideshow from Here"
                };
                startFromHereItem.Click += (s, e) => StartSlideshow(imageItem, mainViewModel);
                contextMenu.Items.Add(startFromHereItem);
                
                var startFolderItem = new MenuItem
                {
                    Header = "Start Slideshow of This Folder"
                };
                startFolderItem.Click += (s, e) => StartFolderSlideshow(imageItem, mainViewModel);
                contextMenu.Items.Add(startFolderItem);
            }
            
            // This separator and Get Info are added in every case, so Get Info is always the last
            // item.
            contextMenu.Items.Add(new Separator());
            
            // Get Info
            var infoItem = new MenuItem
            {
                Header = "Get Info",
                Icon = new TextBlock { Text = "ℹ️" },
                InputGestureText = "Ctrl+I"
            };
            infoItem.Click += (s, e) => ShowFileInfo(imageItem);
            contextMenu.Items.Add(infoItem);
            
            return contextMenu;
        }
        
        private static void CopyImageToClipboard(ImageItem imageItem)
        {
            try
            {
                // new Uri needs an absolute path; a relative one throws UriFormatException, which
                // the catch below reports.
                var bitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageItem.FilePath));
                Clipboard.SetImage(bitmap);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to copy image: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private static void CopyPathToClipboard(ImageItem imageItem)
        {
            try
            {
                Clipboard.SetText(imageItem.FilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to copy path: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private static void ExportToDesktop(ImageItem imageItem)
        {
            try
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string fileName = Path.GetFileName(imageItem.FilePath);
                string destPath = Path.Combine(desktopPath, fileName);
                
                // Handle duplicate names
                int counter = 1;
                // Numbering always starts from the original name, so if cat.jpg exists the next
                // try is "cat (1).jpg", then "cat (2).jpg", never "cat (1) (1).jpg".
                while (File.Exists(destPath))
                {
                    string nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                    string ext = Path.GetExtension(fileName);
                    destPath = Path.Combine(desktopPath, $"{nameWithoutExt} ({counter}){ext}");
                    counter++;
                }
                
                // Without an overwrite argument, File.Copy throws if the destination exists; that
                // exception goes to the error dialog.
                File.Copy(imageItem.FilePath, destPath);
                MessageBox.Show($"Image saved to Desktop as {Path.GetFileName(destPath)}", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to export image: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private static void RevealInExplorer(ImageItem imageItem)
        {
            try
            {
                // The /select switch opens the parent folder with the file highlighted; the quotes
                // keep a path that contains spaces as one argument.
                Process.Start("explorer.exe", $"/select,\"{imageItem.FilePath}\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to reveal in explorer: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private static void OpenInDefaultViewer(ImageItem imageItem)
        {
            try
            {
                // UseShellExecute = true makes the shell open the file with its associated
                // application; without it, the path would be run as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = imageItem.FilePath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to open image: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private static void ShowFileInfo(ImageItem imageItem)
        {
            try
            {
                // FileInfo does not check that the file exists; reading Length throws
                // FileNotFoundException for a missing file, and the catch shows it.
                var fileInfo = new FileInfo(imageItem.FilePath);
                string info = $"File: {fileInfo.Name}\n" +
                              $"Size: {FormatFileSize(fileInfo.Length)}\n" +
                              $"Created: {fileInfo.CreationTime:yyyy-MM-dd HH:mm:ss}\n" +
                              $"Modified: {fileInfo.LastWriteTime:yyyy-MM-dd HH:mm:ss}\n" +
                              $"Path: {fileInfo.DirectoryName}";
                
                MessageBox.Show(info, "File Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to get file info: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        private static string FormatFileSize(long bytes)
        {
            // The unit array caps scaling at TB, so larger values stay in TB with a big number.
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int order = 0;
            
            // The size is divided by 1024 until it falls below 1024, for example 1536 gives 1.5 KB
            // and 5000000 gives 4.77 MB; 0 and negative input stay in bytes.
            while (size >= 1024 && order < sizes.Length - 1)
            {
                order++;
                size = size / 1024;
            }
            
            return $"{size:0.##} {sizes[order]}";
        }
        
        private static void StartSlideshow(ImageItem imageItem, MainViewModel mainViewModel)
        {
            // An empty selection is refused with a message and no window is opened, even though an
            // image was right-clicked.
            if (mainViewModel.SelectedImages.Count == 0)
            {
                MessageBox.Show("No images selected for slideshow", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            
            var slideshowWindow = new SlideshowWindow();
            // The view model comes from the window's DataContext and is cast directly; the cast
            // throws if DataContext is not a SlideshowViewModel.
            var viewModel = (SlideshowViewModel)slideshowWindow.DataContext;
            
            // Send to slideshow window
            var options = new SlideshowStartOptions
            {
                Images = mainViewModel.SelectedImages.ToList(),
                AllFolderImages = mainViewModel.AllImageItems.ToList(),
                StartingImage = imageItem,
                StartPaused = false,
                OverrideSortMode = SortMode.Sequential
            };
            // The options are handed over before Show, so the slideshow is already set up with the
            // clicked image as its starting point when the window appears.
            viewModel.StartSlideshowCommand.Execute(options);
            
            slideshowWindow.Show();
        }
        
        private static void StartFolderSlideshow(ImageItem imageItem, MainViewModel mainViewModel)
        {
            // GetDirectoryName returns null for a root path; in that case the method returns
            // without any message.
            var folderPath = Path.GetDirectoryName(imageItem.FilePath);
            if (string.IsNullOrEmpty(folderPath)) return;
            
            // Directories are compared by exact string equality, so images in subfolders are
            // excluded, and the result is ordered by full path.
            var folderImages = mainViewModel.AllImageItems
                .Where(img => Path.GetDirectoryName(img.FilePath) == folderPath)
                .OrderBy(img => img.FilePath)
                .ToList();
            
            if (!folderImages.Any())
            {
                MessageBox.Show("No images found in folder", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            
            var slideshowWindow = new SlideshowWindow();
            var viewModel = (SlideshowViewModel)slideshowWindow.DataContext;
            
            // Send all folder images to slideshow
            var options = new SlideshowStartOptions
            {
                Images = folderImages,
                AllFolderImages = folderImages,
                StartingImage = imageItem,
                StartPaused = false,
                OverrideSortMode = SortMode.Sequential
            };
            // The folder list serves as both Images and AllFolderImages.
            viewModel.StartSlideshowCommand.Execute(options);
            
            slideshowWindow.Show();
        }
    }
}
