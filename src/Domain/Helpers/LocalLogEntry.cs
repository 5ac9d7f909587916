/*
 * Copies a terminal log entry's date, action, status and user id fields as plain strings. Nothing
 * is parsed, so Date stays in the terminal's own text form.
 */
using Morpho.MorphoAccess.Maci;

namespace Domain.Helpers
{
    /// <summary>
    /// A terminal's log entry.
    /// </summary>
    public class LocalLogEntry
    {
        /// <summary>
        /// FromMaciLogEntry never sets Id, so entries built that way leave it null.
        /// </summary>
        public string Id { get; set; }
        public string Date { get; set; }
        public string Action { get; set; }
        public string Status { get; set; }
        public string UserId { get; set; }

        public static LocalLogEntry FromMaciLogEntry(ILogEntry logEntry)
        {
            return new LocalLogEntry
            {
                Date = logEntry.GetFieldValue("date"),
                Action = logEntry.GetFieldValue("action"),
                Status = logEntry.GetFieldValue("status"),
                UserId = logEntry.GetFieldValue("user_id")
            };
        }
    }
}
