/*
 * WPF value converter that turns a country code into a favorite-icon path, read against the
 * semicolon-separated "FavoritesList" setting; an entry whose own prefix matches beats a
 * location-Id match, and any exception falls back to the normal icon.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using RalraNex;
using RalraNex.Services.Persistence;
using RalraNex.Utils;

namespace RalraNex.Converters
{
    class LocationCountryFavorite : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string[] favoriteList = AppSettingsHelper.GetValue("FavoritesList").Split(';');

                foreach (string favorite in favoriteList)
                {
                    // Needs more than three characters; e.g. "usx1" uppercases to "US" and matches
                    // a value of "US", but a non-string value never matches.
                    if (favorite.Length > 3 && favorite.Substring(0, 2).ToUpper().Equals(value))
                        return "/Assets/favSelected.png";
                }

                // Second pass: any SDK location in this country whose Id is listed exactly.
                foreach (VpnSDK.Interfaces.ILocation location in SDKInstance.GetInstance().Locations.Where(x => x.CountryCode == value.ToString()))
                    if (favoriteList.Contains(location.Id))
                        return "/Assets/FavoriteCountry.png";

                return IconHelper.GetIcon("favNormal");
            }
            catch (Exception ex)
            {
                // A null value fails at ToString above and lands here.
                Console.WriteLine("LocationCountryFavorite: " + ex.Message);
                return IconHelper.GetIcon("favNormal");
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotImplementedException();
        }
    }
}
