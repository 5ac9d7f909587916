namespace Domain.DTOs.BiometricFormats
{
    /// <summary>
    /// A face template, as the terminal stores it.
    /// </summary>
    public class Face
    {
        public Face(string uri)
        {
            URI = uri;
        }

        public string URI { get; }
    }
}
