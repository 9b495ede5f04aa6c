/*
 * Maps one row of the system_config table, holding a language, date format and unit keyed to a
 * user id.
 */
using SQLite;

namespace TalvoDor.SmartGlyc.Models.Database
{
    [Table("system_config")]
    public class SystemConfig
    {
        [PrimaryKey, AutoIncrement, Indexed]
        [Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// This property is the lowercase name user, unlike the others, and code must use that
        /// exact name.
        /// </summary>
        [Column("user")]
        public int user { get; set; }
        [Column("language")]
        public string Language { get; set; }
        [Column("date_format")]
        public string DateFormat { get; set; }
        [Column("unit")]
        public string Unit { get; set; }
    }
}
