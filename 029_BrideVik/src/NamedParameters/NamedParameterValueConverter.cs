using System;
using System.Globalization;
using System.Windows.Data;

namespace BrideVik.NamedParameters
{
    /// <summary>
    /// Converter used for binding a parameter value to DataGrid row to an element in a DataGridTemplateColumn.
    /// </summary>
    public class NamedParameterValueConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both directions throw whenever they are called, so any binding that uses this
            // converter fails.
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
