/*
 * Exercises the Hotelbeds adapter through the same calls the engine makes: Search, then Price for
 * one hotel, then CheckRates on a chosen room combination, then Book, and finally
 * CancelBookingRQRS. The supplier on the other end is the in-process replacement that
 * SupplierFixture starts. Adapter methods return serialized responses, and the tests turn them
 * back into typed objects with Common.Deserialize. Price, CheckRates and a repeated Search run on
 * the same Hotelbeds instance as the Search before them. Failures are checked in two ways: through
 * an empty result, or through the audit log the adapter writes under the fixture's AuditPath.
 */
using Core;
using HotelBookingEngine;
using HotelSources;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The jobs of the Hotelbeds adapter, run as the engine runs them, against the replacement of the Hotelbeds API
    /// </summary>
    public class HotelbedsTests : IClassFixture<SupplierFixture>
    {
        /// <summary>
        /// Each tuple is one room: an adult count plus a comma-separated list of child ages, with
        /// null meaning no children. Here both rooms have two adults, and the second also has one
        /// child aged 5.
        /// </summary>
        private static readonly (int, string)[] TwoRooms = { (2, null), (2, "5") };
        /// <summary>
        /// xUnit builds a single SupplierFixture for the whole class, so every test shares one
        /// supplier and one appSettings file.
        /// </summary>
        private readonly SupplierFixture fixture;

        public HotelbedsTests(SupplierFixture fixture)
        {
            this.fixture = fixture;
        }

        #region Search
        [Fact]
        public void Search_WithoutHbsMapping_ReturnsNoHotelsAndRecordsCredentialsNotFound()
        {
            HotelSearchRQ request = SupplierFixture.SearchRequest(SupplierFixture.Secret, "EUR", TwoRooms);
            // SearchRequest builds exactly one mapping, with supplier code HBS. Renaming it leaves
            // the request with no HBS mapping at all.
            request.AgentSupplierMapping[0].SupplierCode = "OTHER";
            HotelSearchRS response = SupplierFixture.NewResponse();

            new Hotelbeds().Search(request, ref response);

            Assert.Empty(response.HotelStays);
            Assert.Contains("Credentials Not Found", fixture.AuditLog());
        }

        [Fact]
        public void Search_ReturnsHotelsWithPriceMealsRatingAndCancellation()
        {
            HotelSearchRQ request = SupplierFixture.SearchRequest(SupplierFixture.Secret, "EUR", TwoRooms);
            HotelSearchRS response = SupplierFixture.NewResponse();

            new Hotelbeds().Search(request, ref response);

            // Hotel codes take the form hotel-table id, a bar, then the Hotelbeds code. Rows 501
            // and 502 of the fixture's table map to 1001 and 1002.
            BasicPropertyInfoType sol = Hotel(response, "501|1001").BasicPropertyInfo, playa = Hotel(response, "502|1002").BasicPropertyInfo;
            Assert.Equal(2, response.HotelStays.Count);
            Assert.Equal(640m, Hotel(response, "501|1001").TotalAmount); // 80 a night x 4 nights x 2 rooms
            // Row 501 of the fixture's hotel table leaves name and rating empty, while row 502
            // gives Playa Mar and 3.
            Assert.Equal(("HOTEL SOL PALMA", "3.5", "ROOM ONLY", "Early booking"), (sol.HotelName, sol.StarRating, sol.Meals, sol.Offer));
            // The free-cancellation date is the check-in date (Today+30) less 8 days, written as
            // dd/MM/yyyy.
            Assert.Equal("Free CXL until " + request.Request.StayDateRange.Start.AddDays(-8).ToString("dd/MM/yyyy"), sol.CnxPolicy);
            Assert.Equal(600m, Hotel(response, "502|1002").TotalAmount);
            Assert.Equal(("Playa Mar", "3", "BED AND BREAKFAST", "Non Refundable"), (playa.HotelName, playa.StarRating, playa.Meals, playa.CnxPolicy));
            // Meals is a comma-joined list whose order isn't fixed, so it is sorted before
            // comparing.
            Assert.Equal(new[] { "BED AND BREAKFAST", "ROOM ONLY" }, response.Filter.Meals.Split(',').OrderBy(m => m));
            Assert.Equal("3.5,3", response.Filter.HotelRating);
        }

        [Fact]
        public void Search_SeveralCityCodes_AsksEachCityForItsOwnHotels()
        {
            HotelSearchRQ request = SupplierFixture.SearchRequest(SupplierFixture.Secret, "EUR", TwoRooms);
            // HotelBedsCode takes several comma-separated city codes. The same two hotels must
            // still come back, each appearing once.
            request.Request.HotelCity.HotelBedsCode = "PMI,IBZ";
            HotelSearchRS response = SupplierFixture.NewResponse();

            new Hotelbeds().Search(request, ref response);

            Assert.Equal(new[] { "501|1001", "502|1002" }, response.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode).OrderBy(c => c));
        }

        [Fact]
        public void Search_InRequestedCurrency_ConvertsThroughTheFactor()
        {
            HotelSearchRQ request = SupplierFixture.SearchRequest(SupplierFixture.Secret, "GBP", TwoRooms);
            // 1003 has no row in the fixture's hotel table, so its code starts with an empty id
            // ("|1003").
            request.Request.HotelCity.HotelBedsHC = "1001,1002,1003";
            HotelSearchRS response = SupplierFixture.NewResponse();

            new Hotelbeds().Search(request, ref response);

            // The EUR prices are multiplied by the 0.85 factor: 640 × 0.85 = 544 and 600 × 0.85 =
            // 510.
            Assert.Equal(544m, Hotel(response, "501|1001").TotalAmount);
            Assert.Equal(510m, Hotel(response, "502|1002").TotalAmount);
            Assert.Equal(880m, Hotel(response, "|1003").TotalAmount); // in GBP already: (100 + 120) a night x 4 nights
        }

        [Fact]
        public void Search_RoomThatNoRateFits_ReturnsNoHotels()
        {
            HotelSearchRS response = SupplierFixture.NewResponse();

            // The second room asks for four adults. No hotel is returned, even though the first
            // room alone would fit.
            new Hotelbeds().Search(SupplierFixture.SearchRequest(SupplierFixture.Secret, "EUR", (2, null), (4, null)), ref response);

            Assert.Empty(response.HotelStays);
        }

        [Fact]
        public void Search_WithWrongSecret_ReturnsNoHotelsAndRecordsTheFailure()
        {
            HotelSearchRQ request = SupplierFixture.SearchRequest("wrong-secret", "EUR", TwoRooms);
            HotelSearchRS response = SupplierFixture.NewResponse();

            new Hotelbeds().Search(request, ref response);

            Assert.Empty(response.HotelStays);
            // The failure must land on a log line that carries this request's TraceId together
            // with the replacement's signature error.
            Assert.Contains(fixture.AuditLog().Split('\n'), line => line.Contains(request.TraceId) && line.Contains("supplier interation failed") && line.Contains("Request signature verification failed"));
        }

        [Fact]
        public void Search_WithMealType_NarrowsTheCachedResults()
        {
            HotelSearchRQ request = SupplierFixture.SearchRequest(SupplierFixture.Secret, "EUR", TwoRooms);
            Hotelbeds hotelbeds = new Hotelbeds();
            HotelSearchRS response = SupplierFixture.NewResponse();
            // This first search on the same instance comes before the MealType search, which the
            // test name calls a narrowing of cached results.
            hotelbeds.Search(request, ref response);

            request.Request.MealType = "ROOM ONLY";
            HotelSearchRS filtered = SupplierFixture.NewResponse();
            hotelbeds.Search(request, ref filtered);

            HotelStay hotel = Assert.Single(filtered.HotelStays);
            // After filtering, the meal type is appended to the hotel code. Only hotel 1001 offers
            // ROOM ONLY.
            Assert.Equal(("501|1001|ROOM ONLY", "ROOM ONLY", 640m), (hotel.BasicPropertyInfo.HotelCode, hotel.BasicPropertyInfo.Meals, hotel.TotalAmount));
        }
        #endregion

        #region Price, CheckRates, Book, Cancel
        [Fact]
        public void Price_ReturnsRoomCombinationsWithPricesAndCancellation()
        {
            (Hotelbeds hotelbeds, HotelSearchRQ request, HotelRoomRS rooms) = Priced();

            // CityName comes from the request's HotelCity, not from the supplier.
            Assert.Equal(("1001", "Palma"), (rooms.HotelCode, rooms.CityName));
            // When both rooms share a board and room type, BoardBasis and RoomType read "2 x"
            // followed by that value.
            RoomsType roomOnly = rooms.RoomTypes.Single(r => r.BoardBasis == "2 x ROOM ONLY");
            Assert.Equal(("2 x DOUBLE STANDARD", 640m), (roomOnly.RoomType, roomOnly.TotalPrice));
            Assert.Equal("Free CXL until " + request.Request.StayDateRange.Start.AddDays(-8).ToString("dd/MM/yyyy"), roomOnly.CnxPolicy);
            RoomsType halfBoard = rooms.RoomTypes.Single(r => r.BoardBasis == "2 x HALF BOARD");
            Assert.Equal(("2 x FAMILY ROOM", 1120m, "Non Refundable"), (halfBoard.RoomType, halfBoard.TotalPrice, halfBoard.CnxPolicy));
            // The penalties of a non-refundable combination are added together here; their sum
            // must be 280.
            Assert.Equal(280m, halfBoard.CancelPolicies.CancelPenalties.Sum(p => p.AmountPercent.Amount));
        }

        [Fact]
        public void SearchAndPrice_LaterRoomWithTheEarlierDeadline_GiveTheEarliestAsFreeCancellation()
        {
            HotelSearchRQ request = SupplierFixture.SearchRequest(SupplierFixture.Secret, "GBP", TwoRooms);
            request.Request.HotelCity.HotelBedsHC = "1003";
            Hotelbeds hotelbeds = new Hotelbeds();
            HotelSearchRS response = SupplierFixture.NewResponse();

            hotelbeds.Search(request, ref response);
            // Price takes the hotel code exactly as Search built it, including the empty id.
            HotelRoomRS rooms = Common.Deserialize<HotelRoomRS>(hotelbeds.Price(request, "|1003"));

            string freeUntil = "Free CXL until " + request.Request.StayDateRange.Start.AddDays(-11).ToString("dd/MM/yyyy"); // the junior suite's 10 days, less PrePaymentDeadline
            Assert.Equal(freeUntil, Hotel(response, "|1003").BasicPropertyInfo.CnxPolicy);
            // The two rooms differ, so RoomType lists both names, separated by a comma.
            Assert.Equal(freeUntil, rooms.RoomTypes.Single(r => r.RoomType == "DOUBLE SUPERIOR, JUNIOR SUITE").CnxPolicy);
        }

        [Fact]
        public void CheckRates_RechecksTheChosenCombination()
        {
            (Hotelbeds hotelbeds, HotelSearchRQ request, HotelRoomRS rooms) = Priced();
            RoomsType roomOnly = rooms.RoomTypes.Single(r => r.BoardBasis == "2 x ROOM ONLY");

            // The RoomTypeCode returned by Price identifies the combination to recheck.
            CheckRatesRS checkRates = Common.Deserialize<CheckRatesRS>(hotelbeds.CheckRates(CheckRatesRequest(request, roomOnly.RoomTypeCode)));

            // TotalAmount comes back as a string and is parsed before comparing.
            Assert.Equal(("Success", 640m), (checkRates.Status, Decimal.Parse(checkRates.TotalAmount)));
            CancelPenaltyType penalty = Assert.Single(checkRates.CancelPolicies.CancelPenalties);
            // The single penalty runs from 8 days before check-in up to the check-in date itself.
            Assert.Equal((request.Request.StayDateRange.Start.AddDays(-8), request.Request.StayDateRange.Start), (penalty.Start, penalty.End));
        }

        [Fact]
        public void CheckRates_CombinationOfAnotherPricedHotel_Fails()
        {
            (Hotelbeds hotelbeds, HotelSearchRQ request, HotelRoomRS rooms) = Priced();
            string roomTypeCode = rooms.RoomTypes.Single(r => r.BoardBasis == "2 x ROOM ONLY").RoomTypeCode;
            // Pricing hotel 1002 on the same adapter happens after 1001 was priced. The code taken
            // from 1001's result must then be refused.
            hotelbeds.Price(request, "502|1002");

            CheckRatesRS checkRates = Common.Deserialize<CheckRatesRS>(hotelbeds.CheckRates(CheckRatesRequest(request, roomTypeCode)));

            // A refused combination gives status Fail and no total.
            Assert.Equal(("Fail", null), (checkRates.Status, checkRates.TotalAmount));
        }

        [Fact]
        public void Book_BooksTheCombinationWithTheSupplier()
        {
            HotelBookRS booking = Booked().booking;

            Assert.Equal("Success", booking.Status);
            // The unknown-reference test reuses this "1-" form with a number the replacement never
            // issued.
            Assert.StartsWith("1-", booking.SupplierRef);
            Assert.Contains("Free cancellation until", booking.ImportantInfo);
            CancelPenaltyType penalty = Assert.Single(booking.CancelPolicies.CancelPenalties); // the two rooms' penalties merged
            // With check-in at Today+30, the merged penalty starts 8 days before check-in and ends
            // one day before it.
            Assert.Equal((160m, DateTime.Today.AddDays(22), DateTime.Today.AddDays(29)), (penalty.AmountPercent.Amount, penalty.Start, penalty.End));
        }

        [Fact]
        public void Book_NamesAndRemarksWithMarkupCharacters_AreBooked()
        {
            HotelBookRS booking = Booked(book =>
            {
                // The apostrophe, ampersand and angle brackets are characters that markup treats
                // specially. The booking must still succeed with them in place.
                book.Rooms[0].Adults[0].LastName = "O'Neil";
                book.Remarks = "Late arrival & a cot <2 years>";
            }).booking;

            // Booked gives a null booking when Book returns an empty string, so ?. turns that case
            // into a failed assertion instead of a NullReferenceException.
            Assert.Equal("Success", booking?.Status);
        }

        [Fact]
        public void Book_WhenBookingIsNotLive_BooksNothing()
        {
            try
            {
                // The setting is written to the shared config file, so the finally block puts it
                // back for the tests that follow.
                SupplierFixture.SetSetting("IsBookingLive", "0");
                // When booking isn't live, Book returns an empty string rather than a serialized
                // response.
                Assert.Equal(String.Empty, Booked().response);
            }
            finally
            {
                SupplierFixture.SetSetting("IsBookingLive", "1");
            }
        }

        [Fact]
        public void CancelBookingRQRS_CancelsTheBooking()
        {
            (Hotelbeds hotelbeds, HotelBookRS booking, string response) = Booked();

            // The cancel uses the SupplierRef from the booking just made, on the same adapter.
            HotelCancelRQRS cancel = Common.Deserialize<HotelCancelRQRS>(hotelbeds.CancelBookingRQRS(CancelRequest(booking.SupplierRef)));

            Assert.Equal((booking.SupplierRef, "Confirmed"), (cancel.CancelId, cancel.CancelStatus));
        }

        [Fact]
        public void CancelBookingRQRS_UnknownReference_ReturnsNoReferenceFound()
        {
            // A fresh adapter and an unknown reference give a plain message rather than a
            // serialized response.
            Assert.Equal("No Reference Found!", new Hotelbeds().CancelBookingRQRS(CancelRequest("1-9999999")));
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Single fails the test if no hotel carries the code, or if more than one does.
        /// </summary>
        private static HotelStay Hotel(HotelSearchRS response, string hotelCode)
        {
            return response.HotelStays.Single(h => h.BasicPropertyInfo.HotelCode == hotelCode);
        }

        /// <summary>
        /// Search, then Price for hotel 1001, on one adapter
        /// </summary>
        private static (Hotelbeds, HotelSearchRQ, HotelRoomRS) Priced()
        {
            HotelSearchRQ request = SupplierFixture.SearchRequest(SupplierFixture.Secret, "EUR", TwoRooms);
            Hotelbeds hotelbeds = new Hotelbeds();
            HotelSearchRS response = SupplierFixture.NewResponse();
            hotelbeds.Search(request, ref response);
            // Search runs first on the same instance, and only then is hotel 501|1001 priced.
            return (hotelbeds, request, Common.Deserialize<HotelRoomRS>(hotelbeds.Price(request, "501|1001")));
        }

        /// <summary>
        /// Search, Price, CheckRates, then Book the cheapest combination of hotel 1001, the booking request first changed by change
        /// </summary>
        private static (Hotelbeds hotelbeds, HotelBookRS booking, string response) Booked(Action<HotelBookRQ> change = null)
        {
            (Hotelbeds hotelbeds, HotelSearchRQ request, HotelRoomRS rooms) = Priced();
            // The ROOM ONLY combination is the one that costs 640, the same one
            // CheckRates_RechecksTheChosenCombination checks.
            CheckRatesRQ checkRates = CheckRatesRequest(request, rooms.RoomTypes.Single(r => r.BoardBasis == "2 x ROOM ONLY").RoomTypeCode);
            // The CheckRates result is discarded; the call only puts the recheck before Book, as
            // in the engine's order.
            hotelbeds.CheckRates(checkRates);
            // Accommodation and guests are copied from the CheckRates request, so the booking
            // names the same combination and people.
            HotelBookRQ book = new HotelBookRQ
            {
                TraceId = request.TraceId,
                FileBookingId = "FB100",
                AgentSupplierMapping = request.AgentSupplierMapping,
                Agent = request.Agent,
                GeneralInfo = request.GeneralInfo,
                CurrencyConversion = request.CurrencyConversion,
                StayDateRange = request.Request.StayDateRange,
                Accommodation = checkRates.Accommodation,
                Rooms = checkRates.Rooms
            };
            // The caller's change is applied last, after every field has been filled.
            change?.Invoke(book);
            string response = hotelbeds.Book(book);
            // An empty response is kept as the raw string and as a null booking, rather than being
            // deserialized.
            return (hotelbeds, response == String.Empty ? null : Common.Deserialize<HotelBookRS>(response), response);
        }

        /// <summary>
        /// The guests follow the shape of TwoRooms: two adults per room, plus one child in the
        /// second.
        /// </summary>
        private static CheckRatesRQ CheckRatesRequest(HotelSearchRQ request, string roomTypeCode)
        {
            return new CheckRatesRQ
            {
                TraceId = request.TraceId,
                AgentSupplierMapping = request.AgentSupplierMapping,
                Agent = request.Agent,
                GeneralInfo = request.GeneralInfo,
                CurrencyConversion = request.CurrencyConversion,
                StayDateRange = request.Request.StayDateRange,
                Accommodation = new AccommodationType { RoomTypeCode = roomTypeCode },
                Rooms = new[]
                {
                    new RoomGuestsType { Adults = new[] { new GuestType { FirstName = "Ana", LastName = "Ruiz" }, new GuestType { FirstName = "Luis", LastName = "Ruiz" } } },
                    new RoomGuestsType { Adults = new[] { new GuestType { FirstName = "Eva", LastName = "Sanz" }, new GuestType { FirstName = "Juan", LastName = "Sanz" } }, Childs = new[] { new GuestType { FirstName = "Leo", LastName = "Sanz" } } }
                }
            };
        }

        private static HotelCancelRQRS CancelRequest(string supplierRef)
        {
            // Each cancel gets a fresh TraceId and the fixture's correct credentials, so it stands
            // apart from any search request.
            return new HotelCancelRQRS
            {
                TraceId = Guid.NewGuid().ToString("N"),
                AgentSupplierMapping = new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierCode = "HBS", UserName = SupplierFixture.ApiKey, Password = SupplierFixture.Secret } },
                SupplierRef = supplierRef
            };
        }
        #endregion
    }
}
