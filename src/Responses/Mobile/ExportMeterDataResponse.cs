namespace TalvoDor.SmartGlyc.Responses.Mobile
{
    public class ExportMeterDataResponse : MobileResponse
    {
        /// <summary>
        /// The PDF file.
        /// </summary>
        public byte[]? Content { get; set; }
    }
}
