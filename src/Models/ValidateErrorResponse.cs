namespace TalvoDor.SmartGlyc.Models
{
    /// <summary>
    /// Error body: a code and the error messages.
    /// </summary>
    public class ValidateErrorResponse
    {
        public string Code { get; set; }
        public List<string> Errors { get; set; }

        public ValidateErrorResponse(string code, List<string> errors)
        {
            Code = code;
            Errors = errors;
        }
    }
}
