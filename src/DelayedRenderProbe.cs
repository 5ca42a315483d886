/*
 * Renders the attached reflection probe once, after the first frame following Start, and only if
 * the probe is enabled then.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ReflectionProbe))]
public class DelayedRenderProbe : MonoBehaviour {

    void Start() {
        StartCoroutine(RenderDelayed());
    }

    IEnumerator RenderDelayed() {
        yield return new WaitForEndOfFrame(); // Wait till after background/negative camera is rendered
        var probe = GetComponent<ReflectionProbe>();
        if (probe != null && probe.enabled) {
            probe.RenderProbe();
        }
    }

}
