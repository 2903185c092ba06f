using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using VpnSDK.Interfaces;

namespace RalraNex.Converters
{
    /// <summary>
    /// The flag of a location: best available has its own, the others the lower-cased country code.
    /// </summary>
    public class LocationFlag : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ILocation location = (ILocation)value;
            string name = location.Id == "bestavailable" ? location.Id : location.CountryCode.ToLower();
            return new BitmapImage(new Uri("/Resources/Flags/" + name + ".png", UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
