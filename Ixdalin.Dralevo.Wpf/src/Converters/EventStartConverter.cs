using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixdalin.Dralevo.Wpf.Converters
{
    /// <summary>
    /// Canvas.Left of a timeline item: values are the item's time, the timeline's StartTime and
    /// EndTime, and the width of the list; the item's offset is its share of the time range times
    /// the width. Before all values are there, or with an empty range, the item keeps no position.
    /// </summary>
    public class EventStartConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 4
                || values[0] is not DateTime time
                || values[1] is not DateTime start
                || values[2] is not DateTime end
                || values[3] is not double width
                || end <= start)
            {
                return DependencyProperty.UnsetValue;
            }

            return (time - start).TotalMilliseconds / (end - start).TotalMilliseconds * width;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
