/*
 * Both quality enums share the order Disabled, Low, High, so Disabled is 0 and the default in
 * each.
 */
namespace Config
{
    public enum AmbientOcclusionLevel
    {
        Disabled,
        Low,
        High
    }

    public enum DepthOfFieldLevel
    {
        Disabled,
        Low,
        High
    }
}
