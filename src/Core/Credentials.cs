using HotelBookingEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Finds an agent's account with a supplier
    /// </summary>
    public static class Credentials
    {
        /// <summary>
        /// To get the user and password of the agent's mapping for a supplier
        /// </summary>
        /// <param name="users">set to the mapping's user</param>
        /// <param name="isPasswordRequired">a mapping without a password counts only when false</param>
        /// <returns>true when the mappings hold one for the supplier code</returns>
        public static bool getCredentials(List<AgentSupplierMapping> mappings, ref string userName, ref string password, ref string users, string traceId, string supplierCode, bool isPasswordRequired)
        {
            AgentSupplierMapping mapping = mappings?.FirstOrDefault(m => m.SupplierCode == supplierCode && (!isPasswordRequired || !String.IsNullOrEmpty(m.Password)));
            if (mapping == null)
                return false;
            userName = mapping.UserName;
            password = mapping.Password;
            users = mapping.UserName;
            return true;
        }
    }
}
