/// <summary>
/// Commercial trailer body spec, length and capacity, with each code paired to a description, all
/// held as strings.
/// </summary>
public class CommercialTrailer
{
    public string BodySpecCode { get; set; }
    public string BodySpecDescription { get; set; }
    public string Length { get; set; }
    public string VslCapacity { get; set; }
    public string VslMatrCode { get; set; }
    public string VslMatrDescription { get; set; }
}
