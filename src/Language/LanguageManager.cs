namespace TalvoDor.SmartGlyc.Language
{
    /// <summary>
    /// One shared holder of the report language in use.
    /// </summary>
    public class LanguageManager
    {
        public static LanguageManager Instance { get; } = new LanguageManager();

        public BaseLanguageStrings Current { get; private set; } = new EnglishStrings();

        public void SetLanguage(string code)
        {
            code ??= "";
            if (code.StartsWith("zh"))
            {
                Current = new TraditionalChineseStrings();
            }
            else if (code.StartsWith("fr"))
            {
                Current = new FrenchStrings();
            }
            else if (code.StartsWith("ar"))
            {
                Current = new ArabicStrings();
            }
            else
            {
                Current = new EnglishStrings();
            }
        }
    }
}
