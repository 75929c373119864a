/*
 * A WPF panel that loads the slideshow settings once and binds them as its data context, so edits
 * go straight into that one object. Reset asks for confirmation, then restores defaults, saves and
 * rebinds. Closing saves and closes the hosting window. KeyBindingItem holds one row's action
 * label, action type, shortcut text and optional binding.
 */
using System.Windows;
using System.Windows.Controls;
using Rando.Models;

namespace Rando.Views;

public partial class SlideshowPreferencesView : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Shared by the bindings and both buttons; edits are written out only on reset or close.
    /// </summary>
    private SlideshowSettings _settings;
    
    public SlideshowPreferencesView()
    {
        InitializeComponent();
        
        // Load settings
        _settings = SlideshowSettings.Load();
        
        // Set data context
        DataContext = _settings;
    }
    
    private void ResetButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var result = System.Windows.MessageBox.Show(
            "Are you sure you want to reset slideshow settings to defaults?",
            "Reset Settings",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);
        
        if (result == MessageBoxResult.Yes)
        {
            _settings.ResetToDefaults();
            _settings.Save();
            
            // Force refresh the bindings
            DataContext = null;
            // Clearing first makes WPF re-read every bound value, since reassigning the same
            // instance alone raises no change.
            DataContext = _settings;
            
            System.Windows.MessageBox.Show(
                "Slideshow settings have been reset to defaults.",
                "Settings Reset",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }
    
    private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Save settings
        _settings.Save();
        
        // Close the window
        var window = System.Windows.Window.GetWindow(this);
        // GetWindow gives null when the control has no hosting window, so nothing is closed then.
        window?.Close();
    }
}

public class KeyBindingItem
{
    public string Action { get; set; } = string.Empty;
    public SlideshowAction ActionType { get; set; }
    public string Shortcut { get; set; } = string.Empty;
    public ShortcutBinding? Binding { get; set; }
}
