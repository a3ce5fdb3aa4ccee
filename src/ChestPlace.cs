/// <summary>
/// A place on the map where a chest is shown; ChestType is what the chest holds.
/// </summary>
public class ChestPlace
{
    public enum ChestType
    {
        Pack,
        Coins
    }
}
