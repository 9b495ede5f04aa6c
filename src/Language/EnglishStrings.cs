/*
 * Supplies the English text for every report label. LanguageManager returns these strings when no
 * language has been set for the request, or when the language code does not start with zh, fr or
 * ar.
 */
namespace TalvoDor.SmartGlyc.Language
{
    public class EnglishStrings : BaseLanguageStrings
    {
        /// <summary>
        /// These labels name the patient's profile fields in report headers.
        /// </summary>
        public override string AccountNumber => "Account Number";
        public override string MedicalRecordNumber => "Medical Record Number";
        public override string TypesOfDiabetes => "Types of Diabetes";
        public override string QueryDate => "Query Date";
        public override string Name => "Name";
        public override string Height => "Height";
        public override string DailyMeasurements => "Daily Measurements";
        public override string Birthday => "Birthday";
        public override string Weight => "Weight";
        public override string DailyExerciseTime => "Daily Exercise Time";
        public override string Age => "Age";

        public override string QueryRange => "Query Range";
        public override string QueryDateTimeRange => "Query Date and Time Range";
        public override string Statistics => "Statistics";
        /// <summary>
        /// The reading count in the PDF's general table uses this label, which is "Tests" rather
        /// than "Detections".
        /// </summary>
        public override string NumberOfDetections => "Number of Tests";
        public override string AverageNumberOfTestsPerDay => "Average Tests per Day";
        public override string AverageValue => "Average Value";
        public override string StandardDeviation => "Standard Deviation";
        /// <summary>
        /// FormatterPatientMetricsPDF prints the estimated value with a "%" after this label.
        /// </summary>
        public override string A1C => "A1C";
        public override string BloodSugarDistribution => "Blood Glucose Distribution";
        public override string HighBloodSugarRatio => "High Blood Glucose Ratio";
        public override string LowBloodSugarRatio => "Low Blood Glucose Ratio";
        public override string WithinTargetRange => "Within Target Range";
        /// <summary>
        /// This label reads "Pie Chart" rather than a distribution title.
        /// </summary>
        public override string BloodGlucoseTestDistribution => "Pie Chart";
        public override string NormalBloodSugar => "Normal";
        public override string HighBloodSugar => "High";
        public override string LowBloodSugar => "Low";

        /// <summary>
        /// These six labels head the meter-data tables in the order number, date and time, value,
        /// unit, flag, status.
        /// </summary>
        public override string Number => "No.";
        public override string DateTime => "Date and Time";
        public override string BloodSugarValue => "Value";
        public override string Unit => "Unit";
        /// <summary>
        /// Flag heads the meal-slot column. Status heads the column that holds TooHigh or TooLow.
        /// </summary>
        public override string Flag => "Flag";
        public override string Status => "Status";
        public override string Note => "Note";

        /// <summary>
        /// CurrentPage and Page share the same text.
        /// </summary>
        public override string CurrentPage => "Page";
        public override string Page => "Page";
        public override string Pages => "Pages";
        public override string TotalPage => "Total";

        /// <summary>
        /// Times heads the per-slot reading count in the meal table.
        /// </summary>
        public override string Times => "Times";
        public override string Minute => "Minutes";
        /// <summary>
        /// These labels name the meal slots in the meal table. SleepBeforce labels the "Night"
        /// slot.
        /// </summary>
        public override string BreakfastBeforce => "Before Breakfast";
        public override string BreakfastAfter => "After Breakfast";
        public override string LunchBeforce => "Before Lunch";
        public override string LunchAfter => "After Lunch";
        public override string DinnerBeforce => "Before Dinner";
        public override string DinnerAfter => "After Dinner";
        public override string SleepBeforce => "Before Sleep";
        public override string NoFlag => "No Flag";
        public override string AgeYear => "years";
        public override string AgeMonth => "months";
        public override string AgeDay => "days";
        /// <summary>
        /// The diabetes types are numbered 0 to 5, and 0 means none.
        /// </summary>
        public override string DiabeticType0 => "None";
        public override string DiabeticType1 => "Type 1 Diabetes";
        public override string DiabeticType2 => "Type 2 Diabetes";
        public override string DiabeticType3 => "Gestational Diabetes";
        public override string DiabeticType4 => "Hyperglycemia";
        public override string DiabeticType5 => "Hypoglycemia";
        /// <summary>
        /// Height and weight are always shown in cm and kg. No other units are given.
        /// </summary>
        public override string HeightUnit => "cm";
        public override string WeightUnit => "kg";
        public override string Settings => "Settings";

        public override string Date => "Date";
        public override string Time => "Time";
        public override string HeaderCell_Insulin => "Insulin";
        public override string HeaderCell_Carb => "Carb";
        /// <summary>
        /// This label sits beside the device id in the PDF's general table.
        /// </summary>
        public override string HeaderCell_Device => "Device";
        public override string GlicemicIndex => "Glycemic Index";
        /// <summary>
        /// Period labels the span from the first reading's time to the last reading's time.
        /// </summary>
        public override string Period => "Period";
    }
}
