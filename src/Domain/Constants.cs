using Domain.DatabaseModels;
using Domain.DTOs;
using Domain.Helpers;
using log4net;
using Morpho.MorphoAccess.Maci;
using SQLite;
using System.Configuration;

namespace Domain
{
    /// <summary>
    /// Process-wide state held in static members. Fields without an initializer stay null (false
    /// for TERMINAL_CONNECTED) until some code assigns them.
    /// </summary>
    public static class Constants
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(Constants));

        /// <summary>
        /// Secret shared with the backend for the AES encryption of identifiers and credentials.
        /// </summary>
        public const string EncryptionKey = "Garvirel-IntegrationTool-AES-Key";

        /// <summary>
        /// Base address of the backend services, ending in '/'.
        /// </summary>
        public static string URL = ConfigurationManager.AppSettings["BackendServicesURL"];

        /// <summary>
        /// The terminal connected to when no other is named.
        /// </summary>
        public static ConnectionDTO DEFAULT_CONNECTION_PARAMS = new ConnectionDTO
        {
            NetworkAddress = ConfigurationManager.AppSettings["TerminalAddress"],
            NetworkPort = ConfigurationManager.AppSettings["TerminalPort"]
        };

        public static bool TERMINAL_CONNECTED;
        public static Terminal TerminalConnection;
        public static IConfigProxy ConfigProxy;
        public static DeviceModel DEVICE_DETAILS;
        public static SyncParamsDTO DEVICE_SYNC_DETAILS;
        public static SQLiteAsyncConnection LocalDatabase;
        public static string DatabaseEncryptionKey;
        /// <summary>
        /// This is one shared instance, so a change made through any reference is seen by every
        /// later reader of the default filter.
        /// </summary>
        public static LocalLogFilterCriteria DEFAULT_FILTER = new LocalLogFilterCriteria();

        // Default values of the time logs made from the terminals' logs
        public const int visit_type_id = 1;
        public const int supplier_id = 1;
        public const int user_type_id = 1;
        public const int trade_id = 1;
    }
}
