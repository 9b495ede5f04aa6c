namespace TalvoDor.SmartGlyc.BasicUtlis
{
    /// <summary>
    /// Fixed service settings: the system_config row in use and the export folder.
    /// </summary>
    public static class ServiceConfig
    {
        public const int SYS_CONFIG_ID = 1;

        // Appended by the export to the current directory.
        public static string documentPath => "/" + Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "documents")).Name + "/";
    }
}
