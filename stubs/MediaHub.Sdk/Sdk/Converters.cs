// Stand-in for the host SDK's thumbnail and display converters.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elnolin.Sdk.Converters
{
    /// <summary>The views a thumbnail size is converted for.</summary>
    public enum ScaleThumbnailConverterType
    {
        Default,
        FaceMainBrowsing,
    }

    public enum ZoomConverterType
    {
        Default,
        FaceMainBrowsing,
    }

    /// <summary>Converts the host's thumbnail size into the square size of an item that scales its thumbnail to fit.</summary>
    public class AutoSizeThumbnailToScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var size = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return new Size(size, size);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Shows an enum value by its (localizable) description, or by its name where it has none.</summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var field = value == null ? null : value.GetType().GetField(value.ToString());
            var description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description == null ? value : description.Description;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
