namespace TalvoDor.SmartGlyc.BasicUtlis
{
    /// <summary>
    /// Writes to the program's log (set by Program), or to the console before it is set.
    /// </summary>
    public static class LogManager
    {
        public static ILogger? Logger { get; set; }

        public static void Error(string message)
        {
            if (Logger != null)
            {
                Logger.LogError("{Message}", message);
            }
            else
            {
                Console.Error.WriteLine(message);
            }
        }
    }
}
