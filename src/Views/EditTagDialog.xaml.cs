/*
 * Modal WPF window that collects a tag's name, colour and pinned flag, acting as its own binding
 * source through INotifyPropertyChanged. A colour can come from a random pick from a fixed
 * palette, from preset buttons that carry a hex string in Tag, or from the Windows Forms colour
 * picker. Each of these routes assigns TagColorHex, whose setter rebuilds SelectedColorBrush. The
 * pinned state is copied into the checkbox once the window source is initialized and read back on
 * save, so a caller can set IsPinned before showing the dialog and read all three properties once
 * DialogResult is true.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ColorDialog = System.Windows.Forms.ColorDialog;

namespace Rando.Views
{
    public partial class EditTagDialog : Window, INotifyPropertyChanged
    {
        private string _tagName = "";
        /// <summary>
        /// Only an initial value; the constructor replaces it with a random palette entry.
        /// </summary>
        private string _tagColorHex = "#3399D9";
        private bool _isPinned = false;
        private SolidColorBrush _selectedColorBrush;
        private Random _random = new Random();

        /// <summary>
        /// Pool for both the initial colour and the random button: 16 entries, each in "#RRGGBB"
        /// form.
        /// </summary>
        private readonly string[] PleasantColors = new string[]
        {
            "#3399D9", "#2ECC71", "#E67E22", "#9B59B6", "#F1C40F",
            "#1ABC9C", "#E74C3C", "#8E44AD", "#27AE60", "#F39C12",
            "#2980B9", "#C0C40F", "#8E7CC3", "#EC7063", "#16A085", "#95A5A6"
        };

        public string TagName
        {
            get => _tagName;
            set
            {
                if (_tagName != value)
                {
                    _tagName = value;
                    OnPropertyChanged(nameof(TagName));
                }
            }
        }

        public string TagColorHex
        {
            get => _tagColorHex;
            set
            {
                // Plain string comparison, so "#3399d9" replacing "#3399D9" still counts as a
                // change and rebuilds the brush.
                if (_tagColorHex != value)
                {
                    _tagColorHex = value;
                    // UpdateColorBrush reads the field, so the field must be assigned before this
                    // call.
                    UpdateColorBrush();
                    OnPropertyChanged(nameof(TagColorHex));
                }
            }
        }

        public bool IsPinned
        {
            get => _isPinned;
            set
            {
                if (_isPinned != value)
                {
                    _isPinned = value;
                    OnPropertyChanged(nameof(IsPinned));
                }
            }
        }

        public SolidColorBrush SelectedColorBrush
        {
            // Until a brush has been built, each read returns a new blue brush.
            get => _selectedColorBrush ?? new SolidColorBrush(System.Windows.Media.Colors.Blue);
            private set
            {
                // Reference comparison; UpdateColorBrush always creates a new brush, so every
                // rebuild raises the notification.
                if (_selectedColorBrush != value)
                {
                    _selectedColorBrush = value;
                    OnPropertyChanged(nameof(SelectedColorBrush));
                }
            }
        }

        public EditTagDialog()
        {
            InitializeComponent();
            DataContext = this;
            TagColorHex = PleasantColors[_random.Next(PleasantColors.Length)];
            // If the random pick equals the initial "#3399D9", the setter sees no change and skips
            // UpdateColorBrush, so this call makes sure a brush exists.
            UpdateColorBrush();

            // Focus on the text box when the dialog is shown
            Loaded += (s, e) =>
            {
                // Selecting all the text lets the user's first keystroke replace any preset name.
                TagNameTextBox.Focus();
                TagNameTextBox.SelectAll();
            };
        }

        private void UpdateColorBrush()
        {
            try
            {
                // Text that cannot be parsed throws, and the catch falls back to blue while
                // TagColorHex keeps the unparsable text.
                var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_tagColorHex);
                SelectedColorBrush = new SolidColorBrush(color);
            }
            catch
            {
                // If color parsing fails, use default blue
                SelectedColorBrush = new SolidColorBrush(System.Windows.Media.Colors.Blue);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Force binding update before validation
            TagNameTextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            
            // A whitespace-only name is rejected like an empty one; returning leaves DialogResult
            // unset, so the window stays open.
            if (string.IsNullOrWhiteSpace(TagName))
            {
                MessageBox.Show("Please enter a tag name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                TagNameTextBox.Focus();
                return;
            }

            // Ensure the IsPinned property is updated from the checkbox
            IsPinned = PinCheckBox.IsChecked == true;

            // For a window opened with ShowDialog, setting this closes it and makes ShowDialog
            // return true.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ColorPickerButton_Click(object sender, RoutedEventArgs e)
        {
            using var colorDialog = new ColorDialog();
            
            // Set current color if valid
            try
            {
                // FromHtml throws on text it cannot parse, hence the fallback.
                colorDialog.Color = ColorTranslator.FromHtml(_tagColorHex);
            }
            catch
            {
                colorDialog.Color = System.Drawing.Color.Blue; // Default fallback
            }
            
            colorDialog.FullOpen = true;
            // ToOle packs each colour into the integer form the Win32 dialog expects; these are
            // eight of the palette colours.
            colorDialog.CustomColors = new[]
            {
                ColorTranslator.ToOle(ColorTranslator.FromHtml("#3399D9")),
                ColorTranslator.ToOle(ColorTranslator.FromHtml("#2ECC71")),
                ColorTranslator.ToOle(ColorTranslator.FromHtml("#E67E22")),
                ColorTranslator.ToOle(ColorTranslator.FromHtml("#9B59B6")),
                ColorTranslator.ToOle(ColorTranslator.FromHtml("#F1C40F")),
                ColorTranslator.ToOle(ColorTranslator.FromHtml("#1ABC9C")),
                ColorTranslator.ToOle(ColorTranslator.FromHtml("#E74C3C")),
                ColorTranslator.ToOle(ColorTranslator.FromHtml("#95A5A6"))
            };

            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var selectedColor = colorDialog.Color;
                // Alpha is dropped; for example R=51, G=153, B=217 gives "#3399D9".
                TagColorHex = $"#{selectedColor.R:X2}{selectedColor.G:X2}{selectedColor.B:X2}";
            }
        }

        private void PresetColorButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from anything other than a Button with a string Tag are ignored, and the
            // string is not checked here.
            if (sender is Button button && button.Tag is string colorHex)
            {
                TagColorHex = colorHex;
            }
        }

        private void RandomColorButton_Click(object sender, RoutedEventArgs e)
        {
            TagColorHex = PleasantColors[_random.Next(PleasantColors.Length)];
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // This runs when the window is shown, after any IsPinned value the caller set
            // following construction, so the checkbox starts from that value.
            base.OnSourceInitialized(e);
            
            // Ensure the color brush is updated after the window is initialized
            UpdateColorBrush();
            
            // Explicitly set the checkbox state after window initialization
            PinCheckBox.IsChecked = IsPinned;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass nameof explicitly; CallerMemberName only fills the name in when the
        /// argument is omitted.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
