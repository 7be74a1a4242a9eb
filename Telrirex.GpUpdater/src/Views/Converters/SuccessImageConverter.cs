/*
 * A one-way WPF value converter that turns a LogItemResult into its status icon. A matching image
 * is returned only when the binding asks for an ImageSource. Every other value or target type, and
 * every ConvertBack call, yields null.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telrirex.GpUpdater.Views.Converters
{
    [Obfuscation(Exclude = true)]
    internal class SuccessImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LogItemResult)
            {
                LogItemResult resultType = (LogItemResult)value;

                // The target type is checked, so binding this converter to a non-image property
                // produces null rather than a bitmap.
                if (targetType == typeof(ImageSource))
                {
                    switch (resultType)
                    {
                        case LogItemResult.Success:
                            // The URIs are relative and are resolved against the base URI of the
                            // binding context, so these paths depend on where the consuming XAML
                            // sits.
                            return new BitmapImage(new Uri("../../../Resources/Files/SuccessSmall.png", UriKind.Relative));
                        case LogItemResult.Warning:
                            return new BitmapImage(new Uri("../../../Resources/Files/WarningYellow.png", UriKind.Relative));
                        case LogItemResult.Information:
                            return new BitmapImage(new Uri("../../../Resources/Files/circle-info-grey.png", UriKind.Relative));
                        case LogItemResult.Failure:
                            return new BitmapImage(new Uri("../../../Resources/Files/FailureSmall.png", UriKind.Relative));
                    }
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported. Returning null hands the binding nothing to write
            // back.
            return null;
        }
    }
}
