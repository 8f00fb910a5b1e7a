/*
 * Compares the bound value with the converter parameter to give a boolean, and turns true back
 * into that parameter; anything else leaves the source unchanged.
 */
using Autodesk.Revit.UI.Events;
using System;
using System.Globalization;
using System.Windows.Data;

namespace RenteRen.Libs
{
    public class ComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
