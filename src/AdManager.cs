/// <summary>
/// Rewarded-video ads. Only the zone the roulette names is here.
/// </summary>
public class AdManager
{
    public enum Zone
    {
        GetSpinsRoulette,
    }
}
