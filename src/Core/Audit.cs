using System;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace Core
{
    /// <summary>
    /// Records what the engine does, and keeps the supplier xml of a trace, as files under the folder named by the AuditPath setting
    /// </summary>
    public static class Audit
    {
        #region Variables
        private static readonly object logLock = new object();
        #endregion

        #region Public Methods
        /// <summary>
        /// To record one supplier interaction in the log
        /// </summary>
        public static void Add(string traceId, string eventType, string message, string detail, string supplier, bool success, string request, string response, int supplierCount, int parseCount)
        {
            WriteLog("Audit", traceId, eventType, supplier, success.ToString(), message, detail, "SupplierCount:" + supplierCount + " ParseCount:" + parseCount, "Request:" + request, "Response:" + response);
        }

        /// <summary>
        /// To record one step of a booking in the log
        /// </summary>
        public static void HotelBookingLog(string traceId, string eventType, string message, string detail, string supplier, bool success)
        {
            WriteLog("Booking", traceId, eventType, supplier, success.ToString(), message, detail);
        }

        /// <summary>
        /// To record a booking made with the supplier
        /// </summary>
        public static void InsertBookingDetail(string fileBookingId, string traceId, string supplier, string userName, string status, string supplierRQ, string supplierRS, string bookRQ, string bookRS, string source)
        {
            WriteLog("BookingDetail", traceId, fileBookingId, supplier, status, userName, source, "SupplierRQ:" + supplierRQ, "SupplierRS:" + supplierRS, "BookRQ:" + bookRQ, "BookRS:" + bookRS);
        }

        /// <summary>
        /// To keep an xml under its key
        /// </summary>
        public static void SaveXml(string key, string xml, string folder)
        {
            try
            {
                string path = GetPath(key, folder);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, xml ?? String.Empty);
            }
            catch (Exception ex)
            {
                WriteLog("Audit", String.Empty, "SaveXml", String.Empty, false.ToString(), ex.Message, key);
            }
        }

        /// <summary>
        /// To get back the xml kept under a key
        /// </summary>
        /// <returns>The xml, or String.Empty when nothing is kept</returns>
        public static string FetchHotelXml(string key, string folder)
        {
            string path = GetPath(key, folder);
            return File.Exists(path) ? File.ReadAllText(path) : String.Empty;
        }

        /// <summary>
        /// To give an error as serialized xml
        /// </summary>
        public static string SerializeError(string message, string traceId)
        {
            return new XElement("Error", new XElement("TraceId", traceId), new XElement("Message", message)).ToString(SaveOptions.DisableFormatting);
        }
        #endregion

        #region Supporting Methods
        /// <summary>
        /// This Method Gives The Folder Of The Audit Files
        /// </summary>
        private static string GetRoot()
        {
            return ConfigurationManager.AppSettings["AuditPath"] ?? Path.Combine(AppContext.BaseDirectory, "Audit");
        }

        private static string GetPath(string key, string folder)
        {
            return Path.Combine(GetRoot(), folder ?? String.Empty, key + ".xml");
        }

        private static void WriteLog(string log, params string[] values)
        {
            lock (logLock)
            {
                Directory.CreateDirectory(GetRoot());
                File.AppendAllText(Path.Combine(GetRoot(), log + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + String.Join("\t", values) + Environment.NewLine);
            }
        }
        #endregion
    }
}
