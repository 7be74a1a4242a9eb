/*
 * Converts between a CertificateAcceptance value and a bool for a two-way binding. Forward, it
 * reports whether the value equals the parameter; back, a checked state yields the parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Telrirex.Framework.ViewModels;

namespace Telrirex.Framework.Converters
{
    public class CertificateAcceptanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns Binding.DoNothing if either argument is not a CertificateAcceptance, so the
            // target keeps its value.
            if (!(value is CertificateAcceptance acceptance) || !(parameter is CertificateAcceptance target))
                return Binding.DoNothing;

            return acceptance == target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only true writes back, so unchecking leaves the source unchanged.
            if (!(value is bool isChecked && isChecked) || !(parameter is CertificateAcceptance target))
                return Binding.DoNothing;

            return target;
        }
    }
}
