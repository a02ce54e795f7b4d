using System;
using System.Globalization;
using System.Windows.Data;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Converters
{
    /// <summary>
    /// Hands the values of a MultiBinding on as one object[], for commands that take several
    /// parameters (SearchTypeSelectionPageViewModel.NavigateToAttributePageCommand).
    /// </summary>
    public class ArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            => values.Clone();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
