namespace TalvoDor.SmartGlyc.BasicUtlis
{
    public static class ConfigParser
    {
        /// <summary>
        /// Page width and height in points for a paper setting such as "A4_PORTRAIT" or "80MM_ROLL".
        /// </summary>
        public static (decimal[] size, string name) ParsePaper(string paper)
        {
            string name = (paper ?? "A4").Split("_")[0].ToUpperInvariant();
            decimal[] size = name == "80MM" ? new[] { 226.77M, 841.89M } : new[] { 595.28M, 841.89M };
            return (size, name);
        }
    }
}
