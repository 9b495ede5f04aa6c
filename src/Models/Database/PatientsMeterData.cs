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
        /// <summary>
        /// The meter that sent the reading (mobile API).
        /// </summary>
        [Column("device_id")]
        public string? DeviceId { get; set; }
        /// <summary>
        /// The reading's time in Unix milliseconds, read from and written to Year through Minute in
        /// server local time.
        /// </summary>
        [Ignore]
        public long ReadingTimestamp
        {
            get => new DateTimeOffset(new DateTime(Year, Month, Day, Houre, Minute, 0)).ToUnixTimeMilliseconds();
            set
            {
                var t = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
                (Year, Month, Day, Houre, Minute) = (t.Year, t.Month, t.Day, t.Hour, t.Minute);
            }
        }
        [Ignore]
        public string ReadingDateTimeString => new DateTime(Year, Month, Day, Houre, Minute, 0).ToString("yyyy-MM-dd HH:mm");
        /// <summary>
        /// Patient as text, "" when unset; nullable so that requests may leave it out.
        /// </summary>
        [Ignore]
        public string? PatientId
        {
            get => Patient == 0 ? "" : Patient.ToString();
            set => Patient = int.TryParse(value, out int patient) ? patient : 0;
        }
    }
}
