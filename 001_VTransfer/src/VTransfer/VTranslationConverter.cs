/*
 * Turns a binding's ConverterParameter string into text through App.Lang.Translate, ignoring the
 * bound value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VDF.Core.Config;

namespace VTransfer
{
    internal class VTranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (parameter is string)
                {
                    return App.Lang.Translate(parameter as string);
                }
            }
            catch (Exception)
            {
            }
            // A parameter that is not a string, or a failed lookup, is returned unchanged.
            return parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
