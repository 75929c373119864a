/*
 * Keeps the app's user preferences in one shared instance, loading them once from a per-user
 * settings file when the instance is first requested and writing them back whenever a property
 * changes. Each setter ignores an assignment of the current value. Otherwise it stores the value,
 * raises PropertyChanged so bound views refresh, then rewrites all keys to the file. Loading
 * assigns the backing fields directly, so startup neither raises events nor triggers saves. Values
 * that are missing or fail to parse keep their field defaults, and any read or write failure is
 * swallowed.
 */
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Rando.Services
{
    /// <summary>
    /// Application settings service for persistent user preferences
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        #region Singleton

        /// <summary>
        /// Created lazily on first access to Instance and null until then.
        /// </summary>
        private static Settings? _instance;
        private static readonly object _lock = new();

        public static Settings Instance
        {
            get
            {
                // This unlocked check lets every access after creation skip the lock.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // Checked again under the lock because two threads can both pass the outer
                        // null test; ??= lets only the first one construct, so Load runs once.
                        _instance ??= new Settings();
                    }
                }
                return _instance;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// These initialisers are the defaults kept when the file lacks a key or holds an
        /// unparsable value; ResetToDefaults repeats the same numbers, so a change to one belongs
        /// in both.
        /// </summary>
        private double _thumbnailSize = 250;
        private int _imageCount = 1;
        private double _windowLeft = 100;
        private double _windowTop = 100;
        private double _windowWidth = 1200;
        private double _windowHeight = 800;
        private bool _hideOnClose = true;
        private string? _lastSelectedFolder;
        private bool _rememberLastFolder = true;

        public double ThumbnailSize
        {
            get => _thumbnailSize;
            set
            {
                // The equality test stops a reassignment of the same value, such as a window that
                // did not move, from raising an event and rewriting the file.
                if (_thumbnailSize != value)
                {
                    _thumbnailSize = value;
                    // The event fires before Save, so listeners see the new value even when the
                    // write then fails silently.
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        public int ImageCount
        {
            get => _imageCount;
            set
            {
                if (_imageCount != value)
                {
                    _imageCount = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        public double WindowLeft
        {
            get => _windowLeft;
            set
            {
                if (_windowLeft != value)
                {
                    _windowLeft = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        public double WindowTop
        {
            get => _windowTop;
            set
            {
                if (_windowTop != value)
                {
                    _windowTop = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        public double WindowWidth
        {
            get => _windowWidth;
            set
            {
                if (_windowWidth != value)
                {
                    _windowWidth = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        public double WindowHeight
        {
            get => _windowHeight;
            set
            {
                if (_windowHeight != value)
                {
                    _windowHeight = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        public bool HideOnClose
        {
            get => _hideOnClose;
            set
            {
                if (_hideOnClose != value)
                {
                    _hideOnClose = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        public string? LastSelectedFolder
        {
            get => _lastSelectedFolder;
            set
            {
                // String comparison is by value, so null and an empty string count as different
                // and switching between them still saves.
                if (_lastSelectedFolder != value)
                {
                    _lastSelectedFolder = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        public bool RememberLastFolder
        {
            get => _rememberLastFolder;
            set
            {
                if (_rememberLastFolder != value)
                {
                    _rememberLastFolder = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        /// <summary>
        /// It has no initialiser, so its default is false, the same value ResetToDefaults sets.
        /// </summary>
        private bool _autoLoadOnStartup;
        public bool AutoLoadOnStartup
        {
            get => _autoLoadOnStartup;
            set
            {
                if (_autoLoadOnStartup != value)
                {
                    _autoLoadOnStartup = value;
                    OnPropertyChanged();
                    Save();
                }
            }
        }

        #endregion

        #region Constructor

        private Settings()
        {
            // Load fills the fields without going through the setters, so constructing the
            // instance never writes the file back.
            Load();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The settings live in the per-user Rando folder beside the tags, as the install folder
        /// that holds the executable is often read-only.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rando", "settings.config");

        /// <summary>
        /// Opens the settings file, creating its folder so that a save can write it.
        /// </summary>
        public static Configuration OpenConfiguration()
        {
            // CreateDirectory does nothing when the folder already exists; because it runs on
            // every open, both Load and Save can rely on the folder being there.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
            // Mapping the exe config file name to ConfigPath opens that file instead of the
            // executable's own config; when it does not exist yet the configuration has no keys,
            // so every lookup in Load yields null.
            return ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = ConfigPath }, ConfigurationUserLevel.None);
        }

        private void Load()
        {
            // A throw part way through leaves the fields already assigned with their loaded values
            // and the rest at their defaults.
            try
            {
                var appSettings = OpenConfiguration().AppSettings.Settings;

                // A missing key gives a null value, for which TryParse returns false, so the
                // default stays.
                if (double.TryParse(appSettings["ThumbnailSize"]?.Value, out double thumbSize))
                    _thumbnailSize = thumbSize;

                if (int.TryParse(appSettings["ImageCount"]?.Value, out int imgCount))
                    _imageCount = imgCount;

                if (double.TryParse(appSettings["WindowLeft"]?.Value, out double left))
                    _windowLeft = left;

                if (double.TryParse(appSettings["WindowTop"]?.Value, out double top))
                    _windowTop = top;

                if (double.TryParse(appSettings["WindowWidth"]?.Value, out double width))
                    _windowWidth = width;

                if (double.TryParse(appSettings["WindowHeight"]?.Value, out double height))
                    _windowHeight = height;

                if (bool.TryParse(appSettings["HideOnClose"]?.Value, out bool hideOnClose))
                    _hideOnClose = hideOnClose;

                // This is read without parsing: a missing key gives null, but Save writes an empty
                // string for null, so after one save a cleared folder reads back as an empty
                // string.
                _lastSelectedFolder = appSettings["LastSelectedFolder"]?.Value;

                if (bool.TryParse(appSettings["RememberLastFolder"]?.Value, out bool remember))
                    _rememberLastFolder = remember;

                if (bool.TryParse(appSettings["AutoLoadOnStartup"]?.Value, out bool autoLoad))
                    _autoLoadOnStartup = autoLoad;
            }
            catch
            {
                // Use defaults if reading settings fails
            }
        }

        /// <summary>
        /// Rewrites every key on each change, so one setter call persists the whole set. Any failure
        /// is swallowed, leaving the in-memory value changed but unsaved.
        /// </summary>
        private void Save()
        {
            try
            {
                var config = OpenConfiguration();

                // Each value is written with ToString in a form the matching TryParse in Load
                // reads back, e.g. true becomes "True", which bool.TryParse accepts.
                SetAppSetting(config, "ThumbnailSize", _thumbnailSize.ToString());
                SetAppSetting(config, "ImageCount", _imageCount.ToString());
                SetAppSetting(config, "WindowLeft", _windowLeft.ToString());
                SetAppSetting(config, "WindowTop", _windowTop.ToString());
                SetAppSetting(config, "WindowWidth", _windowWidth.ToString());
                SetAppSetting(config, "WindowHeight", _windowHeight.ToString());
                SetAppSetting(config, "HideOnClose", _hideOnClose.ToString());
                // Null becomes an empty string here, which is the value Load later reads back.
                SetAppSetting(config, "LastSelectedFolder", _lastSelectedFolder ?? "");
                SetAppSetting(config, "RememberLastFolder", _rememberLastFolder.ToString());
                SetAppSetting(config, "AutoLoadOnStartup", _autoLoadOnStartup.ToString());

                // Modified mode writes only changed entries.
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch
            {
                // Silently fail if we can't save settings
            }
        }

        private static void SetAppSetting(Configuration config, string key, string value)
        {
            // The indexer returns null for an absent key; adding only in that case keeps the first
            // save of a new key from adding it twice.
            if (config.AppSettings.Settings[key] != null)
            {
                config.AppSettings.Settings[key].Value = value;
            }
            else
            {
                config.AppSettings.Settings.Add(key, value);
            }
        }

        public void ResetToDefaults()
        {
            // This goes through the setters, so each property that differs from its default raises
            // PropertyChanged and triggers its own full Save. Resetting from all non-default
            // values writes the file ten times.
            ThumbnailSize = 250;
            ImageCount = 1;
            WindowLeft = 100;
            WindowTop = 100;
            WindowWidth = 1200;
            WindowHeight = 800;
            HideOnClose = true;
            LastSelectedFolder = null;
            RememberLastFolder = true;
            AutoLoadOnStartup = false;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName supplies the calling setter's name, e.g. "WindowTop", so bindings
            // to that property update; the ?. skips the call when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
