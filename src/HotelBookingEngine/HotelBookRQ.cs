/*
 * Carries the three booking steps that follow pricing: a rate re-check, the booking and its
 * cancellation. CheckRatesRQ and HotelBookRQ share the same fields, so a caller fills both from
 * one search and one chosen RoomTypeCode, and HotelBookRQ only adds FileBookingId and Remarks. The
 * booking's SupplierRef is the key a later HotelCancelRQRS sends, and that same type carries
 * CancelId and CancelStatus back.
 */
using System.Collections.Generic;

namespace HotelBookingEngine
{
    /// <summary>
    /// A re-check of the chosen room combination before booking
    /// </summary>
    public class CheckRatesRQ
    {
        public string TraceId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public AgentType Agent { get; set; }
        public GeneralInfoType GeneralInfo { get; set; }
        public List<CurrencyConversionType> CurrencyConversion { get; set; }
        public DateRangeType StayDateRange { get; set; }
        public AccommodationType Accommodation { get; set; }
        /// <summary>
        /// One entry per room, in the order the search listed its room candidates; Childs stays
        /// null for a room without children.
        /// </summary>
        public RoomGuestsType[] Rooms { get; set; }
    }

    public class CheckRatesRS
    {
        public string TraceId { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Held as text, not as a decimal like HotelStay.TotalAmount.
        /// </summary>
        public string TotalAmount { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
    }

    /// <summary>
    /// A booking of the chosen room combination
    /// </summary>
    public class HotelBookRQ
    {
        public string TraceId { get; set; }
        /// <summary>
        /// The engine's booking ids, comma separated
        /// </summary>
        public string FileBookingId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public AgentType Agent { get; set; }
        public GeneralInfoType GeneralInfo { get; set; }
        public List<CurrencyConversionType> CurrencyConversion { get; set; }
        public DateRangeType StayDateRange { get; set; }
        public AccommodationType Accommodation { get; set; }
        public RoomGuestsType[] Rooms { get; set; }
        public string Remarks { get; set; }
    }

    public class HotelBookRS
    {
        public string FileBookingId { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// The supplier's own reference; cancelling needs it in HotelCancelRQRS.SupplierRef.
        /// </summary>
        public string SupplierRef { get; set; }
        public string ImportantInfo { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
    }

    /// <summary>
    /// A cancellation, and what the supplier answered
    /// </summary>
    public class HotelCancelRQRS
    {
        public string TraceId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public string SupplierRef { get; set; }
        /// <summary>
        /// Left unset in the request Program sends and read from the answer.
        /// </summary>
        public string CancelId { get; set; }
        public string CancelStatus { get; set; }
    }

    public class AccommodationType
    {
        /// <summary>
        /// The RoomTypeCode of the chosen room combination
        /// </summary>
        public string RoomTypeCode { get; set; }
    }

    public class RoomGuestsType
    {
        public GuestType[] Adults { get; set; }
        public GuestType[] Childs { get; set; }
    }

    public class GuestType
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
