using log4net;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace IxtaNix
{
    /// <summary>
    /// WPF value converter for Bluetooth bindings. Convert yields Visible for true and Collapsed
    /// otherwise, and ConvertBack refuses to run.
    /// </summary>
    public class VisibilityConverterBT : System.Windows.Data.IValueConverter
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
