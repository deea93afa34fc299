/*
 * Models the rooms answer for one hotel: header fields for the trace, the source and the hotel's
 * static data, then an array of room combinations. Each combination has a total price, a board,
 * status flags and a cancellation policy made of dated penalties, whose amount is either a flat
 * value or a percent.
 */
using System;

namespace HotelBookingEngine
{
    /// <summary>
    /// The room combinations of one hotel
    /// </summary>
    public class HotelRoomRS
    {
        public string EchoToken { get; set; }
        public string TransactionIdentifier { get; set; }
        public DateTime TimeStamp { get; set; }
        public int SourceId { get; set; }
        public string HotelCode { get; set; }
        /// <summary>
        /// HotelProperty.GetHotelData fills HotelName, StarRating, Latitude and Longitude from the
        /// first HotelInfo row, and leaves them unset when the DataSet has no rows.
        /// </summary>
        public string HotelName { get; set; }
        public string StarRating { get; set; }
        public int GTCityId { get; set; }
        /// <summary>
        /// HotelProperty.GetCityInfo copies the requested city name here only when this is still
        /// empty.
        /// </summary>
        public string CityName { get; set; }
        public string CountryCode { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public RoomsType[] RoomTypes { get; set; }
    }

    public class RoomsType
    {
        /// <summary>
        /// The supplier's rate keys of the combination, '^' separated, then |source|encoded price
        /// </summary>
        public string RoomTypeCode { get; set; }
        public string RoomType { get; set; }
        public string BoardBasis { get; set; }
        public string FilterMealType { get; set; }
        public decimal TotalPrice { get; set; }
        public string Offer { get; set; }
        public string Status { get; set; }
        public bool CheckCNX { get; set; }
        public bool CheckRatesMandatory { get; set; }
        public string CnxPolicy { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
        public BasicAmenity RoomAmenities { get; set; }
        public string OtherFacilities { get; set; }
    }

    public class BasicAmenity
    {
    }

    public class CancelPenaltiesType
    {
        public CancelPenaltyType[] CancelPenalties { get; set; }
    }

    public class CancelPenaltyType
    {
        /// <summary>
        /// CancelPolicy.getCancelPolicyDeadLine sets Start to the supplier's date less the agent's
        /// PrePaymentDeadline days: 10 June with 2 days gives 8 June, or today when today is later.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public AmountPercentType AmountPercent { get; set; }
    }

    public class AmountPercentType
    {
        public decimal Amount { get; set; }
        /// <summary>
        /// CancelPolicy.getDefaultCancelPolicy uses Percent with Amount 100 for a non-refundable
        /// policy.
        /// </summary>
        public AmountPercentTypeBasisType BasisType { get; set; }
    }

    public enum AmountPercentTypeBasisType
    {
        FlatValue,
        Percent
    }

    /// <summary>
    /// One room's penalty, before the rooms of a combination are summed
    /// </summary>
    public class CommonCancelPolicy
    {
        public string Room { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public decimal Amount { get; set; }
    }
}
