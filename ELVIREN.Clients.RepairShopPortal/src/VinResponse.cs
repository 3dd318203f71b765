/// <summary>
/// Root result of a VIN lookup, with top-level strings such as make, model, year and trim, plus one
/// nested object for each detail group. Nested groups have no initializer and stay null when unset,
/// so check each one before dereferencing it.
/// </summary>
public class VinResponse
{
    public string Vin { get; set; }
    public string DriveType { get; set; }
    public string FuelType { get; set; }
    public string Make { get; set; }
    public string Model { get; set; }
    public string Year { get; set; }
    public string Trim { get; set; }
    public Battery Battery { get; set; }
    public CommercialTrailer CommercialTrailer { get; set; }
    public Engine Engine { get; set; }
    public TireSize TireSize { get; set; }
    public Manufacturer Manufacturer { get; set; }
    public Nci Nci { get; set; }
    public Options Options { get; set; }
    public Truck Truck { get; set; }
    public VinInformation VinInformation { get; set; }
    public Wheel Wheel { get; set; }
}
