/*
 * Binding converter that turns a bool into one of two application resources. True picks the
 * passed-rule brush key; false, null or any non-bool value picks the error brush key. The resource
 * is found with FindResource, which throws when the key is missing. The binding is one-way:
 * ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace lanlaLia.UIClass
{
    public class RulePassedToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //--是bool轉彩色
            string colorPara;
            if (value is bool && (bool)value)
            {
                colorPara = "PasswordRulePassedForeground";
            }
            else
            {
                colorPara = "PasswordBoxErrorForeground";
            }

            return Application.Current.FindResource(colorPara);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;
    }
}
