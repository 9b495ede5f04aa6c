/*
 * A mobile answer to a bulk save that adds an IsOK flag.
 */
namespace TalvoDor.SmartGlyc.Responses.Mobile
{
    public class SaveBulkDataResponse : MobileResponse
    {
        public bool IsOK { get; set; }
    }
}
