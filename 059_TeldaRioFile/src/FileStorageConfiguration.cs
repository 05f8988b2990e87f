namespace TeldaRio.File
{
    /// <summary>
    /// Settings for the file provider; both paths come from the serialized configuration string.
    /// </summary>
    public class FileStorageConfiguration
    {
        //The path to the direcory used to store the file.
        public string BaseDirectory { get; set; }
        //The base Url in case we want to expose this the interwebs. Needs to be configured trough IIS.
        public string BaseUrl { get; set; }
    }
}
