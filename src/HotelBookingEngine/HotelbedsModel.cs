/*
 * Maps the Hotelbeds hotel, room and rate xml onto classes for XmlSerializer, from hotel down
 * through rooms and rates to cancellation policies and offers. The attributes give each xml name
 * in lower camel case, so renaming a property leaves the xml mapping intact while changing an
 * attribute string breaks reading. Every number and date is kept as a string, so an attribute
 * missing from the xml leaves null rather than failing.
 */
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// A hotel of the Hotelbeds availability and checkrates answers, read with the messages namespace stripped
    /// </summary>
    [XmlRoot("hotel")]
    public class Hotel
    {
        [XmlAttribute("currency")]
        public string Currency { get; set; }
        [XmlElement("rooms")]
        public HotelRooms Rooms { get; set; }
    }

    public class HotelRooms
    {
        /// <summary>
        /// XmlElement on an array reads each repeated element straight under its parent, e.g.
        /// &lt;rooms&gt;&lt;room/&gt;&lt;room/&gt;&lt;/rooms&gt; gives two entries with no extra
        /// wrapper.
        /// </summary>
        [XmlElement("room")]
        public Room[] Room { get; set; }
    }

    public class Room
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlElement("rates")]
        public RoomRates Rates { get; set; }
    }

    public class RoomRates
    {
        [XmlElement("rate")]
        public Rate[] Rate { get; set; }
    }

    /// <summary>
    /// One priced option of a room; Name and Currency are not in the rate xml, so a rate read alone
    /// knows neither its room nor its currency until they are copied in.
    /// </summary>
    public class Rate
    {
        /// <summary>
        /// The room's name, copied from the room by the adapter
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }
        /// <summary>
        /// The hotel's currency, copied from the hotel by the adapter
        /// </summary>
        [XmlIgnore]
        public string Currency { get; set; }
        [XmlAttribute("rateKey")]
        public string RateKey { get; set; }
        [XmlAttribute("rateClass")]
        public string RateClass { get; set; }
        [XmlAttribute("rateType")]
        public string RateType { get; set; }
        [XmlAttribute("net")]
        public string Net { get; set; }
        [XmlAttribute("sellingRate")]
        public string SellingRate { get; set; }
        [XmlAttribute("allotment")]
        public string Allotment { get; set; }
        [XmlAttribute("paymentType")]
        public string PaymentType { get; set; }
        [XmlAttribute("packaging")]
        public string Packaging { get; set; }
        [XmlAttribute("boardCode")]
        public string BoardCode { get; set; }
        [XmlAttribute("boardName")]
        public string BoardName { get; set; }
        [XmlAttribute("rooms")]
        public string Rooms { get; set; }
        [XmlAttribute("adults")]
        public string Adults { get; set; }
        [XmlAttribute("children")]
        public string Children { get; set; }
        [XmlAttribute("childrenAges")]
        public string ChildrenAges { get; set; }
        /// <summary>
        /// Read as text, so amount and from must be parsed before any arithmetic or date
        /// comparison.
        /// </summary>
        [XmlElement("cancellationPolicies")]
        public CancellationPolicies CancellationPolicies { get; set; }
        [XmlElement("offers")]
        public Offers Offers { get; set; }
    }

    public class CancellationPolicies
    {
        [XmlElement("cancellationPolicy")]
        public CancellationPolicy[] CancellationPolicy { get; set; }
    }

    public class CancellationPolicy
    {
        [XmlAttribute("amount")]
        public string Amount { get; set; }
        [XmlAttribute("from")]
        public string From { get; set; }
    }

    public class Offers
    {
        [XmlElement("offer")]
        public Offer[] Offer { get; set; }
    }

    public class Offer
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("amount")]
        public string Amount { get; set; }
    }

    /// <summary>
    /// The Hotelbeds checkrates answer
    /// </summary>
    [XmlRoot("checkRateRS")]
    public class CheckRateRS
    {
        /// <summary>
        /// The checkrates answer reuses the Hotel class, so its rooms and rates read the same way
        /// as availability's.
        /// </summary>
        [XmlElement("hotel")]
        public Hotel Hotel { get; set; }
    }
}
