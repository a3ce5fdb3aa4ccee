/// <summary>
/// How a unit type picks its targets. Empty stands for a type with no entry.
/// </summary>
public class UnitTargetingInfo
{
    public static UnitTargetingInfo Empty { get; } = new UnitTargetingInfo();
}
