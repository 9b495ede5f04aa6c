/*
 * Declares the full set of interface labels as abstract read-only string properties. Each language
 * class, such as ArabicStrings, must supply every one, and callers can read labels through this
 * base type without knowing which language is active. There is no state or behaviour here. Adding
 * a property forces every derived language class to add an override before it compiles, and
 * renaming one breaks every override that uses the old name.
 */
namespace TalvoDor.SmartGlyc.Language
{
    /// <summary>
    /// The class is abstract, so no instance exists without a concrete language. Only get accessors
    /// are declared, so labels cannot be set through this type.
    /// </summary>
    public abstract class BaseLanguageStrings
    {
        public abstract string AccountNumber { get; }
        public abstract string MedicalRecordNumber { get; }
        public abstract string TypesOfDiabetes { get; }
        public abstract string QueryDate { get; }
        public abstract string Name { get; }
        public abstract string Height { get; }
        public abstract string DailyMeasurements { get; }
        public abstract string Birthday { get; }
        public abstract string Weight { get; }
        public abstract string DailyExerciseTime { get; }
        public abstract string Age { get; }
        /// <summary>
        /// QueryRange and QueryDateTimeRange are two separate captions; a language class may word
        /// them differently even though both name a query range.
        /// </summary>
        public abstract string QueryRange { get; }
        public abstract string QueryDateTimeRange { get; }
        public abstract string Statistics { get; }
        public abstract string NumberOfDetections { get; }
        public abstract string AverageNumberOfTestsPerDay { get; }

        public abstract string AverageValue { get; }
        public abstract string StandardDeviation { get; }
        public abstract string A1C { get; }

        public abstract string BloodSugarDistribution { get; }
        public abstract string HighBloodSugarRatio { get; }
        public abstract string LowBloodSugarRatio { get; }
        public abstract string WithinTargetRange { get; }
        public abstract string BloodGlucoseTestDistribution { get; }

        public abstract string NormalBloodSugar { get; }
        public abstract string HighBloodSugar { get; }
        public abstract string LowBloodSugar { get; }

        public abstract string Number { get; }
        public abstract string DateTime { get; }
        public abstract string BloodSugarValue { get; }

        public abstract string Unit { get; }
        public abstract string Flag { get; }
        public abstract string Status { get; }
        public abstract string Note { get; }
        
        public abstract string CurrentPage { get; }
        public abstract string Page { get; }
        public abstract string Pages { get; }
        public abstract string TotalPage { get; }

        public abstract string Times { get; }
        public abstract string Minute { get; }

        /// <summary>
        /// The period labels keep the spelling Beforce in their names. Renaming one here means
        /// changing the matching override in every language class at the same time.
        /// </summary>
        public abstract string BreakfastBeforce { get; }
        public abstract string BreakfastAfter { get; }
        public abstract string LunchBeforce { get; }
        public abstract string LunchAfter { get; }
        public abstract string DinnerBeforce { get; }
        public abstract string DinnerAfter { get; }
        public abstract string SleepBeforce { get; }
        public abstract string NoFlag { get; }

        public abstract string AgeYear { get; }
        public abstract string AgeMonth { get; }
        public abstract string AgeDay { get; }

        /// <summary>
        /// These are six numbered diabetes-type labels. The digit in each name is the only thing
        /// tying a label to its position, so overrides must keep the same numbering.
        /// </summary>
        public abstract string DiabeticType0 { get; }
        public abstract string DiabeticType1 { get; }
        public abstract string DiabeticType2 { get; }
        public abstract string DiabeticType3 { get; }
        public abstract string DiabeticType4 { get; }
        public abstract string DiabeticType5 { get; }

        /// <summary>
        /// These are unit captions only. The numbers they sit beside are stored as plain doubles,
        /// for example Height and Weight in the database User and Patients classes.
        /// </summary>
        public abstract string HeightUnit { get; }
        public abstract string WeightUnit { get; }

        public abstract string Settings { get; }

        public abstract string Date { get; }
        public abstract string Time { get; }
        /// <summary>
        /// The HeaderCell_ prefix marks captions for table headers, keeping them apart from the
        /// other labels.
        /// </summary>
        public abstract string HeaderCell_Insulin { get; }
        public abstract string HeaderCell_Carb { get; }
        public abstract string HeaderCell_Device { get; }
        public abstract string GlicemicIndex { get; }
        public abstract string Period { get; }
    }
}
