/*
 * Names two folder selection choices: Replace or Add.
 */
using System.Windows;

namespace Rando.Views
{
    public enum FolderSelectionOption
    {
        Replace,
        Add
    }
}
