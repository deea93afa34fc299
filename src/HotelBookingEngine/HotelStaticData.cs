using Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace HotelBookingEngine
{
    /// <summary>
    /// Reads the static hotel data of the HotelInfo table (HotelInfo.sql)
    /// </summary>
    public class HotelStaticData
    {
        #region Variables
        private const string SelectHotelInfo = "SELECT GTHotelId, GTCityId, HotelName, StarRating, Latitude, Longitude, HotelBeds FROM HotelInfo(NOLOCK) WHERE ";
        public int GTCityId { get; set; }
        public string GTHotelId { get; set; }
        #endregion

        /// <summary>
        /// To get the static data of the hotels of GTCityId
        /// </summary>
        /// <returns>DataSet in the HotelInfo layout, or null when the database fails</returns>
        public DataSet GetHotelDetailCityWise()
        {
            return Dal.GetDatByDataSet(Dal.CommandType.Text, SelectHotelInfo + "GTCityId = @GTCityId", new List<SqlParameter> { new SqlParameter("@GTCityId", GTCityId) });
        }

        /// <summary>
        /// To get the static data of the hotel GTHotelId
        /// </summary>
        /// <returns>DataSet in the HotelInfo layout, or null when the database fails</returns>
        public DataSet GetHotelDetailByGTHotelId()
        {
            return Dal.GetDatByDataSet(Dal.CommandType.Text, SelectHotelInfo + "GTHotelId = @GTHotelId", new List<SqlParameter> { new SqlParameter("@GTHotelId", GTHotelId) });
        }
    }
}
