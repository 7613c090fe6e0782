/// <summary>
/// Carries three integer settings: a diameter, a margin and a value.
/// </summary>
public class SizeItem
{
    public int diameter { get; set; }

    public int margin { get; set; }

    public int value { get; set; }

}
