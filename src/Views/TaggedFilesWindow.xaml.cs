/*
 * Lists the image paths that TagManager holds for one tag, found by its Id, and lets each row's
 * path be untagged. Every change reloads the list from the manager, which also updates the count
 * text and switches between the list and an empty-state panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Rando.Models;
using Rando.Services;

namespace Rando.Views;

public partial class TaggedFilesWindow : Window
{
    public string TagName { get; }
    private readonly Guid _tagId;
    private readonly TagManager _tagManager;
    
    public TaggedFilesWindow(Guid tagId, string tagName)
    {
        InitializeComponent();
        _tagId = tagId;
        TagName = tagName;
        // The window is its own binding source, exposing TagName to the XAML. TagName raises no
        // change, so it is set before the bindings read it.
        DataContext = this;
        _tagManager = TagManager.Instance;
        
        LoadFiles();
    }
    
    private void LoadFiles()
    {
        // When no tag has this Id, the list and the text keep whatever they showed before.
        var tag = _tagManager.Tags.FirstOrDefault(t => t.Id == _tagId);
        if (tag != null)
        {
            var imagePaths = _tagManager.GetImagePathsForTag(tag);
            FilesList.ItemsSource = imagePaths;
            
            // One path gives "1 file"; zero or two give "0 files" or "2 files".
            FileCountText.Text = $"{imagePaths.Count} file{(imagePaths.Count == 1 ? "" : "s")}";
            
            if (imagePaths.Count == 0)
            {
                FilesList.Visibility = Visibility.Collapsed;
                EmptyState.Visibility = Visibility.Visible;
            }
            else
            {
                FilesList.Visibility = Visibility.Visible;
                EmptyState.Visibility = Visibility.Collapsed;
            }
        }
    }
    
    private void RemoveTagButton_Click(object sender, RoutedEventArgs e)
    {
        // Each row's button carries its image path in Tag.
        if (sender is Button button && button.Tag is string imagePath)
        {
            var tag = _tagManager.Tags.FirstOrDefault(t => t.Id == _tagId);
            if (tag != null)
            {
                _tagManager.RemoveTagFromImage(imagePath, tag);
                LoadFiles(); // Refresh the list
            }
        }
    }
    
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
