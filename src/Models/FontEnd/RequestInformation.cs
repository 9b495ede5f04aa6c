namespace TalvoDor.SmartGlyc.Models.FontEnd;

/// <summary>
/// Personal data with the meal windows and limits of one user or patient.
/// </summary>
public class RequestInformation
{
    public string Name { get; set; } = null!;

    public string BirthDate { get; set; } = null!;

    public string Email { get; set; } = null!;

    public string DiabetesType { get; set; } = null!;

    public string Case { get; set; } = null!;

    public double Height { get; set; }

    public double Weight { get; set; }

    public int DailyMeasurements { get; set; }

    public int DailyExercise { get; set; }

    public RequestInformationMealSettings MealSettings { get; set; } = null!;

    public RequestInformationBloodSugarSettings BloodSugarSettings { get; set; } = null!;
}
