/*
 * Maps a bool to a menu brush from the application resources: with the parameter "Header", true
 * gives OpenMenuItemsColor and false gives OpenMenuItemHeaderColor. Without it, true gives
 * OpenMenuItemsColor and false gives null, so the target keeps its default. A value that is not a
 * bool throws when unboxed.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace IxtaVel
{
    public class EnabledColorConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null && parameter.ToString() == "Header")
            {
                if ((bool)value)
                    return Application.Current.Resources["OpenMenuItemsColor"] as System.Windows.Media.Brush;
                else
                    return Application.Current.Resources["OpenMenuItemHeaderColor"] as System.Windows.Media.Brush;
            }
            else
            {
                if ((bool)value)
                {
                    return Application.Current.Resources["OpenMenuItemsColor"] as System.Windows.Media.Brush;
                }
                else return null;
            }
        }

        /// <summary>
        /// Binding back is not supported, so only one-way bindings can use this converter.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
