/*
 * Runs four user actions on an image file: open it with the shell's default handler, highlight it
 * in Explorer, put its pixels on the clipboard, or copy it to the Desktop under a free name. Each
 * method first checks that the file exists and does nothing if it does not. Any exception is
 * caught and shown in an error message box, so callers never see a throw.
 */
using Rando.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Rando.Services
{
    public static class ImageOperations
    {
        public static void OpenInDefaultViewer(ImageItem imageItem)
        {
            try
            {
                // UseShellExecute lets Windows pick the application associated with the file's
                // extension instead of running the file as a program.
                if (File.Exists(imageItem.FilePath))
                    Process.Start(new ProcessStartInfo { FileName = imageItem.FilePath, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to open image: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        public static void RevealInExplorer(ImageItem imageItem)
        {
            try
            {
                // The /select switch opens the containing folder with the file highlighted, and
                // the quotes keep a path with spaces as one argument.
                if (File.Exists(imageItem.FilePath))
                    Process.Start("explorer.exe", $"/select,\"{imageItem.FilePath}\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to reveal in Explorer: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        public static void CopyToClipboard(ImageItem imageItem)
        {
            try
            {
                // The file is decoded into a bitmap, so the clipboard receives image data rather
                // than a file reference.
                if (File.Exists(imageItem.FilePath))
                    Clipboard.SetImage(new System.Windows.Media.Imaging.BitmapImage(new Uri(imageItem.FilePath)));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to copy image: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Exports the image to the user's desktop
        /// </summary>
        public static void ExportToDesktop(ImageItem imageItem)
        {
            try
            {
                if (File.Exists(imageItem.FilePath))
                {
                    var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    var fileName = Path.GetFileName(imageItem.FilePath);
                    var destinationPath = Path.Combine(desktopPath, fileName);
                    
                    // Handle duplicate filenames by adding a number
                    int counter = 1;
                    var nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                    var extension = Path.GetExtension(fileName);
                    
                    // For example, if photo.jpg is taken, this tries photo (1).jpg, then photo
                    // (2).jpg, and so on until a name is free.
                    while (File.Exists(destinationPath))
                    {
                        fileName = $"{nameWithoutExt} ({counter}){extension}";
                        destinationPath = Path.Combine(desktopPath, fileName);
                        counter++;
                    }
                    
                    // fileName now holds the name actually used, which the success message
                    // reports.
                    File.Copy(imageItem.FilePath, destinationPath);
                    MessageBox.Show($"Image exported to Desktop as {fileName}", "Export Successful", 
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to export image: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
