/*
 * Carries sign-up fields, with BirthDate and IsDiabetic as strings and Height and Weight as
 * doubles. These names and types mirror the matching columns of the database User and Patients
 * classes.
 */
namespace TalvoDor.SmartGlyc.Models.Authorize
{
    public class RegisterRequest
    {
        public string UserName { get; set; } = null!;
        public string Password { get; set; } = null!;
        public string Name { get; set; } = null!;
        public string BirthDate { get; set; } = null!;
        public string Email { get; set; } = null!;

        public double Height { get; set; }
        public double Weight { get; set; }

        public string IsDiabetic { get; set; } = null!;

        public int ExerciseMinutes { get; set; }
        public int MeasurementTimes { get; set; }
    }
}
