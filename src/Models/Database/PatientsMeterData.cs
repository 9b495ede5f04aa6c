using SQLite;

namespace TalvoDor.SmartGlyc.Models.Database
{
    /// <summary>
    /// One row per meter reading, linked to a patient through the Patient column rather than a
    /// declared foreign key.
    /// </summary>
    [Table("patients_meter_data")]
    public class PatientsMeterData
    {
        [PrimaryKey, AutoIncrement, Indexed]
        [Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Patient holds a patients.id value; SQLite-net enforces no relation, so orphaned readings
        /// remain possible.
        /// </summary>
        [Column("patient")]
        public int Patient { get; set; }
        [Column("count")]
        public int Count { get; set; }
        [Column("year")]
        public int Year { get; set; }
        [Column("month")]
        public int Month { get; set; }
        [Column("day")]
        public int Day { get; set; }
        /// <summary>
        /// The reading time is split into separate integer fields, so sorting by time needs all of
        /// year, month, day, hour and minute in that order.
        /// </summary>
        [Column("houre")]
        public int Houre { get; set; }
        [Column("minute")]
        public int Minute { get; set; }
        /// <summary>
        /// Value is stored as text, so numeric comparisons or averages must parse it first.
        /// </summary>
        [Column("value")]
        public string Value { get; set; }
        [Column("unit")]
        public string Unit { get; set; }
        [Column("note")]
        public string Note { get; set; }
    }
}
