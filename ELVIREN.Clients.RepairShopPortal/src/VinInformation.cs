/// <summary>
/// Position, body type and series codes, model year character and pattern, all held as strings.
/// </summary>
public class VinInformation
{
    public string Position { get; set; }
    public string VinaBodyTypeCode { get; set; }
    public string VinaSeriesCode { get; set; }
    public string ModelYearChar { get; set; }
    public string Pattern { get; set; }
}
