using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace HotelBookingEngine
{
    /// <summary>
    /// Fills hotels with the engine's static hotel data
    /// </summary>
    public static class HotelProperty
    {
        /// <summary>
        /// To copy a hotel's static data into its search result, and set its HotelCode to GTHotelId|supplier hotel code
        /// </summary>
        /// <param name="hotelsBySupplierCode">static HotelInfo rows by the supplier's hotel code</param>
        /// <param name="supplierColumn">the HotelInfo column of the supplier's codes</param>
        public static void GetCommonHotelInfo_V1(Dictionary<String, DataRow> hotelsBySupplierCode, ref HotelSearchRS response, ref HotelStay htlstay, string supplierColumn)
        {
            BasicPropertyInfoType info = htlstay.BasicPropertyInfo;
            DataRow row;
            hotelsBySupplierCode.TryGetValue(info.HotelCode, out row);
            if (row != null)
            {
                info.HotelName = row["HotelName"].ToString();
                info.StarRating = row["StarRating"].ToString();
                info.Latitude = row["Latitude"].ToString();
                info.Longitude = row["Longitude"].ToString();
                // Collects each distinct star rating once, comma separated, in the order hotels
                // are filled, e.g. "3.5" then "3" gives "3.5,3". An empty rating is never added.
                if (!String.IsNullOrEmpty(info.StarRating) && (response.Filter.HotelRating == null || !response.Filter.HotelRating.Split(',').Contains(info.StarRating)))
                    response.Filter.HotelRating += (!String.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + info.StarRating;
            }
            // A hotel with a static row becomes "501|1001". One without a row keeps an empty first
            // part, e.g. "|1003".
            info.HotelCode = (row != null ? row["GTHotelId"].ToString() : String.Empty) + "|" + info.HotelCode;
        }

        /// <summary>
        /// To copy a hotel's static data into its rooms response
        /// </summary>
        public static void GetHotelData(ref HotelRoomRS hotelRoomsDetails, DataSet dsHotelData, ref BasicAmenity RoomAmenities, ref String OtherAmenities)
        {
            // An empty data set leaves the response as it was.
            if (dsHotelData.Tables.Count == 0 || dsHotelData.Tables[0].Rows.Count == 0)
                return;
            DataRow row = dsHotelData.Tables[0].Rows[0];
            hotelRoomsDetails.HotelName = row["HotelName"].ToString();
            hotelRoomsDetails.StarRating = row["StarRating"].ToString();
            hotelRoomsDetails.Latitude = row["Latitude"].ToString();
            hotelRoomsDetails.Longitude = row["Longitude"].ToString();
        }

        /// <summary>
        /// To fill the rooms response's city from the requested city
        /// </summary>
        public static void GetCityInfo(ref HotelRoomRS hotelRoomsDetails, HotelCityType city)
        {
            // A city name that is already set is kept.
            if (String.IsNullOrEmpty(hotelRoomsDetails.CityName))
                hotelRoomsDetails.CityName = city.CityName;
        }

        /// <summary>
        /// To get a star rating as a number text
        /// </summary>
        /// <param name="rating">the rating, its words taken out, e.g. "4" or "3.5"</param>
        /// <returns>The rating, or "0" when it is not a number</returns>
        public static string GetStarRating(string rating)
        {
            decimal stars;
            // The invariant culture makes "3.5" parse the same on any server culture. Null or
            // non-numeric text gives "0", e.g. "three" gives "0".
            return Decimal.TryParse(rating, NumberStyles.Number, CultureInfo.InvariantCulture, out stars) ? stars.ToString(CultureInfo.InvariantCulture) : "0";
        }
    }
}
