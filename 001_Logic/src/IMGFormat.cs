/// <summary>
/// Two image formats: Tga is 0 and so the default, and Jpg is 1.
/// </summary>
public enum IMGFormat
{
    Tga,
    Jpg
}
