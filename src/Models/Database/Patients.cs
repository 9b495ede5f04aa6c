/*
 * Maps one row of the SQLite patients table through sqlite-net attributes, with each property
 * bound to a named column. A row holds a patient's profile and two integer-and-timestamp pairs.
 * For each meal period it also holds a start time, an end time, and a lower and upper glucose
 * limit, followed by a night period, an overall range and the unit those limits are in. Times are
 * stored as strings and limits as doubles, so any code that compares times must parse them first.
 */
using SQLite;

namespace TalvoDor.SmartGlyc.Models.Database
{
    [Table("patients")]
    public class Patients
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign Id on insert, so a new object has Id 0 until insertion
        /// assigns it.
        /// </summary>
        [PrimaryKey, AutoIncrement, Indexed]
        [Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Create and Modifica are integers stored beside the CreateAt and ModificaAt strings. This
        /// class fixes no format for those strings, so every writer must use the same one.
        /// </summary>
        [Column("create")]
        public int Create { get; set; }
        [Column("create_at")]
        public string CreateAt { get; set; }
        [Column("modifica")]
        public int Modifica { get; set; }
        [Column("modifica_at")]
        public string ModificaAt { get; set; }
        /// <summary>
        /// Column names such as "case" and "create" are SQL keywords, so any hand-written SQL
        /// against this table must quote them.
        /// </summary>
        [Column("case")]
        public string Case { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("birth_date")]
        public string BirthDate { get; set; }
        [Column("email")]
        public string Email { get; set; }
        /// <summary>
        /// Height and Weight carry no unit column of their own here.
        /// </summary>
        [Column("height")]
        public double Height { get; set; }
        [Column("weight")]
        public double Weight { get; set; }
        /// <summary>
        /// IsDiabetic is stored as a string, not a bool, so the values it can hold are whatever
        /// writers put in.
        /// </summary>
        [Column("is_diabetic")]
        public string IsDiabetic { get; set; }
        [Column("exercise_minutes")]
        public int ExerciseMinutes { get; set; }
        [Column("measurement_times")]
        public int MeasurementTimes { get; set; }
        /// <summary>
        /// This per-patient DateFormat is separate from the DateFormat column in SystemConfig.
        /// </summary>
        [Column("date_format")]
        public string DateFormat { get; set; }
        /// <summary>
        /// Each meal period has four columns: start time, end time, minimum limit and maximum
        /// limit. The database User class keeps the same columns and converts them together with
        /// ConfigUnit in ConvertLimits. This class has no such method, so any conversion must
        /// update the limits and ConfigUnit together.
        /// </summary>
        [Column("breakfast_before_start_time")]
        public string BreakfastBeforeStartTime { get; set; }
        [Column("breakfast_before_end_time")]
        public string BreakfastBeforeEndTime { get; set; }
        [Column("breakfast_before_min_limit")]
        public double BreakfastBeforeMinLimit { get; set; }
        [Column("breakfast_before_max_limit")]
        public double BreakfastBeforeMaxLimit { get; set; }
        [Column("breakfast_after_start_time")]
        public string BreakfastAfterStartTime { get; set; }
        [Column("breakfast_after_end_time")]
        public string BreakfastAfterEndTime { get; set; }
        [Column("breakfast_after_min_limit")]
        public double BreakfastAfterMinLimit { get; set; }
        [Column("breakfast_after_max_limit")]
        public double BreakfastAfterMaxLimit { get; set; }
        [Column("lunch_before_start_time")]
        public string LunchBeforeStartTime { get; set; }
        [Column("lunch_before_end_time")]
        public string LunchBeforeEndTime { get; set; }
        [Column("lunch_before_min_limit")]
        public double LunchBeforeMinLimit { get; set; }
        [Column("lunch_before_max_limit")]
        public double LunchBeforeMaxLimit { get; set; }
        [Column("lunch_after_start_time")]
        public string LunchAfterStartTime { get; set; }
        [Column("lunch_after_end_time")]
        public string LunchAfterEndTime { get; set; }
        [Column("lunch_after_min_limit")]
        public double LunchAfterMinLimit { get; set; }
        [Column("lunch_after_max_limit")]
        public double LunchAfterMaxLimit { get; set; }
        [Column("dinner_before_start_time")]
        public string DinnerBeforeStartTime { get; set; }
        [Column("dinner_before_end_time")]
        public string DinnerBeforeEndTime { get; set; }
        [Column("dinner_before_min_limit")]
        public double DinnerBeforeMinLimit { get; set; }
        [Column("dinner_before_max_limit")]
        public double DinnerBeforeMaxLimit { get; set; }
        [Column("dinner_after_start_time")]
        public string DinnerAfterStartTime { get; set; }
        [Column("dinner_after_end_time")]
        public string DinnerAfterEndTime { get; set; }
        [Column("dinner_after_min_limit")]
        public double DinnerAfterMinLimit { get; set; }
        [Column("dinner_after_max_limit")]
        public double DinnerAfterMaxLimit { get; set; }
        /// <summary>
        /// The night period uses the same start, end, minimum and maximum layout as the meal
        /// periods. Nothing here checks the end time against the start, so a window that crosses
        /// midnight is stored as given.
        /// </summary>
        [Column("night_start_time")]
        public string NightStartTime { get; set; }
        [Column("night_end_time")]
        public string NightEndTime { get; set; }
        [Column("night_min_limit")]
        public double NightMinLimit { get; set; }
        [Column("night_max_limit")]
        public double NightMaxLimit { get; set; }
        /// <summary>
        /// This pair forms one overall range; in the database User class the same pair backs
        /// LowGlucose and HighGlucose.
        /// </summary>
        [Column("over_range_min_limit")]
        public double OverRangeMinLimit { get; set; }
        [Column("over_range_max_limit")]
        public double OverRangeMaxLimit { get; set; }
        /// <summary>
        /// ConfigUnit names the unit of every limit column above. BloodGlucoseAvg below is in the
        /// system unit, which need not be the same as ConfigUnit.
        /// </summary>
        [Column("config_unit")]
        public string ConfigUnit { get; set; }
        /// <summary>
        /// The average of the patient's readings in the system unit, stored by the mobile API's SaveBulkData.
        /// </summary>
        [Column("blood_glucose_avg")]
        public double BloodGlucoseAvg { get; set; }
    }
}
