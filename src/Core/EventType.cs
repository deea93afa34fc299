namespace Core
{
    /// <summary>
    /// The steps of a booking that the engine records through Audit
    /// </summary>
    public enum EventType
    {
        SearchHotel,
        GetRoom,
        CheckRates,
        BookHotel,
        CancelHotel
    }
}
