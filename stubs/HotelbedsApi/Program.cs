// A replacement for the Hotelbeds booking API, for running and testing here.
// It answers the four calls that the Hotelbeds adapter makes (availability, checkrates, bookings, cancellation)
// from its own inventory (inventory.xml), for the account of its settings ApiKey and Secret.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HotelbedsApi
{
    public static class Program
    {
        #region Variables
        private static readonly XElement Inventory = XElement.Load(Path.Combine(AppContext.BaseDirectory, "inventory.xml"));
        /// <summary>
        /// Bookings live only in this process's memory, so a restart loses them and references
        /// start again from 1-0000001, unlike Hotelbeds, where a booking stays retrievable.
        /// </summary>
        private static readonly ConcurrentDictionary<string, XElement> Bookings = new ConcurrentDictionary<string, XElement>();
        private static int lastReference = 0;
        #endregion

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// To build the replacement's web application; --urls sets where it listens
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            app.Use(async (context, next) =>
            {
                if (IsSigned(context.Request, app.Configuration["ApiKey"], app.Configuration["Secret"]))
                    await next();
                else
                    await Write(context, 401, Error("Request signature verification failed"));
            });
            app.MapPost("/hotel-api/1.0/hotels", context => Answer(context, Availability));
            app.MapPost("/hotel-api/1.0/checkrates", context => Answer(context, CheckRates));
            app.MapPost("/hotel-api/1.0/bookings", context => Answer(context, Book));
            // Every DELETE cancels the booking here and any cancellationFlag query is ignored,
            // whereas Hotelbeds, when that flag is SIMULATION, only quotes the cancellation
            // without cancelling.
            app.MapDelete("/hotel-api/1.0/bookings/{reference}", context => Answer(context, request => Cancel((string)context.Request.RouteValues["reference"])));
            return app;
        }

        #region Calls
        /// <summary>
        /// availabilityRQ: a rate for every requested hotel (of the requested destination, when one is given), occupancy, room that fits it and board
        /// </summary>
        private static string Availability(XElement request)
        {
            XElement stay = Named(request, "stay").First();
            DateTime checkIn = DateTime.Parse(stay.Attribute("checkIn").Value, CultureInfo.InvariantCulture);
            DateTime checkOut = DateTime.Parse(stay.Attribute("checkOut").Value, CultureInfo.InvariantCulture);
            XElement hotels = new XElement("hotels");
            string[] destinations = Named(request, "destination").Select(d => (string)d.Attribute("code")).ToArray();
            foreach (string code in Named(request, "hotel").Select(h => h.Value.Trim()))
            {
                XElement hotel = Inventory.Elements("hotel").FirstOrDefault(h => (string)h.Attribute("code") == code && (destinations.Length == 0 || destinations.Contains((string)h.Attribute("destinationCode"))));
                if (hotel == null)
                    continue;
                XElement rooms = new XElement("rooms");
                foreach (XElement occupancy in Named(request, "occupancy"))
                {
                    int roomCount = Number(occupancy, "rooms"), adults = Number(occupancy, "adults"), children = Number(occupancy, "children");
                    string ages = String.Join(",", Named(occupancy, "pax").Select(p => (string)p.Attribute("age")));
                    foreach (XElement room in hotel.Elements("room").Where(r => adults <= Number(r, "maxAdults") && children <= Number(r, "maxChildren")))
                        foreach (XElement board in room.Elements("board"))
                            RoomOf(rooms, room).Element("rates").Add(RateOf(hotel, room, board, checkIn, checkOut, roomCount, adults, children, ages));
                }
                if (rooms.HasElements)
                    hotels.Add(HotelOf(hotel, rooms));
            }
            if (!hotels.HasElements)
                return "<availabilityRS><hotels total=\"0\"/></availabilityRS>";
            hotels.SetAttributeValue("total", hotels.Elements().Count());
            return new XElement("availabilityRS", hotels).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// checkRateRQ: each rate recomputed from its key
        /// </summary>
        private static string CheckRates(XElement request)
        {
            return new XElement("checkRateRS", HotelOfKeys(Named(request, "room").Select(r => (string)r.Attribute("rateKey")).ToArray())).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// bookingRQ: the rooms of valid keys, each with its paxes, kept under a new reference
        /// </summary>
        private static string Book(XElement request)
        {
            XElement[] rooms = Named(request, "room").ToArray();
            if (rooms.Length == 0 || rooms.Any(r => !Named(r, "pax").Any()))
                throw new BadHttpRequestException("Every room needs its paxes");
            XElement hotel = HotelOfKeys(rooms.Select(r => (string)r.Attribute("rateKey")).ToArray());
            XElement holder = Named(request, "holder").First();
            string reference = "1-" + Interlocked.Increment(ref lastReference).ToString("D7");
            XElement booking = new XElement("booking",
                new XAttribute("reference", reference),
                new XAttribute("clientReference", Named(request, "clientReference").Select(c => c.Value).FirstOrDefault() ?? String.Empty),
                new XAttribute("status", "CONFIRMED"),
                new XAttribute("currency", (string)hotel.Attribute("currency")),
                new XAttribute("totalNet", Amount(hotel.Descendants("rate").Sum(r => Decimal.Parse((string)r.Attribute("net"), CultureInfo.InvariantCulture)))),
                new XElement("holder", new XAttribute("name", (string)holder.Attribute("name")), new XAttribute("surname", (string)holder.Attribute("surname"))),
                hotel);
            foreach (XElement room in hotel.Descendants("room"))
                room.SetAttributeValue("status", "CONFIRMED");
            Bookings[reference] = booking;
            return new XElement("bookingRS", booking).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// cancellation: the kept booking marked cancelled
        /// </summary>
        private static string Cancel(string reference)
        {
            XElement booking;
            if (!Bookings.TryGetValue(reference, out booking))
                throw new BadHttpRequestException("Booking " + reference + " not found", 404);
            booking.SetAttributeValue("status", "CANCELLED");
            return new XElement("bookingCancellationRS", booking).ToString(SaveOptions.DisableFormatting);
        }
        #endregion

        #region Rates
        /// <summary>
        /// To build a hotel holding the rates of rate keys, recomputed from the inventory
        /// </summary>
        private static XElement HotelOfKeys(string[] rateKeys)
        {
            XElement hotel = null, rooms = new XElement("rooms");
            foreach (string rateKey in rateKeys)
            {
                // checkIn|checkOut|hotel|room|board|rooms~adults~children|ages
                string[] parts = (rateKey ?? String.Empty).Split('|');
                string[] counts = parts.Length == 7 ? parts[5].Split('~') : new string[0];
                hotel = parts.Length == 7 ? Inventory.Elements("hotel").FirstOrDefault(h => (string)h.Attribute("code") == parts[2]) : null;
                XElement room = hotel?.Elements("room").FirstOrDefault(r => (string)r.Attribute("code") == parts[3]);
                XElement board = room?.Elements("board").FirstOrDefault(b => (string)b.Attribute("boardCode") == parts[4]);
                DateTime checkIn, checkOut;
                int roomCount, adults, children;
                if (board == null || counts.Length != 3 || !Int32.TryParse(counts[0], out roomCount) || !Int32.TryParse(counts[1], out adults) || !Int32.TryParse(counts[2], out children)
                    || !DateTime.TryParseExact(parts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out checkIn)
                    || !DateTime.TryParseExact(parts[1], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out checkOut))
                    throw new BadHttpRequestException("Invalid rateKey " + rateKey);
                RoomOf(rooms, room).Element("rates").Add(RateOf(hotel, room, board, checkIn, checkOut, roomCount, adults, children, parts[6]));
            }
            return HotelOf(hotel, rooms);
        }

        private static XElement HotelOf(XElement hotel, XElement rooms)
        {
            return new XElement("hotel", hotel.Attributes(), rooms);
        }

        /// <summary>
        /// To find or add a room of the answer
        /// </summary>
        private static XElement RoomOf(XElement rooms, XElement room)
        {
            XElement answer = rooms.Elements("room").FirstOrDefault(r => (string)r.Attribute("code") == (string)room.Attribute("code"));
            if (answer == null)
            {
                answer = new XElement("room", new XAttribute("code", (string)room.Attribute("code")), new XAttribute("name", (string)room.Attribute("name")), new XElement("rates"));
                rooms.Add(answer);
            }
            return answer;
        }

        /// <summary>
        /// To compute one rate: net is the price of a night x nights x rooms; the penalty is the first night of the rooms
        /// </summary>
        private static XElement RateOf(XElement hotel, XElement room, XElement board, DateTime checkIn, DateTime checkOut, int roomCount, int adults, int children, string ages)
        {
            decimal price = Decimal.Parse((string)board.Attribute("price"), CultureInfo.InvariantCulture);
            int nights = Math.Max(1, (checkOut - checkIn).Days);
            bool refundable = board.Attribute("refundableDays") != null;
            DateTime from = refundable ? checkIn.AddDays(-Number(board, "refundableDays")).AddHours(23).AddMinutes(59) : DateTime.Now;
            // Allotment is always 5, paymentType AT_WEB and packaging false in this stub, whereas
            // Hotelbeds gives each rate its own values.
            XElement rate = new XElement("rate",
                new XAttribute("rateKey", String.Join("|", checkIn.ToString("yyyyMMdd"), checkOut.ToString("yyyyMMdd"), (string)hotel.Attribute("code"), (string)room.Attribute("code"), (string)board.Attribute("boardCode"), roomCount + "~" + adults + "~" + children, ages)),
                new XAttribute("rateClass", refundable ? "NOR" : "NRF"),
                new XAttribute("rateType", (string)board.Attribute("rateType") ?? "BOOKABLE"),
                new XAttribute("net", Amount(price * nights * roomCount)),
                new XAttribute("allotment", 5),
                new XAttribute("paymentType", "AT_WEB"),
                new XAttribute("packaging", "false"),
                new XAttribute("boardCode", (string)board.Attribute("boardCode")),
                new XAttribute("boardName", (string)board.Attribute("boardName")),
                new XAttribute("rooms", roomCount),
                new XAttribute("adults", adults),
                new XAttribute("children", children),
                new XAttribute("rateComments", refundable ? "Free cancellation until " + from.ToString("yyyy-MM-dd") : "Non-refundable"),
                new XElement("cancellationPolicies", new XElement("cancellationPolicy", new XAttribute("amount", Amount(price * roomCount)), new XAttribute("from", from.ToString("yyyy-MM-dd'T'HH:mm:ss")))));
            if (!String.IsNullOrEmpty(ages))
                rate.SetAttributeValue("childrenAges", ages);
            if (board.Attribute("offer") != null)
                rate.Add(new XElement("offers", new XElement("offer", new XAttribute("code", (string)board.Attribute("boardCode")), new XAttribute("name", (string)board.Attribute("offer")), new XAttribute("amount", (string)board.Attribute("offerAmount")))));
            return rate;
        }
        #endregion

        #region Supporting Methods
        /// <summary>
        /// To check the Api-Key, and the X-Signature: SHA-256 (hex) of key + secret + Unix seconds, five minutes' skew allowed
        /// </summary>
        private static bool IsSigned(HttpRequest request, string apiKey, string secret)
        {
            if (request.Headers["Api-Key"].ToString() != apiKey)
                return false;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            for (long time = now - 300; time <= now + 300; time++)
            {
                if (String.Equals(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(apiKey + secret + time))), request.Headers["X-Signature"].ToString(), StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// To answer a call with what it computes from the request; a call that fails answers its status with an error body
        /// </summary>
        private static async Task Answer(HttpContext context, Func<XElement, string> call)
        {
            int status = 200;
            string xml;
            try
            {
                string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                xml = call(body.Length > 0 ? XElement.Parse(body) : null);
            }
            catch (BadHttpRequestException ex)
            {
                status = ex.StatusCode;
                xml = Error(ex.Message);
            }
            catch (Exception ex)
            {
                status = 400;
                xml = Error(ex.Message);
            }
            await Write(context, status, xml);
        }

        private static async Task Write(HttpContext context, int status, string xml)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/xml";
            await context.Response.WriteAsync(xml);
        }

        private static string Error(string message)
        {
            return new XElement("error", new XElement("code", "INVALID_REQUEST"), new XElement("message", message)).ToString(SaveOptions.DisableFormatting);
        }

        private static IEnumerable<XElement> Named(XElement element, string localName)
        {
            return element.Descendants().Where(e => e.Name.LocalName == localName);
        }

        private static int Number(XElement element, string attribute)
        {
            int number;
            return Int32.TryParse((string)element.Attribute(attribute), out number) ? number : 0;
        }

        private static string Amount(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
