namespace TalvoDor.SmartGlyc.Requests
{
    /// <summary>
    /// Asks for a patient's warnings: AssociatedId names the patient when the patient asks, else PatientId.
    /// </summary>
    public class WarningRequest
    {
        public bool RequestedByPatient { get; set; }
        public string? AssociatedId { get; set; }
        public string? PatientId { get; set; }
    }
}
