/// <summary>
/// Truck attributes covering bed, brakes, cab, axles, weight and tongue ratings, mostly as code and
/// description pairs. BedLength and TrailerAxelCount are numbers in meaning but are stored as
/// strings, and unset values stay null.
/// </summary>
public class Truck
{
    public string BedLength { get; set; }
    public string BedLengthDescription { get; set; }
    public string BrakeTypeCode { get; set; }
    public string BrakeTypeDescription { get; set; }
    public string CabConfigCode { get; set; }
    public string CabConfigDescription { get; set; }
    public string FrontAxelCode { get; set; }
    public string FrontAxelDescription { get; set; }
    public string GrossWeightRatingCode { get; set; }
    public string GrossWeightRatingDescription { get; set; }
    public string RearAxelCode { get; set; }
    public string RearAxelDescription { get; set; }
    public string TongueRatingCode { get; set; }
    public string TongueRatingDescription { get; set; }
    public string TrailerAxelCount { get; set; }
}
