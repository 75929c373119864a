/*
 * Maps an ImageScalingMode to the Stretch an Image uses: fit inside, fill and crop, or unscaled.
 * Any other value, including null or an undefined mode, gives Uniform.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Rando.Models;

namespace Rando;

public class ImageScalingModeToStretchConverter : IValueConverter
{
    public static readonly ImageScalingModeToStretchConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is ImageScalingMode scalingMode)
        {
            return scalingMode switch
            {
                ImageScalingMode.FitToScreen => Stretch.Uniform,
                ImageScalingMode.FillScreen => Stretch.UniformToFill,
                ImageScalingMode.ActualSize => Stretch.None,
                _ => Stretch.Uniform
            };
        }
        
        return Stretch.Uniform; // Default fallback
    }

    /// <summary>
    /// One-way only; a TwoWay binding would throw when writing back.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
