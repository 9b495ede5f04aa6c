/*
 * Supplies Arabic text for every label that BaseLanguageStrings declares. Code that holds a
 * BaseLanguageStrings reference gets Arabic captions without knowing which language it has. Each
 * member is an expression-bodied override that returns a fixed literal, so repeated reads give the
 * same string and the class keeps no state.
 */
namespace TalvoDor.SmartGlyc.Language
{
    /// <summary>
    /// BaseLanguageStrings declares every label abstract, so this class compiles only while it
    /// overrides each one. A label added to the base must also be added here.
    /// </summary>
    public class ArabicStrings : BaseLanguageStrings
    {
        public override string AccountNumber => "رقم الحساب";
        public override string MedicalRecordNumber => "رقم السجل الطبي";
        public override string TypesOfDiabetes => "أنواع السكري";
        public override string QueryDate => "تاريخ الاستعلام";
        public override string Name => "الاسم";
        public override string Height => "الطول";
        public override string DailyMeasurements => "القياسات اليومية";
        public override string Birthday => "تاريخ الميلاد";
        public override string Weight => "الوزن";
        public override string DailyExerciseTime => "وقت التمرين اليومي";
        public override string Age => "العمر";

        public override string QueryRange => "نطاق الاستعلام";
        public override string QueryDateTimeRange => "نطاق التاريخ والوقت للاستعلام";

        public override string Statistics => "الإحصائيات";
        public override string NumberOfDetections => "عدد الاختبارات";
        public override string AverageNumberOfTestsPerDay => "متوسط عدد الاختبارات اليومية";

        public override string AverageValue => "القيمة المتوسطة";
        public override string StandardDeviation => "الانحراف المعياري";
        /// <summary>
        /// A1C is returned in Latin letters, the same text as the property name, rather than
        /// translated.
        /// </summary>
        public override string A1C => "A1C";

        public override string BloodSugarDistribution => "النسبة المئوية لتوزيع الجلوكوز";
        public override string HighBloodSugarRatio => "نسبة ارتفاع السكر في الدم";
        public override string LowBloodSugarRatio => "نسبة انخفاض السكر في الدم";
        public override string WithinTargetRange => "ضمن النطاق المستهدف";
        public override string BloodGlucoseTestDistribution => "مخطط دائري";


        /// <summary>
        /// These three are single words, shorter than the ratio captions above that use the same
        /// glucose terms.
        /// </summary>
        public override string NormalBloodSugar => "طبيعي";
        public override string HighBloodSugar => "عالي";
        public override string LowBloodSugar => "منخفض";

        public override string Number => "الرقم";
        public override string DateTime => "التاريخ والوقت";
        public override string BloodSugarValue => "قيمة السكر في الدم";

        public override string Unit => "الوحدة";
        public override string Flag => "العلم";
        public override string Status => "الحالة";
        public override string Note => "ملاحظة";

        /// <summary>
        /// CurrentPage, Page, Pages and TotalPage are separate labels, so singular and plural page
        /// wording can differ in this language.
        /// </summary>
        public override string CurrentPage => "الصفحة";
        public override string Page => "صفحة";
        public override string Pages => "صفحات";
        public override string TotalPage => "المجموع";

        public override string Times => "مرات";
        public override string Minute => "دقيقة";

        /// <summary>
        /// These are seven meal and bedtime period labels plus NoFlag. The property names keep the
        /// spelling Beforce, and each override must match that spelling exactly to compile.
        /// </summary>
        public override string BreakfastBeforce => "قبل الإفطار";
        public override string BreakfastAfter => "بعد الإفطار";
        public override string LunchBeforce => "قبل الغداء";
        public override string LunchAfter => "بعد الغداء";
        public override string DinnerBeforce => "قبل العشاء";
        public override string DinnerAfter => "بعد العشاء";
        public override string SleepBeforce => "قبل النوم";
        public override string NoFlag => "بدون علامة";

        /// <summary>
        /// These are units written after an age value, one each for years, months and days.
        /// </summary>
        public override string AgeYear => "سنة";
        public override string AgeMonth => "شهر";
        public override string AgeDay => "يوم";

        /// <summary>
        /// Six labels numbered 0 to 5 by name. DiabeticType0 returns a word meaning none, so slot 0
        /// stands for no diabetes in this set.
        /// </summary>
        public override string DiabeticType0 => "لا يوجد";
        public override string DiabeticType1 => "السكري النوع الأول";
        public override string DiabeticType2 => "السكري النوع الثاني";
        public override string DiabeticType3 => "السكري الحملي";
        public override string DiabeticType4 => "ارتفاع السكر في الدم";
        public override string DiabeticType5 => "انخفاض السكر في الدم";

        /// <summary>
        /// The height and weight units are fixed abbreviations for centimetres and kilograms.
        /// Nothing in this class switches them with a unit setting.
        /// </summary>
        public override string HeightUnit => "سم";
        public override string WeightUnit => "كجم";
        public override string Settings => "الإعدادات";


        public override string Date => "التاريخ";
        public override string Time => "الوقت";
        /// <summary>
        /// These are table header captions, grouped by the HeaderCell_ prefix. GlicemicIndex keeps
        /// the spelling the base declares.
        /// </summary>
        public override string HeaderCell_Insulin => "الأنسولين";
        public override string HeaderCell_Carb => "الكربوهيدرات";
        public override string HeaderCell_Device => "الجهاز";
        public override string GlicemicIndex => "مؤشر السكر";
        public override string Period => "الفترة";
    }
}
