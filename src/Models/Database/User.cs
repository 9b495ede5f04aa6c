/*
 * Maps one row of the SQLite user table with sqlite-net. A row holds login fields, a profile, and
 * per-period time windows and glucose limits, with ConfigUnit naming the unit those limits are in.
 * LowGlucose and HighGlucose are ignored computed views onto the overall range. ConvertLimits
 * rewrites every limit into a target unit through UnitConverter and then sets ConfigUnit, so the
 * limits and their unit change together. It changes only the object in memory, so saving the
 * object afterwards stores the converted values.
 */
using SQLite;
using TalvoDor.SmartGlyc.BasicUtlis;

namespace TalvoDor.SmartGlyc.Models.Database
{
    [Table("user")]
    public class User
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign Id on insert, so a new User has Id 0 until it is
        /// inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement, Indexed]
        [Column("id")]
        public int Id { get; set; }
        [Column("create_at")]
        public string CreateAt { get; set; }
        /// <summary>
        /// IsAdmin is a stored bool, separate from the Role string on the Authorize User class.
        /// </summary>
        [Column("is_admin")]
        public bool IsAdmin { get; set; }
        [Column("username")]
        public string Username { get; set; }
        [Column("password")]
        public string Password { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("birth_date")]
        public string BirthDate { get; set; }
        [Column("email")]
        public string Email { get; set; }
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
        [Column("date_format")]
        public string DateFormat { get; set; }
        /// <summary>
        /// The limits in each period use the unit named by ConfigUnit. ConvertLimits rewrites all
        /// sixteen limit columns, the meal, night and over-range ones, in one call.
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
        /// The night window has the same four-column layout as the meal periods. Nothing here
        /// checks the end time against the start.
        /// </summary>
        [Column("night_start_time")]
        public string NightStartTime { get; set; }
        [Column("night_end_time")]
        public string NightEndTime { get; set; }
        [Column("night_min_limit")]
        public double NightMinLimit { get; set; }
        [Column("night_max_limit")]
        public double NightMaxLimit { get; set; }
        [Column("over_range_min_limit")]
        public double OverRangeMinLimit { get; set; }
        [Column("over_range_max_limit")]
        public double OverRangeMaxLimit { get; set; }
        /// <summary>
        /// The user's overall range, read from the over-range limits.
        /// </summary>
        [Ignore]
        public double LowGlucose => OverRangeMinLimit;
        /// <summary>
        /// [Ignore] keeps HighGlucose out of the table. Like LowGlucose, it reads the current
        /// over-range limit, so after ConvertLimits both report the converted value.
        /// </summary>
        [Ignore]
        public double HighGlucose => OverRangeMaxLimit;
        [Column("config_unit")]
        public string ConfigUnit { get; set; }
        /// <summary>
        /// ConfigPast is a second string stored next to ConfigUnit, and ConvertLimits leaves it
        /// unchanged.
        /// </summary>
        [Column("config_past")]
        public string ConfigPast { get; set; }

        /// <summary>
        /// Expresses the stored limits in the given unit, so that they compare with readings
        /// converted to it.
        /// </summary>
        public void ConvertLimits(string unit)
        {
            // C passes the target unit first and the current ConfigUnit second to
            // UnitConverter.Converter for each value. The local function reads ConfigUnit on every
            // call, so it sees the old unit for all sixteen conversions because ConfigUnit changes
            // only after them.
            double C(double value) => UnitConverter.Converter(unit, ConfigUnit, value);
            BreakfastBeforeMinLimit = C(BreakfastBeforeMinLimit);
            BreakfastBeforeMaxLimit = C(BreakfastBeforeMaxLimit);
            BreakfastAfterMinLimit = C(BreakfastAfterMinLimit);
            BreakfastAfterMaxLimit = C(BreakfastAfterMaxLimit);
            LunchBeforeMinLimit = C(LunchBeforeMinLimit);
            LunchBeforeMaxLimit = C(LunchBeforeMaxLimit);
            LunchAfterMinLimit = C(LunchAfterMinLimit);
            LunchAfterMaxLimit = C(LunchAfterMaxLimit);
            DinnerBeforeMinLimit = C(DinnerBeforeMinLimit);
            DinnerBeforeMaxLimit = C(DinnerBeforeMaxLimit);
            DinnerAfterMinLimit = C(DinnerAfterMinLimit);
            DinnerAfterMaxLimit = C(DinnerAfterMaxLimit);
            NightMinLimit = C(NightMinLimit);
            NightMaxLimit = C(NightMaxLimit);
            // The over-range pair is converted too, and it is what LowGlucose and HighGlucose
            // return.
            OverRangeMinLimit = C(OverRangeMinLimit);
            OverRangeMaxLimit = C(OverRangeMaxLimit);
            // ConfigUnit must be set last. Moving this line above the conversions would make C
            // pass the target unit as both arguments, so the limits would no longer be converted
            // from their stored unit.
            ConfigUnit = unit;
        }
    }
}
