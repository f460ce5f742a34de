/*
 * Turns a bound number into a Thickness: parameter strings Up, Down and Right put it in the left
 * margin, and any other string puts it in the right margin. ConvertBack returns null, so the
 * conversion runs only from source to target.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace lanlaLia.View.Component
{
    public class MarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string direction = (string)parameter;
            // The parameter is cast straight to string and compared with the enum names. For
            // example, value 12 with parameter "Up" gives Thickness(12,0,0,0).
            if (direction == TipBox.ArrowDirections.Up.ToString() ||
                direction == TipBox.ArrowDirections.Down.ToString() ||
                direction == TipBox.ArrowDirections.Right.ToString())
            {
                return new System.Windows.Thickness(System.Convert.ToDouble(value), 0, 0, 0);
            }
            else
            {
                return new System.Windows.Thickness(0, 0, System.Convert.ToDouble(value), 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
