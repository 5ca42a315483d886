/*
 * Base class that calls a subclass's doUpdate from a coroutine whose interval grows with distance
 * to RefTransform. On each tick, doChangeRefTransform may change the reference, then
 * UpdatePosition runs and the distance is refreshed. The distance is then mapped to 0..1 between
 * MinDistance and MaxDistance, and the wait is interpolated from FastUpdateRate at 0 to
 * SlowUpdateRate at 1. OnEnable restarts the loop and OnDisable stops it.
 */
using System.Collections;
using UnityEngine;

public abstract class DistanceBasedUpdate : MonoBehaviour {

    protected Transform RefTransform;

    protected float CurrentDist {
        get => currentDist;
    }

    /// <summary>
    /// Read only in OnEnable, so it must be set before the component is enabled.
    /// </summary>
    protected bool EnableDistanceBasedUpdate = true;
    protected float FastUpdateRate = 1f / 15f;
    protected float SlowUpdateRate = 0.2f;

    private float currentDist;
    private IEnumerator taskUpdateCoroutine;

    protected virtual void OnEnable() {
        if (EnableDistanceBasedUpdate) {
            if (taskUpdateCoroutine != null)
                StopCoroutine(taskUpdateCoroutine);
            taskUpdateCoroutine = taskUpdate();
            StartCoroutine(taskUpdateCoroutine);
        }
    }

    protected virtual void OnDisable() {
        if(taskUpdateCoroutine != null) {
            StopCoroutine(taskUpdateCoroutine);
            taskUpdateCoroutine = null;
        }
    }

    protected virtual void doChangeRefTransform() {

    }

    protected virtual float CalcDistanceProgress() {
        return Mathf.InverseLerp(MinDistance, MaxDistance, currentDist);
    }

    protected virtual float MaxDistance {
        get => 1;
    }
    protected virtual float MinDistance {
        get => 0;
    }

    protected abstract void doUpdate();

    protected virtual void UpdatePosition() {

    }

    private IEnumerator taskUpdate() {
        // A random 0–0.1 s start offset spreads instances across frames.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0, 0.1f));
        // Starts at 1 so a missing reference uses the slow rate; it keeps its last value if
        // RefTransform later becomes null.
        float slowProgress = 1;
        var t = transform;
        while (true) {
            doChangeRefTransform();
            if(RefTransform != null) {
                UpdatePosition();
                currentDist = Vector3.Distance(RefTransform.position, t.position);
                slowProgress = Mathf.Clamp01(CalcDistanceProgress());
            }

            // Runs on every tick, even when RefTransform is null.
            doUpdate();

            // With the defaults and progress 0.5, the base wait is lerp(0.0667, 0.2, 0.5) = 0.133
            // s, jittered to 0.12–0.147 s; realtime waits ignore timeScale.
            float waitTime = UnityEngine.Random.Range(0.9f, 1.1f) * Mathf.Lerp(FastUpdateRate, SlowUpdateRate, slowProgress);
            yield return new WaitForSecondsRealtime(waitTime);
        }
    }
}
