/// <summary>
/// Front and rear tire sizes, each side with up to four option slots, and every slot a pair of a
/// code and its description. The front and rear sets mirror each other, so code that reads one side
/// must use the matching Front or Rear prefix. All values are strings and stay null when unset.
/// Instances are reached through VinResponse.TireSize.
/// </summary>
public class TireSize
{
    public string FrontSizeCode { get; set; }
    public string FrontSizeDescription { get; set; }
    public string FrontOption1Code { get; set; }
    public string FrontOption1Description { get; set; }
    public string FrontOption2Code { get; set; }
    public string FrontOption2Description { get; set; }
    public string FrontOption3Code { get; set; }
    public string FrontOption3Description { get; set; }
    public string FrontOption4Code { get; set; }
    public string FrontOption4Description { get; set; }
    public string RearOption1Code { get; set; }
    public string RearOption1Description { get; set; }
    public string RearOption2Code { get; set; }
    public string RearOption2Description { get; set; }
    public string RearOption3Code { get; set; }
    public string RearOption3Description { get; set; }
    public string RearOption4Code { get; set; }
    public string RearOption4Description { get; set; }
    public string RearSizeCode { get; set; }
    public string RearSizeDescription { get; set; }
}
