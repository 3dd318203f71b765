/// <summary>
/// Manufacturer code and description, with a base MSRP held as text.
/// </summary>
public class Manufacturer
{
    public string BaseMSRP { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }
}
