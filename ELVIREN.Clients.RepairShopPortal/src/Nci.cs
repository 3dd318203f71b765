/// <summary>
/// Make and series codes as strings, reached through VinResponse.Nci.
/// </summary>
public class Nci
{
    public string MakeCode { get; set; }
    public string SeriesCode { get; set; }
}
