/// <summary>
/// Holds one message string, set only in the constructor through a readonly field.
/// </summary>
public class HardWareMessage
{
    public readonly string message;

    public HardWareMessage(string message)
    {
        this.message = message;
    }
}
