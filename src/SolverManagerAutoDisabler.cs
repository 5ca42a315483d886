/*
 * Every m_checkInterval real seconds, measures the distance from this object to a reference
 * (m_ReferenceObject, else the main camera). It disables the RootMotion SolverManager and Grounder
 * on this object while that distance exceeds m_DistanceToObject, and re-enables them when it does
 * not. OnEnable starts the polling coroutine and OnDisable stops it.
 */
using System.Collections;
using UnityEngine;

public class SolverManagerAutoDisabler : MonoBehaviour
{
    public UnityEngine.Transform m_ReferenceObject;
    public float m_DistanceToObject = 20f;
    public float m_checkInterval = 0.2f;

    private bool m_DistantDisabled;
    private RootMotion.SolverManager solverManager;
    private RootMotion.FinalIK.Grounder grounder;
    private IEnumerator updateCoroutine;

    void Awake()
    {
        solverManager = GetComponent<RootMotion.SolverManager>();
        grounder = GetComponent<RootMotion.FinalIK.Grounder>();
    }

    void OnEnable()
    {
        updateCoroutine = UpdateDistance();
        StartCoroutine(updateCoroutine);
    }

    void OnDisable()
    {
        if (updateCoroutine != null)
        {
            StopCoroutine(updateCoroutine);
            updateCoroutine = null;
        }
    }

    private IEnumerator UpdateDistance()
    {
        // The wait is built once with the interval current at start, so later edits to
        // m_checkInterval apply only after re-enabling.
        var wait = new UnityEngine.WaitForSecondsRealtime(m_checkInterval);
        while (true)
        {
            if (solverManager == null && grounder == null)
            {
                // With neither component present, polling ends for good until the next enable.
                yield break;
            }

            CheckDistance();

            yield return wait;
        }
    }

    private void CheckDistance()
    {
        UnityEngine.Transform reference = m_ReferenceObject;

        if (reference == null && UnityEngine.Camera.main != null)
        {
            reference = UnityEngine.Camera.main.transform;
        }
        // With no reference at all, the previous on/off decision is reapplied.
        if (reference != null)
        {
            float distanceSqr = (reference.position - transform.position).sqrMagnitude;

            // Comparing squared values avoids a square root: a distance of 20 means a threshold of
            // 400.
            bool distantDisabled = distanceSqr > (m_DistanceToObject * m_DistanceToObject);
            if (distantDisabled != m_DistantDisabled)
            {
                m_DistantDisabled = distantDisabled;
            }
        }

        if (solverManager != null)
        {
            solverManager.enabled = !m_DistantDisabled;
        }

        if (grounder != null)
        {
            grounder.enabled = !m_DistantDisabled;
        }
    }
}
