/*
 * Maps the patients table onto properties by column name. Each meal window (breakfast, lunch and
 * dinner, each before and after) and the night window has four fields: a start and an end time
 * kept as strings, and a minimum and a maximum limit kept as doubles. A final minimum and maximum
 * over-range pair has no times. The class holds no logic; callers read and compare these values
 * themselves.
 */
using SQLite;

namespace TalvoDor.SmartGlyc.Models.Database
{
    /// <summary>
    /// The patients row as the printable export reads it: text id, the one stored name and the meal windows and limits.
    /// </summary>
    [Table("patients")]
    public class UserData
    {
        /// <summary>
        /// No PrimaryKey attribute is set here, so this mapping names no key column; the id is read
        /// as text.
        /// </summary>
        [Column("id")]
        public string Id { get; set; } = null!;
        /// <summary>
        /// A full name built from FirstName and LastName shows only the stored name, because
        /// FirstName is not mapped and stays empty.
        /// </summary>
        [Column("name")]
        public string LastName { get; set; } = null!;
        /// <summary>
        /// Patients keep one name, held in LastName; nothing is stored here.
        /// </summary>
        [Ignore]
        public string FirstName { get; set; } = "";
        /// <summary>
        /// Window times stay as the stored strings; nothing in this class checks their format, or
        /// that a start comes before its end.
        /// </summary>
        [Column("breakfast_before_start_time")]
        public string BreakfastBeforeStartTime { get; set; } = null!;
        [Column("breakfast_before_end_time")]
        public string BreakfastBeforeEndTime { get; set; } = null!;
        /// <summary>
        /// Limits carry no unit of their own in this class; whoever reads them must know which unit
        /// the row was saved in.
        /// </summary>
        [Column("breakfast_before_min_limit")]
        public double BreakfastBeforeMinLimit { get; set; }
        [Column("breakfast_before_max_limit")]
        public double BreakfastBeforeMaxLimit { get; set; }
        [Column("breakfast_after_start_time")]
        public string BreakfastAfterStartTime { get; set; } = null!;
        [Column("breakfast_after_end_time")]
        public string BreakfastAfterEndTime { get; set; } = null!;
        [Column("breakfast_after_min_limit")]
        public double BreakfastAfterMinLimit { get; set; }
        [Column("breakfast_after_max_limit")]
        public double BreakfastAfterMaxLimit { get; set; }
        [Column("lunch_before_start_time")]
        public string LunchBeforeStartTime { get; set; } = null!;
        [Column("lunch_before_end_time")]
        public string LunchBeforeEndTime { get; set; } = null!;
        [Column("lunch_before_min_limit")]
        public double LunchBeforeMinLimit { get; set; }
        [Column("lunch_before_max_limit")]
        public double LunchBeforeMaxLimit { get; set; }
        [Column("lunch_after_start_time")]
        public string LunchAfterStartTime { get; set; } = null!;
        [Column("lunch_after_end_time")]
        public string LunchAfterEndTime { get; set; } = null!;
        [Column("lunch_after_min_limit")]
        public double LunchAfterMinLimit { get; set; }
        [Column("lunch_after_max_limit")]
        public double LunchAfterMaxLimit { get; set; }
        [Column("dinner_before_start_time")]
        public string DinnerBeforeStartTime { get; set; } = null!;
        [Column("dinner_before_end_time")]
        public string DinnerBeforeEndTime { get; set; } = null!;
        [Column("dinner_before_min_limit")]
        public double DinnerBeforeMinLimit { get; set; }
        [Column("dinner_before_max_limit")]
        public double DinnerBeforeMaxLimit { get; set; }
        [Column("dinner_after_start_time")]
        public string DinnerAfterStartTime { get; set; } = null!;
        [Column("dinner_after_end_time")]
        public string DinnerAfterEndTime { get; set; } = null!;
        [Column("dinner_after_min_limit")]
        public double DinnerAfterMinLimit { get; set; }
        [Column("dinner_after_max_limit")]
        public double DinnerAfterMaxLimit { get; set; }
        /// <summary>
        /// Night has the same four fields as a meal window but no before and after split.
        /// </summary>
        [Column("night_start_time")]
        public string NightStartTime { get; set; } = null!;
        [Column("night_end_time")]
        public string NightEndTime { get; set; } = null!;
        [Column("night_min_limit")]
        public double NightMinLimit { get; set; }
        [Column("night_max_limit")]
        public double NightMaxLimit { get; set; }
        /// <summary>
        /// The over-range pair has no start or end time, unlike every window above it.
        /// </summary>
        [Column("over_range_min_limit")]
        public double OverRangeMinLimit { get; set; }
        [Column("over_range_max_limit")]
        public double OverRangeMaxLimit { get; set; }
    }
}
