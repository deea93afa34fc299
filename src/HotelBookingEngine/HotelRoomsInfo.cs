using System;
using System.Collections.Generic;
using System.Linq;

namespace HotelBookingEngine
{
    /// <summary>
    /// Describes the rooms of a combination
    /// </summary>
    public static class HotelRoomsInfo
    {
        /// <summary>
        /// To give one display text for the room names (or boards) of a combination, e.g. "2 x DOUBLE, SUITE"
        /// </summary>
        public static string GetHotelRoomInfo(List<string> names)
        {
            return String.Join(", ", names.GroupBy(n => n).Select(g => (g.Count() > 1 ? g.Count() + " x " : "") + g.Key));
        }
    }
}
