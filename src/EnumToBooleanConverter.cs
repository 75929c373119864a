/*
 * Lets a radio-style control bind a boolean to one enum member: Convert reports whether the bound
 * value equals the member named by the converter parameter, and ConvertBack turns a true back into
 * that member.
 */
using System.Globalization;
using System.Windows.Data;
using Rando.Models;

namespace Rando;

public class EnumToBooleanConverter : IValueConverter
{
    public static readonly EnumToBooleanConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null || parameter == null)
            return false;

        var parameterString = parameter.ToString() ?? "";
        
        // Check if the value is a valid enum type with matching values
        if (Enum.IsDefined(value.GetType(), parameterString))
        {
            return Enum.Parse(value.GetType(), parameterString).Equals(value);
        }

        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A false check returns Binding.DoNothing, so unchecking one option leaves the bound
        // property unchanged and only the newly checked option writes its member.
        if (value is bool boolValue && boolValue && parameter != null)
        {
            var parameterString = parameter.ToString() ?? "";
            if (Enum.IsDefined(targetType, parameterString))
                return Enum.Parse(targetType, parameterString);
        }

        return Binding.DoNothing;
    }
}
