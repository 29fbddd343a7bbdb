using System.Collections;
using UnityEngine;

/// <summary>
/// This extends AudioLoopHelper, added the ability to play waterfall effects.
/// Instead of using volume, this uses spatial blending to fade audio in and out, 
/// while placing audiosource closer in relation to listener and waypoints.
/// This basically uses the PathNodes array - from camera, it projects position on that line,
/// calculates nearest point on that line and uses that position for audiosource. Volume fades is based
/// on distance from that line. 
/// </summary>
public class AudioLoopPathHelper : AudioLoopHelper
{
    /// <summary>
    /// Path with nodes, connected in the given order.
    /// </summary>
    public GameObject[] PathNodes;

    /// <summary>
    /// Unused by the code.
    /// </summary>
    private GameObject go;
    /// <summary>
    /// SmoothDamp velocity state; must persist between calls.
    /// </summary>
    private Vector3 posVelocity;
    /// <summary>
    /// Time of the previous move, used as the smoothing time.
    /// </summary>
    private float lastTime;

    protected override void Start()
    {
        base.Start();
        StartCoroutine(lateInit());
    }

    private IEnumerator lateInit()
    {
        // Waits so listener and node positions are valid before the first placement.
        yield return new WaitForEndOfFrame();

        UpdatePosition();
    }

    protected override void UpdatePosition()
    {
        // something's off
        if (PathNodes == null || PathNodes.Length <= 0 || RefTransform == null)
            return;

        // index of waypoint and nearest point and its distance from listener
        float distSq = float.MaxValue;
        // If no segment is valid the source keeps its position.
        Vector3 nearest = transform.position;

        // Nodes form an open polyline; the last node does not connect back to the first, and a
        // single node gives no segments.
        for (int i = 0; i < PathNodes.Length - 1; i++)
        {
            // for each set of points, search for closest
            if (PathNodes[i] == null || PathNodes[i + 1] == null)
                continue;

            var projected = NearestPointOnSegment(PathNodes[i].transform.position,
                PathNodes[i + 1].transform.position, RefTransform.position);
            var distV = projected - RefTransform.position;
            float distNew = distV.sqrMagnitude;

            if (distNew < distSq)
            {
                nearest = projected;
                distSq = distNew;
            }
        }

        // distSq now holds a plain distance.
        distSq = Mathf.Sqrt(distSq);

        // reset spatial blend on close - sum of it and using nearest point works pretty well
        if (distSq < Audio.minDistance)
            Audio.spatialBlend = Mathf.Clamp01(distSq / Audio.minDistance - 0.75f) * 4f;
        else
            Audio.spatialBlend = 1f;

        // Smoothing time equals the gap since the previous call, so the source trails behind over
        // roughly one update interval.
        transform.position = Vector3.SmoothDamp(transform.position, nearest, ref posVelocity, Time.time - lastTime);
        lastTime = Time.time;
    }

    public virtual void OnDrawGizmosSelected()
    {
        // debug stuff
        if (PathNodes == null || PathNodes.Length <= 0)
            return;

        Gizmos.color = Color.yellow;

        for (int i = 0; i < PathNodes.Length - 1; i++)
        {
            // for each set of points, search for closest
            if (PathNodes[i] == null || PathNodes[i + 1] == null)
                continue;

            Gizmos.DrawLine(PathNodes[i].transform.position, PathNodes[i + 1].transform.position);
        }
    }

    /// <summary>
    /// Result is always on the segment: start if pnt lies behind it, end if past it.
    /// </summary>
    public static Vector3 NearestPointOnSegment(Vector3 start, Vector3 end, Vector3 pnt)
    {
        Vector3 dir = (end - start);
        // A zero-length segment normalizes to zero and always returns start.
        float length = dir.magnitude;
        dir.Normalize();

        var point = pnt - start;

        if (Vector3.Dot(point, dir) < 0)
            return start;

        var projected = Vector3.Project(point, dir);
        float len = projected.magnitude;
        projected.Normalize();
        return start + projected * Mathf.Clamp(len, 0, length);
    }


}
