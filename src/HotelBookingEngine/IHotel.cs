namespace HotelBookingEngine
{
    /// <summary>
    /// The jobs that the engine asks of each hotel supplier
    /// </summary>
    public interface IHotel
    {
        void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response);
        void Search_Filter(ref HotelSearchRS response);
        string Price(HotelSearchRQ pSearchRequest, string HotelId);
        string CheckRates(CheckRatesRQ CheckRatesRequest);
        string Book(HotelBookRQ BookRequest);
        string CancelBookingRQRS(HotelCancelRQRS CancelRequest);
    }

    /// <summary>
    /// The engine's hotel suppliers
    /// </summary>
    public enum HotelSource
    {
        HotelBeds = 1
    }
}
