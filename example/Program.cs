/*
 * Runs one booking through the Hotelbeds adapter from start to end: a search, a second search
 * narrowed to one board basis, pricing of the first hotel, a rate check, a booking and its
 * cancellation, printing each result. Each step feeds the next: the meal comes from the search's
 * Filter, the hotel code from its first HotelStay, the room type code from the price answer and
 * the supplier reference from the booking. All requests share the one HotelSearchRQ's trace, agent
 * and mappings.
 */
using Core;
using HotelBookingEngine;
using HotelSources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Does the engine's part with the Hotelbeds adapter: search, meal filter, price, check rates, book and cancel
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            #region 1. The search, as the engine builds it
            // Built in memory with the columns of HotelStaticData's query, the HotelInfo layout
            // that dsHotelData expects.
            DataTable hotelInfo = new DataTable("HotelInfo");
            foreach (string column in new[] { "GTHotelId", "GTCityId", "HotelName", "StarRating", "Latitude", "Longitude", "HotelBeds" })
                hotelInfo.Columns.Add(column);
            // The last column, 1001 and 1002, matches the codes listed in HotelCity.HotelBedsHC
            // below.
            hotelInfo.Rows.Add("501", "10", "Sol Palma", "4", "39.5696", "2.6502", "1001");
            hotelInfo.Rows.Add("502", "10", "Playa Mar", "3", "39.5112", "2.7421", "1002");
            DataSet dsHotelData = new DataSet();
            dsHotelData.Tables.Add(hotelInfo);
            // PaxCode "10" marks adults; this one object fills both rooms, two adults each.
            GuestCountType adults = new GuestCountType { PaxCode = "10", Count = "2" };
            // The stay runs from 21 to 25 days ahead, four nights, and the second room adds one
            // child (PaxCode "8") aged 5.
            HotelSearchRQ search = new HotelSearchRQ
            {
                TraceId = Guid.NewGuid().ToString("N"),
                AgentSupplierMapping = new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierCode = "HBS", UserName = "stub-api-key", Password = "stub-secret" } },
                Agent = new AgentType { UserName = "agent", PrePaymentDeadline = 1 },
                GeneralInfo = new GeneralInfoType { RequestedCurrency = "GBP" },
                CurrencyConversion = new List<CurrencyConversionType> { new CurrencyConversionType { FromCurrency = "EUR", CurrentConversionFactor = 0.85m } },
                dsHotelData = dsHotelData,
                Request = new Request
                {
                    HotelCity = new HotelCityType { GTCityId = 10, CityName = "Palma", CountryCode = "ES", HotelBedsCode = "PMI", HotelBedsHC = "1001,1002" },
                    StayDateRange = new DateRangeType { Start = DateTime.Today.AddDays(21), End = DateTime.Today.AddDays(25) },
                    Rooms = new[]
                    {
                        new RoomStayCandidatesType { GuestCounts = new[] { adults } },
                        new RoomStayCandidatesType { GuestCounts = new[] { adults, new GuestCountType { PaxCode = "8", Count = "1", Age = "5" } } }
                    }
                }
            };
            Hotelbeds hotelbeds = new Hotelbeds();
            #endregion

            #region 2. Search
            // Search fills this through ref, and the lines below read both HotelStays and Filter,
            // so both start non-null.
            HotelSearchRS hotels = new HotelSearchRS { HotelStays = new List<HotelStay>(), Filter = new FilterType() };
            hotelbeds.Search(search, ref hotels);
            Console.WriteLine("Search: " + hotels.HotelStays.Count + " hotels, meals " + hotels.Filter.Meals);
            foreach (HotelStay hotel in hotels.HotelStays)
                Console.WriteLine("  " + hotel.BasicPropertyInfo.HotelCode + " " + hotel.BasicPropertyInfo.HotelName + " " + hotel.BasicPropertyInfo.StarRating + "* " + hotel.TotalAmount + " GBP " + hotel.BasicPropertyInfo.Meals + " " + hotel.BasicPropertyInfo.CnxPolicy);
            // Later steps index the first hotel, so the run stops when none is found.
            if (hotels.HotelStays.Count == 0)
                return;
            #endregion

            #region 3. Meal filter
            // Takes the first comma-separated board basis, e.g. "ROOM ONLY,HALF BOARD" gives "ROOM
            // ONLY", for a second, narrowed search into a fresh response.
            search.Request.MealType = hotels.Filter.Meals.Split(',')[0];
            HotelSearchRS filtered = new HotelSearchRS { HotelStays = new List<HotelStay>(), Filter = new FilterType() };
            hotelbeds.Search(search, ref filtered);
            Console.WriteLine("Meal filter " + search.Request.MealType + ": " + String.Join(", ", filtered.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode + " " + h.TotalAmount)));
            // Cleared so the shared search reaches Price unnarrowed.
            search.Request.MealType = null;
            #endregion

            #region 4. Price
            // The answer string is read back with XmlSerializer through Common.Deserialize; the
            // hotel code is the unfiltered one in the GTHotelId|supplier code form, e.g.
            // "501|1001".
            HotelRoomRS rooms = Common.Deserialize<HotelRoomRS>(hotelbeds.Price(search, hotels.HotelStays[0].BasicPropertyInfo.HotelCode));
            Console.WriteLine("Price " + rooms.HotelName + ": " + rooms.RoomTypes.Length + " room types");
            foreach (RoomsType room in rooms.RoomTypes)
                Console.WriteLine("  " + room.RoomType + " / " + room.BoardBasis + " " + room.TotalPrice + " GBP " + room.CnxPolicy);
            #endregion

            #region 5. CheckRates
            // One entry per requested room, in the same order and with the same head counts as the
            // search's GuestCounts.
            RoomGuestsType[] guests =
            {
                new RoomGuestsType { Adults = new[] { new GuestType { FirstName = "Ana", LastName = "Ruiz" }, new GuestType { FirstName = "Luis", LastName = "Ruiz" } } },
                new RoomGuestsType { Adults = new[] { new GuestType { FirstName = "Eva", LastName = "Sanz" }, new GuestType { FirstName = "Juan", LastName = "Sanz" } }, Childs = new[] { new GuestType { FirstName = "Leo", LastName = "Sanz" } } }
            };
            // The first priced room type; the same code goes to both CheckRates and Book.
            AccommodationType accommodation = new AccommodationType { RoomTypeCode = rooms.RoomTypes[0].RoomTypeCode };
            // Dates and guests are the search's, so the rate check covers the same stay as the
            // booking.
            CheckRatesRS checkRates = Common.Deserialize<CheckRatesRS>(hotelbeds.CheckRates(new CheckRatesRQ { TraceId = search.TraceId, AgentSupplierMapping = search.AgentSupplierMapping, Agent = search.Agent, GeneralInfo = search.GeneralInfo, CurrencyConversion = search.CurrencyConversion, StayDateRange = search.Request.StayDateRange, Accommodation = accommodation, Rooms = guests }));
            Console.WriteLine("CheckRates: " + checkRates.Status + " " + checkRates.TotalAmount + " GBP");
            #endregion

            #region 6. Book
            HotelBookRS booking = Common.Deserialize<HotelBookRS>(hotelbeds.Book(new HotelBookRQ { TraceId = search.TraceId, FileBookingId = "FB1001", AgentSupplierMapping = search.AgentSupplierMapping, Agent = search.Agent, GeneralInfo = search.GeneralInfo, CurrencyConversion = search.CurrencyConversion, StayDateRange = search.Request.StayDateRange, Accommodation = accommodation, Rooms = guests }));
            Console.WriteLine("Book: " + booking.Status + " " + booking.SupplierRef);
            #endregion

            #region 7. Cancel
            // Sent with only trace, mappings and SupplierRef; the answer comes back in the same
            // type with CancelId and CancelStatus set.
            HotelCancelRQRS cancel = Common.Deserialize<HotelCancelRQRS>(hotelbeds.CancelBookingRQRS(new HotelCancelRQRS { TraceId = search.TraceId, AgentSupplierMapping = search.AgentSupplierMapping, SupplierRef = booking.SupplierRef }));
            Console.WriteLine("Cancel " + cancel.CancelId + ": " + cancel.CancelStatus);
            #endregion
        }
    }
}
