/// <summary>
/// Holds one string, the trim description for option one.
/// </summary>
public class Options
{
    public string Option1TrimDescription { get; set; }
}
