/*
 * Maps a bool binding value to one of two settable Visibility values and maps those values back to
 * bool, with true shown as Visible and false as Collapsed unless the properties are changed.
 */
namespace Branelor.VideoRecorder.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed partial class BoolToVisibilityConverter : IValueConverter
    {
         public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }
        
        public BoolToVisibilityConverter()
        {
            // set defaults
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns null when the value is not a bool.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or any non-bool value yields null instead of throwing.
            if (!(value is bool))
                return null;

            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TrueValue is tested first, so if both properties hold the same Visibility the result
            // is true; any other value gives null.
            if (object.Equals(value, TrueValue))
                return true;
            
            if (object.Equals(value, FalseValue))
                return false;
            
            return null;
        }
    }
}
