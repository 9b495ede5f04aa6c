namespace TalvoDor.SmartGlyc.Language
{
    /// <summary>
    /// One shared holder of the report language in use. Each request keeps its own language, so
    /// reports made at the same time in other languages do not mix.
    /// </summary>
    public class LanguageManager
    {
        public static LanguageManager Instance { get; } = new LanguageManager();

        private readonly BaseLanguageStrings _english = new EnglishStrings();
        private readonly AsyncLocal<BaseLanguageStrings?> _current = new AsyncLocal<BaseLanguageStrings?>();

        public BaseLanguageStrings Current
        {
            get => _current.Value ?? _english;
            private set => _current.Value = value;
        }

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
