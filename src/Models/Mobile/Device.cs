using SQLite;

namespace TalvoDor.SmartGlyc.Models.Mobile
{
    /// <summary>
    /// A meter and the patient whose readings it sends.
    /// </summary>
    [Table("devices")]
    public class Device
    {
        [PrimaryKey]
        [Column("id")]
        public string Id { get; set; } = "";
        [Column("patient")]
        public int Patient { get; set; }
    }
}
