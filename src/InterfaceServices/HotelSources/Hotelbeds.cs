/*
 * Connects the booking engine to the supplier's XML hotel API for availability search, room
 * pricing, rate checks, booking and cancellation. Every HTTP call goes through GetSupplierRS,
 * which signs it with the credentials getCredentials loads. Search builds availability requests,
 * caches the raw response under the trace id and turns each hotel into one stay priced by its
 * cheapest room combination. Price and the meal-type path of Search re-read that cache.
 * GetRoomTypes turns every combination into a room type whose RoomTypeCode carries supplier rate
 * keys, which CheckRates and Book later split back out. Helpers read instance state set by the
 * public method that called them.
 */
using Core;
using HotelBookingEngine;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace HotelSources
{
    public class Hotelbeds : IHotel
    {
        #region Variables
        /// <summary>
        /// _userName holds the API key and _password the shared secret. getCredentials fills both
        /// by reference. GetSupplierRS sends the key as the Api-Key header and hashes key, secret
        /// and the current Unix second into X-Signature. Every supplier call therefore depends on a
        /// successful getCredentials call earlier in the same public method.
        /// </summary>
        public String _userName = string.Empty;
        public String _password = string.Empty;
        /// <summary>
        /// Static and public, so one value is shared by every instance. Search reassigns it before
        /// its single-destination call. GetSupplierRS receives it as a parameter and rewrites only
        /// that local copy when it swaps in the configured base address, so this field keeps the
        /// default host.
        /// </summary>
        public static string HotelActionURL = "https://api.hotelbeds.com/hotel-api/1.0/hotels";
        /// <summary>
        /// Content-API base ending in a slash. GetHotelIdByDestCodeRQ appends its query string
        /// straight after it.
        /// </summary>
        public static string HotelContentApiActionURL = "https://api.hotelbeds.com/hotel-content-api/1.0/hotels/";
        public static string imagepath = "http://photos.hotelbeds.com/giata/original/";
        /// <summary>
        /// Set by Search and Price. It is then read by GetSearchRQ, GetSearchRS and GetRoomRS, and
        /// for stay dates and the agent's prepayment deadline by the cancellation code in
        /// CheckRatesRS and GetBookingRS. Those later readers need an earlier Search or Price on
        /// this same instance to have assigned it.
        /// </summary>
        HotelSearchRQ _searchRequest;
        /// <summary>
        /// Keys every audit entry and every cached document. For example, the search response is
        /// stored as HB/Search/RS_ followed by this id. That shared key is how Search,
        /// Search_Filter, Price and CheckRatesRS find each other's saved data.
        /// </summary>
        string traceid = String.Empty;
        /// <summary>
        /// Factor that multiplies supplier amounts into the requested currency. It is reset to 1
        /// and recomputed per hotel in GetSearchRS and GetRoomRS, and per response in CheckRatesRS
        /// and GetBookingRS. GetRoomTypes and GetRoomType read whatever value the last reset left,
        /// so they must run right after the hotel's rate has been set.
        /// </summary>
        decimal ConversionRate = 1;
        public Hotelbeds()
        {

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// To Search Hotels from Supplier
        /// </summary>
        /// <param name="pSearchRequest">HotelSearchRequest object</param>
        /// <param name="response">Search response to fill with Supplier hotels</param>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // Without credentials nothing is sent to the supplier. The failure is only
                // audited, and response keeps whatever stays it already held from other sources.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string Request = string.Empty, searchRS = string.Empty;
                    int SupplierCount = 0, ParseCount = 0;
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    // An empty MealType means a fresh supplier search. A non-empty one is a meal
                    // refinement: Search_Filter re-parses the response cached under this trace id
                    // instead of calling the supplier again, and GetSearchRS then keeps only the
                    // requested board types.
                    if (String.IsNullOrEmpty(_searchRequest.Request.MealType))
                    {
                        try
                        {
                            // A comma in the destination code means several supplier destinations.
                            // Each code gets its own request carrying a destination element, and
                            // the requests run in parallel. Results are merged into a separate
                            // response object and appended to the caller's list only if at least
                            // one stay was parsed. Example: code 'A,B' sends two requests, one per
                            // destination.
                            if (pSearchRequest.Request.HotelCity.HotelBedsCode.Contains(","))
                            {
                                string RequestXml = string.Empty, ResponseXml = string.Empty;
                                // response_multi shares the caller's Filter object. Meal and
                                // star-rating filter values gathered while parsing any city
                                // therefore accumulate on the Filter the caller finally returns.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                response_multi.Filter = response.Filter;
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.HotelBedsCode.Split(','), CityCode =>
                                {
                                    string request = GetSearchRQ(CityCode);
                                    string cityRS = string.Empty;
                                    if (GetSupplierRS(request, HotelActionURL, ref cityRS))
                                    {
                                        // The string concatenation and GetSearchRS both mutate
                                        // shared data: the XML accumulators, response_multi, both
                                        // counters and the ConversionRate field. Parsing is
                                        // therefore serialised under this lock, while the HTTP
                                        // calls before it still run concurrently.
                                        lock (response_multi)
                                        {
                                            RequestXml += request;
                                            ResponseXml += cityRS;
                                            GetSearchRS(cityRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {
                                        // A failed destination is saved under its own key, the
                                        // city code followed by the trace id. This way one city's
                                        // failure does not overwrite the combined request and
                                        // response written after the loop.
                                        Audit.SaveXml("HB/Search/RQ_" + CityCode + traceid, request, "");
                                        Audit.SaveXml("HB/Search/RS_" + CityCode + traceid, cityRS, "");
                                        Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "supplier interation failed", String.Empty, "HotelBeds", false, request, cityRS, 0, 0);
                                    }
                                });
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    // The combined response wraps every city's availabilityRS
                                    // inside one HotelResults root. GetRoomRS selects the first
                                    // availabilityRS/hotels under that root but then uses the
                                    // absolute path //hotel, so hotels from every city remain
                                    // reachable. Example: cities A and B are saved as HotelResults
                                    // containing A's availabilityRS followed by B's.
                                    Audit.SaveXml("HB/Search/RQ_" + traceid, "<HotelRequests>" + RequestXml + "</HotelRequests>", "");
                                    Audit.SaveXml("HB/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>", "");
                                    // Stays already in the caller's response are kept, and the
                                    // merged city stays are appended after them in the order the
                                    // parallel parses finished.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "successfull supplier interation", String.Empty, "HotelBeds", true, "<HotelRequests>" + RequestXml + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                // Single-destination path. The request carries no destination
                                // element and names hotels only through the hotels list
                                // GetSearchRQ writes. It is saved before sending so a failed call
                                // still leaves the request on record.
                                Request = GetSearchRQ();
                                Audit.SaveXml("HB/Search/RQ_" + traceid, Request, "");
                            }
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
                        }
                        // Puts the shared static endpoint back to the availability address before
                        // the single-destination call below reads it.
                        HotelActionURL = "https://api.hotelbeds.com/hotel-api/1.0/hotels";
                        // The comma test repeats the branch above, so the multi-destination case
                        // already handled in the parallel loop makes no second call and logs no
                        // failure here. GetSupplierRS returns false on transport or HTTP errors,
                        // and also when the supplier answers with an empty hotels element whose
                        // total is zero.
                        if (!pSearchRequest.Request.HotelCity.HotelBedsCode.Contains(",") && GetSupplierRS(Request, HotelActionURL, ref searchRS))
                        {
                            try
                            {
                                // The cached copy is wrapped in HotelResults because Price and
                                // GetRoomRS look for /HotelResults/availabilityRS/hotels.
                                // GetSearchRS itself uses //availabilityRS, so it parses the
                                // wrapped and unwrapped forms alike.
                                Audit.SaveXml("HB/Search/RS_" + traceid, "<HotelResults>" + searchRS + "</HotelResults>", "");
                                GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "successfull supplier interation", String.Empty, "HotelBeds", true, Request, searchRS, SupplierCount, ParseCount);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "HotelBeds", false, Request, string.Empty, 0, 0);
                            }
                        }
                        else
                        {
                            if (!pSearchRequest.Request.HotelCity.HotelBedsCode.Contains(","))
                            {
                                // On failure searchRS holds the serialized error GetSupplierRS
                                // wrote, or stays empty if the request could not be built. That
                                // text is what gets cached and audited, and a later Price call
                                // would read it from the same key.
                                Audit.SaveXml("HB/Search/RS_" + traceid, searchRS, "");
                                Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "supplier interation failed", String.Empty, "HotelBeds", false, Request, searchRS, 0, 0);
                            }
                        }
                    }
                    else
                        Search_Filter(ref response);
                }
                else
                    Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "Credentials Not Found", String.Empty, "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
        }

        /// <summary>
        /// To Search Hotels from Supplier After Filtering
        /// </summary>
        /// <param name="response">Search response to fill with filtered Supplier hotels</param>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                String searchResult = String.Empty;
                try
                {
                    int SupplierCount = 0, ParseCount = 0;
                    // Reads the wrapped search response Search cached for this trace id.
                    // GetSearchRS then applies Request.MealType to it, so this relies on Search
                    // having just set _searchRequest and traceid on this instance.
                    searchResult = Audit.FetchHotelXml("HB/Search/RS_" + traceid, "");
                    GetSearchRS(searchResult, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "HotelBeds", false, Common.Serialize(_searchRequest), String.Empty, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
        }

        /// <summary>
        /// To Get Hotel Rooms From Supplier
        /// </summary>
        /// <param name="pSearchRequest">HotelSearchRequest object</param>
        /// <returns>Serialized room rate response from Supplier</returns>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string PriceDetails = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string Request = string.Empty, searchRS = string.Empty;
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                try
                {
                    // Reusing the cached search response keeps room prices consistent with the
                    // availability data the hotel list came from. Only an empty cache result
                    // triggers a fresh availability request.
                    searchRS = Audit.FetchHotelXml("HB/Search/RS_" + traceid, "");
                    if (searchRS == String.Empty)
                    {
                        Request = GetSearchRQ();
                    }
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, Core.EventType.GetRoom.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
                }
                // The OR short-circuits. With cached data no supplier call is made and Request
                // stays empty, which the next test uses to tell cached data from a fresh response.
                if (searchRS != String.Empty || GetSupplierRS(Request, HotelActionURL, ref searchRS))
                {
                    try
                    {
                        // A non-empty Request means the response just came from the supplier. It
                        // is wrapped in the HotelResults root GetRoomRS expects and cached for
                        // later calls; cached data already carries that wrapper.
                        if (!string.IsNullOrEmpty(Request))
                        {
                            searchRS = "<HotelResults>" + searchRS + "</HotelResults>";
                            Audit.SaveXml("HB/Search/RS_" + traceid, searchRS, "");
                        }
                        PriceDetails = GetRoomRS(searchRS, HotelId);
                        // The parsed room list is cached under Rooms/ParseRS_ plus trace id and
                        // source name. CheckRatesRS reads it back to confirm that the room code
                        // being checked was one offered here. If GetRoomRS failed, the serialized
                        // error is cached under the same key.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.HotelBeds.ToString(), PriceDetails, "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, Core.EventType.GetRoom.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "HotelBeds", false, Request, String.Empty, 0, 0);
                    }
                }
                else
                {
                    Audit.Add(traceid, Core.EventType.GetRoom.ToString(), " exception while supplier interation: Exception ", string.Empty, "HotelBeds", false, Request, searchRS, 0, 0);
                }
            }
            else
                Audit.Add(traceid, Core.EventType.GetRoom.ToString(), "Credentials Not Found", string.Empty, "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            return PriceDetails;
        }

        /// <summary>
        /// Asks the content API for up to the first 1000 hotels of a destination, sending an empty
        /// body so the call is a GET. On success it returns the raw response. On any failure or
        /// exception it returns the literal text No HotelId Found!, so callers must test for that
        /// text, not for an empty string. CityCode is used only when the configured destination
        /// code is a comma list.
        /// </summary>
        private string GetHotelIdByDestCodeRQ(string CityCode="")
        {
            string request = string.Empty;
            try
            {
                if (GetSupplierRS(string.Empty, HotelContentApiActionURL + "?fields=All&destinationCode=" + (_searchRequest.Request.HotelCity.HotelBedsCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.HotelBedsCode) + "&language=ENG&from=1&to=1000", ref request))
                    return request;
                else
                    return "No HotelId Found!";
            }
            catch
            {
                return "No HotelId Found!";
            }
        }

        #endregion

        #region Search Methods
        /// <summary>
        /// This Method Is Used To Generate Request To Supplier
        /// </summary>
        /// <returns>Serialized room request on search parameters</returns>
        private string GetSearchRQ(string CityCode = "")
        {
            // A request for one known hotel id with no supplier hotel codes produces no
            // availability request, and the empty string is returned.
            Request pSearchRequest = _searchRequest.Request;
            if (pSearchRequest.HotelRef != null && !String.IsNullOrEmpty(pSearchRequest.HotelRef.HotelId) && String.IsNullOrEmpty(pSearchRequest.HotelCity.HotelBedsHC))
                return string.Empty;
            System.Text.StringBuilder requestBuilder = new System.Text.StringBuilder();
            XmlDocument xmlDoc = new XmlDocument();
            // The comma list of supplier hotel codes is first loaded into a small XML document,
            // skipping empty entries, so the later loop iterates real codes only. Example:
            // ',101,,202' yields two hotel elements, 101 and 202.
            if (!string.IsNullOrEmpty(pSearchRequest.HotelCity.HotelBedsHC))
            {
                System.Text.StringBuilder hotelidBuilder = new System.Text.StringBuilder();
                hotelidBuilder.Append("<hotelsRS><hotels>");
                for (int ar = 0; ar < pSearchRequest.HotelCity.HotelBedsHC.Split(',').Length; ar++)
                {
                    if (!string.IsNullOrEmpty(pSearchRequest.HotelCity.HotelBedsHC.Split(',')[ar]))
                        hotelidBuilder.Append("<hotel code='" + pSearchRequest.HotelCity.HotelBedsHC.Split(',')[ar] + "'/>");
                }
                hotelidBuilder.Append("</hotels></hotelsRS>");
                xmlDoc.LoadXml(hotelidBuilder.ToString());
            }
            requestBuilder.Append("<availabilityRQ xmlns='http://www.hotelbeds.com/schemas/messages' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' >");
            // Check-in and check-out are formatted yyyy-MM-dd from StayDateRange.Start and End.
            // The time of day is dropped.
            requestBuilder.Append("<stay checkIn='" + pSearchRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "' checkOut='" + pSearchRequest.StayDateRange.End.ToString("yyyy-MM-dd") + "' />");
            requestBuilder.Append("<occupancies>");
            List<GuestCountType> occupancyGroups = new List<GuestCountType>();
            // Rooms with the same adult count and the same child-age string merge into one
            // occupancy with a rooms count. Adults come from the guest count whose PaxCode is
            // "10"; First throws if a room lacks it. The age list comes from the entry whose
            // PaxCode is "8". Example: rooms of 2 adults, 2 adults, and 1 adult with ages '5' give
            // two occupancies: rooms=2 adults=2, and rooms=1 adults=1 children=1.
            foreach (RoomStayCandidatesType room in pSearchRequest.Rooms)
            {
                GuestCountType totalguest = new GuestCountType();
                totalguest.Count = room.GuestCounts.Where(a => a.PaxCode == "10").First().Count.ToString();
                GuestCountType guestChild = room.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                if (guestChild != null)
                {
                    totalguest.Age = guestChild.Age;
                }
                totalguest.Rooms = 1;
                // Exists allows at most one group per adult-count and age pair. In the else branch
                // the loop therefore increments exactly one matching group.
                if (!occupancyGroups.Exists(r => r.Count == totalguest.Count && r.Age == totalguest.Age))
                    occupancyGroups.Add(totalguest);
                else
                {
                    int indx = 0;

                    foreach (GuestCountType guest in occupancyGroups)
                    {
                        if (guest.Count == totalguest.Count && guest.Age == totalguest.Age)
                        {
                            occupancyGroups[indx].Rooms = occupancyGroups[indx].Rooms + 1;
                        }
                        indx++;
                    }
                }
            }
            foreach (GuestCountType occupancyGroup in occupancyGroups)
            {
                // children is the number of comma-separated ages, so ages '4,9' give children='2'
                // and two CH pax elements in that order. With no ages the attribute is written
                // empty and no paxes element follows.
                requestBuilder.Append("<occupancy rooms='" + occupancyGroup.Rooms.ToString() + "' adults='" + occupancyGroup.Count + "'  children='" + (!string.IsNullOrEmpty(occupancyGroup.Age) ? occupancyGroup.Age.Split(',').Length.ToString() : "") + "'>");
                if (!string.IsNullOrEmpty(occupancyGroup.Age))
                {
                    requestBuilder.Append("\t<paxes>");

                    for (Int32 i = 0; i <= occupancyGroup.Age.Split(',').Length - 1; i++)
                    {
                        requestBuilder.Append("<pax type='CH' age='" + occupancyGroup.Age.Split(',')[i] + "'/>");
                    }

                    requestBuilder.Append("</paxes>");
                }
                requestBuilder.Append("</occupancy>");
            }
            requestBuilder.Append("</occupancies>");
            // Only the multi-destination path passes a CityCode, so only those requests carry a
            // destination element alongside the hotel list.
            if (!string.IsNullOrEmpty(CityCode))
                requestBuilder.Append("<destination code='" + CityCode + "'/>");
            if (!string.IsNullOrEmpty(pSearchRequest.HotelCity.HotelBedsHC))
            {
                requestBuilder.Append("<hotels>");
                for (Int32 i = 0; i <= xmlDoc.SelectSingleNode("//hotels").SelectNodes("hotel").Count - 1; i++)
                {
                    // Every hotel is requested with currency GBP. GetSearchRS and GetRoomRS then
                    // convert from whatever currency each returned hotel reports, so a reply in
                    // another currency is still handled.
                    requestBuilder.Append("<hotel currency='GBP'>" + xmlDoc.SelectSingleNode("//hotels").SelectNodes("hotel").Item(i).Attributes["code"].Value + "</hotel>");
                }
                requestBuilder.Append("</hotels>");
            }
            else
            {
                // Without explicit hotel codes, the request lists every supplier code mapped to
                // the city. An empty or missing list throws, which Search catches and audits as a
                // request-building error.
                var hbCityHotelCodes = GetCityHotelCodes(pSearchRequest.HotelCity.GTCityId);
                if (hbCityHotelCodes == null || !hbCityHotelCodes.Any())
                {
                    throw new Exception("HotelBed City Hotel Codes List not found.");
                }
                requestBuilder.Append("<hotels>");
                for (int i = 0; i < hbCityHotelCodes.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(hbCityHotelCodes[i]))
                    {
                        requestBuilder.Append("<hotel currency='GBP'>" + hbCityHotelCodes[i] + "</hotel>");
                    }
                }
                requestBuilder.Append("</hotels>");
            }
            requestBuilder.Append("</availabilityRQ>");

            return requestBuilder.ToString();
        }

        /// <summary>
        /// This Method Is Used To Generate Response, Handling Currency Conversion And Filtering For All Manadatory And Optional Parameters
        /// </summary>
        /// <param name="searchRS">serialized response from supplier</param>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {
                // City-wide static hotel data is loaded only when absent and then stored on the
                // request. Later parses on the same request, such as the other cities of a
                // parallel search, reuse that table.
                if (_searchRequest.dsHotelData == null)
                {
                    var staticData = new HotelStaticData { GTCityId = _searchRequest.Request.HotelCity.GTCityId };
                    _searchRequest.dsHotelData = staticData.GetHotelDetailCityWise();
                }
                var htByHotelSupplierCode = new Dictionary<String, DataRow>();
                var dtStaticData = _searchRequest.dsHotelData.Tables[0];
                string SupplierColumn = "HotelBeds";
                // Builds a lookup from supplier hotel code to static row. The HotelBeds column may
                // hold several comma-separated codes; each is trimmed and mapped to the same row.
                // When two rows claim one code, the first row read keeps it. Example: ' 101, 102'
                // maps both 101 and 102 to that row.
                foreach (DataRow static_dr in dtStaticData.Rows)
                {
                    string supplierCode = static_dr[SupplierColumn]?.ToString();
                    if (string.IsNullOrWhiteSpace(supplierCode))
                    {
                        continue;
                    }
                    var supplierCodes = supplierCode
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(k => k.Trim()).ToList();

                    foreach (var k in supplierCodes)
                    {
                        if (!htByHotelSupplierCode.ContainsKey(k)) htByHotelSupplierCode[k] = static_dr;
                    }
                }
                var requestedMeals = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
                if (!String.IsNullOrEmpty(response.Filter.Meals))
                {
                    foreach (var rm in response.Filter.Meals.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) requestedMeals.Add(rm.Trim());
                }
                HashSet<String> requestedCustomMeals = null;
                if (!String.IsNullOrEmpty(_searchRequest.Request.MealType))
                {
                    requestedCustomMeals = new HashSet<String>(
                            _searchRequest.Request.MealType.ToUpper().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                            StringComparer.OrdinalIgnoreCase);
                }
                RoomStayCandidatesType[] Rooms = _searchRequest.Request.Rooms;
                XmlDocument Hotel_doc = new XmlDocument();
                // The default namespace and the schema declarations are stripped as text so the
                // unprefixed XPath expressions below can match. With a default namespace still
                // declared, //availabilityRS/hotels would select nothing.
                Hotel_doc.LoadXml(searchRS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("xmlns=\"http://www.hotelbeds.com/schemas/messages\"", "").Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace("schemaLocation=\"http://www.hotelbeds.com/schemas/messages\"", ""));
                XmlNode Hotels = Hotel_doc.SelectSingleNode("//availabilityRS/hotels");
                if (Hotels != null)
                {
                    // SupplierCount adds every hotel element in the document. ParseCount later
                    // counts only hotels that produced a priced stay, so the audit record shows
                    // how many were dropped.
                    SupplierCount += Hotel_doc.GetElementsByTagName("hotel").Count;
                    foreach (XmlNode hotel in Hotel_doc.SelectNodes("//availabilityRS/hotels/hotel"))
                    {
                        #region Hotel Generation
                        // Recomputed for each hotel because each hotel reports its own currency.
                        // If that currency equals the requested one the rate stays 1; otherwise
                        // the factor whose FromCurrency matches is used, and an unlisted currency
                        // throws inside FirstOrDefault().CurrentConversionFactor.
                        ConversionRate = 1;
                        if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != hotel.Attributes["currency"].InnerText.ToUpper())
                            ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == hotel.Attributes["currency"].InnerText.ToUpper()).FirstOrDefault().CurrentConversionFactor;

                        HotelStay htlstay = new HotelStay();
                        htlstay.SourceId = Convert.ToInt16(HotelSource.HotelBeds);
                        htlstay.BasicPropertyInfo = new BasicPropertyInfoType();
                        if (hotel.SelectSingleNode("rooms/room/rates/rate/offers/offer") != null)
                            htlstay.BasicPropertyInfo.Offer = hotel.SelectSingleNode("rooms/room/rates/rate/offers/offer/@name").Value;
                        if (hotel.Attributes["code"] != null) htlstay.BasicPropertyInfo.HotelCode = hotel.Attributes["code"].InnerText;

                        // GetCommonHotelInfo_V1 receives the stay, with its supplier code already
                        // set, together with the code-to-row lookup. The supplier values read
                        // below for name, stars and coordinates are used only where that call left
                        // the field empty.
                        HotelProperty.GetCommonHotelInfo_V1(htByHotelSupplierCode, ref response, ref htlstay, SupplierColumn);

                        // The meal filter is appended after a pipe only after the static lookup,
                        // so the lookup sees the bare code. Example: code 101 with MealType BB
                        // becomes 101|BB. GetRoomRS reads a third pipe segment of its hotel id as
                        // the meal filter.
                        htlstay.BasicPropertyInfo.HotelCode += !String.IsNullOrEmpty(_searchRequest.Request.MealType) ? "|" + _searchRequest.Request.MealType : "";

                        XmlNode attrNode = hotel.Attributes["name"];
                        if (attrNode != null && String.IsNullOrEmpty(htlstay.BasicPropertyInfo.HotelName))
                            htlstay.BasicPropertyInfo.HotelName = attrNode.InnerText;
                        attrNode = hotel.Attributes["categoryName"];
                        if (attrNode != null && String.IsNullOrEmpty(htlstay.BasicPropertyInfo.StarRating))
                        {
                            // Rating words are stripped before GetStarRating. STARS and KEYS are
                            // removed before STAR and KEY so no stray S is left. Example: '4 STARS
                            // AND A HALF' loses STARS, leaving '4  AND A HALF' with two spaces,
                            // which the double-space replacement turns into '4.5'. Each new rating
                            // is added once to the comma list in Filter.HotelRating.
                            htlstay.BasicPropertyInfo.StarRating = HotelProperty.GetStarRating(attrNode.InnerText.Replace("SUPERIOR", "").Replace("*", "").Replace("STARS", "").Replace("STAR", "").Replace("KEYS", "").Replace("KEY", "").Replace("  AND A HALF", ".5").Replace("LUXURY", "").Replace("APARTHOTEL", "").Trim());
                            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Split(',').Contains(htlstay.BasicPropertyInfo.StarRating))
                                response.Filter.HotelRating += (!String.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + htlstay.BasicPropertyInfo.StarRating;
                        }
                        attrNode = hotel.Attributes["latitude"];
                        if (attrNode != null && String.IsNullOrEmpty(htlstay.BasicPropertyInfo.Latitude))
                            htlstay.BasicPropertyInfo.Latitude = attrNode.InnerText;
                        attrNode = hotel.Attributes["longitude"];
                        if (attrNode != null && String.IsNullOrEmpty(htlstay.BasicPropertyInfo.Longitude))
                            htlstay.BasicPropertyInfo.Longitude = attrNode.InnerText;
                        decimal toalOfferPrice = 0;

                        decimal totalPriceRm = 0;
                        decimal toalOfferPriceRm = 0;
                        string mealIndex = string.Empty;
                        string boardBasis = string.Empty;
                        SerializeDeserialize<Hotel> serialize = new SerializeDeserialize<Hotel>();
                        // The hotel node is deserialized into typed objects so rates can be read
                        // as properties. Each rate is then copied into one flat list carrying its
                        // room's name and the hotel currency, so the per-room matching below works
                        // over all rooms together.
                        Hotel hotelData = serialize.DeserializeData(hotel.OuterXml);

                        List<Rate> listrate = new List<Rate>();
                        foreach (Room room in hotelData.Rooms.Room)
                        {
                            foreach (Rate rate in room.Rates.Rate)
                            {
                                Rate rt = new Rate();
                                rt.Currency = hotelData.Currency;
                                rt.Name = room.Name;
                                rt.Adults = rate.Adults;
                                rt.Allotment = rate.Allotment;
                                rt.BoardCode = rate.BoardCode;
                                rt.BoardName = rate.BoardName;

                                var cancellationPolicy = new CancellationPolicies();
                                if (rate.CancellationPolicies != null)
                                    cancellationPolicy.CancellationPolicy = rate.CancellationPolicies.CancellationPolicy;
                                rt.CancellationPolicies = cancellationPolicy;
                                rt.Children = rate.Children;
                                rt.ChildrenAges = rate.ChildrenAges;
                                rt.Net = rate.Net;
                                rt.SellingRate = rate.SellingRate;
                                rt.Offers = rate.Offers;
                                rt.Packaging = rate.Packaging;
                                rt.PaymentType = rate.PaymentType;
                                rt.RateClass = rate.RateClass;
                                rt.RateKey = rate.RateKey;
                                rt.RateType = rate.RateType;
                                rt.Rooms = rate.Rooms;
                                if (!String.IsNullOrEmpty(_searchRequest.Request.MealType))
                                {
                                    // With a meal filter, a rate is kept only when the uppercased
                                    // filter, with & written as AND, contains the rate's
                                    // uppercased board name as a substring. Example: 'Bed &
                                    // Breakfast' becomes 'BED AND BREAKFAST' and keeps a rate
                                    // whose board name is 'Bed and breakfast'.
                                    if (_searchRequest.Request.MealType.ToUpper().Replace("&", "AND").Contains(rate.BoardName.ToUpper()))
                                        listrate.Add(rt);
                                }
                                else
                                {
                                    listrate.Add(rt);
                                }
                            }
                        }
                        List<List<Rate>> SeparateRoomList = new List<List<Rate>>();
                        foreach (RoomStayCandidatesType RoomStay in Rooms)
                        {
                            // For each requested room, rates are sorted ascending by price and
                            // filtered by occupancy. The sort key is the larger of SellingRate and
                            // Net when SellingRate is present, else Net; SellingRate 130 with Net
                            // 120 sorts as 130. Adults are compared with GuestCounts[0]. Children
                            // are compared with GuestCounts[1] when the room has exactly two guest
                            // counts, else with 0.
                            IEnumerable<Rate> RoomStayRates = listrate.OrderBy(o => Convert.ToDecimal((o.SellingRate != null ? (Convert.ToDecimal(o.SellingRate) > Convert.ToDecimal(o.Net) ? o.SellingRate : o.Net) : o.Net))).ToList().Where(y => Convert.ToInt32(y.Adults) == Convert.ToInt32(RoomStay.GuestCounts[0].Count) && Convert.ToInt32(y.Children) == Convert.ToInt32((RoomStay.GuestCounts.Length == 2) ? RoomStay.GuestCounts[1].Count : "0"));
                            SeparateRoomList.Add(RoomStayRates.ToList());
                        }

                        // For a single room only the cheapest matching rate is kept. If no rate
                        // matches, Take(1) yields nothing, the list becomes empty and the hotel
                        // produces no stay.
                        if (Rooms.Length == 1)
                        {
                            //Room xml nodes are passed in pair of count 1 e.g. (1,1)
                            var paired = SeparateRoomList[0].AsEnumerable().Take(1).Select(dt1 => new { dt1 }).ToList();
                            SeparateRoomList.Clear();
                            foreach (var val in paired)
                            {
                                listrate = new List<Rate>();
                                listrate.Add(val.dt1);
                                SeparateRoomList.Add(listrate);
                            }
                        }

                        // For two to four rooms, the cheapest rate of each room is combined into
                        // one list in room order. If any room has no matching rate, the cross join
                        // is empty and the hotel is skipped.
                        if (Rooms.Length == 2)
                        {
                            //Room xml nodes are passed in pair of count 2 e.g (1,1),(1,2) , (2,1) ,(2,2)
                            var paired = SeparateRoomList[0].AsEnumerable().Take(1).SelectMany(dt1 => SeparateRoomList[1].AsEnumerable().Take(1), (dt1, dt2) => new { dt1, dt2 }
                            ).ToList();
                            SeparateRoomList.Clear();
                            foreach (var val in paired)
                            {
                                listrate = new List<Rate>();
                                listrate.Add(val.dt1);
                                listrate.Add(val.dt2);
                                SeparateRoomList.Add(listrate);
                            }
                        }

                        if (Rooms.Length == 3)
                        {
                            var paired = SeparateRoomList[0].AsEnumerable().Take(1).SelectMany(dt1 => SeparateRoomList[1].AsEnumerable().Take(1), (dt1, dt2) => new { dt1, dt2 }
                             ).SelectMany(a => SeparateRoomList[2].AsEnumerable().Take(1), (a, dt3) =>
                                   new
                                   {
                                       a.dt1,
                                       a.dt2,
                                       dt3
                                   }
                             ).ToList();
                            SeparateRoomList.Clear();
                            foreach (var val in paired)
                            {
                                listrate = new List<Rate>();
                                listrate.Add(val.dt1);
                                listrate.Add(val.dt2);
                                listrate.Add(val.dt3);
                                SeparateRoomList.Add(listrate);
                            }
                        }

                        if (Rooms.Length == 4)
                        {
                            //Room xml nodes are passed in pair of count 2 e.g (1,1),(1,2) , (2,1) ,(2,2)
                            var paired = SeparateRoomList[0].AsEnumerable().Take(1).SelectMany(RM1 => SeparateRoomList[1].AsEnumerable().Take(1), (RM1, RM2) => new { RM1, RM2 }
                            ).SelectMany(a => SeparateRoomList[2].AsEnumerable().Take(1), (a, RM3) => new { a, RM3 }).SelectMany(a => SeparateRoomList[3].AsEnumerable().Take(1), (a, RM4) => new { a.a.RM1, a.a.RM2, a.RM3, RM4 }).ToList();
                            SeparateRoomList.Clear();
                            foreach (var val in paired)
                            {
                                if (SeparateRoomList.Count < 1)
                                {
                                    listrate = new List<Rate>();
                                    listrate.Add(val.RM1);
                                    listrate.Add(val.RM2);
                                    listrate.Add(val.RM3);
                                    listrate.Add(val.RM4);
                                    SeparateRoomList.Add(listrate);
                                }
                            }
                        }

                        // A single combination survives, so each hotel yields at most one stay,
                        // priced from the cheapest matching rate of every requested room.
                        SeparateRoomList = SeparateRoomList.Distinct().Take(1).ToList();


                        foreach (List<Rate> listrates in SeparateRoomList)
                        {
                            RoomsType roomtype = new RoomsType();
                            decimal totalOfferPricePerR = 0;
                            int rooms = 0;
                            List<CommonCancelPolicy> cancelpolicylist = new List<CommonCancelPolicy>();

                            foreach (var val in listrates)
                            {
                                #region MealRegion
                                // Board names are mapped to internal meal codes. With a meal
                                // filter, a rate whose mapped code is not in the uppercased filter
                                // list adds nothing to the price, the meal lists or the
                                // cancellation records.
                                mealIndex = MapHotelBoardBasis.GetMappedBoardBasis(val.BoardName);
                                if (String.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(mealIndex))
                                {
                                    // Filter.Meals gains only codes that IsMasterBoardBasis
                                    // accepts, while the hotel's own Meals list gains every mapped
                                    // code. Both lists are comma strings built so a code already
                                    // present is not added again.
                                    if ((response.Filter.Meals == null || !response.Filter.Meals.Contains(mealIndex))
                                        && MapHotelBoardBasis.IsMasterBoardBasis(mealIndex))
                                        response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + mealIndex;
                                    if (htlstay.BasicPropertyInfo.Meals == null || !htlstay.BasicPropertyInfo.Meals.Contains(mealIndex))
                                        htlstay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(htlstay.BasicPropertyInfo.Meals) ? "," : "") + mealIndex;
                                    // Per-room price is the larger of SellingRate and Net when
                                    // SellingRate exists. Otherwise it is Net divided by the
                                    // rate's Rooms count, rounded to 2 places. Example: Net 240.00
                                    // for Rooms 2 with no SellingRate adds 120.00. The sum stays
                                    // in the hotel's currency until TotalAmount is set below.
                                    totalPriceRm += Math.Round((val.SellingRate != null ? (Convert.ToDecimal(val.SellingRate) > Convert.ToDecimal(val.Net) ? Convert.ToDecimal(val.SellingRate) : Convert.ToDecimal(val.Net)) : (Convert.ToDecimal(val.Net) / Convert.ToInt16(val.Rooms))), 2); //expecting Int16 for non offerral rooms.
                                    toalOfferPriceRm += toalOfferPrice;
                                    boardBasis = boardBasis + (!String.IsNullOrEmpty(boardBasis) ? "," : "") + MapHotelBoardBasis.GetMappedBoardBasis(val.BoardName);
                                    CancelPenaltiesType cancelPolicy = new CancelPenaltiesType();
                                    if (val.CancellationPolicies != null && val.CancellationPolicies.CancellationPolicy != null)
                                    {
                                        int countCanelation = 0;
                                        foreach (CancellationPolicy policy in val.CancellationPolicies.CancellationPolicy)
                                        {
                                            #region commonCancelCode
                                            CommonCancelPolicy commonCancelPolicy = new CommonCancelPolicy();
                                            commonCancelPolicy.Amount = Math.Round(Convert.ToDecimal(policy.Amount.Replace(",", ".")) * ConversionRate, 2);
                                            commonCancelPolicy.End = _searchRequest.Request.StayDateRange.Start;
                                            // Each supplier policy becomes a record in the
                                            // requested currency. Its start is the policy's from
                                            // date moved earlier by the agent's prepayment
                                            // deadline, but never before today. Example: a from
                                            // date 10 days ahead with a 3-day deadline starts in 7
                                            // days. A from date 2 days ahead starts today, which
                                            // marks the stay non-refundable when the amount is
                                            // nonzero.
                                            commonCancelPolicy.Start = Convert.ToDateTime(policy.From).AddDays(-_searchRequest.Agent.PrePaymentDeadline) >= DateTime.Now.Date ? Convert.ToDateTime(policy.From).AddDays(-_searchRequest.Agent.PrePaymentDeadline) : DateTime.Now.Date;
                                            commonCancelPolicy.Room = rooms.ToString();
                                            cancelpolicylist.Add(commonCancelPolicy);
                                            #endregion
                                            List<CancelPenaltyType> lstPenalties = new List<CancelPenaltyType>();
                                            CancelPenaltyType penalty = new CancelPenaltyType();
                                            penalty.AmountPercent = new AmountPercentType();
                                            penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.FlatValue;
                                            if (countCanelation == 0)
                                            {
                                                rooms++;
                                                totalOfferPricePerR += Math.Round(Convert.ToDecimal(policy.Amount.Replace(",", ".")) * ConversionRate, 2);
                                                
                                                penalty.AmountPercent.Amount = totalOfferPricePerR;
                                            }
                                            DateTime policyFromDate = Convert.ToDateTime(policy.From);
                                            DateTime searchStartDate = _searchRequest.Request.StayDateRange.Start;
                                            // The later of the policy date and the stay start is
                                            // passed to getCancelPolicyDeadLine with the agent.
                                            // That call fills lstPenalties, which becomes the
                                            // rate's penalty array.
                                            CancelPolicy.getCancelPolicyDeadLine(ref penalty, _searchRequest.Agent, policyFromDate, (searchStartDate < policyFromDate ? policyFromDate : searchStartDate), traceid, "HotelBeds", ref lstPenalties);
                                            cancelPolicy.CancelPenalties = lstPenalties.ToArray();
                                        }
                                    }
                                    else
                                    {
                                        CommonCancelPolicy commonCancelPolicy = new CommonCancelPolicy();
                                        // A rate with no supplier policies is recorded as a charge
                                        // of its per-room price starting now. The check further
                                        // down therefore reports it as Non Refundable whenever
                                        // that price is nonzero. The room type meanwhile gets the
                                        // default policy ending at check-out.
                                        commonCancelPolicy.Amount = Math.Round(((val.Net != null ? Convert.ToDecimal(val.Net) : Convert.ToDecimal(val.SellingRate)) / Convert.ToInt16(val.Rooms)) * ConversionRate, 2);
                                        commonCancelPolicy.End = _searchRequest.Request.StayDateRange.Start;
                                        commonCancelPolicy.Start = DateTime.Now;
                                        commonCancelPolicy.Room = rooms.ToString();
                                        cancelpolicylist.Add(commonCancelPolicy);
                                        CancelPolicy.getDefaultCancelPolicy(ref cancelPolicy, _searchRequest.Request.StayDateRange.End);
                                    }
                                    if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                                        roomtype.CancelPolicies.CancelPenalties = cancelPolicy.CancelPenalties.ToArray();
                                    else
                                        roomtype.CancelPolicies = cancelPolicy;
                                    rooms++;
                                }
                                #endregion
                            }
                            // BedType collects each distinct mapped board code of the chosen
                            // combination as a comma list, skipping empty segments.
                            for (int a = 0; a < boardBasis.Split(',').Length; a++)
                            {
                                if (boardBasis.Split(',')[a] != string.Empty)
                                {
                                    string mealCode = boardBasis.Split(',')[a];
                                    if (htlstay.BasicPropertyInfo.BedType == null || !htlstay.BasicPropertyInfo.BedType.Contains(mealCode))
                                        htlstay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(htlstay.BasicPropertyInfo.BedType) ? "," : "") + mealCode;
                                }
                            }
                            // A stay is added only when a positive price was accumulated. A
                            // combination whose rates were all rejected by the meal filter
                            // therefore leaves the hotel out of the results.
                            if (totalPriceRm > 0)
                            {
                                htlstay.TotalAmount = Math.Round(totalPriceRm * ConversionRate, 2);
                                if (toalOfferPriceRm > 0)
                                    htlstay.OriginalAmount = Math.Round(htlstay.TotalAmount - toalOfferPriceRm * ConversionRate, 2);
                                ParseCount++;
                                // The stay is Non Refundable when any record starts today or
                                // earlier with a nonzero amount. Otherwise the earliest record
                                // start, already shifted by the prepayment deadline, is shown in
                                // dd/MM/yyyy as the free-cancellation date.
                                List<CommonCancelPolicy> totalNonrefundablePolicy = cancelpolicylist.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                                if (totalNonrefundablePolicy.Count() > 0)
                                {
                                    htlstay.BasicPropertyInfo.CnxPolicy = "Non Refundable";
                                }
                                else
                                {
                                    List<DateTime> CancellationDeadLine = cancelpolicylist.OrderBy(i => i.Start).Select(o => o.Start).Distinct().ToList();
                                    htlstay.BasicPropertyInfo.CnxPolicy = "Free CXL until " + CancellationDeadLine[0].ToString("dd/MM/yyyy");
                                }
                                response.HotelStays.Add(htlstay);
                            }
                        }
                        #endregion
                    }
                    

                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
        }
        #endregion

        #region Room Methods

        /// <summary>
        /// This Method Is Used To Generate Room Response
        /// </summary>
        /// <param name="pPriceRS">serialized room response</param>
        /// <param name="hotelId">HotelId For Which Rooms Is Requested</param>
        /// <returns>Serialized HotelRoomsDetails class</returns>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string priceDetails = String.Empty;
            try
            {
                #region Declaration
                // hotelId is pipe-separated. Segment 0 is the static-data hotel id passed to
                // GetHotelDetailByGTHotelId. Segment 1 is the supplier code compared with each
                // hotel's code attribute. An optional segment 2 is the meal filter handed to
                // GetRoomTypes. Example: '55|101|BB' loads static hotel 55, prices supplier hotel
                // 101 and filters rates by BB.
                string[] hotelData = hotelId.Split('|');
                string meal = string.Empty;
                if (hotelId.Split('|').Count() > 2)
                {
                    meal = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }
                HotelRoomRS hotelRoomsDetails = new HotelRoomRS();
                List<RoomsType> listRoomType = new List<RoomsType>();
                BasicAmenity RoomAmenities = new BasicAmenity();
                String OtherAmenities = string.Empty;
                XmlDocument HotelRoomDetails_doc = new XmlDocument();
                HotelRoomDetails_doc.LoadXml(pPriceRS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("xmlns=\"http://www.hotelbeds.com/schemas/messages\"", "").Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace("schemaLocation=\"http://www.hotelbeds.com/schemas/messages\"", ""));
                hotelRoomsDetails.EchoToken = _searchRequest.EchoToken;
                hotelRoomsDetails.TransactionIdentifier = traceid;
                hotelRoomsDetails.TimeStamp = DateTime.Now;
                hotelRoomsDetails.SourceId = Convert.ToInt16(HotelSource.HotelBeds);
                var pSearchRequest = _searchRequest.Request;
                #endregion

                #region Search Result
                // Requires the HotelResults wrapper that Search and Price add when caching;
                // without it the result is a serialized session-expired error. The following
                // //hotel is an absolute path, so it visits hotels in every availabilityRS of a
                // combined multi-city response, not only the first.
                XmlNode hotels = HotelRoomDetails_doc.SelectSingleNode("/HotelResults/availabilityRS/hotels");
                if (hotels != null)
                {
                    foreach (XmlNode hotel in hotels.SelectNodes("//hotel"))
                    {
                        // Every hotel whose code matches overwrites priceDetails, so when the same
                        // code appears more than once the last match is returned.
                        if (hotel.Attributes["code"].InnerText == hotelData[1])
                        {
                            // The rate is set from this hotel's currency before GetRoomTypes runs,
                            // because GetRoomTypes multiplies prices and policy amounts by the
                            // field's current value.
                            ConversionRate = 1;
                            if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != hotel.Attributes["currency"].InnerText.ToUpper())
                                ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == hotel.Attributes["currency"].InnerText.ToUpper()).FirstOrDefault().CurrentConversionFactor;

                            hotelRoomsDetails.HotelCode = hotel.Attributes["code"].InnerText;

                            #region Get Hotel From Api

                            var staticData = new HotelStaticData();
                            staticData.GTHotelId = hotelData[0];
                            // The static data for this single hotel replaces the city-wide table
                            // on the shared request object. Its name, star rating and location
                            // take precedence over the supplier attributes read next.
                            _searchRequest.dsHotelData = staticData.GetHotelDetailByGTHotelId();
                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref hotelRoomsDetails, _searchRequest.dsHotelData, ref RoomAmenities, ref OtherAmenities);
                            HotelProperty.GetCityInfo(ref hotelRoomsDetails, _searchRequest.Request.HotelCity);
                            if (hotel.Attributes["name"] != null && string.IsNullOrEmpty(hotelRoomsDetails.HotelName))
                                hotelRoomsDetails.HotelName = hotel.Attributes["name"].InnerText;
                            if (hotel.Attributes["categoryName"] != null && string.IsNullOrEmpty(hotelRoomsDetails.StarRating))
                                hotelRoomsDetails.StarRating = HotelProperty.GetStarRating(hotel.Attributes["categoryName"].InnerText.Replace("SUPERIOR", "").Replace("*", "").Replace("STARS", "").Replace("STAR", "").Replace("KEYS", "").Replace("KEY", "").Replace("  AND A HALF", ".5").Replace("LUXURY", "").Replace("APARTHOTEL", "").Trim());
                            hotelRoomsDetails.GTCityId = pSearchRequest.HotelCity.GTCityId;
                            hotelRoomsDetails.CountryCode = pSearchRequest.HotelCity.CountryCode;
                            if (string.IsNullOrEmpty(hotelRoomsDetails.CityName) && hotel.Attributes["destinationName"] != null) hotelRoomsDetails.CityName = hotel.Attributes["destinationName"].InnerText;
                            if (string.IsNullOrEmpty(hotelRoomsDetails.Latitude) && hotel.Attributes["latitude"] != null)
                                hotelRoomsDetails.Latitude = hotel.Attributes["latitude"].InnerText;
                            if (string.IsNullOrEmpty(hotelRoomsDetails.Longitude) && hotel.Attributes["longitude"] != null)
                                hotelRoomsDetails.Longitude = hotel.Attributes["longitude"].InnerText;

                            HotelProperty.GetCityInfo(ref hotelRoomsDetails, _searchRequest.Request.HotelCity);
                            #endregion

                            RoomStayCandidatesType[] Rooms = pSearchRequest.Rooms;
                            listRoomType = new List<RoomsType>();
                            GetRoomTypes(hotel, ref listRoomType, ref RoomAmenities, ref OtherAmenities, Rooms,meal,hotelRoomsDetails.SourceId);
                            // Room types with the same total price and condensed room name
                            // collapse to the first one generated. Combinations that differ only
                            // in board basis or rate keys but share both values therefore appear
                            // once.
                            listRoomType = listRoomType.GroupBy(o => new { o.TotalPrice, o.RoomType }).Select(p => p.FirstOrDefault()).Distinct().ToList();
                            hotelRoomsDetails.RoomTypes = listRoomType.ToArray();
                            priceDetails = Common.Serialize<HotelRoomRS>(hotelRoomsDetails);
                        }
                    }
                }
                else
                    priceDetails = Audit.SerializeError("Sorry! Session Expired.",traceid);
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception returns a serialized error instead of room data. Price caches that
                // string under the parsed-rooms key just as it would a normal result.
                priceDetails = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, Core.EventType.GetRoom.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
            return priceDetails;
        }

        /// <summary>
        /// This method is used to get room types from serialized response
        /// </summary>
        /// <param name="hotel">serialized xml node</param>
        /// <param name="listRoomType">reference of RoomType list class</param>
        /// <param name="RoomAmenities">Comma seperated room amenities</param>
        /// <param name="OtherAmenities">Comma seperated hotel amenities</param>
        /// <param name="Rooms">Array Of RoomStayCandidates class</param>
        private void GetTotalRooms(XmlNode hotel, ref List<RoomsType> listRoomType, ref BasicAmenity RoomAmenities, ref String OtherAmenities, RoomStayCandidatesType[] Rooms)
        {
            List<string> listroom = new List<string>();
            List<string> listBoardBasis = new List<string>();
            RoomsType rt = new RoomsType();
            var rooms = hotel.SelectNodes("rooms/room");
            foreach (XmlNode room in rooms)
            {
                var Rates = room.SelectNodes("rates/rate[@adults='" + Rooms[0].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[0].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[0].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']");

                foreach (XmlNode bases in Rates)
                {
                    for (int i = 0; i <= ((_searchRequest.Request.Rooms.Count() > 1) ? (rooms.Count - 1) : 0); i++)
                    {
                        #region Room combination for 4 rooms
                        for (int ch = 0; ch <= GetLastRateIndex(Rooms, rooms, i, 1); ch++)
                        {
                            for (int ij = 0; ij <= GetLastRateIndex(Rooms, rooms, i, 2); ij++)
                            {
                                for (int jk = 0; jk <= GetLastRateIndex(Rooms, rooms, i, 3); jk++)
                                {
                                    rt = new RoomsType();
                                    listroom = new List<string>();
                                    listBoardBasis = new List<string>();
                                    if (_searchRequest.Request.Rooms.Count() > 1)
                                    {
                                        if (rooms.Item(i).SelectNodes("rates/rate[@adults='" + Rooms[1].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[1].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[1].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']") == null
                                            || rooms.Item(i).SelectNodes("rates/rate[@adults='" + Rooms[1].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[1].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[1].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']").Count == 0)
                                            continue;
                                        if (_searchRequest.Request.Rooms.Count() > 2 && (rooms.Item(i).SelectNodes("rates/rate[@adults='" + Rooms[2].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[2].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[2].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']") == null
                                            || rooms.Item(i).SelectNodes("rates/rate[@adults='" + Rooms[2].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[2].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[2].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']").Count == 0))
                                            continue;
                                        if (_searchRequest.Request.Rooms.Count() > 3 && (rooms.Item(i).SelectNodes("rates/rate[@adults='" + Rooms[3].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[3].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[3].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']") == null
                                            || rooms.Item(i).SelectNodes("rates/rate[@adults='" + Rooms[3].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[3].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[3].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']").Count == 0))
                                            continue;
                                    }

                                    listRoomType.Add(rt);
                                }
                            }
                        #endregion
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds a room list like GetRoomRS but picks the hotel by the request's supplier hotel
        /// code list. It leaves the hotel name, location, city and amenity fields of the result
        /// unset and uses the rooms of _searchRequest.
        /// </summary>
        private string GetRoomsAll(string pPriceRS, string hotelId, HotelSearchRQ pSearchRequest)
        {
            string priceDetails = String.Empty;
            try
            {
                #region Declaration
                string[] hotelData = hotelId.Split('|');
                string meal = string.Empty;
                HotelRoomRS hotelRoomsDetails = new HotelRoomRS();
                List<RoomsType> listRoomType = new List<RoomsType>();
                String OtherAmenities = string.Empty;
                BasicAmenity RoomAmenities = new BasicAmenity();
                if (hotelId.Split('|').Count() > 2)
                {
                    meal = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }
                XmlDocument HotelRoomDetails_doc = new XmlDocument();
                HotelRoomDetails_doc.LoadXml(pPriceRS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("xmlns=\"http://www.hotelbeds.com/schemas/messages\"", "").Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace("schemaLocation=\"http://www.hotelbeds.com/schemas/messages\"", ""));
                #endregion

                #region Search Result
                XmlNode hotels = HotelRoomDetails_doc.SelectSingleNode("/HotelResults/availabilityRS/hotels");
                if (hotels != null)
                {
                    foreach (XmlNode hotel in hotels.SelectNodes("//hotel"))
                    {
                        // Outer commas are trimmed before the comparison, so ',101,' matches hotel
                        // 101, while ',101,102,' becomes '101,102' and matches no hotel code.
                        if (hotel.Attributes["code"].InnerText == pSearchRequest.Request.HotelCity.HotelBedsHC.TrimStart(',').TrimEnd(','))
                        {
                            listRoomType = new List<RoomsType>();
                            RoomStayCandidatesType[] Rooms = _searchRequest.Request.Rooms;
                            GetRoomTypes(hotel, ref listRoomType, ref RoomAmenities, ref OtherAmenities, Rooms, meal,hotelRoomsDetails.SourceId);
                            listRoomType = listRoomType.GroupBy(o => new { o.TotalPrice, o.RoomType }).Select(p => p.FirstOrDefault()).Distinct().ToList();
                            hotelRoomsDetails.RoomTypes = listRoomType.ToArray();
                            priceDetails = Common.Serialize<HotelRoomRS>(hotelRoomsDetails);
                        }
                    }
                }
                else
                    priceDetails = Audit.SerializeError("Sorry! Session Expired.",traceid);
                #endregion
            }
            catch (Exception ex)
            {
                priceDetails = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, Core.EventType.GetRoom.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
            return priceDetails;
        }

        /// <summary>
        /// This method is used to get room types from serialized response
        /// </summary>
        /// <param name="hotel">serialized xml node</param>
        /// <param name="listRoomType">reference of RoomType list class</param>
        /// <param name="RoomAmenities">Comma seperated room amenities</param>
        /// <param name="OtherAmenities">Comma seperated hotel amenities</param>
        /// <param name="Rooms">Array Of RoomStayCandidates class</param>
        private void GetRoomTypes(XmlNode hotel, ref List<RoomsType> listRoomType, ref BasicAmenity RoomAmenities, ref String OtherAmenities, RoomStayCandidatesType[] Rooms,string meal, int SourceId)
        {
            List<string> listroom = new List<string>();
            List<string> listBoardBasis = new List<string>();
            #region Filter In Hotel Beds
            SerializeDeserialize<Hotel> serialize = new SerializeDeserialize<Hotel>();
            // Rates are flattened as in GetSearchRS. The meal filter here comes from the meal
            // argument taken from the room request, not from the search request.
            Hotel hotelData = serialize.DeserializeData(hotel.OuterXml);

            List<Rate> listrate = new List<Rate>();
            try
            {
                foreach (Room room in hotelData.Rooms.Room)
                {
                    foreach (Rate rate in room.Rates.Rate)
                    {
                        Rate rt = new Rate();
                        rt.Currency = hotelData.Currency;
                        rt.Name = room.Name;
                        rt.Adults = rate.Adults;
                        rt.Allotment = rate.Allotment;
                        rt.BoardCode = rate.BoardCode;
                        rt.BoardName = rate.BoardName;

                        var cancellationPolicy = new CancellationPolicies();
                        if (rate.CancellationPolicies != null)
                            cancellationPolicy.CancellationPolicy = rate.CancellationPolicies.CancellationPolicy;
                        rt.CancellationPolicies = cancellationPolicy;
                        rt.Children = rate.Children;
                        rt.ChildrenAges = rate.ChildrenAges;
                        rt.Net = rate.Net;
                        rt.SellingRate = rate.SellingRate;
                        rt.Offers = rate.Offers;
                        rt.Packaging = rate.Packaging;
                        rt.PaymentType = rate.PaymentType;
                        rt.RateClass = rate.RateClass;
                        rt.RateKey = rate.RateKey;
                        rt.RateType = rate.RateType;
                        rt.Rooms = rate.Rooms;
                        if (!String.IsNullOrEmpty(meal))
                        {
                            if (meal.ToUpper().Replace("&", "AND").Contains(rate.BoardName.ToUpper()))
                                listrate.Add(rt);
                        }
                        else
                        {
                            listrate.Add(rt);
                        }
                    }
                }
                List<List<Rate>> SeparateRoomList = new List<List<Rate>>();
                foreach (RoomStayCandidatesType RoomStay in Rooms)
                {
                    // Same per-room ordering and occupancy filter as in GetSearchRS, so each
                    // per-room list runs from cheapest to dearest.
                    IEnumerable<Rate> RoomStayRates = listrate.OrderBy(o => Convert.ToDecimal((o.SellingRate != null ? (Convert.ToDecimal(o.SellingRate) > Convert.ToDecimal(o.Net) ? o.SellingRate : o.Net) : o.Net))).ToList().Where(y => Convert.ToInt32(y.Adults) == Convert.ToInt32(RoomStay.GuestCounts[0].Count) && Convert.ToInt32(y.Children) == Convert.ToInt32((RoomStay.GuestCounts.Length == 2) ? RoomStay.GuestCounts[1].Count : "0"));
                    SeparateRoomList.Add(RoomStayRates.ToList());
                }

                if (Rooms.Length == 1)
                {
                    //Room xml nodes are passed in pair of count 1 e.g. (1,1)
                    var paired = SeparateRoomList[0].AsEnumerable().Select(dt1 => new { dt1 }).ToList();
                    SeparateRoomList.Clear();
                    foreach (var val in paired)
                    {
                        listrate = new List<Rate>();
                        listrate.Add(val.dt1);
                        SeparateRoomList.Add(listrate);
                    }
                }

                // Unlike the search path, every combination is built as a cross join in room
                // order. Example: two rooms with 3 and 4 matching rates give 12 lists, the first
                // pairing each room's cheapest rate. A room with no matching rate empties the
                // product and no room types are produced.
                if (Rooms.Length == 2)
                {
                    //Room xml nodes are passed in pair of count 2 e.g (1,1),(1,2) , (2,1) ,(2,2)
                    var paired = SeparateRoomList[0].AsEnumerable().SelectMany(dt1 => SeparateRoomList[1].AsEnumerable(), (dt1, dt2) => new { dt1, dt2 }
                    ).ToList();
                    SeparateRoomList.Clear();
                    foreach (var val in paired)
                    {
                        listrate = new List<Rate>();
                        listrate.Add(val.dt1);
                        listrate.Add(val.dt2);
                        SeparateRoomList.Add(listrate);
                    }
                }

                if (Rooms.Length == 3)
                {
                    var paired = SeparateRoomList[0].AsEnumerable().SelectMany(dt1 => SeparateRoomList[1].AsEnumerable(), (dt1, dt2) => new { dt1, dt2 }
                     ).SelectMany(a => SeparateRoomList[2].AsEnumerable(), (a, dt3) =>
                           new
                           {
                               a.dt1,
                               a.dt2,
                               dt3
                           }
                     ).ToList();
                    SeparateRoomList.Clear();
                    foreach (var val in paired)
                    {
                        listrate = new List<Rate>();
                        listrate.Add(val.dt1);
                        listrate.Add(val.dt2);
                        listrate.Add(val.dt3);
                        SeparateRoomList.Add(listrate);
                    }
                }

                if (Rooms.Length == 4)
                {
                    //Room xml nodes are passed in pair of count 2 e.g (1,1),(1,2) , (2,1) ,(2,2)
                    var paired = SeparateRoomList[0].AsEnumerable().SelectMany(RM1 => SeparateRoomList[1].AsEnumerable(), (RM1, RM2) => new { RM1, RM2 }
                    ).SelectMany(a => SeparateRoomList[2].AsEnumerable(), (a, RM3) => new { a, RM3 }).SelectMany(a => SeparateRoomList[3].AsEnumerable(), (a, RM4) => new { a.a.RM1, a.a.RM2, a.RM3, RM4 }).ToList();
                    SeparateRoomList.Clear();
                    foreach (var val in paired)
                    {
                        listrate = new List<Rate>();
                        listrate.Add(val.RM1);
                        listrate.Add(val.RM2);
                        listrate.Add(val.RM3);
                        listrate.Add(val.RM4);
                        SeparateRoomList.Add(listrate);
                    }
                }

                // At most the first 200 combinations are priced, which bounds the work for large
                // requests. Example: four rooms with 5 matching rates each would otherwise give
                // 625.
                SeparateRoomList = SeparateRoomList.Distinct().Take(200).ToList();
                foreach (List<Rate> listrates in SeparateRoomList)
                {
                    RoomsType roomtype = new RoomsType();
                    decimal totalOfferPricePerR = 0;
                    int rooms = 0;
                    List<CommonCancelPolicy> cancelpolicylist = new List<CommonCancelPolicy>();
                    foreach (var val in listrates)
                    {
                        // A RECHECK rate type marks the whole combination as needing a CheckRates
                        // call, and flags the cancellation policy for rechecking as well.
                        if (val.RateType.ToUpper() == "RECHECK")
                        {
                            roomtype.Status = "CheckRates";
                            roomtype.CheckCNX = true;
                            roomtype.CheckRatesMandatory = false;
                        }
                        // Room names join with ^ and board names with a comma, both in rate order,
                        // so position n in each string belongs to requested room n.
                        roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + val.Name;
                        
                        if (val.Offers != null)
                        {
                            foreach (Offer offr in val.Offers.Offer)
                            {
                                if (offr != null)
                                {
                                    var offerVal = offr.Name + (!string.IsNullOrEmpty(offr.Amount) ? " Amount: " + offr.Amount : "");
                                    if (string.IsNullOrEmpty(roomtype.Offer) || !roomtype.Offer.Contains(offerVal))
                                        roomtype.Offer += (string.IsNullOrEmpty(roomtype.Offer) ? "" : "<br/>") + offerVal;

                                }
                            }
                        }
                        roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + val.BoardName;
                        // Each rate key has its pipes replaced by $ before joining with ^, because
                        // pipe-separated fields are appended to the code later. GetCheckRatesRQ
                        // and GetBookingRQ split on ^, keep the text before the first pipe and
                        // turn $ back into pipes. Example: keys 'a|1' and 'b|2' become 'a$1^b$2',
                        // later followed by '|SourceId|encoded'.
                        roomtype.RoomTypeCode += (!string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "^" : "") + val.RateKey.Replace("|", "$");

                        roomtype.TotalPrice += Math.Round((val.SellingRate != null ? (Convert.ToDecimal(val.SellingRate) > Convert.ToDecimal(val.Net) ? Convert.ToDecimal(val.SellingRate) : Convert.ToDecimal(val.Net)) : (Convert.ToDecimal(val.Net) / Convert.ToInt16(val.Rooms))), 2); //expecting Int16 for non offerral rooms.

                        CancelPenaltiesType cancelPolicy = new CancelPenaltiesType();
                        if (val.CancellationPolicies != null && val.CancellationPolicies.CancellationPolicy != null)
                        {
                            int countCanelation = 0;
                            #region CommonCancels           
                            foreach (CancellationPolicy policy in val.CancellationPolicies.CancellationPolicy)
                            {
                                #region commonCancelCode
                                CommonCancelPolicy commonCancelPolicy = new CommonCancelPolicy();
                                // Policy amounts are divided by the rate's Rooms count so each
                                // record stands for one room. The record ends at the stay start
                                // moved earlier by the prepayment deadline, and its start is
                                // shifted the same way but never before today.
                                commonCancelPolicy.Amount = Math.Round(Convert.ToDecimal(policy.Amount.Replace(",", ".")) / Convert.ToInt16(val.Rooms) * ConversionRate, 2);
                                commonCancelPolicy.End = _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                commonCancelPolicy.Start = Convert.ToDateTime(policy.From).AddDays(-_searchRequest.Agent.PrePaymentDeadline).Date >= DateTime.Now.Date ? Convert.ToDateTime(policy.From).AddDays(-_searchRequest.Agent.PrePaymentDeadline) : DateTime.Now.Date;
                                commonCancelPolicy.Room = rooms.ToString();
                                cancelpolicylist.Add(commonCancelPolicy);
                                #endregion

                                List<CancelPenaltyType> lstPenalties = new List<CancelPenaltyType>();
                                CancelPenaltyType penalty = new CancelPenaltyType();
                                penalty.AmountPercent = new AmountPercentType();
                                penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.FlatValue;
                                // countCanelation lets only the first policy of each rate add to
                                // totalOfferPricePerR and set a penalty amount. The running total
                                // keeps accumulating across the rates of the combination.
                                if (countCanelation == 0)
                                {
                                    totalOfferPricePerR += Math.Round(Convert.ToDecimal(policy.Amount.Replace(",", ".")) * ConversionRate, 2);
                                    penalty.AmountPercent.Amount = totalOfferPricePerR;
                                    countCanelation++;
                                }
                                DateTime policyFromDate = Convert.ToDateTime(policy.From);
                                DateTime searchStartDate = _searchRequest.Request.StayDateRange.Start;
                                CancelPolicy.getCancelPolicyDeadLine(ref penalty, _searchRequest.Agent, policyFromDate, (searchStartDate < policyFromDate ? policyFromDate : searchStartDate), traceid, "HotelBeds", ref lstPenalties);
                                cancelPolicy.CancelPenalties = lstPenalties.ToArray();
                            }
                            #endregion
                        }
                        else
                        {
                            CommonCancelPolicy commonCancelPolicy = new CommonCancelPolicy();
                            commonCancelPolicy.Amount = Math.Round(((val.Net != null ? Convert.ToDecimal(val.Net) : Convert.ToDecimal(val.SellingRate)) / Convert.ToInt16(val.Rooms)) * ConversionRate, 2);
                            commonCancelPolicy.End = _searchRequest.Request.StayDateRange.Start;
                            commonCancelPolicy.Start = DateTime.Now;
                            commonCancelPolicy.Room = rooms.ToString();
                            cancelpolicylist.Add(commonCancelPolicy);
                            CancelPolicy.getDefaultCancelPolicy(ref cancelPolicy, _searchRequest.Request.StayDateRange.End);
                        }
                        if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                            roomtype.CancelPolicies.CancelPenalties = cancelPolicy.CancelPenalties.ToArray();
                        else
                            roomtype.CancelPolicies = cancelPolicy;

                        rooms++;
                    }

                    // FilterMealType is set only when every board name contains the first one.
                    // 'ROOM ONLY,ROOM ONLY' maps ROOM ONLY, while 'ROOM ONLY,BED AND BREAKFAST'
                    // leaves it unset. GetHotelRoomInfo then condenses the name list and the board
                    // list into display strings.
                    if (_searchRequest.Request.Rooms.Count() >= 1)
                    {
                        listroom = roomtype.RoomType.Split('^').ToList();
                        listBoardBasis = roomtype.BoardBasis.Split(',').ToList();
                        if (listBoardBasis.All(x => x.Contains(roomtype.BoardBasis.Split(',')[0])))
                            roomtype.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(roomtype.BoardBasis.Split(',')[0].ToUpper());
                        roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(listroom);
                        roomtype.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(listBoardBasis);
                    }
                    roomtype.RoomAmenities = RoomAmenities;
                    roomtype.OtherFacilities = OtherAmenities;
                    // The combination is non-refundable when any room's record starts today or
                    // earlier with a nonzero amount. Each record's start and end dates are also
                    // joined into a start_end string, and the distinct strings become candidate
                    // penalty windows.
                    List<CommonCancelPolicy> totalNonrefundablePolicy = cancelpolicylist.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                    List<CancelPenaltyType> policylist = new List<CancelPenaltyType>();
                    List<string> DateList = new List<string>();
                    for (int i = 0; i < cancelpolicylist.Count(); i++)
                    {
                        string date = cancelpolicylist[i].Start.Date.ToString() + "_" + cancelpolicylist[i].End.Date.ToString();
                        DateList.Add(date);
                    }

                    // When every record starts after today, a zero-amount window runs from today
                    // to the day before the earliest start.
                    if (totalNonrefundablePolicy.Count == 0)
                    {
                        List<DateTime> CancellationDeadLine = cancelpolicylist.OrderBy(i => i.Start).Select(o => o.Start).Distinct().ToList();
                        if (CancellationDeadLine[0].Date > DateTime.Now.Date)
                        {
                            CancelPenaltyType penalty = new CancelPenaltyType();
                            AmountPercentType amountPer = new AmountPercentType();
                            amountPer.Amount = 0;
                            amountPer.BasisType = AmountPercentTypeBasisType.FlatValue;
                            penalty.AmountPercent = amountPer;
                            penalty.Start = DateTime.Now.Date;
                            penalty.End = CancellationDeadLine[0].Date.AddDays(-1);
                            policylist.Add(penalty);
                        }
                    }
                    DateList = DateList.Distinct().ToList();
                    // A window becomes a penalty only when the count of records already started by
                    // its start and still running at its end equals the room count. Its amount is
                    // their sum. Example: two rooms with records starting on days 5 and 7 for 50
                    // and 80. The day-5 window finds one record and is skipped; the day-7 window
                    // finds both and charges 130.
                    for (int i = 0; i < DateList.Count(); i++)
                    {
                        List<CommonCancelPolicy> pollist = cancelpolicylist.Where(o => o.Start.Date <= Convert.ToDateTime(DateList[i].Split('_')[0]).Date && o.End.Date >= Convert.ToDateTime(DateList[i].Split('_')[1]).Date).ToList();
                        if (Rooms.Length == pollist.Count())
                        {
                            CancelPenaltyType penalty = new CancelPenaltyType();
                            AmountPercentType amountPer = new AmountPercentType();
                            amountPer.Amount = pollist.Sum(o => o.Amount);
                            amountPer.BasisType = AmountPercentTypeBasisType.FlatValue;
                            penalty.AmountPercent = amountPer;
                            penalty.Start = Convert.ToDateTime(DateList[i].Split('_')[0]).Date;
                            penalty.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;
                            policylist.Add(penalty);
                        }
                    }

                    policylist = policylist.Distinct().OrderBy(o => o.Start).ToList();
                    for (int i = 0; i < policylist.Count(); i++)
                    {
                        // With a non-refundable combination and exactly one window, that window is
                        // rebuilt to start today, keeping its amount and the end date of the first
                        // candidate window.
                        if (totalNonrefundablePolicy.Count > 0 && policylist.Count() == 1)
                        {
                            CancelPenaltyType penalty = new CancelPenaltyType();
                            AmountPercentType amountPer = new AmountPercentType();
                            amountPer.Amount = policylist[0].AmountPercent.Amount;
                            amountPer.BasisType = AmountPercentTypeBasisType.FlatValue;
                            penalty.AmountPercent = amountPer;
                            penalty.Start = DateTime.Now.Date;
                            penalty.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;
                            policylist.Clear();
                            policylist.Add(penalty);
                        }
                    }
                    // policyFrom is today for non-refundable combinations. Otherwise it is the
                    // earliest record start plus the prepayment deadline, which undoes the earlier
                    // shift and gives back the supplier's own date unless the start had been
                    // raised to today.
                    DateTime policyFrom = default(DateTime);
                    if (totalNonrefundablePolicy.Count() > 0)
                    {
                        roomtype.CnxPolicy = "Non Refundable";
                        policyFrom = DateTime.Now.Date;
                    }
                    else
                    {
                        List<DateTime> CancellationDeadLine = cancelpolicylist.OrderBy(i => i.Start).Select(o => o.Start).Distinct().ToList();
                        policyFrom = CancellationDeadLine[0];
                        policyFrom = policyFrom.AddDays(_searchRequest.Agent.PrePaymentDeadline);
                        roomtype.CnxPolicy = "Free CXL until " + CancellationDeadLine[0].ToString("dd/MM/yyyy");
                    }

                    // The encoded index is built from TotalPrice before the conversion two lines
                    // below, so it carries the amount in the supplier currency of the first rate.
                    // SourceId and the index follow after pipes, which is why rate keys had their
                    // own pipes replaced.
                    var policyIndex = "|" + EncryptInfo(Convert.ToString(roomtype.TotalPrice), listrates[0].Currency, policyFrom.Date);
                    roomtype.RoomTypeCode += "|" + SourceId + policyIndex;
                    roomtype.TotalPrice = Math.Round(roomtype.TotalPrice * ConversionRate, 2);
                    #region CommonCancel
                    CancelPenaltiesType cancelpolicy = new CancelPenaltiesType();
                    if (policylist != null && policylist.Count > 0)
                    {
                        // Only nonzero penalties are kept, so the zero-amount free window built
                        // above is not published. If no window was built at all, the default
                        // policy ending at check-out is used.
                        policylist = policylist.Where(o => o.AmountPercent.Amount != 0).ToList();
                        cancelpolicy.CancelPenalties = policylist.ToArray();
                    }
                    else
                        CancelPolicy.getDefaultCancelPolicy(ref cancelpolicy, _searchRequest.Request.StayDateRange.End);
                    if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                        roomtype.CancelPolicies.CancelPenalties = cancelpolicy.CancelPenalties.ToArray();
                    else
                        roomtype.CancelPolicies = cancelpolicy;
                    #endregion
                    listRoomType.Add(roomtype);
                }

            }
            catch (Exception ex)
            {
                Audit.Add(traceid, Core.EventType.GetRoom.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }

            #endregion
        }


        /// <summary>
        /// This method is used to get room type detail from serialized response
        /// </summary>
        /// <param name="roomtype">target of RoomType class</param>
        /// <param name="room">serialized xml node</param>
        /// <param name="bases">serialized xml node for bases</param>
        /// <param name="Currency">Currency For Hotel</param>
        private void GetRoomType(ref RoomsType roomtype, XmlNode room, XmlNode bases, string Currency)
        {
            // Appends one rate read straight from XML to a room type. The room name joins with ^,
            // each offer's name and amount joins with <br/> once, and the rate key, with pipes as
            // $, is followed by its own encoded price index.
            roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + room.Attributes["name"].InnerText;
            var offers = room.SelectNodes("offers/offer");
            if (offers.Count > 0)
            {
                foreach (XmlNode offr in offers)
                {
                    var offerVal = offr.Attributes["name"].InnerText + (!string.IsNullOrEmpty(offr.Attributes["amount"].InnerText) ? " Amount: " + offr.Attributes["amount"].InnerText : "");
                    if (string.IsNullOrEmpty(roomtype.Offer) || !roomtype.Offer.Contains(offerVal))
                        roomtype.Offer += (string.IsNullOrEmpty(roomtype.Offer) ? "" : "<br/>") + offerVal;
                }
            }
            // The index encodes net, or sellingRate when net is absent, divided by the rooms
            // attribute, together with the currency and the first cancellation date, through
            // GetInfo.
            string PolicyIdx = "|" + GetInfo(Convert.ToString((bases.Attributes["net"] != null ? Convert.ToDecimal(bases.Attributes["net"].Value) : Convert.ToDecimal(bases.Attributes["sellingRate"].Value)) / Convert.ToInt16(bases.Attributes["rooms"].Value)), Currency, bases.SelectNodes("cancellationPolicies/cancellationPolicy"));
            roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + bases.Attributes["boardName"].InnerText;
            roomtype.RoomTypeCode += (!string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "^" : "") + bases.Attributes["rateKey"].InnerText.Replace("|", "$") + PolicyIdx;
            // Unlike GetRoomTypes, the price here is converted per rate with the current
            // ConversionRate as it is added, so the field must already hold this hotel's rate.
            roomtype.TotalPrice += Math.Round((bases.Attributes["net"] != null ? Convert.ToDecimal(bases.Attributes["net"].Value) : Convert.ToDecimal(bases.Attributes["sellingRate"].Value)) / Convert.ToInt16(bases.Attributes["rooms"].Value) * ConversionRate, 2);//expecting Int16 for non offerral rooms.
            CancelPenaltiesType cancelPolicy = new CancelPenaltiesType();
            var Cancelpolicy = bases.SelectNodes("cancellationPolicies/cancellationPolicy");
            if (Cancelpolicy != null && Cancelpolicy.Count > 0)
            {
                List<CancelPenaltyType> lstPenalties = new List<CancelPenaltyType>();
                foreach (XmlNode policy in Cancelpolicy)
                {
                    CancelPenaltyType penalty = new CancelPenaltyType();
                    penalty.AmountPercent = new AmountPercentType();
                    penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.FlatValue;
                    penalty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(policy.Attributes["amount"].InnerText.Replace(",", ".")) * ConversionRate, 2);
                    DateTime policyFromDate = Convert.ToDateTime(policy.Attributes["from"].InnerText);
                    DateTime searchStartDate = _searchRequest.Request.StayDateRange.Start;
                    CancelPolicy.getCancelPolicyDeadLine(ref penalty, _searchRequest.Agent, policyFromDate, (searchStartDate < policyFromDate ? policyFromDate : searchStartDate), traceid, "HotelBeds", ref lstPenalties);
                }
                cancelPolicy.CancelPenalties = lstPenalties.ToArray();
            }
            else
                CancelPolicy.getDefaultCancelPolicy(ref cancelPolicy, _searchRequest.Request.StayDateRange.End);
            // New penalties are appended to the existing ones, so a room type built from several
            // rates keeps every rate's penalties.
            if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                roomtype.CancelPolicies.CancelPenalties = roomtype.CancelPolicies.CancelPenalties.Concat(cancelPolicy.CancelPenalties.ToArray()).ToArray();
            else
                roomtype.CancelPolicies = cancelPolicy;
        }
        #endregion

        #region PreBooking Method
        /// <summary>
        /// To Check Rates With Supplier
        /// </summary>
        /// <param name="CheckRatesRequest">CheckRatesRequest object</param>
        /// <returns>Serialize CheckRatesResponse object</returns>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            // traceid is assigned before the credential check so every audit entry below,
            // including failures, carries this request's id.
            string CheckRates = string.Empty, PreBookingRS = string.Empty; traceid = CheckRatesRequest.TraceId;
            try
            {
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    string CheckRatesRQ = string.Empty;
                    try
                    {
                        CheckRatesRQ = GetCheckRatesRQ(CheckRatesRequest);
                        Audit.SaveXml("HB/Booking/CheckRates_RQ_" + traceid, CheckRatesRQ, "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, Core.EventType.CheckRates.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
                    }
                    string CheckRatesURL = "https://api.hotelbeds.com/hotel-api/1.0/checkrates";
                    // The request goes to the check-rates endpoint. Its response is saved under
                    // HB/Booking/CheckRates_RS_ before parsing, so the raw reply is kept even if
                    // CheckRatesRS fails.
                    if (GetSupplierRS(CheckRatesRQ, CheckRatesURL, ref PreBookingRS))
                    {
                        try
                        {
                            Audit.SaveXml("HB/Booking/CheckRates_RS_" + traceid, PreBookingRS, "");
                            CheckRates = CheckRatesRS(PreBookingRS, CheckRatesRequest);
                            Audit.Add(traceid, Core.EventType.CheckRates.ToString(), "successfully done supplier prebooking", String.Empty, "HotelBeds", true, CheckRatesRQ, PreBookingRS, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, Core.EventType.CheckRates.ToString(), "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString(), "HotelBeds", false, CheckRatesRQ, String.Empty, 0, 0);
                        }
                    }
                    else
                    {
                        Audit.Add(traceid, Core.EventType.CheckRates.ToString(), "exception while supplier booking interation", String.Empty, "HotelBeds", false, CheckRatesRQ, PreBookingRS, 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, Core.EventType.CheckRates.ToString(), "Credentials Not Found", String.Empty, "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
            catch (Exception ex)
            {
                // Even after an unexpected error, a response object is still built from whatever
                // supplier text was received, so the caller gets a serialized Fail result rather
                // than nothing where parsing allows.
                CheckRates = CheckRatesRS(PreBookingRS, CheckRatesRequest);
                Audit.Add(traceid, Core.EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
            return CheckRates;
        }

        /// <summary>
        /// This Method Is Used To Generate Request For Supplier PreBooking
        /// </summary>
        /// <param name="CheckRequest">CheckRatesRequest class</param>
        /// <returns>Serialized CheckRates request</returns>
        private String GetCheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            StringBuilder checkRatesRQ = new StringBuilder();
            List<string> ratekey = new List<string>();
            for (int i = 0; i <= CheckRequest.Rooms.Length - 1; i++)
            {
                // Groups requested rooms by rate key. Segment i of RoomTypeCode, split on ^,
                // belongs to room i; the text before its first pipe with $ turned back into pipes
                // is the rate key. Each entry is that key followed by ^ and every room index using
                // it. Example: room keys A, A, B give 'A^0^1' and 'B^2'.
                if (!ratekey.Exists(r => r.Split('^')[0] == CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0].Replace("$", "|").Split('^')[0]))
                    ratekey.Add(CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0].Replace("$", "|") + "^" + i.ToString());
                else
                {
                    int index = 0;
                    foreach (string rate in ratekey)
                    {
                        if (rate.Split('^')[0] == CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0].Replace("$", "|").Split('^')[0])
                        {
                            ratekey[index] = ratekey[index] + "^" + i.ToString();
                            break;
                        }
                        index++;
                    }
                }
            }
            checkRatesRQ.Append("<checkRateRQ xmlns=\"http://www.hotelbeds.com/schemas/messages\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            checkRatesRQ.Append("<rooms>");
            // One room element is sent per distinct rate key, so rooms sharing a key are checked
            // once. The room count behind a shared key travels inside the key itself.
            for (int i = 0; i <= ratekey.Count - 1; i++)
            {
                checkRatesRQ.Append("<room rateKey=\"" + ratekey[i].Split('^')[0] + "\"/>");
            }
            checkRatesRQ.Append("</rooms>");
            checkRatesRQ.Append("</checkRateRQ>");
            return checkRatesRQ.ToString();
        }

        /// <summary>
        /// This Method Is Used To Generate PreBooking Response
        /// </summary>
        /// <param name="PreBookingRS">Serialized Supplier PreBookingResponse</param>
        /// <returns>Serialized PreBookingResponse</returns>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            string checkRatesRS = string.Empty;
            try
            {
                SerializeDeserialize<CheckRateRS> serialize = new SerializeDeserialize<CheckRateRS>();
                CheckRateRS Result = serialize.DeserializeData(PreBookingRS);
                ConversionRate = 1;
                // The conversion rate comes from the currency of the checked hotel. It stays 1
                // when the response has no hotel, in which case Status remains Fail.
                if (Result?.Hotel != null && CheckRatesRequest.GeneralInfo.RequestedCurrency.ToUpper() != Result.Hotel.Currency.ToUpper())
                    ConversionRate = CheckRatesRequest.CurrencyConversion.Where(x => x.FromCurrency == Result.Hotel.Currency.ToUpper()).FirstOrDefault().CurrentConversionFactor;
                var preBook = new CheckRatesRS();
                preBook.TraceId = traceid;
                preBook.Status = "Fail";
                int roomnumber = 0;
                List<CommonCancelPolicy> cancelpolicylist = new List<CommonCancelPolicy>();
                RoomsType rm = new RoomsType();
                decimal totalOfferPricePerR = 0;
                CancelPenaltiesType penalty = new CancelPenaltiesType();
                if (Result?.Hotel != null)
                {
                    #region Validate PreBooked Room
                    try
                    {
                        // The room list cached by Price is read back. The request's RoomTypeCode
                        // must equal one cached code exactly, including the appended SourceId and
                        // encoded index. If none matches, TotalAmount stays empty and Status is
                        // Fail.
                        var hotelRoomSearch = Audit.FetchHotelXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.HotelBeds.ToString(),"");
                        var getHotelRoom = Common.Deserialize<HotelRoomRS>(hotelRoomSearch);
                        //get hotelrooms response based on traceId and encrypted rateKey of HB as cache data and match the room code with current prebooking roomcodes   
                        for (int rtroom = 0; rtroom <= getHotelRoom.RoomTypes.Count() - 1; rtroom++)
                        {
                            if (CheckRatesRequest.Accommodation.RoomTypeCode == getHotelRoom.RoomTypes[rtroom].RoomTypeCode)
                            {
                                foreach (Room room in Result.Hotel.Rooms.Room)
                                {
                                    foreach (Rate rate in room.Rates.Rate)
                                    {
                                        // Price is summed over every rate in the supplier's
                                        // check-rates response with the same per-room rule as
                                        // search, then converted once into TotalAmount.
                                        rm.TotalPrice += Math.Round((rate.SellingRate != null ? (Convert.ToDecimal(rate.SellingRate) > Convert.ToDecimal(rate.Net) ? Convert.ToDecimal(rate.SellingRate) : Convert.ToDecimal(rate.Net)) : (Convert.ToDecimal(rate.Net) / Convert.ToInt16(rate.Rooms))), 2);
                                        #region cancelAndCommonCancel
                                        if (rate.CancellationPolicies != null && rate.CancellationPolicies.CancellationPolicy != null)
                                        {
                                            int countCanelation = 0;
                                            #region CommonCancels           
                                            foreach (CancellationPolicy policy in rate.CancellationPolicies.CancellationPolicy)
                                            {
                                                #region commonCancelCode
                                                CommonCancelPolicy commonCancelPolicy = new CommonCancelPolicy();
                                                // Policy records are built as in GetRoomTypes: the
                                                // amount is divided by the rate's Rooms count, and
                                                // the start is shifted by the request agent's
                                                // prepayment deadline but never before today.
                                                commonCancelPolicy.Amount = Math.Round(Convert.ToDecimal(policy.Amount.Replace(",", ".")) / Convert.ToInt16(rate.Rooms) * ConversionRate, 2);
                                                commonCancelPolicy.End = CheckRatesRequest.StayDateRange.Start.AddDays(-CheckRatesRequest.Agent.PrePaymentDeadline);
                                                commonCancelPolicy.Start = Convert.ToDateTime(policy.From).AddDays(-CheckRatesRequest.Agent.PrePaymentDeadline).Date >= DateTime.Now.Date ? Convert.ToDateTime(policy.From).AddDays(-CheckRatesRequest.Agent.PrePaymentDeadline) : DateTime.Now.Date;
                                                commonCancelPolicy.Room = roomnumber.ToString();
                                                cancelpolicylist.Add(commonCancelPolicy);
                                                #endregion

                                                List<CancelPenaltyType> lstPenalties = new List<CancelPenaltyType>();
                                                CancelPenaltyType penalties = new CancelPenaltyType();
                                                penalties.AmountPercent = new AmountPercentType();
                                                penalties.AmountPercent.BasisType = AmountPercentTypeBasisType.FlatValue;
                                                if (countCanelation == 0)
                                                {
                                                    totalOfferPricePerR += Math.Round(Convert.ToDecimal(policy.Amount.Replace(",", ".")) * ConversionRate, 2);
                                                    penalties.AmountPercent.Amount = totalOfferPricePerR;
                                                    countCanelation++;
                                                }
                                                DateTime policyFromDate = Convert.ToDateTime(policy.From);
                                                DateTime searchStartDate = CheckRatesRequest.StayDateRange.Start;
                                                CancelPolicy.getCancelPolicyDeadLine(ref penalties, CheckRatesRequest.Agent, policyFromDate, (searchStartDate < policyFromDate ? policyFromDate : searchStartDate), traceid, "HotelBeds", ref lstPenalties);
                                                penalty.CancelPenalties = lstPenalties.ToArray();
                                            }
                                            #endregion
                                        }
                                        else
                                        {
                                            CommonCancelPolicy commonCancelPolicy = new CommonCancelPolicy();
                                            commonCancelPolicy.Amount = Math.Round(((rate.Net != null ? Convert.ToDecimal(rate.Net) : Convert.ToDecimal(rate.SellingRate)) / Convert.ToInt16(rate.Rooms)) * ConversionRate, 2);
                                            // This branch reads stay dates from _searchRequest,
                                            // not from the check-rates request. It needs an
                                            // earlier Search or Price call on this same instance.
                                            commonCancelPolicy.End = _searchRequest.Request.StayDateRange.Start;
                                            commonCancelPolicy.Start = DateTime.Now;
                                            commonCancelPolicy.Room = roomnumber.ToString();
                                            cancelpolicylist.Add(commonCancelPolicy);
                                            CancelPolicy.getDefaultCancelPolicy(ref penalty, _searchRequest.Request.StayDateRange.End);
                                        }
                                        #endregion
                                    }
                                    penalty.CancelPenalties = penalty.CancelPenalties.ToArray();
                                    preBook.CancelPolicies = penalty;
                                }
                                preBook.TotalAmount = Math.Round(rm.TotalPrice * ConversionRate, 2).ToString();
                                break;
                            }
                        }

                        // Success means a cached room code matched and a total was computed. The
                        // supplier's own status is not consulted.
                        preBook.Status = String.IsNullOrEmpty(preBook.TotalAmount) ? "Fail" : "Success";
                        // The cached room list is written back after its UTF-16 XML declaration is
                        // stripped from the serialized text.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.HotelBeds.ToString(), Common.Serialize<HotelRoomRS>(getHotelRoom).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""), "");
                    }
                    catch (Exception ex)
                    {
                        // Any failure during validation puts the exception message into Status,
                        // which the serialized response then carries to the caller.
                        preBook.Status = ex.Message;
                        Audit.Add(traceid, Core.EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "Restel", false, string.Empty, String.Empty, 0, 0);
                    }
                    #endregion
                }

                checkRatesRS = Common.Serialize<CheckRatesRS>(preBook);
            }
            catch (Exception ex)
            {
                checkRatesRS = ex.Message;
                Audit.Add(traceid, Core.EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
            return checkRatesRS;
        }
        #endregion

        #region Book Method
        /// <summary>
        /// To Book Hotel With Supplier
        /// </summary>
        /// <param name="BookRequest">BookRequest object</param>
        /// <returns>Serialized BookResponse object</returns>
        public string Book(HotelBookRQ BookRequest)
        {
            traceid = BookRequest.TraceId;
            bool bookingStatus = false;
            string bookResponse = string.Empty;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string bookRQ = string.Empty, bookRS = string.Empty;
                try
                {
                    bookRQ = GetBookingRQ(BookRequest);
                    Audit.SaveXml("HB/Booking/RQ_" + traceid, bookRQ, "");
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, Core.EventType.BookHotel.ToString(), "HotelBeds:- error while generating book request: Exception- " + ex.Message, "", "", false);
                }
                string ActionURL = "https://api.hotelbeds.com/hotel-api/1.0/bookings";
                // The supplier is called only when the IsBookingLive setting is exactly 1.
                // Otherwise the else path logs an interaction failure, bookRS stays empty and an
                // empty string is returned.
                if (Convert.ToString(ConfigurationManager.AppSettings["IsBookingLive"]) == "1" && GetSupplierRS(bookRQ, ActionURL, ref bookRS))
                {
                    try
                    {
                        bookResponse = GetBookingRS(bookRS, BookRequest, ref bookingStatus);
                        Audit.Add(traceid, Core.EventType.BookHotel.ToString(), "successfull supplier interation", String.Empty, "HotelBeds", true, bookRQ, bookRS, 0, 0);
                        // Stores the supplier request and response alongside the serialized
                        // booking request and parsed result, keyed by file booking id and trace
                        // id. The booking status flag comes from GetBookingRS.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "HotelBeds", BookRequest.Agent.UserName, bookingStatus.ToString(), bookRQ, bookRS, Common.Serialize<HotelBookRQ>(BookRequest), bookResponse, "HotelBeds");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, Core.EventType.BookHotel.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "HotelBeds", false, bookRQ, String.Empty, 0, 0);
                        Audit.HotelBookingLog(traceid, Core.EventType.BookHotel.ToString(), "exception while parsing booking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + bookRQ, "HotelBeds", false);
                    }
                }
                else
                {
                    Audit.Add(traceid, Core.EventType.BookHotel.ToString(), "exception while supplier booking interation", String.Empty, "HotelBeds", false, bookRQ, bookRS, 0, 0);
                    Audit.HotelBookingLog(traceid, Core.EventType.BookHotel.ToString(), "exception while supplier booking interation", "Request:-" + bookRQ + " Response:-" + bookRS, "HotelBeds", false);
                }
                // The raw response is saved whether or not the call succeeded, including a
                // serialized error or an empty string.
                Audit.SaveXml("HB/Booking/RS_" + traceid, bookRS, "");
            }
            else
                Audit.HotelBookingLog(traceid, Core.EventType.BookHotel.ToString(), "Credentials Not Found", "", "HotelBeds", false);

            return bookResponse;
        }

        /// <summary>
        /// This Method Is Used To Generate Request For Supplier Booking
        /// </summary>
        /// <param name="BookRequest">BookRequest class</param>
        /// <returns>Serialized BookRequest</returns>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            StringBuilder BookRQ = new StringBuilder();
            BookRQ.Append("<bookingRQ xmlns='http://www.hotelbeds.com/schemas/messages' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>");
            // The booking holder is the first adult of the first room. Names are passed through
            // SecurityElement.Escape so quotes and angle brackets cannot break the single-quoted
            // attributes.
            BookRQ.Append("<holder name='" + SecurityElement.Escape(BookRequest.Rooms[0].Adults[0].FirstName) + "' surname='" + SecurityElement.Escape(BookRequest.Rooms[0].Adults[0].LastName) + "'/>");
            // clientReference uses only the part of FileBookingId before the first comma.
            BookRQ.Append("<clientReference>" + BookRequest.FileBookingId.Split(',')[0] + "</clientReference>");
            if (BookRequest.Remarks != "")
                BookRQ.Append("<remark>"+ SecurityElement.Escape(BookRequest.Remarks) +"</remark>");
            #region Rooms
            BookRQ.Append("<rooms>");
            if (BookRequest.Rooms.Count() > 0)
            {
                List<string> ratekey = new List<string>();
                for (int i = 0; i <= BookRequest.Rooms.Length - 1; i++)
                {
                    // Same grouping as GetCheckRatesRQ: each entry is a rate key followed by the
                    // indexes of the rooms booked under it, so paxes land under the right key.
                    if (!ratekey.Exists(r => r.Split('^')[0] == BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0].Replace("$", "|").Split('^')[0]))
                        ratekey.Add(BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0].Replace("$", "|") + "^" + i.ToString());
                    else
                    {
                        int index = 0;
                        foreach (string rate in ratekey)
                        {
                            if (rate.Split('^')[0] == BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0].Replace("$", "|").Split('^')[0])
                            {
                                ratekey[index] = ratekey[index] + "^" + i.ToString();
                                break;
                            }
                            index++;
                        }
                    }
                }
                for (int i = 0; i <= ratekey.Count - 1; i++)
                {
                    BookRQ.Append("<room rateKey='" + ratekey[i].Split('^')[0] + "'>");
                    #region Pax
                    BookRQ.Append("<paxes>");
                    int roomid = 1;
                    // Segment 0 of each entry is the rate key and is skipped. Each later segment
                    // is a room index whose adults, then children, are written with a roomId
                    // counting from 1 within that key. Example: 'A^0^1' writes room 0's guests as
                    // roomId 1 and room 1's as roomId 2.
                    for (int j = 0; j <= ratekey[i].Split('^').Length - 1; j++)
                    {
                        if (j != 0)
                        {
                            int roomnumber = Convert.ToInt16(ratekey[i].Split('^')[j]);
                            for (int h = 0; h <= BookRequest.Rooms[roomnumber].Adults.Length - 1; h++)
                            {
                                BookRQ.Append("<pax roomId='" + roomid.ToString() + "' type='AD' name='" + SecurityElement.Escape(BookRequest.Rooms[roomnumber].Adults[h].FirstName) + "' surname='" + SecurityElement.Escape(BookRequest.Rooms[roomnumber].Adults[h].LastName) + "'/>");
                            }
                            if (BookRequest.Rooms[roomnumber].Childs != null && BookRequest.Rooms[roomnumber].Childs.Length != 0)
                            {
                                for (int h = 0; h <= BookRequest.Rooms[roomnumber].Childs.Length - 1; h++)
                                {
                                    BookRQ.Append("<pax roomId='" + roomid.ToString() + "' type='CH' name='" + SecurityElement.Escape(BookRequest.Rooms[roomnumber].Childs[h].FirstName) + "' surname='" + SecurityElement.Escape(BookRequest.Rooms[roomnumber].Childs[h].LastName) + "'/>");
                                }
                            }
                            roomid++;
                        }
                    }
                    BookRQ.Append("</paxes>");
                    #endregion
                    BookRQ.Append("</room>");
                }
            }
            BookRQ.Append("</rooms>");
            #endregion
            BookRQ.Append("</bookingRQ>");
            return BookRQ.ToString();
        }

        /// <summary>
        /// This Method Is Used To Generate Booking Response
        /// </summary>
        /// <param name="BookingRS">Serialized Supplier BookingResponse</param>
        /// <returns>Serialized BookingResponse</returns>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string bookRS = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                // An empty response leaves the document empty and bookingNode null. A Fail result
                // carrying only FileBookingId is then returned.
                if (!string.IsNullOrEmpty(BookingRS))
                    doc.LoadXml(BookingRS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("xmlns=\"http://www.hotelbeds.com/schemas/messages\"", "").Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace("schemaLocation=\"http://www.hotelbeds.com/schemas/messages\"", ""));
                HotelBookRS bookingResponse = new HotelBookRS();
                XmlNode bookingNode = doc.SelectSingleNode("bookingRS/booking");
                bookingResponse.FileBookingId = BookingRQ.FileBookingId;

                bookingResponse.Status = "Fail";
                if (bookingNode != null)
                {
                    try
                    {
                        ConversionRate = 1;
                        if (BookingRQ.GeneralInfo.RequestedCurrency.ToUpper() != bookingNode.Attributes["currency"].Value.ToUpper())
                            ConversionRate = BookingRQ.CurrencyConversion.Where(x => x.FromCurrency == bookingNode.Attributes["currency"].Value.ToUpper()).FirstOrDefault().CurrentConversionFactor;
                        bookingResponse.SupplierRef = bookingNode.Attributes["reference"].Value;
                        // Only the status CONFIRMED, in any case, sets the status flag and
                        // Success. The supplier reference is stored before this check, so it is
                        // kept for unconfirmed bookings too.
                        if (bookingNode.Attributes["status"].Value.ToUpper() == "CONFIRMED")
                        {
                            status = true;
                            bookingResponse.Status = "Success";
                        }
                        else
                            bookingResponse.Status = "Fail";
                        try
                        {
                            CancelPenaltiesType penalty = new CancelPenaltiesType();
                            var Cancelpolicy = bookingNode.SelectNodes("hotel/rooms/room/rates/rate/cancellationPolicies/cancellationPolicy");

                            #region CommonCancels
                            List<CommonCancelPolicy> cancelpolicylist = new List<CommonCancelPolicy>();
                            if (Cancelpolicy != null && Cancelpolicy.Count > 0)
                            {
                                List<CancelPenaltyType> lstPenalties = new List<CancelPenaltyType>();
                                foreach (XmlNode policy in Cancelpolicy)
                                {
                                    CommonCancelPolicy commonCancelPolicy = new CommonCancelPolicy();
                                    commonCancelPolicy.Amount = Math.Round(Convert.ToDecimal(policy.Attributes["amount"].InnerText.Replace(",", ".")) * ConversionRate, 2);
                                    commonCancelPolicy.End = _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                    // Every record is tagged room 0. The end and the start shift
                                    // use the agent and stay start held in _searchRequest, so this
                                    // also needs an earlier Search or Price on this instance.
                                    commonCancelPolicy.Start = Convert.ToDateTime(policy.Attributes["from"].Value).AddDays(-_searchRequest.Agent.PrePaymentDeadline).Date >= DateTime.Now.Date ? Convert.ToDateTime(policy.Attributes["from"].Value).AddDays(-_searchRequest.Agent.PrePaymentDeadline) : DateTime.Now.Date;
                                    commonCancelPolicy.Room = "0";
                                    cancelpolicylist.Add(commonCancelPolicy);

                                    CancelPenaltyType penaltes = new CancelPenaltyType();
                                    penaltes.AmountPercent = new AmountPercentType();
                                    penaltes.AmountPercent.BasisType = AmountPercentTypeBasisType.FlatValue;
                                    penaltes.AmountPercent.Amount = Math.Round(Convert.ToDecimal(policy.Attributes["amount"].InnerText.Replace(",", ".")) * ConversionRate, 2);
                                    DateTime policyFromDate = Convert.ToDateTime(policy.Attributes["from"].Value);
                                    DateTime searchStartDate = BookingRQ.StayDateRange.Start;
                                    CancelPolicy.getCancelPolicyDeadLine(ref penaltes, BookingRQ.Agent, policyFromDate, (searchStartDate < policyFromDate ? policyFromDate : searchStartDate), traceid, "HotelBeds", ref lstPenalties);
                                }
                                penalty.CancelPenalties = lstPenalties.ToArray();
                            }
                            else
                            {
                                CommonCancelPolicy commonCancelPolicy = new CommonCancelPolicy();
                                // Without supplier policies, a charge of 100 starting now is
                                // recorded, so the check below treats the booking as
                                // non-refundable.
                                commonCancelPolicy.Amount = 100;
                                commonCancelPolicy.End = _searchRequest.Request.StayDateRange.Start;
                                commonCancelPolicy.Start = DateTime.Now;
                                commonCancelPolicy.Room = "0";
                                cancelpolicylist.Add(commonCancelPolicy);
                                CancelPolicy.getDefaultCancelPolicy(ref penalty, BookingRQ.StayDateRange.End);
                            }
                            List<CommonCancelPolicy> totalNonrefundablePolicy = cancelpolicylist.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                            List<CancelPenaltyType> policylist = new List<CancelPenaltyType>();
                            List<string> DateList = new List<string>();
                            for (int i = 0; i < cancelpolicylist.Count(); i++)
                            {
                                string date = cancelpolicylist[i].Start.Date.ToString() + "_" + cancelpolicylist[i].End.Date.ToString();
                                DateList.Add(date);
                            }
                            if (totalNonrefundablePolicy.Count == 0)
                            {
                                List<DateTime> CancellationDeadLine = cancelpolicylist.OrderBy(i => i.Start).Select(o => o.Start).Distinct().ToList();
                                if (CancellationDeadLine[0].Date > DateTime.Now.Date)
                                {
                                    CancelPenaltyType penalt = new CancelPenaltyType();
                                    AmountPercentType amountPer = new AmountPercentType();
                                    amountPer.Amount = 0;
                                    amountPer.BasisType = AmountPercentTypeBasisType.FlatValue;
                                    penalt.AmountPercent = amountPer;
                                    penalt.Start = DateTime.Now.Date;
                                    penalt.End = CancellationDeadLine[0].Date.AddDays(-1);
                                    policylist.Add(penalt);
                                }
                            }
                            DateList = DateList.Distinct().ToList();
                            for (int i = 0; i < DateList.Count(); i++)
                            {
                                List<CommonCancelPolicy> pollist = cancelpolicylist.Where(o => o.Start.Date <= Convert.ToDateTime(DateList[i].Split('_')[0]).Date && o.End.Date >= Convert.ToDateTime(DateList[i].Split('_')[1]).Date).ToList();
                                // Same window rule as GetRoomTypes: a window is charged only when
                                // the number of covering records equals the booked room count, and
                                // the charge is their sum.
                                if (BookingRQ.Rooms.Length == pollist.Count())
                                {
                                    CancelPenaltyType penalt = new CancelPenaltyType();
                                    AmountPercentType amountPer = new AmountPercentType();
                                    amountPer.Amount = pollist.Sum(o => o.Amount);
                                    amountPer.BasisType = AmountPercentTypeBasisType.FlatValue;
                                    penalt.AmountPercent = amountPer;
                                    penalt.Start = Convert.ToDateTime(DateList[i].Split('_')[0]).Date;
                                    penalt.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;
                                    policylist.Add(penalt);
                                }
                            }
                            policylist = policylist.Distinct().OrderBy(o => o.Start).ToList();
                            for (int i = 0; i < policylist.Count(); i++)
                            {
                                if (totalNonrefundablePolicy.Count > 0 && policylist.Count() == 1)
                                {
                                    CancelPenaltyType penalt = new CancelPenaltyType();
                                    AmountPercentType amountPer = new AmountPercentType();
                                    amountPer.Amount = policylist[0].AmountPercent.Amount;
                                    amountPer.BasisType = AmountPercentTypeBasisType.FlatValue;
                                    penalt.AmountPercent = amountPer;
                                    penalt.Start = DateTime.Now.Date;
                                    penalt.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;
                                    policylist.Clear();
                                    policylist.Add(penalt);
                                }
                            }
                            CancelPenaltiesType cancelpolicy = new CancelPenaltiesType();
                            if (policylist != null && policylist.Count > 0)
                            {
                                policylist = policylist.Where(o => o.AmountPercent.Amount != 0).ToList();
                                cancelpolicy.CancelPenalties = policylist.ToArray();
                            }
                            else
                                CancelPolicy.getDefaultCancelPolicy(ref cancelpolicy, _searchRequest.Request.StayDateRange.End);
                            // Only nonzero penalties are kept. Any error in this block is logged,
                            // and the response then goes out without cancellation policies.
                            bookingResponse.CancelPolicies = cancelpolicy;
                            #endregion
                            
                        }
                        catch (Exception ex)
                        {
                            Audit.HotelBookingLog(traceid, Core.EventType.BookHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false);
                        }
                        try
                        {
                            var roomDetails = bookingNode.SelectNodes("hotel/rooms/room");
                            foreach (XmlNode roomTypeData in roomDetails)
                            {
                                foreach (XmlNode info in roomTypeData.SelectNodes("rates/rate"))
                                {
                                    // Every rate's non-empty rateComments text is appended to
                                    // ImportantInfo, each followed by <br/>.
                                    if (info.Attributes["rateComments"] != null && info.Attributes["rateComments"].Value != "")
                                        bookingResponse.ImportantInfo += info.Attributes["rateComments"].Value + "<br/>";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Audit.HotelBookingLog(traceid, Core.EventType.BookHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, Core.EventType.BookHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false);
                    }
                }
                bookRS = Common.Serialize<HotelBookRS>(bookingResponse);
            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, Core.EventType.BookHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false);
            }
            return bookRS;
        }
        #endregion

        #region Cancel Booking

        /// <summary>
        /// This Method Is Used To Cancel Booking From Supplier
        /// </summary>
        /// <param name="CancelRequest">Cancel request holding the Supplier reference</param>
        /// <returns>Serialized CancelResponse</returns>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string cancelRS = string.Empty;
            string cancelResponse = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    // An empty body and a URL containing cancellationFlag make GetSupplierRS send
                    // a DELETE for the supplier reference. On failure the literal text No
                    // Reference Found! is returned instead of a serialized response.
                    if (GetSupplierRS(string.Empty, "https://api.hotelbeds.com/hotel-api/1.0/bookings/" + CancelRequest.SupplierRef + "?cancellationFlag=CANCELLATION", ref cancelResponse))
                    {
                        try
                        {
                            Audit.SaveXml("HB/Cancel/RS_"+traceid, cancelResponse,"");
                            XmlDocument cancelDoc = new XmlDocument();
                            cancelDoc.LoadXml(cancelResponse.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("xmlns=\"http://www.hotelbeds.com/schemas/messages\"", "").Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace("schemaLocation=\"http://www.hotelbeds.com/schemas/messages\"", ""));
                            HotelCancelRQRS cancelRes = new HotelCancelRQRS();
                            XmlNode cancelNode = cancelDoc.SelectSingleNode("bookingCancellationRS");
                            if (cancelNode != null)
                            {
                                cancelRes.CancelId = cancelNode.SelectSingleNode("booking/@reference").Value;
                                // A status of cancelled, in any case, becomes Confirmed. Any other
                                // status is passed through unchanged.
                                cancelRes.CancelStatus = cancelNode.SelectSingleNode("booking/@status").Value.ToLower() == "cancelled" ? "Confirmed" : cancelNode.SelectSingleNode("booking/@status").Value;
                            }
                            cancelRS = Common.Serialize<HotelCancelRQRS>(cancelRes);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, Core.EventType.CancelHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
                        }
                    }
                    else
                        return "No Reference Found!";
                }
                else
                    Audit.Add(traceid, Core.EventType.CancelHotel.ToString(), "Credentials Not Found", "", "HotelBeds", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                cancelRS = ex.Message;
                Audit.Add(traceid, Core.EventType.CancelHotel.ToString(), ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
            return cancelRS;
        }
        #endregion

        #region Supporting Methods
        /// <summary>
        /// This Method Is Used To Get Rate Comment Details By Code
        /// </summary>
        /// <param name="code">Serialized RateCommentDetail Code</param>
        /// <returns>RateComment Details</returns>
        private string GetRateCommentDetail(string code)
        {
            string rateCommentDetails = string.Empty;
            try
            {
                string request = string.Empty;
                // Fetches up to 100 rate comments for the code as of the check-in date. Inner
                // texts are joined with <br/>, and any failure returns the literal text No
                // RateCommentDetails Found!.
                if (GetSupplierRS(string.Empty, "https://api.hotelbeds.com/hotel-content-api/1.0/types/ratecommentdetails?code=" + code + "&fields=all&date=" + _searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd") + "&language=ENG&from=1&to=100", ref request))
                {
                    XmlDocument rateComments = new XmlDocument();
                    rateComments.LoadXml(request);
                    foreach (XmlNode rateComment in rateComments.GetElementsByTagName("rateComment"))
                    {
                        rateCommentDetails += rateComment.InnerText + "<br/>";
                    }
                    return rateCommentDetails;
                }
                else
                    return "No RateCommentDetails Found!";
            }
            catch
            {
                return "No RateCommentDetails Found!";
            }
        }
        /// <summary>
        /// This Method Is Used To Communicate With Supplier
        /// </summary>
        /// <param name="pRequest">Serialized Supplier Request</param>
        /// <returns>Serialized Supplier Response as string</returns>
        private bool GetSupplierRS(string pRequest, string HotelActionURL, ref string pSearchRS)
        {
            // The default host in the URL is replaced by the HotelbedsApiUrl setting when present.
            // Because the parameter shadows the static field, only this call's copy changes.
            HotelActionURL = HotelActionURL.Replace("https://api.hotelbeds.com", ConfigurationManager.AppSettings["HotelbedsApiUrl"] ?? "https://api.hotelbeds.com");
            HttpWebRequest HttpWReq = (HttpWebRequest)WebRequest.Create(HotelActionURL);
            HttpWReq.Headers.Add("Accept-Encoding", "gzip, deflate");

            #region build Signature

            string signature = string.Empty;
            using (var sha256 = SHA256.Create())
            {
                // The signature is the SHA-256 hash of API key, secret and current Unix seconds,
                // rendered as hex with the dashes removed. The integer division truncates, so
                // 12,999 elapsed milliseconds count as 12 seconds.
                long utc = (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds / 1000;
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(_userName + _password + utc));
                signature = BitConverter.ToString(hash).Replace("-", "");
            }

            #endregion

            HttpWReq.Headers.Add("X-Signature", signature);
            HttpWReq.Headers.Add("Api-Key", _userName);
            // HTTP 1.0 without keep-alive, so each call opens and closes its own connection.
            HttpWReq.ProtocolVersion = HttpVersion.Version10;
            HttpWReq.KeepAlive = false;
            try
            {
                HttpWReq.ContentType = "application/xml";
                HttpWReq.Accept = "application/xml";
                // A non-empty body is POSTed as UTF-8 with an explicit length. An empty body means
                // GET, or DELETE when the URL contains cancellationflag in any case, which is how
                // cancellation is requested.
                if (pRequest != "")
                {
                    HttpWReq.Method = "POST";
                    byte[] SearchRequestByte = Encoding.UTF8.GetBytes(pRequest);
                    HttpWReq.ContentLength = SearchRequestByte.Length;
                    using (Stream Output = HttpWReq.GetRequestStream())
                    {
                        Output.Write(SearchRequestByte, 0, SearchRequestByte.Length);
                        Output.Flush();
                        Output.Close();
                    }
                }
                else
                {
                    if (HotelActionURL.ToLower().Contains("cancellationflag"))
                        HttpWReq.Method = "DELETE";
                    else
                        HttpWReq.Method = "GET";
                }
                using (HttpWebResponse HttpWResp = (HttpWebResponse)HttpWReq.GetResponse())
                {
                    StreamReader stmRdr;
                    // The body is decompressed only when the response declares gzip content
                    // encoding, matching the Accept-Encoding header sent.
                    if (HttpWResp.Headers.Get("Content-Encoding") != null && HttpWResp.Headers.Get("Content-Encoding").ToLower() == "gzip")
                        stmRdr = new StreamReader(new GZipStream(HttpWResp.GetResponseStream(), CompressionMode.Decompress));
                    else
                        stmRdr = new StreamReader(HttpWResp.GetResponseStream());
                    // The XML declaration and both namespace declarations are stripped here.
                    // schemaLocation is not, which is why the parsing methods strip it again
                    // before loading.
                    pSearchRS = stmRdr.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("xmlns=\"http://www.hotelbeds.com/schemas/messages\"", "").Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
                    // A response with zero hotels counts as failure, so callers log and cache it
                    // instead of parsing an empty result.
                    if (pSearchRS.Contains("<hotels total=\"0\"/>"))
                        return false;
                }
            }
            catch (WebException wex)
            {
                // With no HTTP response the exception message becomes the serialized error.
                // Otherwise the supplier's error body is read and serialized, so callers always
                // get text describing the failure.
                WebResponse myResponse = wex.Response;
                if (myResponse == null)
                {
                    pSearchRS = Audit.SerializeError(wex.Message, traceid);
                    return false;
                }
                Stream streamResponse = myResponse.GetResponseStream();
                using (StreamReader errorReader = new StreamReader(streamResponse))
                    pSearchRS = errorReader.ReadToEnd();
                pSearchRS = Audit.SerializeError(pSearchRS,traceid);
                return false;
            }
            catch (Exception ex)
            {
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This Method Is Used To Get Credentials
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string users = string.Empty;
            // Credentials are looked up with the literal key HBS. The users value it fills is
            // discarded.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref users, traceid, "HBS", true);
        }

        /// <summary>
        /// This Method Is Used To Get Options
        /// </summary>
        /// <param name="total">Original Amount</param>
        /// <param name="Cancelpolicy">Serializse Cancellation Policies</param>
        /// <returns>Encoded total, currency and cancellation date</returns>
        private string GetInfo(string total, string currency, XmlNodeList Cancelpolicy)
        {
            // Builds total|currency|date and encodes it with EncryptDecryptData.Encode. The date
            // is the first policy's from value rebuilt from characters 0-3, 5-6 and 8-9 as
            // yyyy-MM-dd, or today when there is no policy.
            string PolicyIdx = total + "|" + currency;
            if (Cancelpolicy != null && Cancelpolicy.Count > 0)
                PolicyIdx += "|" + Convert.ToDateTime(Cancelpolicy[0].Attributes["from"].InnerText.Substring(0, 4) + "-" + Cancelpolicy[0].Attributes["from"].InnerText.Substring(5, 2) + "-" + Cancelpolicy[0].Attributes["from"].InnerText.Substring(8, 2)).ToString("yyyy-MM-dd");
            else
                PolicyIdx += "|" + DateTime.Now.ToString("yyyy-MM-dd");
            return EncryptDecryptData.Encode(PolicyIdx);
        }

        private string GetInfo(string total, string currency, CancellationPolicies Cancelpolicy)
        {
            // Same as the XML overload but reads the typed policy list; a non-null list must hold
            // at least one entry.
            string PolicyIdx = total + "|" + currency;
            if (Cancelpolicy.CancellationPolicy != null)
                PolicyIdx += "|" + Convert.ToDateTime(Cancelpolicy.CancellationPolicy[0].From.Substring(0, 4) + "-" + Cancelpolicy.CancellationPolicy[0].From.Substring(5, 2) + "-" + Cancelpolicy.CancellationPolicy[0].From.Substring(8, 2)).ToString("yyyy-MM-dd");
            else
                PolicyIdx += "|" + DateTime.Now.ToString("yyyy-MM-dd");
            return EncryptDecryptData.Encode(PolicyIdx);
        }

        private string EncryptInfo(string total, string currency, DateTime dateTime)
        {
            // Unlike GetInfo, the date is supplied by the caller. GetRoomTypes passes the
            // free-cancellation date or today for non-refundable rates.
            string PolicyIdx = total + "|" + currency + "|"+ dateTime.ToString("yyyy-MM-dd");
            return EncryptDecryptData.Encode(PolicyIdx);
        }

        /// <summary>
        /// This Method Is Used To Get Room Combination
        /// </summary>
        /// <param name="Rooms">Requested Rooms</param>
        /// <param name="listconcepts">Xml List Of Rooms </param>
        /// <param name="rooms">index no of room</param>
        /// <param name="roomnumber">to group n rooms</param>
        /// <returns>Index of available room combinations</returns>
        private int GetLastRateIndex(RoomStayCandidatesType[] Rooms, XmlNodeList listconcepts, int rooms, int roomnumber)
        {
            // Returns the highest usable index into the rates matching Rooms[roomnumber]'s
            // occupancy in room node number rooms. That is the match count minus 1, or 0 when none
            // match or the request has no room at that position. Example: 3 matches give 2 and 0
            // matches give 0, so a loop from 0 to the result inclusive always runs at least once.
            if (Rooms.Count() > roomnumber)
                return (listconcepts.Item(rooms).SelectNodes("rates/rate[@adults='" + Rooms[roomnumber].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[roomnumber].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[roomnumber].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']").Count == 0 ? 1 : listconcepts.Item(rooms).SelectNodes("rates/rate[@adults='" + Rooms[roomnumber].GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "' and @children='" + (Rooms[roomnumber].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault() != null ? Rooms[roomnumber].GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count : "0") + "']").Count) - 1;
            else
                return 0;
        }
        #endregion

        #region Hotelbeds Content API

        /// <summary>
        /// This Method Gets CityHotelCode List for gtCityId
        /// </summary>
        /// <param name="gtCityId">gtCityId to get hotelbed city code</param>
        /// <returns>hotelbed city hotel code list </returns>
        private List<string> GetCityHotelCodes(int gtCityId)
        {
            List<string> _hbCityHotelCodes = null;
            string _cacheKey = "GTHBCityHotelCodes_" + gtCityId;
            try
            {
                // City hotel codes are cached per GTCityId in WCFCache, so repeated searches for a
                // city skip the database query.
                if (WCFCache.Current[_cacheKey] != null)
                {
                    _hbCityHotelCodes = (List<string>)WCFCache.Current[_cacheKey];
                }
                // An empty cached list counts as a miss and triggers a fresh query.
                if (_hbCityHotelCodes == null || !_hbCityHotelCodes.Any())
                {
                    string query = "SELECT RTRIM(LTRIM([HotelBeds])) AS HotelBeds FROM HotelInfo(NOLOCK) WHERE GTCityId = @GTCityId AND [HotelBeds] IS NOT NULL";
                    DataSet dsData = Dal.GetDatByDataSet(Dal.CommandType.Text, query, new List<SqlParameter> { new SqlParameter("@GTCityId", gtCityId) });
                    if (dsData != null && dsData.Tables.Count > 0)
                    {
                        _hbCityHotelCodes = new List<string>();
                        foreach (DataRow drData in dsData.Tables[0].Rows)
                        {
                            if (drData["HotelBeds"] != DBNull.Value)
                            {
                                // Outer commas are trimmed and multi-code values are split without
                                // trimming the parts. Example: ',101,102,' adds 101 and 102. Blank
                                // parts may remain, and GetSearchRQ skips them.
                                string hbCode = drData["HotelBeds"].ToString().Trim(',');
                                if (!string.IsNullOrWhiteSpace(hbCode))
                                {
                                    if (hbCode.Contains(','))
                                    {
                                        _hbCityHotelCodes.AddRange(hbCode.Split(',').ToList());
                                    }
                                    else
                                    {
                                        _hbCityHotelCodes.Add(hbCode);
                                    }
                                }
                                    
                            }
                        }
                        // The list is cached whenever the query returned a table, even if it is
                        // empty. A later call then queries again because of the empty-list check.
                        WCFCache.Current[_cacheKey] = _hbCityHotelCodes;
                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, Core.EventType.SearchHotel.ToString(), "error while getting city hotel codes: Exception - " + ex.Message, ex.ToString(), "HotelBeds", false, string.Empty, String.Empty, 0, 0);
            }
            // Returns null when the query threw or returned no table, which GetSearchRQ turns into
            // a request-building exception.
            return _hbCityHotelCodes;
        }
        #endregion
    }
}
