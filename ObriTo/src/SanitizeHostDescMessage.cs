/// <summary>
/// Carries a host description and a message, wrapped by SanitizeHostDesc with status and code.
/// </summary>
public class SanitizeHostDescMessage
{
    public string host_description { get; set; }
    public string message { get; set; }
}

public class SanitizeHostDesc
{
    public string status { get; set; }
    public int code { get; set; }
    public SanitizeHostDescMessage message { get; set; }
}
