/// <summary>
/// Battery rating, type and voltage, kept as code and description strings.
/// </summary>
public class Battery
{
    public string KwRatingCode { get; set; }
    public string TypeCode { get; set; }
    public string TypeDescription { get; set; }
    public string VoltageDescription { get; set; }
}
