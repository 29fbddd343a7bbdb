/// <summary>
/// How a session was set up, kept in session property 3.
/// </summary>
public enum GameMatchmaking
{
    Standard,
    Custom
}
