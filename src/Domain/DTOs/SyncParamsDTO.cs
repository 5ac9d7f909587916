namespace Domain.DTOs
{
    /// <summary>
    /// The PC's Zumero sync credentials, as the backend hands them out.
    /// </summary>
    public class SyncParamsDTO
    {
        public string sync_un { get; set; }
        public string sync_pw { get; set; }
        public string sync_ws { get; set; }
        public string sync_dbfile { get; set; }
        public string Scheme { get; set; }
    }
}
