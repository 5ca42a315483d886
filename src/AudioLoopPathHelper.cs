/*
 * Slides the looping source along the polyline through PathNodes to the point nearest
 * RefTransform. UpdatePosition checks each consecutive pair of nodes with NearestPointOnSegment,
 * keeps the closest point and eases toward it with SmoothDamp. Start also runs it once at the end
 * of the first frame.
 */
using System.Collections;
using UnityEngine;

public class AudioLoopPathHelper : AudioLoopHelper
{
    private Vector3 posVelocity;
    public GameObject[] PathNodes;

    private GameObject go;

    private float lastTime;

    protected void Start()
    {
        StartCoroutine(lateInit());
    }

    private IEnumerator lateInit()
    {
        yield return new WaitForEndOfFrame();
        UpdatePosition();
        yield break;
    }

    protected override void UpdatePosition()
    {
        if (PathNodes == null || PathNodes.Length <= 0 || RefTransform == null)
        {
            return;
        }
        float num = float.MaxValue;
        Vector3 position = transform.position;
        // Segments with a null endpoint are skipped; if none is usable, the target stays the
        // current position.
        for (int i = 0; i < PathNodes.Length - 1; i++)
        {
            if (!(PathNodes[i] == null) && !(PathNodes[i + 1] == null))
            {
                Vector3 vector = NearestPointOnSegment(PathNodes[i].transform.position, PathNodes[i + 1].transform.position, RefTransform.position);
                float sqrMagnitude = (vector - RefTransform.position).sqrMagnitude;
                if (sqrMagnitude < num)
                {
                    position = vector;
                    num = sqrMagnitude;
                }
            }
        }
        // The smoothing time is the time since the previous update, so each move eases over that
        // interval. lastTime starts at 0, so the first call uses Time.time.
        transform.position = Vector3.SmoothDamp(transform.position, position, ref posVelocity, Time.time - lastTime);
        lastTime = Time.time;
    }

    public virtual void OnDrawGizmosSelected()
    {
        if (PathNodes == null || PathNodes.Length <= 0)
        {
            return;
        }

        Gizmos.color = Color.yellow;
        for (int i = 0; i < PathNodes.Length - 1; i++)
        {
            if (!(PathNodes[i] == null) && !(PathNodes[i + 1] == null))
            {
                Gizmos.DrawLine(PathNodes[i].transform.position, PathNodes[i + 1].transform.position);
            }
        }
    }

    /// <summary>
    /// Example: with start (0,0,0) and end (10,0,0), the point (4,3,0) gives (4,0,0), (15,1,0) is
    /// clamped to (10,0,0), and (-2,1,0) lies behind start and returns start.
    /// </summary>
    public static Vector3 NearestPointOnSegment(Vector3 start, Vector3 end, Vector3 pnt)
    {
        Vector3 normalized = end - start;
        float magnitude = normalized.magnitude;
        normalized.Normalize();
        Vector3 rhs = pnt - start;
        if (Vector3.Dot(rhs, normalized) < 0f)
        {
            return start;
        }
        Vector3 vector = Vector3.Project(rhs, normalized);
        float magnitude2 = vector.magnitude;
        vector.Normalize();
        return start + vector * Mathf.Clamp(magnitude2, 0f, magnitude);
    }
}
