using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// true to false and back (hides the initials badge when the item has an image).
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false, so it converts to true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same inversion is used in reverse, so a two-way binding round-trips.
            return !(value is bool b && b);
        }
    }

    /// <summary>
    /// true for a text that is not empty (shows the detail line only when there is one).
    /// </summary>
    public class EmptyStringBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Whitespace-only text counts as empty. A value that is not a string gives false.
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Image bytes to an ImageSource (the picture of a lookup item).
    /// </summary>
    public class ArrayToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, non-byte-array or zero-length input gives no image instead of an empty stream.
            if (!(value is byte[] bytes) || bytes.Length == 0)
                return null;
            // The factory opens a new stream over the same array each time the source is read.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
