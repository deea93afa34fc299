using System;
using System.Linq;

namespace HotelBookingEngine
{
    /// <summary>
    /// Maps the suppliers' board names to the engine's master board bases
    /// </summary>
    public static class MapHotelBoardBasis
    {
        #region Variables
        private static readonly string[] MasterBoardBasis = { "ROOM ONLY", "BED AND BREAKFAST", "HALF BOARD", "FULL BOARD", "ALL INCLUSIVE" };
        #endregion

        /// <summary>
        /// To get the master board basis of a board name
        /// </summary>
        /// <returns>The master board basis it starts with, else the name in upper case</returns>
        public static string GetMappedBoardBasis(string boardName)
        {
            string name = boardName.ToUpper().Replace("&", "AND").Trim();
            return MasterBoardBasis.FirstOrDefault(m => name.StartsWith(m)) ?? name;
        }

        /// <summary>
        /// To say whether a name is a master board basis
        /// </summary>
        public static bool IsMasterBoardBasis(string boardBasis)
        {
            return MasterBoardBasis.Contains(boardBasis);
        }
    }
}
