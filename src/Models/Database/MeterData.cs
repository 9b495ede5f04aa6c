using SQLite;

namespace TalvoDor.SmartGlyc.Models.Database;

/// <summary>
/// Date and time are split into int columns, so sorting uses all six columns.
/// </summary>
[Table("meter_data")]
public class MeterData
{
    [PrimaryKey, Indexed, AutoIncrement, Column("id")] public int Id { get; set; }
    [Column("user")] public int User { get; set; }
    /// <summary>
    /// Count is a separate column from the autoincrement Id.
    /// </summary>
    [Column("count")] public int Count { get; set; }
    [Column("year")] public int Year { get; set; }
    [Column("month")] public int Month { get; set; }
    [Column("day")] public int Day { get; set; }
    /// <summary>
    /// The column name houre is stored as written; renaming breaks existing databases.
    /// </summary>
    [Column("houre")] public int Houre { get; set; }
    [Column("minute")] public int Minute { get; set; }
    /// <summary>
    /// Value is text, so it must be parsed before numeric comparison.
    /// </summary>
    [Column("value")] public string Value { get; set; } = null!;
    [Column("unit")] public string Unit { get; set; } = null!;
    [Column("note")] public string Note { get; set; } = null!;
    [Column("insulin")] public string? Insulin { get; set; }
    [Column("carb")] public string? Carb { get; set; }
    [Column("meter_model")] public string? MeterModel { get; set; }
    /// <summary>
    /// The reading's number, parsed from Value.
    /// </summary>
    [Ignore] public double Glucose => double.Parse(Value);
    /// <summary>
    /// Label of the meal slot the report puts the reading in; set by the report, not stored.
    /// </summary>
    [Ignore] public string? VirtualTag { get; set; }
}
