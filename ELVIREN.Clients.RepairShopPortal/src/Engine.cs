/// <summary>
/// Engine specification as a flat set of string properties, mostly pairs of a Code and its
/// Description. Every value is held as text, including counts such as cycles and valves and the
/// displacement in cubic centimeters, inches and liters, so callers must parse values before
/// comparing or computing with them. No property has a default, so any field that is never set
/// stays null. Instances are reached through the Engine property of VinResponse.
/// </summary>
public class Engine
{
    public string AspiratedSupportCode { get; set; }
    public string AspiratedSupportDescription { get; set; }
    public string AspiratedTroubleCode { get; set; }
    public string AspiratedTroubleDescription { get; set; }
    public string AspiratedWeightLimitCode { get; set; }
    public string AspiratedWeightLimitDescription { get; set; }
    public string BlockTypeCode { get; set; }
    public string BlockTypeDescription { get; set; }
    public string CarbBarrels { get; set; }
    public string CarbTypeCode { get; set; }
    public string CarbTypeDescription { get; set; }
    public string CylinderReturnCount { get; set; }
    public string CycleCount { get; set; }
    public string DisplCubicCentimeters { get; set; }
    public string DisplCubicInches { get; set; }
    public string DisplCubicLiters { get; set; }
    public string FuelCode { get; set; }
    public string FuelInjectorTypeCode { get; set; }
    public string FuelInjectorTypeDescription { get; set; }
    public string HeadConfigCode { get; set; }
    public string HeadConfigDescription { get; set; }
    public string ModelCode { get; set; }
    public string ModelDescription { get; set; }
    public string ManufacturerCode { get; set; }
    public string ManufacturerDescription { get; set; }
    public string TruckDutyTypeCode { get; set; }
    public string TruckDutyTypeDescription { get; set; }
    public string VinCode { get; set; }
    public string ValvesPerCylinder { get; set; }
    public string ValvesTotal { get; set; }
}
