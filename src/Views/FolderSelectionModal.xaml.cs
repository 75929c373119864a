/*
 * Modal window that asks whether a folder choice replaces or adds to the current set, reporting
 * the answer through SelectedOption and its own DialogResult.
 */
using System.Windows;

namespace Rando.Views
{
    public partial class FolderSelectionModal : Window
    {
        public FolderSelectionOption SelectedOption { get; private set; }
        /// <summary>
        /// Hides Window.DialogResult with a plain property, so assigning it does not close the
        /// window; each handler calls Close itself.
        /// </summary>
        public bool DialogResult { get; private set; }

        public FolderSelectionModal()
        {
            InitializeComponent();
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // If neither radio button is checked, SelectedOption keeps its previous value.
            if (ReplaceRadio.IsChecked == true)
            {
                SelectedOption = FolderSelectionOption.Replace;
            }
            else if (AddRadio.IsChecked == true)
            {
                SelectedOption = FolderSelectionOption.Add;
            }

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
