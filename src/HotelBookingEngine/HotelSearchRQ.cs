using System;
using System.Collections.Generic;
using System.Data;

namespace HotelBookingEngine
{
    /// <summary>
    /// A search for hotels, as the engine hands it to a supplier
    /// </summary>
    public class HotelSearchRQ
    {
        public string TraceId { get; set; }
        public string EchoToken { get; set; }
        public Request Request { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public AgentType Agent { get; set; }
        public GeneralInfoType GeneralInfo { get; set; }
        public List<CurrencyConversionType> CurrencyConversion { get; set; }
        /// <summary>
        /// The city's static hotel data, in the layout of the HotelInfo table
        /// </summary>
        public DataSet dsHotelData { get; set; }
    }

    public class Request
    {
        public HotelCityType HotelCity { get; set; }
        public HotelRefType HotelRef { get; set; }
        public DateRangeType StayDateRange { get; set; }
        public RoomStayCandidatesType[] Rooms { get; set; }
        /// <summary>
        /// Comma separated board bases to narrow the results to
        /// </summary>
        public string MealType { get; set; }
    }

    public class HotelCityType
    {
        public int GTCityId { get; set; }
        public string CityName { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// The supplier's destination codes, comma separated
        /// </summary>
        public string HotelBedsCode { get; set; }
        /// <summary>
        /// The supplier's hotel codes, comma separated
        /// </summary>
        public string HotelBedsHC { get; set; }
    }

    public class HotelRefType
    {
        public string HotelId { get; set; }
    }

    public class DateRangeType
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class RoomStayCandidatesType
    {
        public GuestCountType[] GuestCounts { get; set; }
    }

    public class GuestCountType
    {
        /// <summary>
        /// "10" for adults, "8" for children
        /// </summary>
        public string PaxCode { get; set; }
        public string Count { get; set; }
        /// <summary>
        /// The children's ages, comma separated
        /// </summary>
        public string Age { get; set; }
        public int Rooms { get; set; }
    }

    public class AgentType
    {
        public string UserName { get; set; }
        /// <summary>
        /// Days before the supplier's deadline that the agent must cancel by
        /// </summary>
        public int PrePaymentDeadline { get; set; }
    }

    public class GeneralInfoType
    {
        public string RequestedCurrency { get; set; }
    }

    public class CurrencyConversionType
    {
        public string FromCurrency { get; set; }
        public decimal CurrentConversionFactor { get; set; }
    }

    /// <summary>
    /// An agent's account with a supplier
    /// </summary>
    public class AgentSupplierMapping
    {
        public string SupplierCode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
