using System.Windows;
using System.Windows.Input;
using Rando.Models;

namespace Rando.Views
{
    /// <summary>
    /// Waits for one key press and closes with it as the new shortcut; Cancel or the close box
    /// returns false.
    /// </summary>
    public partial class KeyCaptureDialog : Window
    {
        public ShortcutBinding? CapturedKey { get; private set; }

        public KeyCaptureDialog(string actionName)
        {
            InitializeComponent();
            PromptText.Text = $"Press the new shortcut for \"{actionName}\".";
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is taken as a shortcut, so none may move focus or press a button.
            e.Handled = true;

            // With Alt held the key arrives as Key.System and the real key is in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            // A modifier pressed alone is not a shortcut; wait for the key that goes with it.
            if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt
                or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
                return;

            CapturedKey = new ShortcutBinding(key, Keyboard.Modifiers);
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
