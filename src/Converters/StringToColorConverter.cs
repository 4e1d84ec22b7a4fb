/*
 * Binding converter that turns a colour string into a Color; a value that Color.TryParse rejects
 * gives Transparent, and converting back throws, so bindings can only use it one way.
 */
using System.Globalization;

namespace ralmemex.Converters
{
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.TryParse(value as string, out Color colour) ? colour : Colors.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
