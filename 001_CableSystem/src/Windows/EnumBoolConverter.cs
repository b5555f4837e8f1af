using System;
using System.Globalization;
using System.Windows.Data;

namespace CableSystem.Windows
{
    /// <summary>
    /// Binds a radio button to one value of an enum property; the parameter is the value's name.
    /// </summary>
    public class EnumBoolConverter : IValueConverter
    {
        public static readonly EnumBoolConverter Instance = new EnumBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
