using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Core
{
    /// <summary>
    /// Runs the engine's commands on SQL Server, through the connection string HotelBookingEngine of the config file
    /// </summary>
    public static class Dal
    {
        /// <summary>
        /// What the command text holds
        /// </summary>
        public enum CommandType
        {
            Text
        }

        /// <summary>
        /// To run a command and fill a DataSet with what it returns
        /// </summary>
        /// <returns>The filled DataSet, or null when the command fails</returns>
        public static DataSet GetDatByDataSet(CommandType commandType, string commandText, List<SqlParameter> parameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["HotelBookingEngine"]?.ConnectionString))
                using (SqlCommand command = new SqlCommand(commandText, connection))
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.AddRange(parameters.ToArray());
                    DataSet dataSet = new DataSet();
                    new SqlDataAdapter(command).Fill(dataSet);
                    return dataSet;
                }
            }
            catch (Exception ex)
            {
                Audit.Add(String.Empty, "Dal", ex.Message, ex.ToString(), String.Empty, false, commandText, String.Empty, 0, 0);
                return null;
            }
        }
    }
}
