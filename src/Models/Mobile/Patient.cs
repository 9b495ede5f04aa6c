namespace TalvoDor.SmartGlyc.Models.Mobile
{
    /// <summary>
    /// A patients row as the mobile API names it; the columns map by name.
    /// </summary>
    public class Patient
    {
        public string Id { get; set; } = "";
        public string? Name { get; set; }
        /// <summary>
        /// The medical record number.
        /// </summary>
        public string? Case { get; set; }
    }
}
