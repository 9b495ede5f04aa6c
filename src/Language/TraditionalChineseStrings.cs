/*
 * Supplies Traditional Chinese text for the same BaseLanguageStrings labels as the French strings,
 * grouped into personal data, statistics, glucose distribution, data list, paging and unit
 * regions. Each property is expression-bodied and returns a fixed literal, so the class holds no
 * state.
 */
using System;

namespace TalvoDor.SmartGlyc.Language
{
    public class TraditionalChineseStrings : BaseLanguageStrings
    {
        #region PersonalData

        /// <summary>
        /// AccountNumber reads as a user number here rather than an account number.
        /// </summary>
        public override string AccountNumber => "使用者編號";

        public override string MedicalRecordNumber => "病歷號碼";

        public override string TypesOfDiabetes => "糖尿病類型";

        public override string QueryDate => "查詢日期";

        public override string Name => "姓名";

        public override string Height => "身高";

        public override string DailyMeasurements => "每日量測次數";

        public override string Birthday => "生日";

        public override string Weight => "體重";

        public override string DailyExerciseTime => "每日運動時間";

        public override string Age => "年齡";

        #endregion PersonalData

        #region Statistics

        public override string QueryRange => "查詢區間";

        /// <summary>
        /// QueryDateTimeRange uses date-range wording, with no time element.
        /// </summary>
        public override string QueryDateTimeRange => "查詢日期區間";

        public override string Statistics => "統計";

        public override string NumberOfDetections => "檢測次數";

        public override string AverageNumberOfTestsPerDay => "平均每日檢測次數";

        public override string AverageValue => "平均值";

        public override string StandardDeviation => "標準差";

        public override string A1C => "A1C";

        #endregion Statistics

        #region BloodSugarDistribution

        public override string BloodSugarDistribution => "血糖分佈比例";

        public override string HighBloodSugarRatio => "高血糖比例";

        public override string LowBloodSugarRatio => "低血糖比例";

        public override string WithinTargetRange => "目標範圍值內";

        public override string BloodGlucoseTestDistribution => "圓餅圖";

        public override string NormalBloodSugar => "正常";

        public override string HighBloodSugar => "高值";

        public override string LowBloodSugar => "低值";

        #endregion BloodSugarDistribution

        #region DataList

        public override string Number => "編號";

        /// <summary>
        /// DateTime returns the same text as Time at the bottom of the class, so the two columns
        /// carry identical labels.
        /// </summary>
        public override string DateTime => "時間";

        public override string BloodSugarValue => "血糖值";

        public override string Unit => "單位";

        public override string Flag => "標註";

        public override string Status => "狀態";

        public override string Note => "備註";

        #endregion DataList

        #region ListController

        /// <summary>
        /// Paging words are single characters. CurrentPage and TotalPage give the ordinal and total
        /// markers, and Page and Pages are identical because Chinese does not mark plurals.
        /// </summary>
        public override string CurrentPage => "第";

        public override string Page => "頁";

        public override string Pages => "頁";

        public override string TotalPage => "共";

        #endregion ListController

        #region UnitName

        /// <summary>
        /// Times is the counting word for occurrences, where the French strings give Fois.
        /// </summary>
        public override string Times => "次";

        public override string Minute => "分鐘";

        public override string BreakfastBeforce => "早餐前";

        public override string BreakfastAfter => "早餐後";

        public override string LunchBeforce => "午餐前";

        public override string LunchAfter => "午餐後";

        public override string DinnerBeforce => "晚餐前";

        public override string DinnerAfter => "晚餐後";

        public override string SleepBeforce => "睡前";

        public override string NoFlag => "無標記";

        /// <summary>
        /// Age units are single characters for year, month and day.
        /// </summary>
        public override string AgeYear => "歲";

        public override string AgeMonth => "月";

        public override string AgeDay => "日";

        /// <summary>
        /// DiabeticType0 to DiabeticType5 follow the same order as in the French strings: none,
        /// type 1, type 2, gestational, hyperglycaemia, hypoglycaemia.
        /// </summary>
        public override string DiabeticType0 => "無";

        public override string DiabeticType1 => "第一型糖尿病";

        public override string DiabeticType2 => "第二型糖尿病";

        public override string DiabeticType3 => "妊娠型糖尿病";

        public override string DiabeticType4 => "高血糖";

        public override string DiabeticType5 => "低血糖";

        /// <summary>
        /// Height and weight units are written out as words rather than cm and kg.
        /// </summary>
        public override string HeightUnit => "公分";

        public override string WeightUnit => "公斤";

        #endregion UnitName
        /// <summary>
        /// Settings reads as setting values rather than a settings heading.
        /// </summary>
        public override string Settings => "設定值";



        public override string Date => "日期";
        public override string Time => "時間";
        public override string HeaderCell_Insulin => "胰島素";
        public override string HeaderCell_Carb => "碳水化合物";
        public override string HeaderCell_Device => "裝置";
        public override string GlicemicIndex => "血糖指數";
        public override string Period => "期間";
    }
}
