/*
 * Shows a drop-down source menu with a browse entry and a list of up to ten recent folders, newest
 * first, kept in the application settings as one pipe-joined string. The constructor loads that
 * string and builds the menu entries. Each change to the list saves the settings, and the menu is
 * rebuilt again every time the button opens it. Choosing browse or a recent folder only raises an
 * event, so the subscriber does the actual loading. A recent folder that no longer exists on disk
 * is dropped with a warning instead of being reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Rando.Controls
{
    public partial class SourceSelectionMenu : UserControl
    {
        /// <summary>
        /// Cap on the recent list; AddToRecentFolders trims anything past it by dropping the oldest
        /// entries.
        /// </summary>
        private const int MaxRecentFolders = 10;
        private List<string> _recentFolders = new List<string>();

        /// <summary>
        /// Carries no path; picking the folder is left to the subscriber.
        /// </summary>
        public event Action? LocalFolderSelected;
        public event Action<string>? RecentFolderSelected;

        public SourceSelectionMenu()
        {
            InitializeComponent();
            LoadRecentFolders();
            UpdateRecentMenu();
        }

        /// <summary>
        /// Rebuilds the entries before opening so the menu matches the current list, and anchors
        /// the context menu to the button so it opens there.
        /// </summary>
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.ContextMenu != null)
            {
                UpdateRecentMenu();
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }

        private void BrowseFolders_Click(object sender, RoutedEventArgs e)
        {
            LocalFolderSelected?.Invoke();
        }

        /// <summary>
        /// The item's Tag holds the full path; an existing folder is moved to the top and reported,
        /// while a missing one is removed and the menu rebuilt without raising the event.
        /// </summary>
        private void RecentFolder_Click(object sender, RoutedEventArgs? e)
        {
            if (sender is MenuItem menuItem && menuItem.Tag is string folderPath)
            {
                if (Directory.Exists(folderPath))
                {
                    AddToRecentFolders(folderPath);
                    RecentFolderSelected?.Invoke(folderPath);
                }
                else
                {
                    MessageBox.Show($"The folder \"{Path.GetFileName(folderPath)}\" could not be found.",
                        "Folder Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                    RemoveFromRecentFolders(folderPath);
                    UpdateRecentMenu();
                }
            }
        }

        private void ClearRecents_Click(object sender, RoutedEventArgs e)
        {
            ClearRecentFolders();
        }

        /// <summary>
        /// Keeps the list unique and newest first: with ten stored folders, adding a new one gives
        /// eleven and Take(10) drops the oldest, while re-adding a stored path (exact string match)
        /// just moves it to index 0.
        /// </summary>
        public void AddToRecentFolders(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
                return;

            // Remove if exists (to move to top)
            _recentFolders.Remove(folderPath);

            // Insert at beginning
            _recentFolders.Insert(0, folderPath);

            // Trim to max size
            if (_recentFolders.Count > MaxRecentFolders)
            {
                _recentFolders = _recentFolders.Take(MaxRecentFolders).ToList();
            }

            SaveRecentFolders();
            UpdateRecentMenu();
        }

        /// <summary>
        /// Saves but does not rebuild the menu, so the caller runs UpdateRecentMenu afterwards.
        /// </summary>
        private void RemoveFromRecentFolders(string folderPath)
        {
            _recentFolders.Remove(folderPath);
            SaveRecentFolders();
        }

        public void ClearRecentFolders()
        {
            _recentFolders.Clear();
            SaveRecentFolders();
            UpdateRecentMenu();
        }

        /// <summary>
        /// Any MenuItem with a string Tag counts as a recent entry and is removed, so fixed items
        /// in the menu must not carry a string Tag or they would disappear here.
        /// </summary>
        private void UpdateRecentMenu()
        {
            // Remove dynamic menu items (keep fixed items)
            var dynamicItems = SourceMenu.Items
                .OfType<object>()
                .Where(item => item is MenuItem { Tag: string } ||
                              item is Separator { Tag: string s } && s == "dynamic")
                .ToList();

            foreach (var item in dynamicItems)
            {
                SourceMenu.Items.Remove(item);
            }

            // Show/hide recent section based on whether there are recent folders
            bool hasRecents = _recentFolders.Any();
            RecentSeparator.Visibility = hasRecents ? Visibility.Visible : Visibility.Collapsed;
            RecentHeader.Visibility = hasRecents ? Visibility.Visible : Visibility.Collapsed;
            ClearRecentsMenuItem.Visibility = hasRecents ? Visibility.Visible : Visibility.Collapsed;

            if (!hasRecents)
                return;

            // Add recent folder entries after the recent header
            int insertIndex = SourceMenu.Items.IndexOf(RecentHeader) + 1;

            foreach (var folderPath in _recentFolders)
            {
                var menuItem = new MenuItem
                {
                    Header = Path.GetFileName(folderPath),
                    Tag = folderPath,
                    ToolTip = folderPath,
                    Style = (Style)FindResource("MenuItemStyle"),
                    Icon = new TextBlock { Text = "🕒", FontSize = 14 }
                };

                menuItem.Click += RecentFolder_Click;
                SourceMenu.Items.Insert(insertIndex++, menuItem);
            }

            // Add separator after recent items (to separate from other menu items)
            var separator = new Separator();
            separator.Tag = "dynamic"; // Mark as dynamic so it gets cleaned up next time
            SourceMenu.Items.Insert(insertIndex, separator);
        }

        private void LoadRecentFolders()
        {
            try
            {
                var savedFolders = Properties.Settings.Default.RecentFolders ?? "";
                // A null setting is read as empty, and splitting an empty string gives one blank
                // piece that the filter drops, leaving an empty list.
                _recentFolders = savedFolders.Split('|')
                    .Where(path => !string.IsNullOrWhiteSpace(path))
                    .ToList();
            }
            catch
            {
                // Any failure reading the setting leaves an empty recent list.
                _recentFolders = new List<string>();
            }
        }

        private void SaveRecentFolders()
        {
            try
            {
                // One '|'-joined string, the same format LoadRecentFolders splits.
                Properties.Settings.Default.RecentFolders = string.Join("|", _recentFolders);
                Properties.Settings.Default.Save();
            }
            catch
            {
                // Silently handle settings save failure
            }
        }
    }
}
