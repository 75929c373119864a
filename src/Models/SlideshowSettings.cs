/*
 * Holds the slideshow's user settings and saves them as indented JSON in a per-user
 * application-data file. Load builds an instance from that file, or falls back to a fresh one
 * whose property initializers and constructor supply the defaults. Save writes the whole instance
 * back. ResetToDefaults restores the same defaults in memory, and a caller must still call Save to
 * keep them. Only BackgroundColor and ImageScaling raise PropertyChanged, so bound views see
 * changes to those two alone.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Collections.Generic;

namespace Rando.Models
{
    public class SlideshowSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolves to the roaming application-data folder plus a "Rando" subfolder, which Save
        /// creates on demand.
        /// </summary>
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Rando",
            "slideshow_settings.json");

        private string _backgroundColor = "black";
        private ImageScalingMode _imageScaling;

        // Timing Settings
        public double DefaultDuration { get; set; } = 5.0; // seconds
        public bool EnableTransitions { get; set; } = false; // Default to simple transitions
        public double TransitionDuration { get; set; } = 0.5; // seconds
        
        // Playback Settings
        public bool AutoAdvance { get; set; } = true;
        public bool LoopSlideshow { get; set; } = true;

        // Display Settings
        public string BackgroundColor
        {
            get => _backgroundColor;
            set { _backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor)); }
        }

        public ImageScalingMode ImageScaling
        {
            get => _imageScaling;
            set { _imageScaling = value; OnPropertyChanged(nameof(ImageScaling)); }
        }

        public FileDisplayFormat FileDisplayFormat { get; set; } = FileDisplayFormat.FilenameOnly;
        public SlideshowImageSource ImageSource { get; set; } = SlideshowImageSource.EntireFolder;
        
        public bool ShowImageInfo { get; set; } = true;
        public bool ShowProgress { get; set; } = true;

        // Controls Settings
        public double ControlHideDelay { get; set; } = 5.0;
        /// <summary>
        /// JSON deserialization calls the parameterless constructor first, so a file that omits
        /// this property keeps the defaults; an explicit null in the file replaces them, which Load
        /// repairs.
        /// </summary>
        public Dictionary<SlideshowAction, ShortcutBinding> KeyBindings { get; set; }

        // Window Settings
        public bool AlwaysStartFullScreen { get; set; } = true;
        public string ControlSize { get; set; } = "medium"; // "large", "medium", "small"
        public double ControlOpacity { get; set; } = 0.4;
        public bool EnablePinchZoom { get; set; } = true;
        public bool PreventZoomOutPast1x { get; set; } = true;
        public bool ShowTimer { get; set; } = true;
        public SortMode DefaultSortMode { get; set; } = SortMode.Random;

        public SlideshowSettings()
        {
            KeyBindings = GetDefaultKeyBindings();
        }

        /// <summary>
        /// Builds a new dictionary on each call, so separate instances and resets never share or
        /// mutate one map. OemPlus and OemMinus each appear twice, told apart only by the Control
        /// modifier. For example, plain "+" changes the interval and Ctrl+"+" zooms. The collection
        /// initializer calls Add, so listing one action twice would throw ArgumentException.
        /// </summary>
        private static Dictionary<SlideshowAction, ShortcutBinding> GetDefaultKeyBindings()
        {
            return new Dictionary<SlideshowAction, ShortcutBinding>
            {
                // Window management
                { SlideshowAction.ToggleFullScreen, new ShortcutBinding(System.Windows.Input.Key.F, System.Windows.Input.ModifierKeys.Control) },
                
                // Slideshow control
                { SlideshowAction.StartStop, new ShortcutBinding(System.Windows.Input.Key.Space, System.Windows.Input.ModifierKeys.None) },
                { SlideshowAction.NextImage, new ShortcutBinding(System.Windows.Input.Key.Right, System.Windows.Input.ModifierKeys.None) },
                { SlideshowAction.PreviousImage, new ShortcutBinding(System.Windows.Input.Key.Left, System.Windows.Input.ModifierKeys.None) },
                
                // Speed control
                { SlideshowAction.IncreaseInterval, new ShortcutBinding(System.Windows.Input.Key.OemPlus, System.Windows.Input.ModifierKeys.None) },
                { SlideshowAction.DecreaseInterval, new ShortcutBinding(System.Windows.Input.Key.OemMinus, System.Windows.Input.ModifierKeys.None) },
                
                // Settings
                { SlideshowAction.ToggleSortMode, new ShortcutBinding(System.Windows.Input.Key.R, System.Windows.Input.ModifierKeys.None) },
                { SlideshowAction.ToggleTransitions, new ShortcutBinding(System.Windows.Input.Key.T, System.Windows.Input.ModifierKeys.None) },
                
                // Zoom control
                { SlideshowAction.ZoomIn, new ShortcutBinding(System.Windows.Input.Key.OemPlus, System.Windows.Input.ModifierKeys.Control) },
                { SlideshowAction.ZoomOut, new ShortcutBinding(System.Windows.Input.Key.OemMinus, System.Windows.Input.ModifierKeys.Control) },
                { SlideshowAction.ResetZoom, new ShortcutBinding(System.Windows.Input.Key.D0, System.Windows.Input.ModifierKeys.Control) },
                
                // Exit
                { SlideshowAction.Exit, new ShortcutBinding(System.Windows.Input.Key.Escape, System.Windows.Input.ModifierKeys.None) }
            };
        }
        
        /// <summary>
        /// Assigns every settable property. BackgroundColor and ImageScaling go through their
        /// setters, so listeners are notified of those two; the rest change silently. Nothing is
        /// written to disk here.
        /// </summary>
        public void ResetToDefaults()
        {
            DefaultDuration = 5.0;
            EnableTransitions = false;
            TransitionDuration = 0.5;
            AutoAdvance = true;
            LoopSlideshow = true;
            BackgroundColor = "black";
            ImageScaling = ImageScalingMode.FitToScreen;
            ImageSource = SlideshowImageSource.EntireFolder;
            ShowImageInfo = true;
            FileDisplayFormat = FileDisplayFormat.FilenameOnly;
            ShowProgress = true;
            ControlHideDelay = 5.0;
            KeyBindings = GetDefaultKeyBindings();
            AlwaysStartFullScreen = true;
            ControlSize = "medium";
            ControlOpacity = 0.4;
            EnablePinchZoom = true;
            PreventZoomOutPast1x = true;
            ShowTimer = true;
            DefaultSortMode = SortMode.Random;
        }

        /// <summary>
        /// Returns a usable instance in every case. A missing file, a file holding the JSON literal
        /// null, or any read or parse exception all yield new defaults. Properties absent from the
        /// file keep their initializer values.
        /// </summary>
        public static SlideshowSettings Load()
        {
            try
            {
                if (File.Exists(SettingsPath))
                {
                    var json = File.ReadAllText(SettingsPath);
                    var settings = JsonSerializer.Deserialize<SlideshowSettings>(json);
                    if (settings != null)
                    {
                        // Ensure key bindings exist (for backward compatibility)
                        settings.KeyBindings ??= GetDefaultKeyBindings();
                        return settings;
                    }
                }
            }
            catch (Exception)
            {
                // Fall back to default settings if there's an error
            }
            
            return new SlideshowSettings();
        }

        public void Save()
        {
            try
            {
                var directory = Path.GetDirectoryName(SettingsPath);
                // GetDirectoryName returns null only for a root path; the check keeps
                // CreateDirectory from receiving null.
                if (directory != null && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Enum properties are written as numbers, because no string-enum converter is
                // configured. Load reads them back with default options, which match.
                var options = new JsonSerializerOptions { WriteIndented = true };
                var json = JsonSerializer.Serialize(this, options);
                // Overwrites the whole file. Any failure in this block is ignored, so a caller
                // gets no signal that settings were not persisted.
                File.WriteAllText(SettingsPath, json);
            }
            catch (Exception)
            {
                // Ignore save errors to prevent application crashes
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        
        /// <summary>
        /// CallerMemberName fills in the calling member when no name is passed. The
        /// null-conditional invoke makes the call a no-op when nothing is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
