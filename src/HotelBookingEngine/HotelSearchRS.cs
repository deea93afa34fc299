using System.Collections.Generic;

namespace HotelBookingEngine
{
    /// <summary>
    /// The hotels found by a search, with the filters they offer
    /// </summary>
    public class HotelSearchRS
    {
        public List<HotelStay> HotelStays { get; set; }
        public FilterType Filter { get; set; }
    }

    public class FilterType
    {
        /// <summary>
        /// The board bases found, comma separated
        /// </summary>
        public string Meals { get; set; }
        /// <summary>
        /// The star ratings found, comma separated
        /// </summary>
        public string HotelRating { get; set; }
    }

    public class HotelStay
    {
        public int SourceId { get; set; }
        public BasicPropertyInfoType BasicPropertyInfo { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal OriginalAmount { get; set; }
    }

    public class BasicPropertyInfoType
    {
        /// <summary>
        /// GTHotelId|supplier hotel code, and |meal type when filtered
        /// </summary>
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string StarRating { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Meals { get; set; }
        public string BedType { get; set; }
        public string Offer { get; set; }
        public string CnxPolicy { get; set; }
    }
}
