/*
 * Shows the tags held by the shared TagManager instance in a searchable list and lets the user
 * create, edit, pin, view, delete, import, export and wipe them. FilteredTags builds a new
 * collection of TagViewModel copies, with image counts, every time it is read. The window
 * therefore raises PropertyChanged for FilteredTags and HasNoTags after each change it makes, and
 * also when the manager reports that Tags changed. Row buttons carry their TagViewModel in Tag,
 * and handlers find the live tag by Id before changing it. The constructor subscribes to the
 * manager and OnClosed unsubscribes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Rando.Models;
using Rando.Services;

namespace Rando.Views
{
    public partial class TagManagementWindow : Window, INotifyPropertyChanged
    {
        private readonly TagManager _tagManager;
        /// <summary>
        /// Starts empty, so the first read of FilteredTags lists every tag.
        /// </summary>
        private string _searchText = "";

        public string SearchText
        {
            get => _searchText;
            set
            {
                // FilteredTags and HasNoTags are computed from this value and have no fields of
                // their own, so both must be notified here or the bound list would not refilter as
                // the user types.
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                OnPropertyChanged(nameof(FilteredTags));
                OnPropertyChanged(nameof(HasNoTags));
            }
        }

        public ObservableCollection<TagViewModel> FilteredTags
        {
            get
            {
                // A null, empty or whitespace-only search shows all tags; otherwise the match is a
                // case-insensitive substring test, so "cat" matches both "Cats" and "Wildcat".
                var tags = string.IsNullOrWhiteSpace(SearchText)
                    ? _tagManager.Tags
                    : _tagManager.Tags.Where(t => t.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase));

                // Each read returns a fresh collection of copies, and GetImageCountForTag runs
                // once per tag per read; editing a TagViewModel never changes the underlying tag,
                // which is why handlers look tags up again by Id.
                return new ObservableCollection<TagViewModel>(
                    tags.Select(t => new TagViewModel
                    {
                        Id = t.Id,
                        Name = t.Name,
                        ColorHex = t.ColorHex,
                        IsPinned = t.IsPinned,
                        CreatedAt = t.CreatedAt,
                        UpdatedAt = t.UpdatedAt,
                        ImageCount = _tagManager.GetImageCountForTag(t)
                    })
                );
            }
        }

        /// <summary>
        /// True only when the manager holds no tags and no search is typed; a search that matches
        /// nothing leaves it false, so this flags an empty library rather than an empty result.
        /// </summary>
        public bool HasNoTags => !_tagManager.Tags.Any() && string.IsNullOrWhiteSpace(SearchText);

        public TagManagementWindow()
        {
            InitializeComponent();

            _tagManager = TagManager.Instance;
            // This subscription must be removed in OnClosed, because the manager's event keeps a
            // reference to this window for as long as it is attached.
            _tagManager.PropertyChanged += TagManager_PropertyChanged;
            // Set last, so the bindings first read the list once the tag manager is there.
            DataContext = this;
        }

        private void TagManager_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a change to Tags triggers a refresh; other property names from the manager are
            // ignored.
            if (e.PropertyName == nameof(TagManager.Tags))
            {
                OnPropertyChanged(nameof(FilteredTags));
                OnPropertyChanged(nameof(HasNoTags));
            }
        }

        #region Event Handlers

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void NewTagButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new EditTagDialog
            {
                Owner = this,
                Title = "New Tag"
            };

            if (dialog.ShowDialog() == true)
            {
                _tagManager.CreateTag(dialog.TagName, dialog.TagColorHex, dialog.IsPinned);
                // The refresh is raised here directly as well as through
                // TagManager_PropertyChanged, so the list updates even if CreateTag raises no Tags
                // change.
                OnPropertyChanged(nameof(FilteredTags));
                OnPropertyChanged(nameof(HasNoTags));
            }
        }

        private void PinToggle_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Primitives.ToggleButton toggle && toggle.Tag is TagViewModel tagVm)
            {
                // The row's view model is a copy, so the live tag is found by Id; if it is no
                // longer present, the click does nothing.
                var tag = _tagManager.Tags.FirstOrDefault(t => t.Id == tagVm.Id);
                if (tag != null)
                {
                    // An indeterminate (null) IsChecked counts as unpinned.
                    tag.IsPinned = toggle.IsChecked == true;
                    _tagManager.UpdateTag(tag);
                    // HasNoTags is not raised because pinning does not add or remove tags.
                    OnPropertyChanged(nameof(FilteredTags));
                }
            }
        }

        private void ViewButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is TagViewModel tagVm)
            {
                // Opens modally with the tag's Id and name; the list is not refreshed after this
                // window closes.
                var viewWindow = new TaggedFilesWindow(tagVm.Id, tagVm.Name)
                {
                    Owner = this
                };
                viewWindow.ShowDialog();
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is TagViewModel tagVm)
            {
                var tag = _tagManager.Tags.FirstOrDefault(t => t.Id == tagVm.Id);
                if (tag == null) return;

                var dialog = new EditTagDialog
                {
                    Owner = this,
                    Title = "Edit Tag",
                    TagName = tag.Name,
                    TagColorHex = tag.ColorHex,
                    IsPinned = tag.IsPinned
                };

                if (dialog.ShowDialog() == true)
                {
                    // The dialog's values are written onto the live tag before UpdateTag is
                    // called, and UpdatedAt is stamped here, which the pin toggle does not do.
                    tag.Name = dialog.TagName;
                    tag.ColorHex = dialog.TagColorHex;
                    tag.IsPinned = dialog.IsPinned;
                    tag.UpdatedAt = DateTime.Now;
                    _tagManager.UpdateTag(tag);
                    OnPropertyChanged(nameof(FilteredTags));
                }
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is TagViewModel tagVm)
            {
                var tag = _tagManager.Tags.FirstOrDefault(t => t.Id == tagVm.Id);
                if (tag == null) return;

                var imageCount = _tagManager.GetImageCountForTag(tag);
                // With one image the text reads "1 image", with three "3 images"; with zero the
                // second paragraph is left out.
                var message = imageCount > 0
                    ? $"Are you sure you want to delete \"{tag.Name}\"?\n\nThis tag is assigned to {imageCount} image{(imageCount == 1 ? "" : "s")}."
                    : $"Are you sure you want to delete \"{tag.Name}\"?";

                var result = MessageBox.Show(message, "Delete Tag", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                
                if (result == MessageBoxResult.Yes)
                {
                    _tagManager.DeleteTag(tag);
                    OnPropertyChanged(nameof(FilteredTags));
                    OnPropertyChanged(nameof(HasNoTags));
                }
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "JSON Files (*.json)|*.json|All Files (*.*)|*.*",
                Title = "Import Tags"
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // Yes means merge, No means replace, and Cancel leaves the tags untouched; the
                    // prompt sits inside the try, so any failure from ImportTags is shown as an
                    // error instead of the success message.
                    var result = MessageBox.Show(
                        "Do you want to merge with existing tags?\n\nYes = Merge\nNo = Replace",
                        "Import Tags",
                        MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Question
                    );

                    if (result != MessageBoxResult.Cancel)
                    {
                        // Passes true to merge only when the user chose Yes.
                        _tagManager.ImportTags(dialog.FileName, result == MessageBoxResult.Yes);
                        OnPropertyChanged(nameof(FilteredTags));
                        OnPropertyChanged(nameof(HasNoTags));
                        MessageBox.Show("Tags imported successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to import tags: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "JSON Files (*.json)|*.json",
                Title = "Export Tags",
                FileName = $"RandoTags_{DateTime.Now:yyyyMMdd_HHmmss}.json"
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    _tagManager.ExportTags(dialog.FileName);
                    // The success message appears only if ExportTags returns without throwing;
                    // otherwise the exception's message is shown.
                    MessageBox.Show("Tags exported successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to export tags: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void DeleteAllButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "Are you sure you want to delete ALL tags?\n\nThis action cannot be undone.",
                "Delete All Tags",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning
            );

            if (result == MessageBoxResult.Yes)
            {
                // NukeAllTags runs only after two separate Yes answers; No on either prompt leaves
                // every tag in place.
                var doubleCheck = MessageBox.Show(
                    "This will permanently delete all tags and their associations with images.\n\nAre you absolutely sure?",
                    "Confirm Deletion",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning
                );

                if (doubleCheck == MessageBoxResult.Yes)
                {
                    _tagManager.NukeAllTags();
                    OnPropertyChanged(nameof(FilteredTags));
                    OnPropertyChanged(nameof(HasNoTags));
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given; every call in
        /// this window passes the property name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        protected override void OnClosed(EventArgs e)
        {
            // Detaching from the long-lived manager lets the closed window be collected, and stops
            // it from raising notifications for a list that is no longer shown.
            _tagManager.PropertyChanged -= TagManager_PropertyChanged;
            base.OnClosed(e);
        }
    }
}
