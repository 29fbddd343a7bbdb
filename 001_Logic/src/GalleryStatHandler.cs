/// <summary>
/// Stat rows of the gallery that are not survivor stats: they follow SurvivorStats and are worked
/// out from the flashlight.
/// </summary>
public static class GalleryStatHandler
{
    public enum FakeStats
    {
        Battery = SurvivorStats.Count,
        BatteryRange
    }
}
