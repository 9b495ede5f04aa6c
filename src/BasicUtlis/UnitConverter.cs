namespace TalvoDor.SmartGlyc.BasicUtlis
{
    /// <summary>
    /// Converts glucose values between mg/dL and mmol/L (1 mmol/L = 18 mg/dL).
    /// </summary>
    public static class UnitConverter
    {
        public static double Converter(string targetUnit, string sourceUnit, double value)
        {
            if (targetUnit == sourceUnit)
            {
                return value;
            }
            if (targetUnit == "mmol/L")
            {
                return Math.Round(value / 18, 1);
            }
            return Math.Round(value * 18);
        }
    }
}
