using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Converters
{
    /// <summary>
    /// Turns a resource key carried in view-model data (an icon name such as "video", or an attribute
    /// key such as "top_color_blue_fill") into the application resource of that key, or null when
    /// there is none.
    /// </summary>
    public class ResourceKeyConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is string key ? Application.Current?.TryFindResource(key) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
