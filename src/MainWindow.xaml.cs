using System.Windows;
using Rando.Services;
using Rando.ViewModels;
using Rando.Controls;

namespace Rando;

public partial class MainWindow : Window
{
    private readonly Settings _settings = Settings.Instance;
    private bool _isClosing;

    public MainWindow()
    {
        InitializeComponent();
        LoadWindowPosition();
        SetupContextMenu();
        SetupSourceSelection();
    }
    
    private void SetupSourceSelection()
    {
        if (SourceSelection != null)
        {
            // Connect events from the SourceSelectionMenu control
            if (DataContext is MainViewModel vm)
            {
                // DataContext is read once here in the constructor, so these handlers are wired
                // only if it is a MainViewModel before this runs; setting it later leaves the menu
                // unconnected.
                SourceSelection.LocalFolderSelected += () => vm.SelectFolderCommand.Execute(null);
                SourceSelection.RecentFolderSelected += folderPath => vm.SelectRecentFolder(folderPath);
                
                // Update recent folders when selection folder changes
                vm.PropertyChanged += (s, e) => 
                {
                    // Empty paths are skipped so clearing the selection never adds a blank entry
                    // to the recent list.
                    if (e.PropertyName == nameof(MainViewModel.SelectedFolderPath) && !string.IsNullOrEmpty(vm.SelectedFolderPath))
                    {
                        SourceSelection.AddToRecentFolders(vm.SelectedFolderPath);
                    }
                };
            }
        }
    }

    private void SetupContextMenu()
    {
        if (ImageListBox != null)
        {
            ImageListBox.ContextMenuOpening += ImageList_ContextMenuOpening;
        }
    }

    private void ImageList_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
    {
        // Only show context menu when there's a selected item
        if (DataContext is MainViewModel vm && vm.CurrentlySelectedItem != null)
        {
            // Use the shared context menu factory
            var contextMenu = SharedContextMenu.CreateImageContextMenu(vm.CurrentlySelectedItem, vm);
            // A fresh menu is built on every opening so it always reflects the item selected at
            // that moment.
            ImageListBox.ContextMenu = contextMenu;
        }
        else
        {
            // Prevent empty context menu from showing
            e.Handled = true;
        }
    }

    private void LoadWindowPosition()
    {
        Left = _settings.WindowLeft;
        Top = _settings.WindowTop;
        Width = _settings.WindowWidth;
        Height = _settings.WindowHeight;
        
        // Ensure window is visible on a screen; the virtual screen starts left of or above 0 when a
        // monitor stands there.
        if (Left < SystemParameters.VirtualScreenLeft || Left + Width > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
            Left = SystemParameters.VirtualScreenLeft + (SystemParameters.VirtualScreenWidth - Width) / 2;
        
        // Each axis is checked on its own; a window that is too far off-screen horizontally is
        // recentred only horizontally. If the stored width exceeds the virtual screen, the window
        // starts left of the virtual screen.
        if (Top < SystemParameters.VirtualScreenTop || Top + Height > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
            Top = SystemParameters.VirtualScreenTop + (SystemParameters.VirtualScreenHeight - Height) / 2;
    }

    protected override void OnLocationChanged(EventArgs e)
    {
        base.OnLocationChanged(e);
        
        // Only the Normal state is saved, so maximizing or minimizing never overwrites the restore
        // bounds, and the flag stops moves during close from being recorded.
        if (!_isClosing && WindowState == WindowState.Normal)
        {
            _settings.WindowLeft = Left;
            _settings.WindowTop = Top;
        }
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        
        if (!_isClosing && WindowState == WindowState.Normal)
        {
            _settings.WindowWidth = Width;
            _settings.WindowHeight = Height;
        }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Set before anything else so that hiding the window does not write position or size while
        // it closes; cleared again when the window is only hidden to the tray.
        _isClosing = true;
        
        // Another handler may already have cancelled the close; in that case the window is left as
        // it is.
        if (_settings.HideOnClose && !e.Cancel)
        {
            // Cancelling the close and hiding the window keeps the process alive; only the Exit
            // menu or an app-level shutdown really ends it.
            e.Cancel = true;
            Hide();
            ShowInTaskbar = false;
            _isClosing = false;
            
            // Show notification that app is still running
            if (Application.Current is App app)
            {
                app.ShowNotifyIcon();
            }
        }
        
        base.OnClosing(e);
    }

    private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }

    private void PreferencesMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var preferencesWindow = new Views.PreferencesWindow
        {
            Owner = this
        };
        preferencesWindow.ShowDialog();
    }

