/// <summary>
/// Wheel measurements and counts, all held as strings that callers must parse.
/// </summary>
public class Wheel
{
    public string LongestInches { get; set; }
    public string ShortestInches { get; set; }
    public string Count { get; set; }
    public string DriveCount { get; set; }
}
