/*
 * Value record of one player sample, holding the time, world position, alive flag and a log event;
 * the shorter constructor sets the event to LogEvent.None.
 */
using UnityEngine;

public struct PlayerPositionLog
{
    public PlayerPositionLog(float time, Vector3 position, bool alive)
    {
        Time = time;
        Position = position;
        Event = LogEvent.None;
        Alive = alive;
    }

    public PlayerPositionLog(float time, Vector3 position, bool alive, LogEvent logEvent)
    {
        Time = time;
        Position = position;
        Event = logEvent;
        Alive = alive;
    }

    public float Time;
    public Vector3 Position;
    public LogEvent Event;

    public bool Alive;
}