    private void SlideshowPreferencesMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The view saves on its Close button, which closes this window.
        new Window
        {
            Title = "Slideshow Preferences",
            Content = new Views.SlideshowPreferencesView(),
            Owner = this,
            Width = 420,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        }.ShowDialog();
    }

    private void ManageTagsMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var tagManagementWindow = new Views.TagManagementWindow
        {
            Owner = this
        };
        tagManagementWindow.ShowDialog();
        
        // Update menu items after tag management
        UpdateTagMenus();
    }
    
    private void NewTagMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Views.EditTagDialog
        {
            Owner = this,
            Title = "New Tag"
        };
        
        if (dialog.ShowDialog() == true)
        {
            if (DataContext is MainViewModel vm)
            {
                var newTag = TagManager.Instance.CreateTag(
                    dialog.TagName, 
                    dialog.TagColorHex, 
                    dialog.IsPinned);
                
                // Assign to selected image(s)
                foreach (var item in vm.SelectedImages)
                {
                    TagManager.Instance.AssignTagToImage(item.FilePath, newTag);
                }
                
                // Rebuilt so the filter counts include the images just tagged.
                UpdateTagMenus();
            }
        }
    }
    
    /// <summary>
    /// Both submenus are cleared and refilled from TagManager.Tags; menu items hold the Tag object
    /// itself in their Tag property for the click handlers.
    /// </summary>
    private void UpdateTagMenus()
    {
        var tagManager = TagManager.Instance;
        
        // Update Assign Tag menu
        AssignTagMenuItem.Items.Clear();
        foreach (var tag in tagManager.Tags)
        {
            var menuItem = new System.Windows.Controls.MenuItem
            {
                Header = tag.Name,
                Tag = tag
            };
            
            menuItem.Click += AssignTag_Click;
            AssignTagMenuItem.Items.Add(menuItem);
        }
        
        if (!tagManager.Tags.Any())
        {
            AssignTagMenuItem.Items.Add(new System.Windows.Controls.MenuItem 
            { 
                Header = "No tags available", 
                IsEnabled = false 
            });
        }
        
        // Update Filter by Tag menu
        FilterByTagMenuItem.Items.Clear();
        
        // Add "Clear Filter" option
        var clearFilterItem = new System.Windows.Controls.MenuItem
        {
            Header = "Clear Filter"
        };
        clearFilterItem.Click += (s, e) => 
        {
            if (DataContext is MainViewModel vm)
            {
                // A null FilterTag means no filter is applied.
                vm.FilterTag = null;
            }
        };
        FilterByTagMenuItem.Items.Add(clearFilterItem);
        FilterByTagMenuItem.Items.Add(new System.Windows.Controls.Separator());
        
        // Add tags to filter menu
        foreach (var tag in tagManager.Tags)
        {
            var menuItem = new System.Windows.Controls.MenuItem
            {
                Header = $"{tag.Name} ({tagManager.GetImageCountForTag(tag)})",
                Tag = tag
            };
            
            menuItem.Click += FilterByTag_Click;
            FilterByTagMenuItem.Items.Add(menuItem);
        }
    }
    
    private void AssignTag_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.MenuItem menuItem || menuItem.Tag is not Models.Tag tag)
            return;
        
        if (DataContext is MainViewModel vm)
        {
            // Assign tag to all selected images
            foreach (var item in vm.SelectedImages)
            {
                TagManager.Instance.AssignTagToImage(item.FilePath, tag);
            }
        }
    }
    
    private void FilterByTag_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.MenuItem menuItem || menuItem.Tag is not Models.Tag tag)
            return;
        
        if (DataContext is MainViewModel vm)
        {
            vm.FilterTag = tag;
        }
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The menus are built here rather than in the constructor, so they are populated once the
        // window handle exists.
        UpdateTagMenus();

        InitializePreviewBanner();
        // The banner state is read before the expiry check runs.
        PreviewManager.CheckExpiration();
    }
    
    private void InitializePreviewBanner()
    {
        // Only show preview banner for preview builds that haven't expired
        if (PreviewManager.IsPreviewBuild && !PreviewManager.IsExpired)
        {
            // Update title to include (Preview)
            Title = "Rando - Random Image Selector (Preview)";
            
            // Show preview banner if preview build and not dismissed
            if (PreviewManager.ShouldShowBanner && !PreviewManager.IsPreviewBannerDismissed())
            {
                PreviewBanner.Visibility = Visibility.Visible;
                PreviewMessageText.Text = PreviewManager.GetExpirationMessage();
                
                // Show download button if expiration is soon
                if (PreviewManager.DaysUntilExpiration <= 30)
                {
                    DownloadButton.Visibility = Visibility.Visible;
                }
            }
        }
    }
    
    private void DismissBannerButton_Click(object sender, RoutedEventArgs e)
    {
        PreviewBanner.Visibility = Visibility.Collapsed;
        // Persisting the dismissal keeps the banner hidden on later launches, as
        // InitializePreviewBanner checks IsPreviewBannerDismissed.
        PreviewManager.DismissPreviewBanner();
    }
    
    private void DownloadButton_Click(object sender, RoutedEventArgs e)
    {
        PreviewManager.OpenDownloadPage();
    }

    private void ImageListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // SelectedItems cannot be bound, so the view model gets a copy on every change.
        if (DataContext is MainViewModel vm)
        {
            vm.SelectedImages.Clear();
            vm.SelectedImages.AddRange(ImageListBox.SelectedItems.Cast<Models.ImageItem>());
        }
    }

    private void ListBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Double-click starts slideshow
        if (DataContext is MainViewModel vm && vm.CurrentlySelectedItem != null)
        {
            vm.StartSlideshowCommand.Execute(null);
        }
    }
}
