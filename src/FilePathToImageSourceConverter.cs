/*
 * Turns a bound file path into a frozen bitmap for display, returning
 * DependencyProperty.UnsetValue for a null, empty, missing or unloadable path so the binding falls
 * back to its default instead of failing; it converts one way only.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Rando.Services;

namespace Rando
{
    public class FilePathToImageSourceConverter : IValueConverter
    {
        public static readonly FilePathToImageSourceConverter Instance = new();
        public ImagePreloader Preloader { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;
                
            string filePath = value.ToString();
            if (string.IsNullOrEmpty(filePath))
                return DependencyProperty.UnsetValue;

            // Check if file exists
            if (!File.Exists(filePath))
                return DependencyProperty.UnsetValue;

            // Create image with caching
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // UriKind.Absolute makes the Uri constructor throw on a relative path, and the
                // catch below turns that into UnsetValue.
                bitmap.UriSource = new Uri(filePath, UriKind.Absolute);
                bitmap.CacheOption = BitmapCacheOption.OnLoad; // Cache in memory after loading
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile; // Skip color profile for performance
                // With OnLoad the whole file is decoded during EndInit, so the file is not held
                // open afterwards and decoding errors surface here inside the try.
                bitmap.EndInit();
                bitmap.Freeze(); // Make it immutable for better performance
                
                return bitmap;
            }
            catch (Exception)
            {
                // Return unset value on error
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
