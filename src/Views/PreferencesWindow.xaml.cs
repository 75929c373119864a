/*
 * Loads the general preferences from Settings.Instance and the configuration's appSettings into
 * the window's controls. It loads SlideshowSettings and turns its KeyBindings dictionary into grid
 * rows that the shortcut buttons edit. The shortcut handlers change that dictionary in memory.
 * SaveSettings, reached only through OK, is the one place that writes the general preferences, the
 * appSettings keys and SlideshowSettings; Cancel closes with DialogResult false without calling
 * it. The window is its own DataContext, and replacing SlideshowSettings or KeyBindings raises
 * PropertyChanged so bindings follow the new objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rando.Models;
using Rando.Services;
using System.Configuration;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace Rando.Views;

public partial class PreferencesWindow : Window, INotifyPropertyChanged
{
    private SlideshowSettings _slideshowSettings;
    /// <summary>
    /// Raising the change lets bindings switch to the instance that LoadSettings assigns after
    /// DataContext is already set.
    /// </summary>
    public SlideshowSettings SlideshowSettings
    {
        get => _slideshowSettings;
        set
        {
            _slideshowSettings = value;
            OnPropertyChanged(nameof(SlideshowSettings));
        }
    }
    private ObservableCollection<KeyBindingItem> _keyBindings;
    public ObservableCollection<KeyBindingItem> KeyBindings
    {
        get => _keyBindings;
        set 
        { 
            _keyBindings = value;
            OnPropertyChanged(nameof(KeyBindings));
        }
    }

    /// <summary>
    /// LoadSettings reads and writes the named controls, so it has to run after InitializeComponent
    /// creates them.
    /// </summary>
    public PreferencesWindow()
    {
        InitializeComponent();
        DataContext = this;
        LoadSettings();
    }

    private void LoadSettings()
    {
        var config = Services.Settings.OpenConfiguration();
        
        // Load general settings
        var settings = Services.Settings.Instance;
        HideOnCloseCheckBox.IsChecked = settings.HideOnClose;
        // A missing key falls back to the default text, but a stored value other than true or
        // false (case ignored) makes bool.Parse throw.
        ShowWelcomeCheckBox.IsChecked = bool.Parse(config.AppSettings.Settings["ShowWelcomeScreen"]?.Value ?? "true");
        RememberLastFolderCheckBox.IsChecked = settings.RememberLastFolder;
        AutoLoadOnStartupCheckBox.IsChecked = settings.AutoLoadOnStartup;
        // double.Parse uses the current culture, which matches the ToString call in SaveSettings.
        ThumbnailSizeSlider.Value = double.Parse(config.AppSettings.Settings["DefaultThumbnailSize"]?.Value ?? "250");
        UsageStatsCheckBox.IsChecked = bool.Parse(config.AppSettings.Settings["SendUsageStats"]?.Value ?? "false");

        // Load SlideshowSettings
        SlideshowSettings = SlideshowSettings.Load();

        // Load key bindings
        LoadKeyBindings();

        // Set combo box selections
        SetComboBoxSelection(ScalingCombo, SlideshowSettings.ImageScaling.ToString());
        SetComboBoxSelection(FileDisplayCombo, SlideshowSettings.FileDisplayFormat.ToString());
    }
    /// <summary>
    /// Matches an item's Tag text against an enum name, for example "Fit"; with no match the
    /// selection stays as it was. Every item must be a ComboBoxItem, or the foreach cast throws.
    /// </summary>
    private void SetComboBoxSelection(System.Windows.Controls.ComboBox combo, string value)
    {
        foreach (System.Windows.Controls.ComboBoxItem item in combo.Items)
        {
            if (item.Tag?.ToString() == value)
            {
                combo.SelectedItem = item;
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the rows from scratch, one per dictionary entry in the dictionary's enumeration
    /// order, and also sets ItemsSource directly on the grid.
    /// </summary>
    private void LoadKeyBindings()
    {
        KeyBindings = new ObservableCollection<KeyBindingItem>();
        foreach (var kvp in SlideshowSettings.KeyBindings)
        {
            KeyBindings.Add(new KeyBindingItem 
            { 
                Action = GetActionDisplayName(kvp.Key), 
                ActionType = kvp.Key,
                Shortcut = kvp.Value.Description,
                Binding = kvp.Value
            });
        }
        KeyBindingsGrid.ItemsSource = KeyBindings;
    }

    /// <summary>
    /// Actions without an entry here show their enum name.
    /// </summary>
    private string GetActionDisplayName(SlideshowAction action) => action switch
    {
        SlideshowAction.ToggleFullScreen => "Toggle Fullscreen",
        SlideshowAction.StartStop => "Play/Pause",
        SlideshowAction.NextImage => "Next Image",
        SlideshowAction.PreviousImage => "Previous Image",
        SlideshowAction.IncreaseInterval => "Increase Duration",
        SlideshowAction.DecreaseInterval => "Decrease Duration",
        SlideshowAction.ToggleSortMode => "Change Sort Mode",
        SlideshowAction.ZoomIn => "Zoom In",
        SlideshowAction.ZoomOut => "Zoom Out",
        SlideshowAction.ResetZoom => "Reset Zoom",
        SlideshowAction.Exit => "Exit Slideshow",
        _ => action.ToString()
    };

    /// <summary>
    /// The clicked button's Tag carries the row it belongs to; other senders or tags are ignored.
    /// </summary>
    private void ChangeKeyBinding_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button) return;
        if (button.Tag is KeyBindingItem item)
        {
            var dialog = new KeyCaptureDialog(item.Action);
            dialog.Owner = this;
            
            // Nothing changes unless the dialog was accepted and actually captured a key.
            if (dialog.ShowDialog() == true && dialog.CapturedKey != null)
            {
                // Check for conflicts with other bindings
                var existingBinding = KeyBindings.FirstOrDefault(kb => 
                    kb.ActionType != item.ActionType && 
                    kb.Binding?.Key == dialog.CapturedKey.Key && 
                    kb.Binding?.Modifiers == dialog.CapturedKey.Modifiers);

                if (existingBinding != null)
                {
                    var result = MessageBox.Show(
                        $"This shortcut is already assigned to '{existingBinding.Action}'.\n\n" +
                        "Do you want to replace it?",
                        "Shortcut Conflict",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    // Declining leaves both actions with their old shortcuts.
                    if (result != MessageBoxResult.Yes)
                        return;

                    // Clear the conflicting binding
                    existingBinding.Binding = new ShortcutBinding(Key.None, ModifierKeys.None);
                    existingBinding.Shortcut = "None";
                    // Written back so the cleared action is saved with Key.None rather than
                    // keeping the duplicate.
                    SlideshowSettings.KeyBindings[existingBinding.ActionType] = existingBinding.Binding;
                }

                // Update the binding
                item.Binding = dialog.CapturedKey;
                item.Shortcut = dialog.CapturedKey.Description;
                SlideshowSettings.KeyBindings[item.ActionType] = dialog.CapturedKey;
                // Refresh redraws the rows so the edited Shortcut text shows.
                KeyBindingsGrid.Items.Refresh();
            }
        }
    }

    private void ResetKeyBindings_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show("Reset all keyboard shortcuts to their default values?",
            "Reset Shortcuts", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            // Only the shortcuts: the other slideshow settings keep their values.
            SlideshowSettings.KeyBindings = new SlideshowSettings().KeyBindings;
            // Rows are rebuilt because the dictionary they came from was replaced.
            LoadKeyBindings();
        }
    }

    private void ResetAll_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show(
            "This will reset all preferences to their default values.\n\n" +
            "Are you sure you want to continue?",
            "Reset All Settings",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning) == MessageBoxResult.Yes)
        {
            // Reset general settings in UI
            HideOnCloseCheckBox.IsChecked = true;
            // These values match the fallbacks LoadSettings uses for missing keys: welcome screen
            // true, thumbnail size 250, usage stats false.
            ShowWelcomeCheckBox.IsChecked = true;
            RememberLastFolderCheckBox.IsChecked = true;
            AutoLoadOnStartupCheckBox.IsChecked = false;
            ThumbnailSizeSlider.Value = 250;
            UsageStatsCheckBox.IsChecked = false;

            // Reset SlideshowSettings
            SlideshowSettings.ResetToDefaults();
            LoadKeyBindings();

            // Update UI controls
            DurationSlider.Value = SlideshowSettings.DefaultDuration;
            // The sliders are given the values read back from the reset SlideshowSettings object.
            TransitionSlider.Value = SlideshowSettings.TransitionDuration;
            HideDelaySlider.Value = SlideshowSettings.ControlHideDelay;
            OpacitySlider.Value = SlideshowSettings.ControlOpacity;
            SetComboBoxSelection(ScalingCombo, SlideshowSettings.ImageScaling.ToString());
            SetComboBoxSelection(FileDisplayCombo, SlideshowSettings.FileDisplayFormat.ToString());
        }
    }

    /// <summary>
    /// Settings are saved before DialogResult is set, and setting DialogResult on a modal window
    /// ends it.
    /// </summary>
    private void OK_Click(object sender, RoutedEventArgs e)
    {
        SaveSettings();
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void SaveSettings()
    {
        var settings = Services.Settings.Instance;
        
        // Save general settings
        settings.HideOnClose = HideOnCloseCheckBox.IsChecked ?? true;
        // IsChecked is null only for an indeterminate checkbox; the same defaults as ResetAll are
        // used then.
        settings.RememberLastFolder = RememberLastFolderCheckBox.IsChecked ?? true;
        settings.AutoLoadOnStartup = AutoLoadOnStartupCheckBox.IsChecked ?? false;
        // The thumbnail tiles take their size from here.
        settings.ThumbnailSize = ThumbnailSizeSlider.Value;
        
        // Opened after the setters above have saved the same file; saving a configuration that
        // was changed on disk since it was opened throws.
        var config = Services.Settings.OpenConfiguration();
        
        // Remove comes before Add because Add on an existing appSettings key joins the new value
        // to the old one with a comma.
        config.AppSettings.Settings.Remove("ShowWelcomeScreen");
        // bool.ToString gives "True" or "False", which bool.Parse in LoadSettings accepts.
        config.AppSettings.Settings.Add("ShowWelcomeScreen", (ShowWelcomeCheckBox.IsChecked?.ToString() ?? "true"));
        
        config.AppSettings.Settings.Remove("DefaultThumbnailSize");
        config.AppSettings.Settings.Add("DefaultThumbnailSize", ThumbnailSizeSlider.Value.ToString());
        
        config.AppSettings.Settings.Remove("SendUsageStats");
        config.AppSettings.Settings.Add("SendUsageStats", (UsageStatsCheckBox.IsChecked?.ToString() ?? "false"));
        
        // Modified mode writes only the settings that changed.
        config.Save(ConfigurationSaveMode.Modified);

        // Save SlideshowSettings
        if (ScalingCombo.SelectedItem is ComboBoxItem scalingItem)
        {
            // The Tag text is parsed back to the enum; if parsing fails, the current value is
            // kept.
            if (Enum.TryParse<ImageScalingMode>(scalingItem.Tag?.ToString(), out var scaling))
                SlideshowSettings.ImageScaling = scaling;
        }

        if (FileDisplayCombo.SelectedItem is ComboBoxItem displayItem)
        {
            if (Enum.TryParse<FileDisplayFormat>(displayItem.Tag?.ToString(), out var format))
                SlideshowSettings.FileDisplayFormat = format;
        }
        // Save the slideshow settings to disk
        SlideshowSettings.Save();
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling member's name when no name is passed.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
