/*
 * Starts the replacement Hotelbeds API in this process on a loopback address with an OS-chosen
 * port. It then writes that address, a per-instance audit directory and IsBookingLive=1 into the
 * running test host's appSettings, where the adapter reads its settings. Because those settings
 * live in one shared file, the assembly attribute turns off parallel test runs. Static helpers
 * build the standard search request and an empty response for Search to fill. Dispose stops the
 * server and deletes the audit directory.
 */
using HotelBookingEngine;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts the Hotelbeds replacement on a free loopback port and points the adapter's settings at it
    /// </summary>
    public class SupplierFixture : IDisposable
    {
        /// <summary>
        /// These credentials are handed to the replacement at start-up. A request signed with any
        /// other secret is refused.
        /// </summary>
        public const string ApiKey = "test-key", Secret = "test-secret";
        private readonly Microsoft.AspNetCore.Builder.WebApplication supplier;
        /// <summary>
        /// The GUID gives each fixture instance its own directory under the temp path. The
        /// initializer runs once per instance.
        /// </summary>
        public string AuditPath { get; } = Path.Combine(Path.GetTempPath(), "BackEndTests_" + Guid.NewGuid().ToString("N"));

        public SupplierFixture()
        {
            // Port 0 lets the OS pick a free port; once Start returns, supplier.Urls reports the
            // address actually bound.
            supplier = HotelbedsApi.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--ApiKey", ApiKey, "--Secret", Secret });
            supplier.Start();
            SetSetting("HotelbedsApiUrl", supplier.Urls.First());
            SetSetting("AuditPath", AuditPath);
            SetSetting("IsBookingLive", "1");
        }

        /// <summary>
        /// To set an appSettings key, as the config file of the engine would
        /// </summary>
        public static void SetSetting(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing the key first matters, because Add on an existing key would join the values
            // instead of replacing them.
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, the next read of AppSettings could still return the cached
            // values from before the save.
            ConfigurationManager.RefreshSection("appSettings");
        }

        public string AuditLog()
        {
            // The adapter writes Audit.log inside AuditPath; reading it before anything has been
            // logged throws.
            return File.ReadAllText(Path.Combine(AuditPath, "Audit.log"));
        }

        /// <summary>
        /// A search for the replacement's hotels 1001 and 1002, as the engine builds it: the rooms are adult counts, each with the ages of its children
        /// </summary>
        public static HotelSearchRQ SearchRequest(string secret, string requestedCurrency, params (int adults, string childAges)[] rooms)
        {
            DataTable hotelInfo = new DataTable("HotelInfo");
            // Every column is a plain string column. HotelBeds holds a comma-separated list of
            // supplier codes, so row 502 maps to both 1002 and 9002.
            foreach (string column in new[] { "GTHotelId", "GTCityId", "HotelName", "StarRating", "Latitude", "Longitude", "HotelBeds" })
                hotelInfo.Columns.Add(column);
            hotelInfo.Rows.Add("501", "10", "", "", "", "", "1001");
            hotelInfo.Rows.Add("502", "10", "Playa Mar", "3", "39.51", "2.74", "1002,9002");
            DataSet dsHotelData = new DataSet();
            dsHotelData.Tables.Add(hotelInfo);
            return new HotelSearchRQ
            {
                TraceId = Guid.NewGuid().ToString("N"),
                AgentSupplierMapping = new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierCode = "HBS", UserName = ApiKey, Password = secret } },
                Agent = new AgentType { UserName = "agent", PrePaymentDeadline = 1 },
                GeneralInfo = new GeneralInfoType { RequestedCurrency = requestedCurrency },
                CurrencyConversion = new List<CurrencyConversionType> { new CurrencyConversionType { FromCurrency = "EUR", CurrentConversionFactor = 0.85m } },
                dsHotelData = dsHotelData,
                Request = new Request
                {
                    HotelCity = new HotelCityType { GTCityId = 10, CityName = "Palma", CountryCode = "ES", HotelBedsCode = "PMI", HotelBedsHC = "1001,1002" },
                    StayDateRange = new DateRangeType { Start = DateTime.Today.AddDays(30), End = DateTime.Today.AddDays(34) },
                    Rooms = rooms.Select(r => new RoomStayCandidatesType
                    {
                        GuestCounts = String.IsNullOrEmpty(r.childAges)
                            ? new[] { new GuestCountType { PaxCode = "10", Count = r.adults.ToString() } }
                            : new[] { new GuestCountType { PaxCode = "10", Count = r.adults.ToString() }, new GuestCountType { PaxCode = "8", Count = r.childAges.Split(',').Length.ToString(), Age = r.childAges } }
                    }).ToArray()
                }
            };
        }

        public static HotelSearchRS NewResponse()
        {
            // Search fills the response passed by ref, so the list and the filter are created up
            // front.
            return new HotelSearchRS { HotelStays = new List<HotelStay>(), Filter = new FilterType() };
        }

        public void Dispose()
        {
            // Stopping blocks until the server is down, and only then is the audit directory
            // deleted with all its contents.
            supplier.StopAsync().Wait();
            Directory.Delete(AuditPath, true);
        }
    }
}
