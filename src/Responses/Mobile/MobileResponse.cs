namespace TalvoDor.SmartGlyc.Responses.Mobile
{
    /// <summary>
    /// The outcome and message every mobile answer carries.
    /// </summary>
    public abstract class MobileResponse
    {
        public enum ResultOptions
        {
            OK,
            ERROR
        }

        public ResultOptions Result { get; set; }
        public string? Message { get; set; }
    }
}
